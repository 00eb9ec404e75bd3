/*
 * Holds project-wide references as one Unity ScriptableObject asset: game-logic configs, materials
 * and sprites, UI prefabs, sound and input settings, haptic registries and the profanity filter
 * manager. Fields are assigned in the inspector and grouped by the Header attributes. The class
 * has no methods, so it only carries data for whatever code reads these fields.
 */
using Boardgame;
using Boardgame.Haptic;
using Boardgame.LevelLoading;
using Boardgame.Ui;
using Crosstales.BWF;
using Localization;
using Boardgame.BoardPiece;
using UnityEngine;
using UnityEngine.Serialization;
using Boardgame.UserAdjustableSettings;

/// <summary>
/// The CreateAssetMenu attribute adds an editor menu entry that creates a new asset with the
/// default name CommonRegistry.
/// </summary>
[CreateAssetMenu(fileName = "CommonRegistry", menuName = "ScriptableObjects/Registries/CommonRegistry", order = 1)]
public class CommonRegistry : ScriptableObject
{
    /// <summary>
    /// Static, so every caller shares it and it is not saved with the asset: Unity serializes only
    /// instance fields, so it holds a value only once something assigns it at run time.
    /// </summary>
    public static CommonRegistry Instance;

    [Header("Game logic related")]
    public AbilityList abilityList;
    public LevelRegistry levelRegistry;
    public EnemyMovementConfig enemyMovementConfig;
    public LevelSequenceConfiguration levelSequenceConfiguration;
    public CardShopConfigurationContainer cardShopConfiguration;
    public GameDataAPIContainer gameDataAPI;
    public AutoBalancingData autoBalancingData;
    [Tooltip("Needs to have an IAmbientEventProvider component")]
    public GameObject ambientEventProvider;

    [Header("Colors or materials")]
    public TileHighlight tileHighlight;
    public Material controllerLeftMaterial;
    public Material controllerRightMaterial;
    public Material controllerTransparentMaterial;
    public Material pieceGhostMaterial;
    public Material outlineMaterialEnemy;
    public Material outlineMaterialInteractable;
    public Material[] playerIndicatorMaterials;
    public Sprite cardIconDice;
    public Sprite cardIconReplenishable;

    public Material cardArtArrayMaterial;
    public GameObject cardArtQuad;
    public GameObject cardArtSpriteRenderer;
    public Sprite fallbackCardIcon;

    public ColorConfig colorConfigs;
    public EffectConfig effectConfigs;

    [Header("UI")]
    public ModdingMenuReferences moddingMenuPrefab;
    public GameObject behindBackLobbyGUI;
    public GameObject roomCodeSigns;
    public GameObject cameraFader;
    public GameObject cameraMessageText;
    public GameObject pieceMessageText;
    public GameObject winScreen;
    public GameObject TutorialTextBox;
    public AbovePieceInfo abovePieceInfo;
    public GameObject damageNumber;
    public GameObject DebugDisplayTile;
    public GameObject QuickActionMenu;
    public GameObject InputConsoleMenu;
    public GameObject outOfBoundsNotification;
    public NotificationPromptController notificationPromptPrefab;

    [Header("Others")]
    public MotherbrainSoundConfig soundConfig;
    public LaserPointerConfig laserPointerConfig;
    public UserSettingsTemplate defaultUserSettings;
    public LocalizedLanguageNameMappings localizedLanguageNameMappings;
    public CosmeticsArtConfig cosmeticsArtConfigRegistry;
    public CardArtMappings cardArtMappings;
    public GameObject endChestKey;
    public GameObject[] playerIndicatorBases;
    public GameObject playerIndicatorBeam;
    public GameObject enemyTurnIndicatorBeam;
    public GameObject highlightArrow;
    public GameObject mousePointerForDesktopMode;
    public GameObject cardPrefab;
    public LobbyBounds lobbyBounds;
    public HapticRegistry nonVRHapticRegistry;
    public HapticRegistry VRHapticRegistry;

    [Header("Profanity Filtering")]
    public BWFManager bwfManager;
}
