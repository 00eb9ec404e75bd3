/*
 * Drives the non-VR piece info panel. Input events for hover, select, click and deselect decide
 * which piece's HUD data it shows, and a small state machine (hidden, showTransition, showed,
 * hideTransition) runs LeanTween fade and scale tweens between those states. Calling Show while
 * the panel is not hidden queues the new piece in nextPieceToShow and hides at once;
 * OnFinishHideAnimation then shows the queued piece. While a piece is shown, OnTick is attached to
 * RG.OnTickListener to refresh the health bar, and UpdatePanelData rebuilds the rows and resizes
 * the panel. User settings choose Contextual or Docked placement and the panel scale, and Locked
 * pins the panel to a selected piece in docked mode.
 */
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.BoardEntities.AI;
using Boardgame.BoardPiece;
using Boardgame.NonVR.CameraControl;
using Boardgame.Ui;
using Prototyping;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Boardgame.NonVR.Ui
{

    /// <summary>
    /// Holds no MonoBehaviour state of its own: the view, pivots and settings are injected through
    /// the constructor, and everything else is driven by the events subscribed there plus the
    /// public Tick, Lock, Unlock and Hide calls.
    /// </summary>
    public class NonVrInfoPanelController
    {
        /// <summary>
        /// Minimum time in seconds between health bar refreshes from OnTick. It is measured against
        /// Time.realtimeSinceStartup, so it is not affected by timeScale.
        /// </summary>
        private const float dataUpdateInterval = 0.2f;
        /// <summary>
        /// Minimum time in seconds between contextual placement passes from OnTick.
        /// </summary>
        private const float positionUpdateInterval = 0.1f;

        /// <summary>
        /// Placement applied first on every show, before the docked check may move the panel to the
        /// left pivot.
        /// </summary>
        private const PanelPlacement infoPanelDefaultPlacement = PanelPlacement.right;
        private const NonVrSettingType panelBehaviourSetting = NonVrSettingType.InfoPanelBehaviour;
        private const NonVrSettingType panelBehaviourSettingForGamepad = NonVrSettingType.InfoPanelBehaviourForGamepad;
        private const NonVrSettingType panelSizeSetting = NonVrSettingType.InfoPanelSize;

        private enum PanelPlacement
        {
            left,
            right
        }

        /// <summary>
        /// The transition states count as part of their target state: IsShowing is true for showed
        /// and showTransition, and Hide only treats hideTransition as already hiding when it is not
        /// called immediately.
        /// </summary>
        public enum State
        {
            hidden,
            showed,
            hideTransition,
            showTransition,
        }

        /// <summary>
        /// Docked mode is the only mode in which Lock does anything and in which a selected piece
        /// takes priority over the hovered one for placement.
        /// </summary>
        private bool IsInfoPanelInDockMode { get { return currentMode == NonVrHudView.InfoPanelMode.Docked; } }
        private bool IsShowing => state == State.showed || state == State.showTransition;

        /// <summary>
        /// The setter touches the close button only when the value actually changes.
        /// CanShowInfoPanel and Hide both refuse to act while this is true, so callers clear it
        /// first (ForceHide, Lock) when they need to switch or close the panel.
        /// </summary>
        public bool Locked
        {
            get { return locked; }
            set
            {
                if (locked != value)
                {
                    locked = value;
                    ShowCloseButton(value);
                }
            }
        }

        /// <summary>
        /// Null when nothing is shown, and also when the shown instantiator no longer has a piece.
        /// </summary>
        public Piece CurrentlyShowedPiece
        {
            get
            {
                return currentlyShowedPiece?.MyPiece;
            }
        }

        private readonly DesktopInputSettings inputData;
        private readonly NonVrSettings globalSettings;
        private readonly NonVREffectsSettings settings;
        private readonly NonVrInfoPanelView infoPanel;
        private readonly CameraControlSettings cameraSettings;

        private readonly RectTransform rightPivot;
        private readonly RectTransform rightTradePivot;
        private readonly RectTransform leftPivot;

        /// <summary>
        /// Set by Lock when it asks for a piece to be shown. Show turns it into Locked = true as
        /// the show animation starts, and a left click or Unlock cancels it.
        /// </summary>
        private bool lockAfterShowAnim = false;

        /// <summary>
        /// Written by UpdateHealthBar, so a full data rebuild also resets the OnTick health bar
        /// throttle.
        /// </summary>
        private float lastDataUpdate = 0;
        private float lastPositionUpdate = 0;

        /// <summary>
        /// Starting in showed rather than hidden means the first Show goes through the
        /// queue-and-Hide(true) branch. That branch clears the grids, disables the panel and resets
        /// its scale and position before the real show begins.
        /// </summary>
        private State state = State.showed;

        /// <summary>
        /// Abilities left out of the ability list only when the shown piece has a character class.
        /// </summary>
        private readonly HashSet<DataKeys.AbilityKey> ignoreAbilitiesForCharacters = new HashSet<DataKeys.AbilityKey>()
        {
            DataKeys.AbilityKey.HealingPotion
        };

        /// <summary>
        /// Set only from the behaviour settings in OnSettingChanged. Until settings load it keeps
        /// the enum's default value.
        /// </summary>
        private NonVrHudView.InfoPanelMode currentMode;
        /// <summary>
        /// True while a trade prompt offset is active. It switches the right pivot to
        /// rightTradePivot and selects the larger right-edge margins in both placement modes.
        /// </summary>
        private bool isUsingOffsetDockedPosition;
        /// <summary>
        /// nextPieceToShow is the piece waiting for an immediate hide to finish.
        /// currentlyShowedPiece is set from the start of the show transition until the hide
        /// completes. prevShowedPiece is the last piece whose hide completed, used by
        /// WasShowingPreviously.
        /// </summary>
        private GrabbedPieceHudInstantiator nextPieceToShow, currentlyShowedPiece, prevShowedPiece;
        private PieceAndTurnController pieceAndTurnController;
        private NonVrUserSettingsController userSettings;
        private bool locked = false;

        /// <summary>
        /// Subscribes to all input, dice, turn and setting events for the lifetime of the object;
        /// none of them is unsubscribed here. The behaviour mode and size are applied at once only
        /// if user settings are already loaded. Otherwise they arrive later through SettingChanged.
        /// </summary>
        public NonVrInfoPanelController(GameContext gameContext, NonVrInfoPanelView infoPanelView, RectTransform leftPivot, RectTransform rightPivot, RectTransform rightTradePivot)
        {
            inputData = gameContext.nonVr.settings.desktopInputSettings;
            globalSettings = gameContext.nonVr.settings;
            infoPanel = infoPanelView;
            settings = gameContext.nonVr.settings.effects;
            cameraSettings = gameContext.nonVr.settings.cameraControlSettings;

            this.leftPivot = leftPivot;
            this.rightPivot = rightPivot;
            this.rightTradePivot = rightTradePivot;

            this.pieceAndTurnController = gameContext.pieceAndTurnController;

            // Hover drives Show and Hide. Select and deselect drive Lock and Unlock, and a plain
            // left click cancels pending locks.
            inputData.PieceSelected += OnSelectPiece;
            inputData.PieceDeselected += OnPieceDeselected;
            inputData.StartHoveringPiece += OnStartHoveringPiece;
            inputData.EndHoveringPiece += OnEndHoveringPiece;
            inputData.MouseClick += OnClick;
            gameContext.nonVr.diceBehaviour.DiceAssembled += OnDiceAssembled;
            // OnActionEnded and OnNewTurn are static events, so they are raised for every turn and
            // action regardless of which board is involved.
            PieceAndTurnController.OnActionEnded += OnActionEnded;
            PieceAndTurnController.OnNewTurn += OnNewTurn;

            // The guardian offset is set once here; later setting changes do not update it.
            infoPanel.healthBar.SetArmorOffset(settings.infoPanel.guardianHealthbarOffset);

            userSettings = gameContext.nonVr.userSettings;
            // Before settings load, currentMode stays at its default and the panel keeps its scene
            // scale until SettingChanged delivers values.
            if (userSettings.AreSettingsLoaded)
            {
                LoadCurrentBehaviourMode();
                OnSettingChanged(userSettings.Current.GetSetting(panelSizeSetting));
            }
            userSettings.SettingChanged += OnSettingChanged;
            gameContext.nonVr.Input.NavigationStyleChanged += OnControlSchemeChanged;
            NonVrInput.GameInputContextChanged += OnGameInputContextChanged;
        }

        private void OnGameInputContextChanged(GameInputContextType newInputContext)
        {
            //hide info panel when selecting a card in gamepad mode. It stays hovered for some reason.
            if (newInputContext == GameInputContextType.Gameplay_Cards && NonVrInput.IsGamepad)
            {
                // An animated hide, so it does nothing while the panel is locked.
                Hide();
            }
        }

        private void OnControlSchemeChanged(NavigationStyle scheme)
        {
            LoadCurrentBehaviourMode();
        }

        /// <summary>
        /// Gamepad and keyboard/mouse keep separate behaviour settings. This runs again whenever
        /// the navigation style changes, so the mode follows the active device.
        /// </summary>
        private void LoadCurrentBehaviourMode()
        {
            OnSettingChanged(NonVrInput.IsGamepad ? userSettings.Current.GetSetting(panelBehaviourSettingForGamepad) : userSettings.Current.GetSetting(panelBehaviourSetting));
        }

        /// <summary>
        /// Behaviour settings store the InfoPanelMode as an integer, and an integer outside the
        /// enum throws. The size setting is a percentage applied to x and y only: 100 gives scale 1
        /// and 80 gives 0.8, with z left at 1. Other setting types are ignored.
        /// </summary>
        private void OnSettingChanged(NonVrSetting setting)
        {
            switch (setting.type)
            {
                case NonVrSettingType.InfoPanelBehaviour:
                case NonVrSettingType.InfoPanelBehaviourForGamepad:

                    if (Enum.IsDefined(typeof(NonVrHudView.InfoPanelMode), setting.state))
                    {
                        NonVrHudView.InfoPanelMode newMode = (NonVrHudView.InfoPanelMode)setting.state;
                        currentMode = newMode;
                    }
                    else
                        throw new Exception(string.Format("Missing info panel mode for state '{0}'", setting.state));
                    break;
                case NonVrSettingType.InfoPanelSize:
                    {
                        Vector3 infoPanelScale = Vector3.one;
                        infoPanelScale.x = infoPanelScale.y = setting.state / 100f;
                        infoPanel.transform.localScale = infoPanelScale;
                        break;
                    }
            }
        }

        /// <summary>
        /// There are two paths. From hidden, the piece is validated and the show animation starts.
        /// From any other state, the piece is queued and Hide(true) runs, and OnFinishHideAnimation
        /// calls back into Show with the queued piece.
        /// </summary>
        private void Show(GrabbedPieceHudInstantiator hudInstantiator)
        {
            if (!CanShowInfoPanel(hudInstantiator))
            {
                return;
            }

            if (state == State.hidden)
            {
                // Invisible pieces, and a WizardBoss that cannot be grabbed, are never shown.
                // ForceHide also clears any lock in that case.
                if (hudInstantiator == null || !hudInstantiator.PieceExist || hudInstantiator.GetStatusEffectsController.HasStatusEffect(DataKeys.EffectStateType.Invisible)
                    || (hudInstantiator.MyPiece.boardPieceId == DataKeys.BoardPieceId.WizardBoss && !hudInstantiator.MyPiece.IsGrabbable()))
                {
                    ForceHide();
                    return;
                }

                // Applies a lock requested by Lock before the animation, so the panel is already
                // pinned while it grows in.
                if (lockAfterShowAnim)
                {
                    lockAfterShowAnim = false;
                    Locked = true;
                }
                state = State.showTransition;
                currentlyShowedPiece = hudInstantiator;
                ClearNextPieceToShow();
                ShowCloseButton(false);
                RunShowAnimation();
                // OnTick stays attached until Hide detaches it. Show adds it only from the hidden
                // state, so it is attached once per show.
                RG.OnTickListener += OnTick;
            }
            else
            {
                // Locked is already false here, since CanShowInfoPanel rejected locked panels, so
                // Hide(true) is not blocked.
                nextPieceToShow = hudInstantiator;
                Hide(true);
            }
        }

        /// <summary>
        /// Rejects a null instantiator, a locked panel, and a moving camera, the last only under
        /// keyboard/mouse input. A piece without a fog-of-war component counts as visible.
        /// </summary>
        private bool CanShowInfoPanel(GrabbedPieceHudInstantiator hudInstantiator)
        {
            if (hudInstantiator == null || Locked || IsCameraAnimating())
            {
                return false;
            }

            PieceFogOfWar pieceFow = hudInstantiator.MyPiece?.GetPieceFogOfWar();
            bool pieceVisibility = pieceFow == null || pieceFow.IsVisible;

            return pieceVisibility;
        }

        /// <summary>
        /// Scale is reset to one and alpha to zero so the panel is enabled, filled and placed at
        /// full size but unseen. Only after data and placement are done is the scale set to zero
        /// for the tweens.
        /// </summary>
        private void RunShowAnimation()
        {
            infoPanel.LocalScale = Vector3.one;
            infoPanel.canvasGroup.alpha = 0;

            EnableMainPanel(true);
            UpdatePanelData();
            PanelStateAboutToChange(true);

            infoPanel.LocalScale = Vector3.zero;
            // Cancels any fade or scale tween still running on the same object, such as an
            // interrupted hide, so the new tweens do not fight with it.
            LeanTween.cancel(infoPanel.ScaleGO);

            // Fades alpha from 0 to 1. Both tweens share the same delay, but only the scale
            // tween's completion marks the panel as showed, so if alphaTime is longer than
            // scaleTime the fade can still be running after state becomes showed.
            LeanTween.value(infoPanel.ScaleGO, 0f, 1f, settings.infoPanel.alphaTime)
                .setEase(settings.infoPanel.alphaEaseType)
                .setDelay(settings.infoPanel.delay)
                .setOnUpdate((float val) =>
                {
                    infoPanel.canvasGroup.alpha = val;
                }
                );

            // Grows from initialScale.x to showedScale.x, applied uniformly on all three axes.
            LeanTween.value(infoPanel.ScaleGO, settings.infoPanel.initialScale.x, settings.infoPanel.showedScale.x, settings.infoPanel.scaleTime)
                .setEase(settings.infoPanel.scaleEaseType)
                .setDelay(settings.infoPanel.delay)
                .setOnUpdate((float val) =>
                {
                    infoPanel.LocalScale = new Vector3(val, val, val);
                })
                .setOnComplete(() => { OnFinshShowAnimation(); });
        }

        /// <summary>
        /// Lock has already set Locked before the animation began, so the close button appears
        /// whenever this show was pinned.
        /// </summary>
        private void OnFinshShowAnimation()
        {
            ShowCloseButton(Locked || lockAfterShowAnim);
            state = State.showed;
        }

        /// <summary>
        /// Runs only between Show and Hide. It hides the panel if the shown piece disappears,
        /// refreshes the health bar at most every dataUpdateInterval, and in Contextual mode reruns
        /// placement for the hovered piece at most every positionUpdateInterval.
        /// </summary>
        private void OnTick()
        {
            if (IsShowing)
            {


                if (currentlyShowedPiece == null || currentlyShowedPiece.MyPiece == null)
                {
                    ForceHide();
                    return;
                }

                // lastDataUpdate is written inside UpdateHealthBar, which is what throttles this
                // check.
                if (Time.realtimeSinceStartup - lastDataUpdate > dataUpdateInterval)
                {
                    UpdateHealthBar();
                }

                if (currentMode == NonVrHudView.InfoPanelMode.Contextual && inputData.HoveredPiece != null && inputData.HoveredPiece.HasPiece && Time.realtimeSinceStartup - lastPositionUpdate > positionUpdateInterval)
                {
                    lastPositionUpdate = Time.realtimeSinceStartup;
                    // With animate set, the placement pass computes and clamps the position but
                    // does not assign it.
                    ProcessContextModePlacement(inputData.HoveredPiece.GetBoundsPointsOnScreen(),  animate: true);
                }
            }
        }
        /// <summary>
        /// With immediately false, the panel fades and shrinks from wherever it currently is. With
        /// true, it skips the tweens and completes the hide at once. Locked panels and already
        /// hidden panels are left alone.
        /// </summary>
        public void Hide(bool immediately = false)
        {
            // A second animated Hide during hideTransition is ignored, but an immediate one cuts
            // the running hide short.
            if (Locked || state == State.hidden || (state == State.hideTransition && !immediately))
            {
                return;
            }

            PanelStateAboutToChange(false);
            ShowCloseButton(false);
            RG.OnTickListener -= OnTick;
            state = State.hideTransition;

            // Read before the tweens are cancelled. It is the fraction of the shown scale reached
            // so far, used to shorten the scale tween. For example, at 0.6 of showedScale.x with
            // scaleTime 0.3, the shrink takes 0.18 s.
            float scale = infoPanel.LocalScale.x / settings.infoPanel.showedScale.x;
            LeanTween.cancel(infoPanel.ScaleGO);

            if (immediately)
            {
                OnFinishHideAnimation();
                return;
            }

            // The fade duration scales the same way: at alpha 0.5 it takes half of alphaTime.
            LeanTween.value(infoPanel.ScaleGO, infoPanel.canvasGroup.alpha, 0, infoPanel.canvasGroup.alpha * settings.infoPanel.alphaTime)
                .setEase(settings.infoPanel.alphaEaseType)
                .setOnUpdate((float val) =>
                {
                    infoPanel.canvasGroup.alpha = val;
                });

            LeanTween.value(infoPanel.ScaleGO, infoPanel.LocalScale.x, settings.infoPanel.initialScale.x, scale * settings.infoPanel.scaleTime)
                .setEase(settings.infoPanel.scaleEaseType)
                .setOnUpdate((float val) =>
                {
                    infoPanel.LocalScale = new Vector3(val, val, val);
                })
                .setOnComplete(() => { OnFinishHideAnimation(); });
        }

        /// <summary>
        /// Clears Locked first, which also hides the close button, so Hide is not blocked by the
        /// lock.
        /// </summary>
        public void ForceHide()
        {
            Locked = false;
            Hide(true);
        }

        /// <summary>
        /// Resets the view to a neutral state, disabled at scale one and position zero, so the next
        /// RunShowAnimation starts from known values. It then starts any show that was queued while
        /// the panel was visible.
        /// </summary>
        private void OnFinishHideAnimation()
        {
            // Remembered so WasShowingPreviously can still match the piece after it is hidden,
            // until ClearPreviouslyShowed runs.
            prevShowedPiece = currentlyShowedPiece;
            currentlyShowedPiece = null;

            infoPanel.ClearGrids();
            EnableMainPanel(false);

            infoPanel.LocalScale = Vector3.one;
            infoPanel.LocalPosition = Vector3.zero;

            state = State.hidden;

            // Show runs against state hidden here. It clears nextPieceToShow itself on success,
            // and the assignment after it clears the queue if Show rejected the piece.
            if (nextPieceToShow != null)
            {
                Show(nextPieceToShow);
                nextPieceToShow = null;
            }
        }

        /// <summary>
        /// With enable false, it only releases the selected piece's hover lock. With true, it
        /// resets the panel to the right pivot and then places it by mode, from the selected piece
        /// in docked mode if one is selected, else from the hovered piece. If neither is present,
        /// the default right placement stays.
        /// </summary>
        private void PanelStateAboutToChange(bool enable)
        {
            if (!enable)
            {
                //hide it faster, when panels are overlapped. Piece is selected, but hovered piece is different
                if (inputData.SelectedPiece.HasPiece)
                {
                    inputData.SelectedPiece.LockHoverEffect(false);
                }

                return;
            }

            // Default behavior
            SetInfoPanelPlacement(infoPanelDefaultPlacement);

            PiceDetectionData detectionData;
            // A selected piece wins only in docked mode. In Contextual mode the panel follows the
            // hovered piece even while something is selected.
            if (inputData.SelectedPiece.HasPiece && IsInfoPanelInDockMode)
            {
                detectionData = inputData.SelectedPiece;
            }
            else
            {
                if (inputData.HoveredPiece.HasPiece)
                {
                    detectionData = inputData.HoveredPiece;
                }
                else
                {
                    return;
                }
            }

            switch (currentMode)
            {
                case NonVrHudView.InfoPanelMode.Contextual:
                    ProcessContextModePlacement(detectionData.GetBoundsPointsOnScreen());
                    break;
                case NonVrHudView.InfoPanelMode.Docked:
                    ProcessDockedModePlacement(detectionData.GetBoundsPointsOnScreen());
                    break;
            }
        }

        /// <summary>
        /// Honoured only during onboarding. The NPC variant below is honoured only outside it, so
        /// the two sources never override each other.
        /// </summary>
        public void SetWhetherUsingOffsetDockedPositionFromTutorial(bool useOffset)
        {
            if (GameHub.IsOnboarding)
            {
                SetWhetherUsingOffsetDockedPosition(useOffset);
            }
        }

        public void SetWhetherUsingOffsetDockedPositionFromNPC(bool useOffset)
        {
            if (!GameHub.IsOnboarding)
            {
                SetWhetherUsingOffsetDockedPosition(useOffset);
            }
        }

        /// <summary>
        /// Reruns placement only when the value changes. If the panel is not showing, this passes
        /// false and just releases the selected piece's hover lock.
        /// </summary>
        private void SetWhetherUsingOffsetDockedPosition(bool useOffset)
        {
            if (useOffset != isUsingOffsetDockedPosition)
            {
                isUsingOffsetDockedPosition = useOffset;
                PanelStateAboutToChange(IsShowing);
            }
        }

        /// <summary>
        /// Puts the panel beside the piece on the side with more free screen room, pushed out by a
        /// gap that grows with camera distance, then clamps it inside the screen margins. All
        /// margins are multiplied by ScreenDensityMuliplier so they stay consistent across screen
        /// densities.
        /// </summary>
        private void ProcessContextModePlacement(Vector3[] boundsPointsOnScreen, bool animate = false)
        {
            Vector3[] boundsCorners = EngineExtensions.GetBoundsCornersOnScreen(boundsPointsOnScreen);

            EngineExtensions.DrawDebugRect(boundsCorners);

            float rightScreenEdgeOffset = isUsingOffsetDockedPosition ? settings.infoPanel.rightScreenEdgeOffsetWithTradePrompt : settings.infoPanel.rightScreenEdgeOffset;
            // Corner 0 is the right edge of the piece on screen and corner 1 is the left edge, as
            // pieceSize shows. roomOnLeft is the free room to the left of the piece, and
            // roomOnRight is the free room to its right, each less its screen margin.
            float roomOnLeft = boundsCorners[1].x - settings.infoPanel.leftScreenEdgeOffset * globalSettings.ScreenDensityMuliplier;
            // The right margin depends on isUsingOffsetDockedPosition, which leaves room for the
            // trade prompt.
            float roomOnRight = globalSettings.ScreenSize.x - boundsCorners[0].x - rightScreenEdgeOffset * globalSettings.ScreenDensityMuliplier;

            // The panel's on-screen size is its layout size times its current x scale and the
            // density multiplier.
            Vector2 panelSize = infoPanel.Pivot.sizeDelta * infoPanel.transform.localScale.x * globalSettings.ScreenDensityMuliplier;

            Vector3 newPanelPosition = infoPanel.Position;

            Vector2 infoHalfSize = new Vector2(panelSize.x * 0.5f, panelSize.y * 0.5f);
            // Width runs from corner 1 to corner 0, and height from corner 2 up to corner 0.
            Vector2 pieceSize = new Vector2(boundsCorners[0].x - boundsCorners[1].x, boundsCorners[0].y - boundsCorners[2].y);

            // The gap uses the square root of camera distance, so it grows slowly. A piece 16
            // units away gives 4 times basePieceOffset times the density multiplier.
            float distanceToPiece = Mathf.Sqrt(Vector3.Distance(Prototyping.RG.ActiveCamera.transform.position, currentlyShowedPiece.transform.position)) * settings.infoPanel.basePieceOffset * globalSettings.ScreenDensityMuliplier;
            // On a tie the panel goes to the left of the piece.
            if (roomOnRight > roomOnLeft)
            {
                newPanelPosition.x = boundsCorners[0].x + infoHalfSize.x + distanceToPiece;
            }
            else
            {
                newPanelPosition.x = boundsCorners[1].x - infoHalfSize.x - distanceToPiece;
            }

            // Corner 2's y plus half the piece height is the piece's vertical middle; half the
            // panel height is added on top of that.
            newPanelPosition.y = boundsCorners[2].y + pieceSize.y * 0.5f + infoHalfSize.y;

            // Keeps the whole panel width inside the left and right margins, with the x position
            // treated as its horizontal middle.
            newPanelPosition.x = Mathf.Clamp(newPanelPosition.x,
                settings.infoPanel.leftScreenEdgeOffset * globalSettings.ScreenDensityMuliplier + infoHalfSize.x,
                globalSettings.ScreenSize.x - rightScreenEdgeOffset * globalSettings.ScreenDensityMuliplier - infoHalfSize.x);

            // The lower limit adds the full panel height above the bottom margin, while the upper
            // limit is the top margin alone.
            newPanelPosition.y = Mathf.Clamp(newPanelPosition.y,
                settings.infoPanel.bottomScreenEdgeOffset * globalSettings.ScreenDensityMuliplier + panelSize.y,
                globalSettings.ScreenSize.y - settings.infoPanel.topScreenEdgeOffset * globalSettings.ScreenDensityMuliplier);
            
            // Only the non-animated call from PanelStateAboutToChange writes the position.
            if (!animate)
            {
                infoPanel.Position = newPanelPosition;
            }
        }

        /// <summary>
        /// Called right after PanelStateAboutToChange has parented the panel to the right pivot, so
        /// the rect test checks the piece against the panel in its right-hand spot. If any bound
        /// point falls inside that rect or past the right margin, the panel moves to the left
        /// pivot.
        /// </summary>
        private void ProcessDockedModePlacement(Vector3[] boundsPointsOnScreen)
        {
            bool isPieceInsidePanel = false;
            float rightScreenEdgeOffset = isUsingOffsetDockedPosition ? settings.infoPanel.rightScreenEdgeOffsetWithTradePromptDocked : settings.infoPanel.rightScreenEdgeOffset;
            float rightMarginX = globalSettings.ScreenSize.x - rightScreenEdgeOffset * globalSettings.ScreenDensityMuliplier;
            foreach (var pixel in boundsPointsOnScreen)
            {
                if (IsPixelInsideRect(infoPanel.Pivot, pixel) || pixel.x > rightMarginX)
                {
                    isPieceInsidePanel = true;
                    break;
                }
            }

            SetInfoPanelPlacement(isPieceInsidePanel ? PanelPlacement.left : PanelPlacement.right);
        }

        /// <summary>
        /// SetParent with worldPositionStays false keeps the panel's local transform, so it takes
        /// the chosen pivot's frame rather than staying where it was on screen.
        /// </summary>
        private void SetInfoPanelPlacement(PanelPlacement placement)
        {
            switch (placement)
            {
                case PanelPlacement.left:
                    infoPanel.SetParent(leftPivot, false);
                    break;
                case PanelPlacement.right:
                    infoPanel.SetParent(isUsingOffsetDockedPosition ? rightTradePivot : rightPivot, false);
                    break;
            }
        }

        /// <summary>
        /// Unlike OnTick, this is public and not tied to the show lifecycle. Its work returns early
        /// unless a piece is showing.
        /// </summary>
        public void Tick()
        {
            UpdateEffectDurations();
        }

        /// <summary>
        /// Rebuilds the whole panel from the shown piece: name and colour, stat lines, immunity and
        /// ability lists, and status effect rows. It then sets the background height from the
        /// number of rows used. It does nothing unless a piece is showing.
        /// </summary>
        public void UpdatePanelData()
        {
            if (!IsShowing || currentlyShowedPiece == null)
            {
                return;
            }

            // Clearing first keeps spacers and status panels from earlier rebuilds from piling up.
            infoPanel.ClearGrids();
            var currentlyShowedStatusEffectsController = currentlyShowedPiece.GetStatusEffectsController;

            // Show Name
            infoPanel.pieceName.text = currentlyShowedPiece.PieceNameString;
            // infoElementCount starts at one for characters, which is the row taken by the crit
            // panel enabled just below.
            bool pieceIsCharacter = currentlyShowedPiece.MyPiece.characterClass != DataKeys.CharacterClass.None;
            bool pieceIsBot = currentlyShowedPiece.MyPiece.IsBot();
            bool pieceIsInteractable = currentlyShowedPiece.MyPiece.IsInteractable();

            bool pieceHasGrabbableInteractableType = currentlyShowedPiece.MyPiece.HasPieceType(DataKeys.PieceType.GrabbableInteractable);

            // Dynamic info panel element count tracking, used for resizing
            int infoElementCount = pieceIsCharacter ? 1 : 0;

            infoPanel.EnableCritPanel(pieceIsCharacter);

            ColorConfig colorConfigs = CommonRegistry.Instance.colorConfigs;
            Color color;
            // Characters use their player's slot and piece index colour. A bot whose AI remembers
            // a player-owned piece uses that owner's colour. The onboarding HeroBot is fixed to
            // slot 1, index 0, and every other piece gets the non-player colour.
            if (pieceIsCharacter)
            {
                pieceAndTurnController.TryGetPlayerSlotFromPieceId(currentlyShowedPiece.MyPiece.networkID, out int playerSlot);
                pieceAndTurnController.TryGetPlayerPieceIndexFromPieceId(currentlyShowedPiece.MyPiece.networkID, out int playerPieceindex);
                color = colorConfigs.GetColorForPlayerPieceName(playerSlot, playerPieceindex);
            }
            else
            {
                PieceAI ai = currentlyShowedPiece.MyPiece.pieceAI;
                if (pieceIsBot && ai != null && ai.memory.HasAssociatedPiece && pieceAndTurnController.TryGetPlayerSlotFromPieceId(ai.memory.AssociatedPiece, out int ownerSlot) && pieceAndTurnController.TryGetPlayerPieceIndexFromPieceId(ai.memory.AssociatedPiece, out int ownerIndex))
                {
                    color = colorConfigs.GetColorForPlayerPieceName(ownerSlot, ownerIndex);
                }
                else if (pieceIsBot && currentlyShowedPiece.MyPiece.boardPieceId == DataKeys.BoardPieceId.HeroBot && GameHub.IsOnboarding)
                {
                    // The onboarding HeroBot has no associated owner, so its slot and index are
                    // given directly.
                    color = colorConfigs.GetColorForPlayerPieceName(1, 0);
                }
                else {
                    color = colorConfigs.GetColorForNonPlayerPieceName(currentlyShowedPiece.MyPiece);
                }
            }
            infoPanel.pieceName.color = color;

            // Setup list sizes, attack/move
            int attackDamage = GetStatValue(Stats.Type.AttackDamage);

            // Warlock minions show their level-based attack boost as part of their base attack.
            if (currentlyShowedPiece.MyPiece.boardPieceId == DataKeys.BoardPieceId.WarlockMinion)
            {
                attackDamage += Damage.GetMinionLevelAttackBoostFromPiece(currentlyShowedPiece.MyPiece);
            }

            // Strength is shown as the bonus on both attack lines, and speed as the bonus on move
            // range.
            int critAttackDamage = GetStatValue(Stats.Type.CritDamage);
            int strength = GetStatValue(Stats.Type.Strength);
            int moveRange = GetStatValue(Stats.Type.MoveRange);
            int speed = GetStatValue(Stats.Type.Speed);

            // Show extra details for player pieces, these show bonus attack/move
            infoPanel.attackDamageLocalizer.SetTemplateArgument(0, FormatStatString(attackDamage, strength));
            infoPanel.critAttackDamageLocalizer.SetTemplateArgument(0, FormatStatString(critAttackDamage, strength));
            infoPanel.moveRangeLocalizer.SetTemplateArgument(0, FormatStatString(moveRange, speed));

            // Grabbable interactables get empty, hidden immunity and ability lists.
            // ForceMeshUpdate makes TMP apply the emptied text right away.
            if (pieceHasGrabbableInteractableType)
            {
                infoPanel.immunitiesValues.SetText(string.Empty);
                infoPanel.abilitiesValues.SetText(string.Empty);
                infoPanel.immunitiesValues.ForceMeshUpdate();
                infoPanel.abilitiesValues.ForceMeshUpdate();

                infoPanel.immunitiesPanel.gameObject.SetActive(false);
                infoPanel.abilitiesPanel.gameObject.SetActive(false);
            }
            else
            {
                // Setup the immunities list
                List<string> baseImmunitiesList = currentlyShowedPiece.GetAllImmunitiesAsLocalizedStrings();
                SetupDataListView(baseImmunitiesList, infoPanel.immunitiesValues, infoPanel.immunitiesListScalableCanvas,
                            infoPanel.immunitiesPanel, out int immunityCount);

                infoElementCount += immunityCount;

                // Setup the abilitiesList;
                List<string> baseAbilitiesList = currentlyShowedPiece.GetAbilitiesList(pieceIsCharacter ? ignoreAbilitiesForCharacters : null);
                // Each list adds its line count plus one title row to infoElementCount, and
                // nothing when it is empty.
                SetupDataListView(baseAbilitiesList, infoPanel.abilitiesValues, infoPanel.abilitiesListScalableCanvas,
                            infoPanel.abilitiesPanel, out int abilityCount);
                infoElementCount += abilityCount;
            }

            ColorConfig colorConfig = CommonRegistry.Instance.colorConfigs;
            // One title row is counted if any effect is visible, plus one row per effect, each
            // with a spacer in the grid.
            var statusEffects = currentlyShowedStatusEffectsController.GetVisibleStatusEffects();
            int visibleStatusEffectCount = statusEffects.Count;
            infoPanel.statusEffectsPanel.gameObject.SetActive(visibleStatusEffectCount > 0);

            infoElementCount += visibleStatusEffectCount > 0 ? 1 : 0; // title

            for (int i = 0; i < visibleStatusEffectCount; i++)
            {
                NonVrStatusEffectPanel newPanel = infoPanel.GetNewStatusEffectPanel();

                VisualStatusEffectData visualStatusEffectData = statusEffects[i];
                newPanel.SetStatusImage(visualStatusEffectData.image);
                newPanel.SetLabel(ColorizeString(visualStatusEffectData.label, colorConfig.GetColorForEffectState(visualStatusEffectData.effect)));
                newPanel.SetDuration(visualStatusEffectData);
                newPanel.ShowBackground(true);
                infoPanel.AddSpacerForPanel(infoPanel.statusEffectsPanel);
                ++infoElementCount;
                infoPanel.statusEffectPanels.Add(newPanel);
            }

            // Also resets the OnTick health bar throttle.
            UpdateHealthBar();

            // Plain interactables, meaning interactable but not GrabbableInteractable, show only
            // their name on the name-only background. Every other piece gets the health bar, grid
            // and full background, and the stats title is shown only for non-interactables.
            infoPanel.healthBar.gameObject.SetActive(!pieceIsInteractable || pieceHasGrabbableInteractableType);
            infoPanel.mainGrid.gameObject.SetActive(!pieceIsInteractable || pieceHasGrabbableInteractableType);

            infoPanel.statsTitle.gameObject.SetActive(!pieceIsInteractable);
            infoPanel.background.gameObject.SetActive(!pieceIsInteractable || pieceHasGrabbableInteractableType);
            infoPanel.nameOnlyBackground.gameObject.SetActive(pieceIsInteractable && !pieceHasGrabbableInteractableType);

            // Re-Size the background
            Vector2 sizeDelta = infoPanel.Pivot.sizeDelta;

            // Height is the base size plus one gridRowHeight per counted row. For example, a
            // character with a one-line immunity list, a two-line ability list and two effects
            // counts 1 + 2 + 3 + 1 + 2 = 9 rows.
            sizeDelta.y = settings.infoPanel.panelBaseSize + infoElementCount * settings.infoPanel.gridRowHeight;
            infoPanel.Pivot.sizeDelta = sizeDelta;
        }

        /// <summary>
        /// Appends the bonus in StatBonusColor only when it is positive. A base of 3 with bonus 2
        /// gives "3 (+2)", while a bonus of 0 or less gives just "3".
        /// </summary>
        private string FormatStatString(int baseValue, int bonusValue)
        {
            string formattedString = baseValue.ToString();

            if (bonusValue > 0)
            {
                formattedString += ColorizeString(" (+" + bonusValue.ToString() + ")", CommonRegistry.Instance.colorConfigs.StatBonusColor);
            }

            return formattedString;
        }

        /// <summary>
        /// Wraps the text in a TMP rich-text colour tag. The hex carries RGB only, so the colour's
        /// alpha is dropped.
        /// </summary>
        private string ColorizeString(string text, Color color)
        {
            return "<color=#" + ColorUtility.ToHtmlStringRGB(color) + ">" + text + "</color>";
        }

        /// <summary>
        /// Refreshes durations in place for as many effect/panel pairs as both lists have, matched
        /// by index. A full rebuild happens only when no visible effects remain but panels still
        /// do.
        /// </summary>
        private void UpdateEffectDurations()
        {
            if (!IsShowing || currentlyShowedPiece == null)
            {
                return;
            }

            var currentlyShowedStatusEffectsController = currentlyShowedPiece.GetStatusEffectsController;
            if (currentlyShowedStatusEffectsController == null)
            {
                return;
            }

            List<VisualStatusEffectData> statusEffects = currentlyShowedStatusEffectsController.GetVisibleStatusEffects();
            int numVisible = statusEffects.Count;
            int numActive = infoPanel.statusEffectPanels.Count;
            for (int i = 0, count = Mathf.Min(numVisible, numActive); i < count; i++)
            {
                infoPanel.statusEffectPanels[i].SetDuration(statusEffects[i]);
            }

            if (numVisible <= 0 && numActive > 0)
            {
                UpdatePanelData();
            }
        }

        /// <summary>
        /// Reads health, armor, magic armor and bark armor as value/max ratios. It marks the piece
        /// Dead when it is a player or HeroBot at zero health or Downed, and Defeated for other
        /// pieces in that condition.
        /// </summary>
        public void UpdateHealthBar()
        {
            Piece piece = currentlyShowedPiece == null ? null : currentlyShowedPiece.MyPiece;
            if (IsShowing && piece != null)
            {
                Ratio health = new Ratio(piece.GetHealth(), piece.GetMaxHealth());
                Ratio armor = new Ratio(piece.GetArmor(), piece.GetMaxArmor());
                Ratio magicArmor = new Ratio(piece.GetMagicArmor(), piece.GetMaxMagicArmor());
                Ratio barkArmor = new Ratio(piece.GetBarkArmor(), piece.GetMaxBarkArmor());

                NonVrHealthBarState state = NonVrHealthBarState.Alive;
                if (health.value <= 0 || piece.effectSink.HasEffectState(DataKeys.EffectStateType.Downed))
                {
                    state = piece.IsPlayer() || piece.boardPieceId == DataKeys.BoardPieceId.HeroBot ? NonVrHealthBarState.Dead : NonVrHealthBarState.Defeated;
                }

                // Stamped before pushing values, so OnTick waits a full dataUpdateInterval after
                // any refresh, including ones from UpdatePanelData.
                lastDataUpdate = Time.realtimeSinceStartup;
                infoPanel.healthBar.SetHealthBarState(state);
                infoPanel.healthBar.SetHealth(health);
                infoPanel.healthBar.SetArmor(armor);
                infoPanel.healthBar.SetMagicArmor(magicArmor);

                infoPanel.healthBar.SetBarkArmor(barkArmor);

                // Only AI-driven warlock minions show the experience meter. Every other piece
                // resets it to level 0 with id -1.
                if (piece.pieceAI != null && piece.boardPieceId == DataKeys.BoardPieceId.WarlockMinion)
                {
                    int level = MinionHelper.GetMinionLevel(piece, pieceAndTurnController);
                    infoPanel.healthBar.minionExperienceMeter.SetLevelAndExperience(level, MinionHelper.GetMinionExperiencePoints(piece, pieceAndTurnController), currentlyShowedPiece.MyPiece.networkID);
                    infoPanel.healthBar.minionExperienceMeter.Tick();
                }
                else
                {
                    infoPanel.healthBar.minionExperienceMeter.SetLevelAndExperience(0, 0, -1);
                }
            }
        }

        /// <summary>
        /// Writes a comma-joined list into valueText, sizes its canvas to the rendered line count,
        /// adds one spacer per line, and reports lines plus one title row through rowsCnt. An empty
        /// list hides the panel and reports 0.
        /// </summary>
        private void SetupDataListView(List<string> valuesList, TMP_Text valueText, RectTransform scalableCanvas, Transform panel, out int rowsCnt)
        {
            rowsCnt = 0;
            panel.gameObject.SetActive(valuesList.Count > 0);
            if (valuesList.Count > 0)
            {
                StringBuilder stringBuilder = new StringBuilder();
                for (int i = 0; i < valuesList.Count; ++i)
                {
                    stringBuilder.Append(valuesList[i]);

                    //append , if it's not the last element
                    if (i < valuesList.Count - 1)
                    {
                        stringBuilder.Append(", ");
                    }
                }
                // TMP's textInfo still describes the old text until ForceMeshUpdate runs, so the
                // line count is read after it.
                valueText.SetText(stringBuilder.ToString());

                //Need to update TMPro calcualtions since it's not updated after only setting the text 
                valueText.ForceMeshUpdate();

                //How many lines text has
                int linesCount = valueText.textInfo.lineCount;

                //something went wrong lines can't by greater than word count
                //for a very simple fix we'll get the minumum number of lines required if each line had 2 words
                if (linesCount > valueText.textInfo.wordCount)
                {
                    // The fallback assumes two words per line, with at least one line: 7 words
                    // give 3 lines and 1 word gives 1.
                    linesCount = Mathf.Max(1, valueText.textInfo.wordCount / 2);
                }

                scalableCanvas.sizeDelta = new Vector2(scalableCanvas.sizeDelta.x, settings.infoPanel.gridRowHeight * linesCount);

                //the grid has + 1 rows - one for the title
                rowsCnt += linesCount + 1;

                // This just adds empty spaces for the line counts, 
                // the value's grid cell should be the length of the string
                for (int i = 0; i < linesCount; i++)
                {
                    infoPanel.AddSpacerForPanel(panel);
                }
            }
        }

        /// <summary>
        /// Only acts in docked mode and for data with a HUD instantiator. If nothing is showing, or
        /// a different piece is locked, it requests a locked show of this piece. Locking the piece
        /// already shown toggles the lock off and hides the panel, and a showing but unlocked panel
        /// is locked in place.
        /// </summary>
        public void Lock(PiceDetectionData selectData)
        {
            if (!selectData.HasHudInstantiator)
            {
                return;
            }

            if (!IsInfoPanelInDockMode)
            {
                return;
            }

            // Locked is cleared first because CanShowInfoPanel rejects shows while locked. The
            // actual lock is applied by Show through lockAfterShowAnim, either directly or after a
            // queued hide.
            if (!IsShowing || (Locked && !IsCurrentlyShowing(selectData)))
            {
                Locked = false;
                lockAfterShowAnim = true;
                Show(selectData.HudInstantiator);
                selectData.LockHoverEffect(true);
            }
            else if (IsCurrentlyShowing(selectData) && Locked)
            {
                // The second select on the same locked piece acts as a toggle that closes the
                // panel.
                ForceHideLockedPanel(selectData);
            }
            else
            {
                Locked = true;
                selectData.LockHoverEffect(true);
            }
        }

        /// <summary>
        /// Does nothing unless locked. Otherwise it drops any pending lock and queued piece and
        /// then force-hides.
        /// </summary>
        public void Unlock(PiceDetectionData selectData)
        {
            if (Locked)
            {
                selectData.LockHoverEffect(false);
                lockAfterShowAnim = false;
                ClearNextPieceToShow();
                ForceHide();
            }
        }

        /// <summary>
        /// Also forgets the piece as previously shown, so WasShowingPreviously no longer matches
        /// it.
        /// </summary>
        private void ForceHideLockedPanel(PiceDetectionData selectData)
        {
            selectData.LockHoverEffect(false);
            ForceHide();
            ClearPreviouslyShowed();
        }

        /// <summary>
        /// Only a single left click counts. It cancels a pending lock and queued piece, and in
        /// Contextual mode it force-hides the panel, clearing any lock.
        /// </summary>
        private void OnClick(MouseClickButtonType clickType)
        {
            if (clickType != MouseClickButtonType.SingleLeft)
            {
                return;
            }
            lockAfterShowAnim = false;
            ClearNextPieceToShow();
            if (!IsInfoPanelInDockMode)
            {
                ForceHide();
            }
        }

        private void OnSelectPiece(PiceDetectionData selectData)
        {
            Lock(selectData);
        }

        private void OnPieceDeselected(PiceDetectionData selectData)
        {
            Unlock(selectData);
        }

        private void OnStartHoveringPiece(PiceDetectionData hoverData)
        {
            Show(hoverData.HudInstantiator);
        }

        private void OnEndHoveringPiece(PiceDetectionData hoverData)
        {
            //ignore this event while dragging, after it piece selection ends and it's stops grabbing
            if (inputData.GrabbedPiece.IsGrabbing && inputData.GrabbedPiece.Grabbable == hoverData.Grabbable)
            {
                return;
            }
            
            // Dropping the queued piece keeps an interrupted swap from reopening the panel for a
            // piece no longer hovered.
            ClearNextPieceToShow();
            Hide(immediately: false);
        }

        /// <summary>
        /// Force-hiding here clears any lock as well.
        /// </summary>
        private void OnDiceAssembled()
        {
            ForceHide();
        }

        /// <summary>
        /// UpdatePanelData returns early when nothing is shown, so these refreshes are free while
        /// hidden.
        /// </summary>
        private void OnActionEnded()
        {
            UpdatePanelData();
        }

        private void OnNewTurn(int pieceId)
        {
            UpdatePanelData();
        }

        /// <summary>
        /// The point is mapped into the rect's local space with InverseTransformPoint and tested
        /// against its local rect.
        /// </summary>
        private bool IsPixelInsideRect(RectTransform rectTransform, Vector3 pixel)
        {
            Vector2 localPixel = rectTransform.InverseTransformPoint(pixel);
            return rectTransform.rect.Contains(localPixel);
        }

        /// <summary>
        /// A plain reference comparison. It is also true when nothing is shown and the data has no
        /// HUD instantiator, since both sides are null.
        /// </summary>
        public bool IsCurrentlyShowing(PiceDetectionData piece)
        {
            return currentlyShowedPiece == piece.HudInstantiator;
        }

        public bool WasShowingPreviously(PiceDetectionData piece)
        {
            return prevShowedPiece == piece.HudInstantiator;
        }

        public void ClearPreviouslyShowed()
        {
            prevShowedPiece = null;
        }

        public void ClearNextPieceToShow()
        {
            nextPieceToShow = null;
        }

        /// <summary>
        /// Returns 0 when no piece is shown.
        /// </summary>
        private int GetStatValue(Stats.Type statType)
        {
            int? statValue = currentlyShowedPiece?.MyPiece.GetStat(statType);
            return statValue ?? 0;
        }

        private string GetStatString(Stats.Type statType)
        {
            return GetStatValue(statType).ToString();
        }

        private void ShowCloseButton(bool show)
        {
            infoPanel.closeButton.SetActive(show);
        }

        private void EnableMainPanel(bool show)
        {
            infoPanel.gameObject.SetActive(show);
        }

        /// <summary>
        /// Camera motion blocks new shows only under keyboard/mouse input; gamepad input ignores
        /// it.
        /// </summary>
        private bool IsCameraAnimating()
        {
            return cameraSettings.IsCameraMoving && NonVrInput.IsKeyboardMouse;
        }
    }
}
