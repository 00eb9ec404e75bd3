/*
 * Builds a hero picker that follows the local player's left hand. Init maps each hero id to its
 * skin-swap figure and a class name. It uses that name to fetch the hero's buttons and disabled
 * overlay under Pivot, then either wires the select button to the supplied callback or marks the
 * hero disabled. Show creates a ViewHelper and places the view at a configured offset from the
 * hand, and Tick keeps it there while isActive holds. DestroyPiecePicker can be reached on level
 * unload, from OnDestroy or by callers, but does its work once and removes both the view and the
 * spawn arrow.
 */
using System;
using System.Collections.Generic;
using Boardgame;
using Boardgame.LevelLoading;
using Boardgame.PlayerData;
using DataKeys;
using Fidelity.UnityMisc;
using Prototyping;
using TMPro;
using UnityEngine;

public class CharacterSelectView : MonoBehaviour
{
    /// <summary>
    /// Pairs a hero's figure with the class name that SetupCharacter splices into child paths such
    /// as "Pivot/Canvas/Info" + name + "/ButtonSelect".
    /// </summary>
    private class CharacterSetupData
    {
        public HeroSkinSwap	skinSwap;
        public string className;

        public CharacterSetupData(HeroSkinSwap skinSwap, string className)
        {
            this.skinSwap = skinSwap;
            this.className = className;
        }
    }

    /// <summary>
    /// Objects fetched for one hero. model is set only after SetupCharacter has swapped the skin.
    /// </summary>
    private struct ClickableCharacter
    {
        public ClickableButton select;
        public ClickableButton focus;
        public ClickableButton close;
        public TextMeshProUGUI levelText;
        public GameObject disabled;
        public GameObject model;
    }

    [SerializeField]
    private HeroSkinSwap guardianPiece;

    [SerializeField]
    private HeroSkinSwap sorcererPiece;

    [SerializeField]
    private HeroSkinSwap assassinPiece;
    
    [SerializeField]
    private HeroSkinSwap hunterPiece;
    
    [SerializeField]
    private HeroSkinSwap bardPiece;

    [SerializeField] private HeroSkinSwap warlockPiece;
    
    [SerializeField] private HeroSkinSwap barbarianPiece;
    
    [SerializeField]
    private GameObject selectHeroTextContainer;
    
    /// <summary>
    /// Assigned to every renderer under a disabled hero's figure.
    /// </summary>
    [SerializeField]
    private Material ghostMaterial;
    
    /// <summary>
    /// Only one of the two hand-menu buttons is visible at a time: this one from Init, the bannered
    /// one after ShowSelectionOrderText. Both invoke the same onShowHandMenuClicked.
    /// </summary>
    [SerializeField]
    private ClickableButton showHandMenuButtonNoBanner;
    
    [SerializeField]
    private ClickableButton showHandMenuButtonWithBanner;

    [SerializeField]
    private CharacterSelectViewConfig characterSelectViewConfig;

    private CharacterSelectView.ClickableCharacter[]	    clickableCharacters;
    private Dictionary<BoardPieceId, CharacterSetupData>    characterSetups;
    private ViewHelper viewHelper;
    private GameObject                                      spawnArrow;
    /// <summary>
    /// Stops DestroyPiecePicker from running twice, since its Destroy(gameObject) leads back into
    /// it through OnDestroy.
    /// </summary>
    private bool                                            isDestroyed = false;
    /// <summary>
    /// Set only by Show; Tick moves the view only while this is true.
    /// </summary>
    private bool                                            isActive;
    /// <summary>
    /// Built on first use by CheckKeyboardInput.
    /// </summary>
    private Dictionary<KeyCode, BoardPieceId>               debugMapping;
    /// <summary>
    /// May be null, which IsDisabled treats as an empty list.
    /// </summary>
    private BoardPieceId[]                                  disabledCharacters;
    /// <summary>
    /// In PVP these are the only heroes left selectable.
    /// </summary>
    private BoardPieceId[]                                  demoEnabledCharacters;

    /// <summary>
    /// Receives the hero id from select buttons and from debug keys.
    /// </summary>
    private Action<BoardPieceId> 				            onClickCharacterSelect;

    /// <summary>
    /// Fills characterSetups, which SetupCharacter and the select callbacks depend on, so it has to
    /// run before anything else that touches the heroes.
    /// </summary>
    public void Init(GameObject spawnArrow, PlayerDataController playerDataController, Action<BoardPieceId> onClickCharacterSelect, Action onShowHandMenuClicked, BoardPieceId[] disabledCharacters, BoardPieceId[] demoEnabledCharacters)
    {
        this.spawnArrow                 = spawnArrow; 
        this.disabledCharacters         = disabledCharacters;
        this.demoEnabledCharacters      = demoEnabledCharacters;
        this.onClickCharacterSelect     = onClickCharacterSelect;
        showHandMenuButtonNoBanner.clickCallback += onShowHandMenuClicked;
        showHandMenuButtonWithBanner.clickCallback += onShowHandMenuClicked;

        // Start with the no-banner button; ShowSelectionOrderText swaps the two.
        showHandMenuButtonWithBanner.gameObject.SetActive(false);
        
        this.characterSetups = new Dictionary<BoardPieceId, CharacterSetupData>
        {
            { BoardPieceId.HeroGuardian,    new CharacterSetupData(this.guardianPiece,       "Guardian") },
            { BoardPieceId.HeroSorcerer,    new CharacterSetupData(this.sorcererPiece,       "Sorcerer") },
            { BoardPieceId.HeroRogue,       new CharacterSetupData(this.assassinPiece,       "Assassin") },
            { BoardPieceId.HeroHunter,      new CharacterSetupData(this.hunterPiece,         "Hunter") },
            { BoardPieceId.HeroBard,        new CharacterSetupData(this.bardPiece,           "Bard") },
            { BoardPieceId.HeroWarlock,     new CharacterSetupData(this.warlockPiece,        "Warlock") },
            { BoardPieceId.HeroBarbarian,   new CharacterSetupData(this.barbarianPiece,        "Barbarian") }
        };

        List<BoardPieceId> availablePieces = MotherbrainGlobalVars.GetAllHeroBoardPieceIds();
        // Walks backwards so RemoveAt(i) does not shift entries that have not been checked yet;
        // ids with no characterSetups entry are dropped with a warning.
        for (int i = availablePieces.Count - 1; i >= 0; i--)
        {
            if (!characterSetups.ContainsKey(availablePieces[i]))
            {
                Debug.LogWarning($"BoardPiece {availablePieces[i]} is missing in characterSetups and will not be clickable.");
                availablePieces.RemoveAt(i);
            }
        }

        // Sized after filtering, so index i lines up with availablePieces[i].
        this.clickableCharacters = new ClickableCharacter[availablePieces.Count];

        for (int i = 0; i < availablePieces.Count; i++)
        {
            // Declared inside the loop so each select lambda captures its own hero rather than the
            // last one.
            var pieceId = availablePieces[i];
            clickableCharacters[i] = SetupCharacter(pieceId, playerDataController.GetPlayerCosmetics());
            // A hero is disabled if it is in disabledCharacters or, in PVP, missing from
            // demoEnabledCharacters. For example, in PVP with demoEnabledCharacters =
            // [HeroGuardian], every other hero gets the overlay, a hidden and disabled select
            // button, and ghostMaterial.
            if (this.IsDisabled(pieceId, disabledCharacters) || IsHeroDisabled(pieceId))
            {
                clickableCharacters[i].disabled.SetActive(true);
                clickableCharacters[i].select.ButtonDisabled = true;
                clickableCharacters[i].select.gameObject.SetActive(false);
                // Uses model, which stays null if SetupCharacter returned early, so such a hero
                // is left unghosted.
                if (clickableCharacters[i].model != null)
                {
                    foreach (var renderer in clickableCharacters[i].model.GetComponentsInChildren<Renderer>())
                    {
                        renderer.material = ghostMaterial;
                    }
                }
                
                // Particle objects are turned off only in PVP, and only when a model exists.
                if (GameHub.GetGameMode == GameHub.GameMode.PVP && clickableCharacters[i].model != null)
                {
                    DisableParticlesOnDisabledCharacter(clickableCharacters[i]);
                }
            }
            else
            {
                clickableCharacters[i].select.clickCallback = () =>
                {
                    this.onClickCharacterSelect(pieceId);
                };
            }
        }
        // Lets a level unload tear the picker down; DestroyPiecePicker removes this handler again.
        LevelManager.OnUnloadLevel += this.OnUnloadLevel;
    }

    /// <summary>
    /// Shows the container and its child at index order + 1, clamped to the last child. With 3
    /// children, order 0 shows child 1 and order 5 shows child 2. Children switched on earlier stay
    /// on.
    /// </summary>
    public void ShowSelectionOrderText(int order)
    {
        selectHeroTextContainer.SetActive(true);
        selectHeroTextContainer.transform.GetChild(Mathf.Clamp(order + 1, 0, selectHeroTextContainer.transform.childCount - 1)).gameObject.SetActive(true);
        showHandMenuButtonNoBanner.gameObject.SetActive(false);
        showHandMenuButtonWithBanner.gameObject.SetActive(true);
    }

    /// <summary>
    /// Builds child paths from the class name to fetch the select, close and focus buttons and the
    /// disabled overlay, which it hides. It then applies the player's hero cosmetic and baseplate
    /// to the skin-swap figure and starts its picker animation. If the cosmetic or the HeroSkinSwap
    /// is null, it logs a warning and returns the buttons without a model.
    /// </summary>
    private ClickableCharacter SetupCharacter(BoardPieceId boardPieceId, PlayerCosmetics playerCosmetics)
    {
        ClickableCharacter clickableCharacter = new ClickableCharacter();
        string className = this.characterSetups[boardPieceId].className;
        clickableCharacter.select = Find.ChildByName(this, "Pivot/Canvas/Info" + className + "/ButtonSelect").GetComponent<ClickableButton>();
        clickableCharacter.close = Find.ChildByName(this, "Pivot/Canvas/Info" + className + "/ButtonClose").GetComponent<ClickableButton>();
        clickableCharacter.focus = Find.ChildByName(this, "Pivot/" + className).GetComponent<ClickableButton>();
        clickableCharacter.disabled = Find.ChildByName(this, "Pivot/Canvas/Disabled" + className);
        clickableCharacter.disabled.SetActive(false);

        if(!this.characterSetups.TryGetValue(boardPieceId, out CharacterSetupData characterSetup))
        {
            Prototyping.RG.LogWarn($"Failed to find HeroSkinSwap for piece {boardPieceId}");
            return clickableCharacter;
        }
        
        var heroCosmeticsGo = CosmeticHandler.GetCosmeticsForPiece(playerCosmetics, boardPieceId);
        if (heroCosmeticsGo == null)
        {
            Prototyping.RG.LogWarn($"Failed to switch heroSkin for piece {boardPieceId} since piece cosmetic was null");
            return clickableCharacter;
        }
        
        if (characterSetup.skinSwap == null)
        {
            Prototyping.RG.LogWarn($"Failed to switch heroSkin for piece {boardPieceId} since HeroSkinSwap was null");
            return clickableCharacter;
        }

        characterSetup.skinSwap.SwapHeroSkin(heroCosmeticsGo);
        clickableCharacter.model = characterSetup.skinSwap.heroFigure;

        GameObject basePlateCosmetic = CosmeticHandler.GetBasePlateCosmetic(playerCosmetics.baseplateCosmetic);
        characterSetup.skinSwap.SwapBaseplate(basePlateCosmetic);
        characterSetup.skinSwap.SetPickerAnimation(true);
        
        return clickableCharacter;
    }

    /// <summary>
    /// Linear search; a null list means no hero is disabled.
    /// </summary>
    private bool IsDisabled(BoardPieceId piece, BoardPieceId[] disabledList)
    {
        if (disabledList == null) return false;

        for (int i = 0; i < disabledList.Length; i++)
        {
            if (piece == disabledList[i]) return true;
        }

        return false;
    }

    private void OnUnloadLevel()
    {
        this.DestroyPiecePicker();
    }

    /// <summary>
    /// Runs at most once: it marks the view destroyed, drops the unload handler and destroys the
    /// spawn arrow and this object.
    /// </summary>
    public void DestroyPiecePicker()
    {
        if (this.isDestroyed)
        {
            return;
        }

        this.isDestroyed = true;
        
        // Removes the static event's reference to this view so a later unload does not call into
        // it.
        LevelManager.OnUnloadLevel -= this.OnUnloadLevel;

        Destroy(this.spawnArrow);
        Destroy(this.gameObject);
    }

    /// <summary>
    /// On first call, maps number keys 1 to 7 to the seven heroes, leaving out those in
    /// disabledCharacters. Each call then selects the hero of the first mapped key released this
    /// frame and stops there. Only disabledCharacters is consulted here, not the PVP rule in
    /// IsHeroDisabled.
    /// </summary>
    private void CheckKeyboardInput()
    {
        if (this.debugMapping == null)
        {
            this.debugMapping = new Dictionary<KeyCode, BoardPieceId>();
            if (!this.IsDisabled(BoardPieceId.HeroGuardian, this.disabledCharacters)) this.debugMapping.Add(KeyCode.Alpha1, BoardPieceId.HeroGuardian);
            if (!this.IsDisabled(BoardPieceId.HeroSorcerer, this.disabledCharacters)) this.debugMapping.Add(KeyCode.Alpha2, BoardPieceId.HeroSorcerer);
            if (!this.IsDisabled(BoardPieceId.HeroRogue, this.disabledCharacters)) this.debugMapping.Add(KeyCode.Alpha3, BoardPieceId.HeroRogue);
            if (!this.IsDisabled(BoardPieceId.HeroHunter, this.disabledCharacters)) this.debugMapping.Add(KeyCode.Alpha4, BoardPieceId.HeroHunter);
            if (!this.IsDisabled(BoardPieceId.HeroBard, this.disabledCharacters)) this.debugMapping.Add(KeyCode.Alpha5, BoardPieceId.HeroBard);
            if (!this.IsDisabled(BoardPieceId.HeroWarlock, this.disabledCharacters)) this.debugMapping.Add(KeyCode.Alpha6, BoardPieceId.HeroWarlock);
            if (!this.IsDisabled(BoardPieceId.HeroBarbarian, this.disabledCharacters)) this.debugMapping.Add(KeyCode.Alpha7, BoardPieceId.HeroBarbarian);
        }

        foreach (var inputPiece in this.debugMapping)
        {
            if (Input.GetKeyUp(inputPiece.Key))
            {
                this.onClickCharacterSelect(inputPiece.Value);
                break;
            }
        }
    }

    /// <summary>
    /// viewHelper and isActive are both set in Show, so until Show finds the hand active this does
    /// nothing.
    /// </summary>
    public void Tick()
    {
        if (this.isActive)
        {
            this.viewHelper.UpdateTransformWhileActive();
        }
    }

    private void OnDestroy()
    {
        this.DestroyPiecePicker();
    }

    /// <summary>
    /// In PVP a hero is enabled only if it is listed in demoEnabledCharacters; in every other mode
    /// this returns false.
    /// </summary>
    private bool IsHeroDisabled(BoardPieceId character)
    {
        switch (GameHub.GetGameMode)
        {
            case GameHub.GameMode.PVP:
            {
                for (int i = 0, length = this.demoEnabledCharacters.Length; i < length; i++)
                {
                    if (character == this.demoEnabledCharacters[i])
                    {
                        return false;
                    }
                }
                
                return true;
            }
                
            default:
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Deactivates each object carrying a particle system under the model; the caller has already
    /// checked that model is not null.
    /// </summary>
    private void DisableParticlesOnDisabledCharacter(ClickableCharacter clickableCharacter)
    {
        var particleSystems = clickableCharacter.model.transform.GetComponentsInChildren<ParticleSystem>();
        foreach (var ps in particleSystems)
        {
            ps.gameObject.SetActive(false);
        }
    }

    #region ViewHelper

        /// <summary>
        /// Creates viewHelper on the first call and looks up the local player's left hand. If the
        /// hand is inactive in the hierarchy, the view is hidden and Tick stops moving it.
        /// Otherwise the view is shown and placed at the configured position offset and Euler
        /// rotation offset from the hand.
        /// </summary>
        public void Show()
        {
            this.viewHelper ??= new ViewHelper(this.transform);
            Transform transformToFollow = AvatarController.Instance.GetLeftHand(PlayerHub.MyPlayerSlot);
            if (transformToFollow.gameObject.activeInHierarchy)
            {
                this.gameObject.SetActive(true);
                this.isActive = true;
                this.viewHelper.UpdateTransformOnShow(transformToFollow, this.characterSelectViewConfig.positionOffsetLeftHand, Quaternion.Euler(this.characterSelectViewConfig.rotationOffsetLeftHand), 1.0f);
            }
            else
            {
                this.gameObject.SetActive(false);
                this.isActive = false;
            }
        }

    #endregion


}
