/*
 * Drives a non-VR hero selection screen: a horizontal strip of 3D hero buttons, a large preview of
 * the chosen hero, a fading description panel, select and back buttons, and a party view of other
 * players. Init must run before any selection logic works; it fills the map of preview models,
 * applies the player's cosmetics and sets the default hero. OnEnable and OnDisable subscribe and
 * unsubscribe button events. Every press goes through OnPressed, which swaps the preview model,
 * fades the description and scrolls the strip. Gamepad navigation moves a highlight index with
 * wraparound and skips heroes that are locked in PVP.
 */
using Boardgame.PlayerData;
using Fidelity;
using Fidelity.Localization;
using Prototyping;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace Boardgame.NonVR.Ui
{
    public class NonVrCharacterSelectView : MonoBehaviour
    {
        public NonVrPlayerPartyView playerPartyView;

        /// <summary>
        /// Raised from OnPressed each time a different hero becomes the previewed one.
        /// </summary>
        public event Action refreshPartyView; // done when player preivew event happens;


        [SerializeField]
        private NonVrButton selectButton;

        [SerializeField]
        private NonVrButton backButton;

        [SerializeField]
        private LocalizedText actionPrompt;

        [SerializeField]
        private ScrollRect heroSelectScrollRect;

        [SerializeField]
        private CanvasGroup heroDescriptionCanvas;
        [SerializeField]
        private TMPro.TMP_Text heroTitle;
        [SerializeField]
        private TMPro.TMP_Text heroSubTitle;
        [SerializeField]
        private TMPro.TMP_Text heroDescription;

        /// <summary>
        /// Easing curve used by the description panel fade in UpdateHeroDescription.
        /// </summary>
        [SerializeField] LeanTweenType hideInfoAnimType;
        [SerializeField] float hideInfoAnimTime = .3f;
        [SerializeField] float showInfoAnimDelay = .5f;
        [SerializeField] float hideInfoAnimDelay = .5f;

        [Header("Main/selected hero preview models")]
        [SerializeField] string mainHeroRenderLayer = "Ignore Raycast";
        [SerializeField] string selectableHeroRenderLayer = "TransparentFX";
        [SerializeField] GameObject mainSelectedHeroesHolder;
        [SerializeField] Transform selectedHeroSetupParent;
        [SerializeField] ParticleSystem vanishVFX;


        /// <summary>
        /// Public field that nothing in this class reads.
        /// </summary>
        public DefaultSelection defaultSelector;

        /// <summary>
        /// Duration of the 0-to-1 scale-up tween that runs when a hero is pressed.
        /// </summary>
        public float hideCharacterTime = 0.3f;

        /// <summary>
        /// Stays false until Init completes; InitializeView, OnPressed and
        /// ForceUpdateAllHighlightStates do nothing while it is false.
        /// </summary>
        private bool initialized = false;
        private bool isPlayingSelectedHeroAnim = false;

        public DataKeys.BoardPieceId CurrentlySelectedHeroId { get => currentHeroId; }

        private DataKeys.BoardPieceId currentHeroId;
        /// <summary>
        /// The hero whose preview model is currently shown. OnPressed ignores a press for this same
        /// hero. OnDisable resets it to None, so the same hero plays its animation again after the
        /// view is re-enabled.
        /// </summary>
        private DataKeys.BoardPieceId previewedPieceId;

        /// <summary>
        /// Index into selectCharacterButtons for the gamepad highlight. It can differ from the
        /// selected hero's index only while controller mode is on.
        /// </summary>
        private int currentHighlightIndex;
        private SelectCharacterButton3DModel[] selectCharacterButtons;

        /// <summary>
        /// Init replaces this with the last button's hero, unless the screen is returning from the
        /// kick-player dialog.
        /// </summary>
        private DataKeys.BoardPieceId defaultHero = DataKeys.BoardPieceId.HeroBarbarian;

        /// <summary>
        /// LeanTween ids for the running description fade and hero scale tweens, or -1 when none is
        /// running, so a new tween can cancel the old one.
        /// </summary>
        private int descriptionAnimId = -1;
        private int heroScaleAnimation = -1;
        /// <summary>
        /// Heroes allowed in PVP mode. It stays empty until Init; while it is empty, IsHeroDisabled
        /// treats every hero as locked in PVP.
        /// </summary>
        private DataKeys.BoardPieceId[] demoEnabledCharacters = new DataKeys.BoardPieceId[0];

        private PieceAndTurnController pieceAndTurnController;

        private Action onClickBack;
        private Action<DataKeys.BoardPieceId> onSelectHero;

        private DataKeys.PlayerCosmetics currentPlayerCosmetics;

        private void Awake()
        {
            previewedPieceId = DataKeys.BoardPieceId.None;
            // Detaches the preview setup from this view's hierarchy and resets its scale. Because
            // it is no longer a child, OnEnable and OnDisable switch it on and off explicitly.
            selectedHeroSetupParent.SetParent(null);
            selectedHeroSetupParent.localScale = Vector3.one;
            // Button order follows the child order in the hierarchy. Index-based logic depends on
            // this order: default hero, wraparound navigation and scroll reset.
            selectCharacterButtons = GetComponentsInChildren<SelectCharacterButton3DModel>();
        }

        public void Init(PlayerDataController playerDataController, GameContext gameContext, Action onClickBack, Action<DataKeys.BoardPieceId> onSelectHero)
        {
            demoEnabledCharacters = gameContext.pvpGameConfiguration.GetAllowedHeroes();
            this.pieceAndTurnController = gameContext.pieceAndTurnController;
            this.onClickBack = onClickBack;
            this.onSelectHero = onSelectHero;
            playerPartyView.Initialize(gameContext);

            // Searches inactive objects as well, so hidden preview models are still found. Each
            // model is stored by its heroType. Keys not in the initial map are added by the
            // indexer.
            PreviewHeroType[] previewHeroTypes = mainSelectedHeroesHolder.GetComponentsInChildren<PreviewHeroType>(true);
            for (int i = 0, count = previewHeroTypes.Length; i < count; ++i)
            {
                var previewHeroType = previewHeroTypes[i];
                HeroSkinSwap swapper = previewHeroType.GetComponent<HeroSkinSwap>();
                mainHeroSkinSwappers[previewHeroType.heroType] = swapper;
            }
            currentPlayerCosmetics = playerDataController.GetPlayerCosmetics();

            // Applies cosmetics to the large preview model of every hero. It then hides all of
            // them, so that only OnPressed shows one.
            foreach (var item in MotherbrainGlobalVars.GetAllHeroBoardPieceIds())
            {
                SetupMainCharacter(item);
            }
            DisableAllMainHeroModels();

            // Returning from the kick-player dialog keeps the earlier hero and highlight instead
            // of resetting to the last button.
            bool isComingBackFromKickingPlayer = GlobalCanvasSystem.PreviousState == NonVrCanvasState.KickPlayerDialog;

            if (!isComingBackFromKickingPlayer)
            {
                defaultHero = selectCharacterButtons[selectCharacterButtons.Length - 1].buttonId;
                currentHeroId = defaultHero;
                currentHighlightIndex = this.GetIndexForHero(defaultHero);
            }
            initialized = true;
            InitializeView(true);
        }

        /// <summary>
        /// Pre-seeded with null values so SetupMainCharacter can tell a hero missing from the map
        /// (a warning) apart from a hero whose model was not found (an error).
        /// </summary>
        private Dictionary<DataKeys.BoardPieceId, HeroSkinSwap> mainHeroSkinSwappers = new Dictionary<DataKeys.BoardPieceId, HeroSkinSwap>
        {
            {DataKeys.BoardPieceId.HeroGuardian, null},
            {DataKeys.BoardPieceId.HeroSorcerer, null},
            {DataKeys.BoardPieceId.HeroHunter, null},
            {DataKeys.BoardPieceId.HeroRogue, null},
            {DataKeys.BoardPieceId.HeroBard, null},
            {DataKeys.BoardPieceId.HeroWarlock, null},
            {DataKeys.BoardPieceId.HeroBarbarian, null}
        };

        private void SetupMainCharacter(DataKeys.BoardPieceId heroId)
        {
            if (!mainHeroSkinSwappers.ContainsKey(heroId))
            {
                RG.LogWarn($"Hero {heroId} has not been added as a key in NonVrCharacterSelectView.mainHeroSkinSwappers");
                return;
            }

            if (mainHeroSkinSwappers[heroId] == null)
            {
                RG.LogError($"Hero {heroId} has no skin swapper assigned");
                return;
            }

            // GetComponentInParent checks the object itself first, so this normally returns the
            // stored swapper. The true argument lets it match inactive objects.
            var swapper = mainHeroSkinSwappers[heroId].GetComponentInParent<HeroSkinSwap>(true);
            UpdateHeroSkin(heroId, swapper, mainHeroRenderLayer);
        }

        private void SetupSelectableCharacter(DataKeys.BoardPieceId heroId, HeroSkinSwap skinSwapper)
        {
            UpdateHeroSkin(heroId, skinSwapper, selectableHeroRenderLayer);
        }

        /// <summary>
        /// Does nothing until Init has set initialized, so a first OnEnable that runs before Init
        /// does not reset anything.
        /// </summary>
        private void InitializeView(bool resetConfirmedStates = true)
        {
            if (!initialized) return;

            ResetHeroesSelectionView(resetConfirmedStates);
        }

        /// <summary>
        /// Resets every button so that only the default hero is on, and applies the PVP lock. It
        /// then presses the default hero and fades in its description. It can also clear all
        /// players' confirmed marks, and it scrolls to the end of the strip. currentHeroId is set
        /// before PressInitialHero because that method presses whatever currentHeroId holds.
        /// </summary>
        public void ResetHeroesSelectionView(bool resetConfirmedStates)
        {
            for (int i = 0, count = selectCharacterButtons.Length; i < count; ++i)
            {
                var character = selectCharacterButtons[i];
                bool isDefaultButton = character.buttonId == defaultHero;
                bool disabled = IsHeroDisabled(character.buttonId);

                if (isDefaultButton)
                {
                    selectCharacterButtons[i].isOn = true;
                    selectCharacterButtons[i].InitializeAsDefault();
                }
                else
                {
                    selectCharacterButtons[i].isOn = false;
                    selectCharacterButtons[i].EnableHover(false);
                }

                character.Locked = disabled;
            }
            currentHeroId = defaultHero;

            PressInitialHero();
            UpdateHeroDescriptionAnimation(currentHeroId);

            if (resetConfirmedStates)
                SetAllPlayersAsUnconfirmed();

            ResetHeroScroll();


            // A delta of 0 skips the wrap loop and re-selects the current highlight. This hides
            // the select button and refreshes the glow and outlines for gamepad users.
            if (NonVrInput.IsGamepad)
            {
                ChangeHeroSelectionByDelta(0);
            }

        }

        public void SetHeroSelectOptionClickedCallback(Action onHeroSelectOptionClicked)
        {
            for (int i = 0, count = selectCharacterButtons.Length; i < count; ++i)
            {
                selectCharacterButtons[i].clickCallback = onHeroSelectOptionClicked;
            }
        }

        /// <summary>
        /// Only moves the stored selection and highlight back to the default hero. It changes no
        /// visuals and presses nothing.
        /// </summary>
        public void ApplyDefaultHeroSelection()
        {
            currentHeroId = defaultHero;
            this.currentHighlightIndex = this.GetIndexForHero(currentHeroId);
        }

        /// <summary>
        /// Presses only the button at heroIndex. An index outside the array matches no button and
        /// does nothing.
        /// </summary>
        private void SelectHero(int heroIndex)
        {
            for (int i = 0, count = selectCharacterButtons.Length; i < count; ++i)
            {
                var character = selectCharacterButtons[i];

                if (i == heroIndex)
                {
                    this.OnPressed(character.buttonId);
                    this.ForceUpdateAllHighlightStates();
                }
            }
        }

        private void UpdateGlowOnHeroesWithGamepad()
        {
            for (int i = 0, count = selectCharacterButtons.Length; i < count; ++i)
            {
                var char3dModel = selectCharacterButtons[i];
                bool highlighted = i == this.currentHighlightIndex;
                // The highlighted hero gets glow 1.8 and every other hero gets 0.
                char3dModel.UpdateGlow(highlighted ? 1.8f : 0);
            }
        }

        private bool inControllerMode = false;

        /// <summary>
        /// Repeated calls with the same state return early. Turning the mode on stops the buttons
        /// from managing their own hover outline. Turning it off moves the highlight index back to
        /// the selected hero.
        /// </summary>
        public void SetControllerMode(bool state)
        {
            if (inControllerMode == state) return;

            this.inControllerMode = state;
            for (int i = 0, count = selectCharacterButtons.Length; i < count; ++i)
            {
                var char3dModel = selectCharacterButtons[i];
                char3dModel.SetCanManageOwnHighlight(!state);
            }

            if (inControllerMode)
            {
                ForceUpdateAllHighlightStates();
            }
            else
            {
                currentHighlightIndex = this.GetIndexForHero(currentHeroId);
            }
        }

        /// <summary>
        /// Outlines the selected hero, plus the highlighted hero when in controller mode, and
        /// removes outlines from all others. The IsOutlined checks keep an outline that is already
        /// shown from restarting its hover.
        /// </summary>
        private void ForceUpdateAllHighlightStates()
        {
            if (!initialized) return;

            bool useHoverLogic = !inControllerMode;

            int pressedIndex = this.GetIndexForHero(currentHeroId);
            for (int i = 0, count = selectCharacterButtons.Length; i < count; ++i)
            {
                var char3dModel = selectCharacterButtons[i];
                bool showIsSelected = i == pressedIndex;
                bool showIsHovered = !useHoverLogic && i == currentHighlightIndex;
                if (showIsSelected || showIsHovered)
                {
                    if (!char3dModel.IsOutlined)
                    {
                        char3dModel.EnableHover(true);
                        char3dModel.OnHoverStart();
                    }
                }
                else
                {
                    if (char3dModel.IsOutlined)
                    {
                        char3dModel.EnableHover(false);
                        char3dModel.OnHoverEnd();

                    }
                }
            }
        }

        /// <summary>
        /// Moves the highlight by delta with wraparound and repeats the step while it lands on a
        /// locked hero. Example with 7 buttons: index 6 and delta 1 gives (6+1+7)%7 = 0; index 0
        /// and delta -1 gives (0-1+7)%7 = 6. Adding total keeps the sum non-negative for steps down
        /// to -total. The result is pressed and glowed, and the select button is hidden.
        /// </summary>
        public void ChangeHeroSelectionByDelta(int delta)
        {
            int total = selectCharacterButtons.Length;
            int loopBreak = total;
            while (delta != 0)
            {
                currentHighlightIndex = (currentHighlightIndex + delta + total) % loopBreak;

                if (currentHighlightIndex >= total || !IsHeroDisabled(selectCharacterButtons[currentHighlightIndex].buttonId))
                {
                    break;
                }
            }

            ShowSelectButton(false);
            SelectHero(currentHighlightIndex);
            UpdateGlowOnHeroesWithGamepad();

            // Clears the UI event system's selected object so the gamepad cursor is no longer on
            // the select button after the selection moves.
            NonVrUiUtils.ClearCurrentSelectedObject();

        }

        /// <summary>
        /// Second step of gamepad confirmation: shows the select button and gives it focus.
        /// IsHeroSelectedWithGamepad reports this state.
        /// </summary>
        public void AdvanceToSelectButton()
        {
            ShowSelectButton(true);
            NonVrUiUtils.SetCurrentSelectedObject(selectButton.gameObject);
        }

        public void SetWhetherCanConfirmSelect(bool state)
        {
            this.selectButton.CanSubmit = state;
        }

        private void OnEnable()
        {
            // Re-activates the detached preview setup, which OnDisable turned off.
            selectedHeroSetupParent.gameObject.SetActive(true);

            bool isComingBackFromKickingPlayer = GlobalCanvasSystem.PreviousState == NonVrCanvasState.KickPlayerDialog;
            // InitializeView runs before the Pressed handlers are added below, so its own initial
            // press does not also come in through a button event.
            InitializeView(!isComingBackFromKickingPlayer);
            for (int i = 0, count = selectCharacterButtons.Length; i < count; ++i)
            {
                var character = selectCharacterButtons[i];
                character.Pressed += OnPressed;

                // Applies cosmetics and the strip layer to each button's model every time the view
                // is enabled.
                SetupSelectableCharacter(character.buttonId, character.skinSwapper);

                if (character.buttonId == currentHeroId)
                {
                    character.StartSelected();
                }
            }

            selectButton.onClick.AddListener(OnSelectButton);
            backButton.onClick.AddListener(OnBackButton);

            // Starts in controller mode when the current navigation style needs an initially
            // selected element.
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform
                && NonVrInput.Instance.CurrentNavigationStyleRequiresInitializedSelection())
            {
                SetControllerMode(true);
            }

            // Scrolls again at the end of the frame, so the rectangles are measured after the UI
            // layout for this frame is done.
            StartCoroutine(ResetHeroScrollNextFrame());
        }

        private void OnDisable()
        {
            for (int i = 0, count = selectCharacterButtons.Length; i < count; ++i)
            {
                var character = selectCharacterButtons[i];
                character.Pressed -= OnPressed;
            }

            selectButton.onClick.RemoveListener(OnSelectButton);
            backButton.onClick.RemoveListener(OnBackButton);

            previewedPieceId = DataKeys.BoardPieceId.None;

            selectedHeroSetupParent.gameObject.SetActive(false);
        }

        /// <summary>
        /// The strip always resets to the last button, which Init also uses as the default hero.
        /// </summary>
        private void ResetHeroScroll()
        {
            int index = selectCharacterButtons.Length - 1;
            ScrollToShowHeroIndex(index);
        }

        private IEnumerator ResetHeroScrollNextFrame()
        {
            yield return new WaitForEndOfFrame();
            ResetHeroScroll();
            yield return null;
        }

        private void ScrollToShowHeroIndex(int heroIndex)
        {
            // Out-of-range indices are ignored.
            if (heroIndex < 0 || heroIndex >= selectCharacterButtons.Length) return;

            var characterRect = selectCharacterButtons[heroIndex].GetComponent<RectTransform>();
            ScrollToShowTarget(characterRect);
        }

        private void ScrollToShowHeroType(DataKeys.BoardPieceId heroType)
        {
            for (int i = 0, count = selectCharacterButtons.Length; i < count; ++i)
            {
                if (selectCharacterButtons[i].buttonId == heroType)
                {
                    ScrollToShowHeroIndex(i);
                    return;
                }
            }
        }

        private const float autoScrollTargetSizePadding = 0;
        /// <summary>
        /// Scrolls the horizontal strip by the smallest amount that brings the target fully inside
        /// the viewport. All three rectangles are measured in world space from their bottom-left
        /// corner (index 0) and top-right corner (index 2).
        /// </summary>
        private void ScrollToShowTarget(RectTransform targetRect)
        {
            var worldCorners = new Vector3[4];
            heroSelectScrollRect.content.GetWorldCorners(worldCorners);
            float contentMinX = worldCorners[0].x;
            float contentMaxX = worldCorners[2].x;
            float contentLength = contentMaxX - contentMinX;

            heroSelectScrollRect.viewport.GetWorldCorners(worldCorners);
            float viewportMinX = worldCorners[0].x;
            float viewportMaxX = worldCorners[2].x;
            float viewportLength = viewportMaxX - viewportMinX;

            targetRect.GetWorldCorners(worldCorners);
            float targetMinX = worldCorners[0].x - autoScrollTargetSizePadding;
            float targetMaxX = worldCorners[2].x + autoScrollTargetSizePadding;

            bool shouldScrollLeft = targetMinX < viewportMinX;
            bool shouldScrollRight = targetMaxX > viewportMaxX;
            if (shouldScrollLeft || shouldScrollRight)
            {
                float currentHNormalized = heroSelectScrollRect.horizontalNormalizedPosition;
                float worldDistanceInOffset = (shouldScrollLeft ? targetMinX - viewportMinX : (targetMaxX - viewportMaxX));
                // Converts the world overflow into normalized scroll by dividing by the scrollable
                // width. Example: content 2000 wide, viewport 800, target sticking out 120 on the
                // right gives 120/1200 = 0.1 added to the position. The result is then clamped to
                // 0..1.
                float hNormalized = currentHNormalized + (worldDistanceInOffset / (contentLength - viewportLength));

                heroSelectScrollRect.horizontalNormalizedPosition = Mathf.Clamp(hNormalized, 0f, 1f);
            }
        }

        private void OnSelectButton()
        {
            // Locked heroes cannot be confirmed, even if they were stored as the current hero.
            if (IsHeroDisabled(currentHeroId)) return;

            this.onSelectHero?.Invoke(currentHeroId);
        }

        private void OnBackButton()
        {
            this.onClickBack?.Invoke();
        }

        public void SetActionPromptText(string newTextId)
        {
            this.actionPrompt.ShowString(newTextId);
        }

        private void PressInitialHero()
        {
            this.OnPressed(currentHeroId, true);
        }

        private void OnPressed(DataKeys.BoardPieceId pieceId)
        {
            this.OnPressed(pieceId, false);
        }

        /// <summary>
        /// Core press handler. It swaps the large preview to pieceId, updates the selection,
        /// highlight and description, and notifies the party view. It restarts the vanish effect
        /// and scales the new model in after 0.2 seconds, then plays the voice and attack
        /// animation. Presses before Init, presses on locked heroes and presses on the hero already
        /// shown are ignored.
        /// </summary>
        private void OnPressed(DataKeys.BoardPieceId pieceId, bool isInitialize)
        {
            if (!initialized || IsHeroDisabled(pieceId)) return;

            if (pieceId == previewedPieceId) return;

            DisableAllMainHeroModels();

            this.previewedPieceId = this.currentHeroId = pieceId;
            this.currentHighlightIndex = this.GetIndexForHero(pieceId);
            UpdateHeroDescriptionAnimation(currentHeroId);

            refreshPartyView?.Invoke();
            // Captured by the tween callbacks, so a later press cannot redirect this tween to
            // another model. Indexing throws if pieceId has no entry in the map.
            var newMainHero = mainHeroSkinSwappers[pieceId];

            // Cancels without calling onComplete, so an interrupted scale-up never starts the
            // voice coroutine.
            if (heroScaleAnimation > -1)
            {
                LeanTween.cancel(heroScaleAnimation, false);
                heroScaleAnimation = -1;
            }
            vanishVFX.Stop();
            vanishVFX.Play();
            heroScaleAnimation = LeanTween.value(0f, 1f, hideCharacterTime).setDelay(0.2f).setOnStart(() => newMainHero.gameObject.SetActive(true)).setOnUpdate((float time) =>
            {
                newMainHero.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, time);

            }).setOnComplete(() =>
            {
                heroScaleAnimation = -1;
                newMainHero.SetHovering(false);

                // Stops a voice coroutine that is still running, so only one runs at a time. The
                // string name is needed here because StopCoroutine by name only stops coroutines
                // that were started by name.
                if (isPlayingSelectedHeroAnim)
                { //Stop previous routine
                    StopCoroutine("PlayHeroVoiceDelayed");
                    isPlayingSelectedHeroAnim = true;
                }

                // StartCoroutine cannot run on an inactive object, so a tween that finishes after
                // the view is hidden skips the voice.
                if (gameObject.activeInHierarchy)
                    StartCoroutine("PlayHeroVoiceDelayed");

            }).id;

            ScrollToShowHeroType(currentHeroId);
            // Gamepad presses hide the select button until AdvanceToSelectButton shows it. The
            // forced outline refresh happens only on the initial press; other gamepad paths
            // refresh through SelectHero.
            if (NonVrInput.IsGamepad)
            {
                this.ShowSelectButton(false);
                if (isInitialize)
                    ForceUpdateAllHighlightStates();
            }
        }

        private void DisableAllMainHeroModels()
        {
            foreach (var item in mainHeroSkinSwappers)
            {
                if (item.Value != null)
                {
                    item.Value.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Each step reads currentHeroId again, so a hero change partway through makes later steps
        /// act on the new hero. Timeline: reset, one frame, voice line, 0.5 s, critical attack
        /// trigger, 1.5 s, reset. Realtime waits ignore Time.timeScale.
        /// </summary>
        private IEnumerator PlayHeroVoiceDelayed()
        {
            isPlayingSelectedHeroAnim = true;
            ResetHeroAnim();
            yield return null;
            MotherbrainAudio.CharacterSelect(NonVRCameraAudio.Transform, currentHeroId);
            yield return new WaitForSecondsRealtime(0.5f);

            mainHeroSkinSwappers[currentHeroId].SetActiveAnimation(true);
            mainHeroSkinSwappers[currentHeroId].SetAnimationTrigger("AttackCrit");
            yield return new WaitForSecondsRealtime(1.5f);

            ResetHeroAnim();
            isPlayingSelectedHeroAnim = false;
        }

        private void ResetHeroAnim()
        {
            mainHeroSkinSwappers[currentHeroId].SetDownedAnimation(false);
            mainHeroSkinSwappers[currentHeroId].SetActiveAnimation(false);
        }

        /// <summary>
        /// Fades the panel out, swaps the text while it is hidden, then fades it back in.
        /// Cancelling an earlier fade drops that fade's pending text swap, so only the latest
        /// hero's text is written.
        /// </summary>
        private void UpdateHeroDescriptionAnimation(DataKeys.BoardPieceId pieceId)
        {
            Action onComplete = delegate
            {
                SetHeroDescription(pieceId);
                UpdateHeroDescription(true);
            };
            UpdateHeroDescription(false, onComplete);
        }

        private void UpdateHeroDescription(bool show, Action OnComplete = null)
        {
            if (descriptionAnimId > -1) LeanTween.cancel(descriptionAnimId, false);
            float time = hideInfoAnimTime;
            // Scales the duration by the alpha before the snap on the next line. Hiding from alpha
            // 1 takes the full hideInfoAnimTime (0.3 s by default), while hiding from alpha 0.5
            // takes 0.15 s.
            time *= show ? 1 - heroDescriptionCanvas.alpha : heroDescriptionCanvas.alpha;
            heroDescriptionCanvas.alpha = show ? 0 : 1;
            descriptionAnimId = LeanTween.value(heroDescriptionCanvas.alpha, show ? 1 : 0, time)
            .setDelay(show ? showInfoAnimDelay : hideInfoAnimTime)
            .setOnUpdate((float alpha) =>
            {
                heroDescriptionCanvas.alpha = alpha;
            })
            .setEase(hideInfoAnimType).setOnComplete(() =>
            {
                descriptionAnimId = -1;
                OnComplete?.Invoke();
            }).id;
        }

        private void SetHeroDescription(DataKeys.BoardPieceId id)
        {
            // Name, subtitle and lore come from the localization table for this hero.
            var localizedStrings = Localization.MotherbrainLocalization.GetHeroLocalizedStrings(id);
            heroTitle.text = localizedStrings.Name;
            heroSubTitle.text = localizedStrings.SubTitle;
            heroDescription.text = localizedStrings.Lore;
        }


        /// <summary>
        /// Tells the party view which slot belongs to the local client and hides all player infos
        /// until later updates fill them.
        /// </summary>
        public void InitializePlayerInfos(int customerSlot)
        {
            playerPartyView.SetClientPlayerIndex(customerSlot);
            playerPartyView.HideAllPlayerInfos();
        }

        public void SetDisplaySlotHasConfirmed(int displaySlot, bool hasConfirmed)
        {
            playerPartyView.SetDisplaySlotIsChecked(displaySlot, hasConfirmed);
        }

        public void SetAllPlayersAsUnconfirmed()
        {
            playerPartyView.UncheckAllPlayers();
        }

        public void SetActiveSlot(int slotIndex)
        {
            playerPartyView.SetActiveSlot(slotIndex);
        }

        /// <summary>
        /// Applies the player's baseplate first, so it changes even when no hero skin is found; a
        /// missing skin logs a warning and leaves the layer unchanged. The literal "null" default
        /// means no layer change is made.
        /// </summary>
        private void UpdateHeroSkin(DataKeys.BoardPieceId heroId, HeroSkinSwap skinSwapper, string renderLayer = "null")
        {
            GameObject baseplateCosmetic = CosmeticHandler.GetBasePlateCosmetic(currentPlayerCosmetics.baseplateCosmetic);
            skinSwapper.SwapBaseplate(baseplateCosmetic);

            GameObject cosmeticsForPiece = CosmeticHandler.GetCosmeticsForPiece(currentPlayerCosmetics, heroId);
            if (cosmeticsForPiece == null)
            {
                RG.LogWarn($"Failed to switch heroSkin for piece {heroId} since piece cosmetic was null");
                return;
            }

            skinSwapper.SwapHeroSkin(cosmeticsForPiece);

            if (renderLayer != "null")
            {
                skinSwapper.UpdateModelLayer(renderLayer);
            }
        }

        /// <summary>
        /// Heroes are locked only in PVP mode, and only those missing from the allowed list. In any
        /// other mode every hero can be chosen.
        /// </summary>
        private bool IsHeroDisabled(DataKeys.BoardPieceId character)
        {
            if (GameHub.GetGameMode == GameHub.GameMode.PVP)
            {
                for (int i = 0, count = demoEnabledCharacters.Length; i < count; ++i)
                {
                    if ((character == demoEnabledCharacters[i])) return false;
                }
                return true;
            }
            return false;
        }

        private int GetIndexForHero(DataKeys.BoardPieceId heroType)
        {
            for (int i = 0, count = selectCharacterButtons.Length; i < count; ++i)
            {
                if (selectCharacterButtons[i].buttonId == heroType)
                {
                    return i;
                }
            }

            // An unknown hero maps to index 0, the first button.
            return 0;
        }

        public void ShowSelectButton(bool show)
        {
            // Without a gamepad the select button is always shown, whatever show says. With a
            // gamepad it follows show.
            selectButton.gameObject.SetActive(!NonVrInput.IsGamepad || show);
        }

        public bool IsHeroSelectedWithGamepad => selectButton.gameObject.activeInHierarchy;
    }
}
