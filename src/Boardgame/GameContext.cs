/*
 * Groups references to game-wide controllers, registries, scene objects and settings into one
 * object of public fields. It has no constructor logic and no checks, so any holder can read or
 * overwrite any entry. Reference fields stay null until something assigns them, so code reading a
 * field relies on it having been set first. Only three members have behaviour: boardModel, which
 * forwards to the current room session; ShowBasementBackground, which toggles the basement object;
 * and SetCrossplayState, which forwards to the connection string provider when one is present.
 */
using Boardgame.AIDirector;
using Boardgame.AmbientEvents;
using Boardgame.Board;
using Boardgame.BoardEntities;
using Boardgame.Cards;
using Boardgame.Data;
using Boardgame.LevelLoading;
using Boardgame.Modding;
using Boardgame.Networking;
using Boardgame.NonVR;
using Boardgame.PlayerData;
using Boardgame.PrefabRegistries;
using Boardgame.Rendering;
using Boardgame.Ui;
using Boardgame.UserAdjustableSettings;
using Boardgame.SerializableEvents;
using Boardgame.Haptic;
using Boardgame.Achievements;
using Boardgame.CloudData;
using Boardgame.Social;
using JetBrains.Annotations;
using Photon.Pun;
using UnityEngine;
using VersionValidation;

namespace Boardgame
{
    /// <summary>
    /// A JetBrains annotation that tells code analysis the type is used even though no direct
    /// reference is found. It has no effect at runtime.
    /// </summary>
    [UsedImplicitly]
    public class GameContext
    {
        public DemoVersionConfiguration demoVersionConfig;
        public VoiceSettings voiceSettings;
        /// <summary>
        /// Marked the same way so analysis does not report this field as never read.
        /// </summary>
        [UsedImplicitly]
        public PhotonView photonView;
        public AIDirector2 aiDirector2;
        public PieceAndTurnController pieceAndTurnController;
        public SerializableEventQueue serializableEventQueue;
        public PieceSpawner pieceSpawner;
        public AvatarController avatarController;
        public CameraMoveAndScaleControl cameraMoveAndScaleControl;
        public LevelManager levelManager;
        public GameUI gameUi;
        public UnityEngine.GameObject poiSymbol;
        public UnityEngine.GameObject poiSymbolNPC;
        public UnityEngine.GameObject interactButton;
        public Player player;
        public ICardHandController cardHandController;
        public HandMenuController handMenuController;
        public HandInterfaceManager handInterfaceManager;
        public CameraTransitions cameraTransitions;
        public GameObjectPool gameObjectPool;
        public PrefabRegistry prefabRegistry;
        public CommonRegistry commonRegistry;
        public DiceRegistry diceRegistry;
        public GameStateMachine gameStateMachine;
        public PostGameControllerBase postGameController;
        public PlayerDataController playerDataController;
        public CloudDataController cloudDataController;
        public LevelSequenceConfiguration levelSequenceConfiguration;
        public UnityEngine.GameObject basement;
        public UnityEngine.GameObject tableLegs;
        public BoundsCollision tableCollision;
        /// <summary>
        /// Vector3 and Quaternion are value types, so these two fields keep the values exactly as
        /// assigned and do not follow later changes to the basement transform.
        /// </summary>
        public Vector3 originalBasementPosition;
        public Quaternion originalBasementRotation;
        public LineDrawingModule lineDrawingModule;
        public GameDataAPI gameDataAPI;
        public CardShopController cardShopController;
        public PVPShopController pvpShopController;
        public PVPPostGameController pvpPostGameController;
        public PVPGameConfiguration pvpGameConfiguration;
        public DreadModel dreadModel;
        public TileHighlightController tileHighlightController;
        public StatusEffectMaterialRegistry statusEffectMaterialRegistry;
        public OverkillController overkillController;
        public NPCController npcController;
        public MerchantTradeController merchantTradeController;
        public SellswordController sellswordController;
        public BeggarController beggarController;
        public VillagerController villagerController;
        public LoreDispenserController loreDispenserController;
        public INetworkController networkController;
        /// <summary>
        /// A plain bool that defaults to false. Nothing in this class reads or sets it.
        /// </summary>
        public bool basementDisabledFromSettings;

        /// <summary>
        /// pvpTimerController and turnTimerController share a type but are separate fields. Nothing
        /// here requires them to hold the same or different instances.
        /// </summary>
        public PVPTimerController pvpTimerController;
        public PVPTimerController turnTimerController;
        public AchievementController achievementController;
        public IStateConsistencyChecker stateConsistencyChecker;
        public IHapticModule hapticModule;
        public BaseCancelMoveController cancelMoveController;
        public BaseARController arController;
        public BaseHandTrackingController handTrackingController;
        public ARAbstractionManagerData arAbstractionManagerData;

        public ILevelRegistry levelRegistry;
        public CameraFadeController cameraFadeController;
        public ICardCategoryProvider cardCategoryProvider;
        public DemeoCloudConfigurationController cloudConfiguration;
        public ConfigOverrideController configOverrideController;
        public ConnectionStringProvider connectionStringProvider;
        public DiceRollingController diceRollingController;
        public ReconnectController reconnectController;
        public ICharacterSelectController characterSelectController;
        public ShaderWarmup shaderWarmup;
        public ProgressionDataController progressionDataController;
        public UserSettingsController userSettingsController;
        public AmbientEventController ambientEventController;
        public OutOfBoundsController outOfBoundsController;
        public InputControllersDetection controllersDetection;
        public ModdingController moddingController;
        public IVersionValidator versionValidator;
        public PlayWithFriendsController playWithFriendsController;
        public UserBlockingController userBlocking;
        public UserReportingController userReporting;
        public UserRestrictionsController userRestrictions;
        public SaveGameManagerHolder saveGameManagerHolder;
        /// <summary>
        /// Typed by interface, so any implementation of the end-turn view can be assigned.
        /// </summary>
        public Ui.IEndTurnView endTurnView;
        public NonVrGameContext nonVr;

        /// <summary>
        /// Looked up on every access with no caching, so it always reflects the current room
        /// session. It throws a NullReferenceException if gameStateMachine or its RoomSession is
        /// null.
        /// </summary>
        public BoardModel boardModel { get { return gameStateMachine.RoomSession.BoardModel; } }

        public void ShowBasementBackground(bool show)
        {
            // Requires basement to be assigned. Deactivating it also hides all of its children in
            // the hierarchy.
            basement.SetActive(show);
        }

        public void SetCrossplayState(bool isEnabled)
        {
            // The null-conditional call does nothing when no provider has been assigned, so the
            // crossplay state is silently not applied.
            connectionStringProvider?.SetCrossplayState(isEnabled);
        }
    }
}
