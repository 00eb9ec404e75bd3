/*
 * Runs the non-VR party panel: the player frames, the enemy and friend frames, the turn-meter
 * arrow, and the current player's action points and gold. Initialize hooks turn, input, settings
 * and gameplay-context events, and Tick is then called from outside to poll the turn controller.
 * Tick rebinds frames when the player-piece list changes, gives spare frames to players who own no
 * piece, refreshes health, action points and gold, and re-aims the arrow when the portraits or the
 * turn's piece change. The mouse drives the portrait and status popups by hover. A gamepad uses a
 * three-level navigation state, entered through the Party gameplay context. The push-to-talk
 * setting and key decide whether the local player's voice is muted.
 */
using System;
using System.Collections.Generic;
using Boardgame.BoardEntities;
using Boardgame.NonVR.Cards;
using Boardgame.Ui;
using Fidelity.Localization;
using Fidelity.Singleton;
using Fidelity.VectorExtensions;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;
using Vector2 = UnityEngine.Vector2;

namespace Boardgame.NonVR.Ui
{
    public class NonVrGroupView : MonoBehaviour
    {
        /// <summary>
        /// Frame i shows playerPieces[i] from the last rebind. Several loops stop at the first
        /// inactive frame, so active frames are expected to come first in the array.
        /// </summary>
        [SerializeField]
        private NonVrGroupFrame[] playerFrames;

        [SerializeField]
        private NonVRNonPlayerFrame enemyFrame;

        [SerializeField]
        private NonVRNonPlayerFrame friendFrame;

        [SerializeField]
        private Transform turnMeterArrow;

        [SerializeField]
        private GameObject controlPromptsHolder;

        [SerializeField]
        private ShowOnlyInGamepadMode controlPrompts;

        [SerializeField]
        private UIElementSwitcher statusControlPromptSwitcher;

        [SerializeField]
        private NonVrPortraitPopupController portraitPopupController;

        [SerializeField]
        private NonVrStatusEffectPopup statusEffectPopup;

        /// <summary>
        /// Holds the action-point views. It is hidden when the current piece is not a player, and
        /// AnimateTurnMeter moves it vertically with the arrow when the arrow targets a player
        /// frame.
        /// </summary>
        [SerializeField]
        [CanBeNull]
        private GameObject currentPlayerActionPointsGO;

        /// <summary>
        /// Slot views filled by UpdateActionPointSlots, where index 0 shows corruption state and
        /// the remaining indexes show points.
        /// </summary>
        [SerializeField]
        [CanBeNull]
        private NonVrActionPoint[] currentPlayerActionPoints;

        [SerializeField] [CanBeNull]
        private NonVrActionPoint currentPlayerCorruptionAP;

        [SerializeField] [CanBeNull]
        private NonVrGoldView currentPlayerGoldView;

        [SerializeField] [CanBeNull]
        private TMP_Text currentPlayerActionPointsText;

        [SerializeField]
        private LeanTweenType turnMeterTweenType;

        [SerializeField]
        private float turnMeterTweenDuration;

        private PieceAndTurnController pieceAndTurnController;

        private CosmeticsArtConfig cosmeticsArtConfig;

        /// <summary>
        /// Players with no piece who already have a placeholder frame, keyed by player id with
        /// their slot as the value. It is a subset of otherPlayersWithoutAnyPiece, and
        /// UpdatePlayersWithoutPiece logs an error when the two counts differ.
        /// </summary>
        private readonly Dictionary<PlayerId, int> otherPlayersWithoutAnyPieceAddedToThePartyView =
            new Dictionary<PlayerId, int>();

        /// <summary>
        /// Players from PlayerHub who currently own no piece, keyed by player id with their slot as
        /// the value. It is rebuilt incrementally on each Tick in UpdatePlayersWithoutPiece.
        /// </summary>
        private readonly Dictionary<PlayerId, int> otherPlayersWithoutAnyPiece = new Dictionary<PlayerId, int>();

        private string actionsRemainingOneTemplateString;
        private string actionsRemainingOtherTemplateString;

        /// <summary>
        /// Stored once in Awake so that Initialize and OnDestroy add and remove the same delegate
        /// instance on the static turn event.
        /// </summary>
        private PieceAndTurnController.PieceCallback newTurnStartedDelegate;
        /// <summary>
        /// The piece id reported by the latest OnNewTurn. Tick applies it through SetCurrentPiece,
        /// so the display changes on the next Tick rather than inside the event.
        /// </summary>
        private int startedTurnPieceId;

        private Piece currentPiece;
        /// <summary>
        /// Holds the LeanTween id of the running arrow tween, or -1 when none is running.
        /// AnimateTurnMeter cancels the running tween before starting a new one.
        /// </summary>
        private int turnMeterTweenId = -1;

        /// <summary>
        /// The ap value last drawn. It starts at 0, so a first reading of 0 leaves the views as
        /// they are until the value changes.
        /// </summary>
        private int currentPlayerActionPointsDisplay;
        /// <summary>
        /// The piece list last bound to the frames. It is compared element by element on each Tick
        /// to decide whether to rebind, and it starts as an empty array in Awake.
        /// </summary>
        private IReadOnlyList<Piece> playerPortraitDisplays;
        private NonVrUserSettingsController userSettings;
        private const NonVrSettingType pushToTalkSetting = NonVrSettingType.PushToTalk;
        private bool pushToTalkEnabled;
        private bool isInitialized;

        /// <summary>
        /// True while the Party gameplay context is active, which is when the gamepad navigate,
        /// cancel and submit handlers are subscribed. OnDestroy reads it to decide whether to
        /// unsubscribe them.
        /// </summary>
        private bool gamepadPreviewOpen;
        private VoiceSettings voiceSettings;
        /// <summary>
        /// The transform the arrow last tweened to. AnimateTurnMeter returns early when asked for
        /// the same target, and RefocusTurnMeterArrow clears it to force a new tween.
        /// </summary>
        public Transform currentTurnMeterTarget;
        /// <summary>
        /// The frame index passed with the last target, or -1 for the enemy or friend icon.
        /// RefocusTurnMeterArrow reuses it.
        /// </summary>
        private int currentGlowPlayerFrameIndex;
        private NonVRCardHandController cardHandController;

        /// <summary>
        /// Shows which level of UI (control prompts, portrait popup, status effect popup)
        /// is controlled by directional input.
        /// </summary>
        private enum PartyNavigationLevel
        {
            /// <summary>
            /// Portraits are available for selection.
            /// </summary>
            LevelOne_Portraits,
            /// <summary>
            /// Portrait popup is available for navigation.
            /// </summary>
            LevelTwo_PortraitOptions,
            /// <summary>
            /// Status effect popup is available for icon navigation.
            /// </summary>
            LevelTwo_PortraitStatuses
        }

        /// <summary>
        /// Selects which handler branch reacts to gamepad navigate, submit and cancel input.
        /// </summary>
        private PartyNavigationLevel partyNavigationLevel;
        /// <summary>
        /// Index into playerFrames of the gamepad-selected frame. It wraps within the active
        /// frames.
        /// </summary>
        private int gamepadSelectedPortraitIndex;
        /// <summary>
        /// Realtime of the last accepted navigation input. Input that arrives sooner than the pause
        /// time after it is ignored.
        /// </summary>
        private float gamepadSelectedPortraitNavigationTime;
        private const float GamepadSelectedPortraitNavigationPauseTime = 0.3f;

        /// <summary>
        /// Grid coordinates of the selected status icon. SetPartyNavigationLevel resets both to 0
        /// on every level change.
        /// </summary>
        private int gamepadSelectedStatusRow;
        private int gamepadSelectedStatusColumn;

        [UsedImplicitly]
        private void Awake()
        {
            // Both templates are formatted later with the action-point count as the first
            // argument. The "One" template is used when the count is exactly 1.
            actionsRemainingOneTemplateString = Locale.Instance.GetString("Ui/cardHand/actionsRemainingOne");
            actionsRemainingOtherTemplateString = Locale.Instance.GetString("Ui/cardHand/actionsRemainingOther");
            newTurnStartedDelegate = OnNewTurnStarted;

            // Starts with an empty list so that the first Tick can compare counts and rebind every
            // frame.
            playerPortraitDisplays = Array.Empty<Piece>();
        }

        public void Initialize(GameContext gameContext)
        {
            // Must run before Tick, because Tick and the handlers read these references.
            // isInitialized, set below, gates OnEnable and the teardown in OnDestroy.
            pieceAndTurnController = gameContext.pieceAndTurnController;
            cosmeticsArtConfig = gameContext.commonRegistry.cosmeticsArtConfigRegistry;
            voiceSettings = gameContext.voiceSettings;
            // The cast throws InvalidCastException unless the context's card hand controller is
            // the non-VR type. GetPlayerGoldAmount needs its preview members.
            cardHandController = (NonVRCardHandController)gameContext.cardHandController;

            PieceAndTurnController.OnNewTurn += newTurnStartedDelegate;

            portraitPopupController.Initialize(gameContext);
            NonVrInput.Instance.InputSystem.Common.enableTalking.performed += OnPushToTalkListen;

            for (int i = 0, playerFrameCount = playerFrames.Length; i < playerFrameCount; i++)
            {
                var playerFrame = playerFrames[i];
                playerFrame.Initialize(gameContext);
            }

            userSettings = gameContext.nonVr.userSettings;
            userSettings.SettingChanged += OnSettingChanged;
            // When settings are already loaded, the current push-to-talk value is applied now.
            // Otherwise it arrives through a later SettingChanged call.
            if (userSettings.AreSettingsLoaded)
                OnSettingChanged(userSettings.Current.GetSetting(NonVrSettingType.PushToTalk));

            isInitialized = true;

            NonVrInput.Instance.GameplayContext.GameplayContextChanged += OnGameplayContextChanged;
            NonVrInput.Instance.NavigationStyleChanged += OnNavigationStyleChanged;
        }

        /// <summary>
        /// Every level change closes the popups and resets the status selection to (0,0) first, so
        /// no popup from the previous level stays open. Level one restores the control prompts.
        /// Portrait options reselects the current frame (direction 0) and shows its popup after the
        /// scale tween. Statuses shows the popup for icon (0,0).
        /// </summary>
        private void SetPartyNavigationLevel(PartyNavigationLevel newLevel)
        {
            ClosePopups();
            gamepadSelectedStatusRow = 0;
            gamepadSelectedStatusColumn = 0;
            partyNavigationLevel = newLevel;
            switch (newLevel)
            {
                case PartyNavigationLevel.LevelOne_Portraits:
                    controlPromptsHolder.SetActive(true);
                    controlPrompts.CanShow = true;
                    break;
                case PartyNavigationLevel.LevelTwo_PortraitOptions:
                    SetPlayerPortraitPopupDisplayForGamepad(0, true);
                    portraitPopupController.TrySetControllerMode(true);
                    break;
                case PartyNavigationLevel.LevelTwo_PortraitStatuses:
                    UpdateStatusEffectPopupForGamepad();
                    break;
            }
        }

        private void ClosePopups()
        {
            controlPrompts.CanShow = false;
            SetPlayerPortraitPopupDisplayForGamepad(0, false);
            statusEffectPopup.SetVisible(false);
        }

        /// <summary>
        /// Entering Party resets the selection to the first frame, sets level one and subscribes
        /// the gamepad handlers. Any other context tears this down, but only if it was open, so
        /// handlers are not removed twice.
        /// </summary>
        private void OnGameplayContextChanged(GameplayContextType contextType)
        {
            var input = NonVrInput.Instance.InputSystem.PartyUI;
            if (contextType == GameplayContextType.Party)
            {
                gamepadPreviewOpen = true;

                gamepadSelectedPortraitIndex = 0;
                SetPartyNavigationLevel(PartyNavigationLevel.LevelOne_Portraits);
                // Reselects frame 0 with the popup hidden. This scales the frame and aligns the
                // control prompts to it through the scale callback.
                SetPlayerPortraitPopupDisplayForGamepad(0, false);

                input.navigate.performed += OnGamepadNavigatePartyView;
                input.cancel.performed += OnGamepadCancel;
                input.submit.performed += OnGamepadSubmit;

                portraitPopupController.TrySetControllerMode(false);
            }
            else
            {
                if (gamepadPreviewOpen)
                {
                    gamepadPreviewOpen = false;

                    SetPartyNavigationLevel(PartyNavigationLevel.LevelOne_Portraits);

                    portraitPopupController.TrySetControllerMode(false);
                    ClosePopups();
                    HidePlayerPortraitPopup();

                    ResetPlayersFramesScale();

                    input.navigate.performed -= OnGamepadNavigatePartyView;
                    input.cancel.performed -= OnGamepadCancel;
                    input.submit.performed -= OnGamepadSubmit;
                }
            }
        }

        /// <summary>
        /// Ignores every setting except push-to-talk, and state &gt; 0 means enabled. When enabled,
        /// the local player is muted until the push-to-talk key is held. For example, state 1 calls
        /// MutePlayer(mySlot, true), and state 0 unmutes.
        /// </summary>
        private void OnSettingChanged([NotNull] NonVrSetting nonVrSetting)
        {
            if (nonVrSetting.type != NonVrSettingType.PushToTalk)
                return;
            var isEnabled = nonVrSetting.state > 0;
            pushToTalkEnabled = isEnabled;
            Prototyping.RG.Log($"[{GetType().Name}] Enable Push-To-Talk control: {isEnabled}");
            foreach (var frame in playerFrames)
            {
                if (frame != null && frame.IsLocalPlayer)
                    frame.EnablePushToTalkControl(isEnabled);
            }
            int mySlot = PlayerHub.MyPlayerSlot;
            voiceSettings.MutePlayer(mySlot, pushToTalkEnabled);
        }

        /// <summary>
        /// Only the first local-player frame gets the listen indicator.
        /// </summary>
        private void OnPushToTalkListen(bool listen)
        {
            foreach (var frame in playerFrames)
            {
                if (frame != null && frame.IsLocalPlayer)
                {
                    frame.OnPushToTalkListen(listen);
                    break;
                }
            }
            
            // With push-to-talk on, mute follows the key: a press (listen true) unmutes and a
            // release mutes. With it off, each press toggles the current mute state and releases
            // are ignored. For example, a muted player who presses the key becomes unmuted.
            if (pushToTalkEnabled)
            {
                voiceSettings.MutePlayer(PlayerHub.MyPlayerSlot, !listen);
            }
            else if (listen)
            {
                voiceSettings.MutePlayer(PlayerHub.MyPlayerSlot, !voiceSettings.IsPlayerMuted(PlayerHub.MyPlayerSlot));
            }
        }

        #region Unity Events

        /// <summary>
        /// The turn event is static, so the handler is removed before the isInitialized check and
        /// the destroyed view is not left subscribed to it.
        /// </summary>
        [UsedImplicitly]
        private void OnDestroy()
        {
            PieceAndTurnController.OnNewTurn -= newTurnStartedDelegate;

            if (!isInitialized)
                return;

            NonVrInput.Instance.InputSystem.Common.enableTalking.performed -= OnPushToTalkListen;
            userSettings.SettingChanged -= OnSettingChanged;
            NonVrInput.Instance.GameplayContext.GameplayContextChanged -= OnGameplayContextChanged;
            NonVrInput.Instance.NavigationStyleChanged -= OnNavigationStyleChanged;

            // These handlers are subscribed only while the Party context is open, so they are
            // unsubscribed only in that case.
            if (gamepadPreviewOpen)
            {
                var input = NonVrInput.Instance.InputSystem.PartyUI;
                input.navigate.performed -= OnGamepadNavigatePartyView;
                input.cancel.performed -= OnGamepadCancel;
                input.submit.performed -= OnGamepadSubmit;
            }
        }

        /// <summary>
        /// Hides both popups so that neither is left visible when the panel is shown again.
        /// </summary>
        [UsedImplicitly]
        private void OnDisable()
        {
            HidePlayerPortraitPopup();
            statusEffectPopup.SetVisible(false);
        }

        /// <summary>
        /// AnimateTurnMeter does nothing while the object is inactive and leaves the stored target
        /// unchanged. Re-aiming on enable therefore catches up with any turn change missed while
        /// disabled.
        /// </summary>
        [UsedImplicitly]
        private void OnEnable()
        {
            if (isInitialized)
                AnimateTurnMeterArrowToCurrentPiece();
        }

        #endregion

        private void OnNewTurnStarted(int pieceId)
        {
            startedTurnPieceId = pieceId;
        }

        /// <summary>
        /// Sets current piece param to whichever piece id Pubsub returned.
        /// </summary>
        /// <param name="pieceId"></param>
        /// <returns>True if the piece reference has changed. </returns>
        private bool SetCurrentPiece(int pieceId)
        {
            Piece piece = currentPiece;
            pieceAndTurnController.TryGetPiece(pieceId, out currentPiece);
            return currentPiece != piece;
        }

        /// <summary>
        /// Animate turn meter arrow to current piece frame.
        /// </summary>
        private void AnimateTurnMeterArrowToCurrentPiece()
        {
            if (currentPiece == null)
            {
                return;
            }

            // animate the arrow to enemies or friends icon, if the piece is *not* a player - it's a bot or enemy
            //      and its team is the corresponding team
            if (currentPiece.Team == Team.Two && !currentPiece.IsPlayer())
            {
                AnimateTurnMeterArrowToEnemiesIcon();
                return;
            }

            if (currentPiece.Team == Team.One && !currentPiece.IsPlayer())
            {
                AnimateTurnMeterArrowToFriendsIcon();
                return;
            }

            if (TryGetPlayerFrameIndexFromPieceId(currentPiece.networkID, out int i))
                AnimateTurnMeterArrowToPlayerFrame(i);
        }

        /// <summary>
        /// Clears the active indicator on every player frame. Passing -1 as the glow index keeps
        /// the action-points panel at its current height.
        /// </summary>
        private void AnimateTurnMeterArrowToEnemiesIcon()
        {
            for (int i = 0; i < playerFrames.Length; i++)
                playerFrames[i].SetIndicatorsForActivePayer(false);
            AnimateTurnMeter(enemyFrame.turnMeterArrowPosition, -1);
            enemyFrame.AnimateActiveState(true);
            friendFrame.AnimateActiveState(false);
        }

        private void AnimateTurnMeterArrowToFriendsIcon()
        {
            for (int i = 0; i < playerFrames.Length; i++)
                playerFrames[i].SetIndicatorsForActivePayer(false);
            AnimateTurnMeter(friendFrame.turnMeterArrowPosition, -1);
            enemyFrame.AnimateActiveState(false);
            friendFrame.AnimateActiveState(true);
        }

        /// <summary>
        /// Exactly one player frame, the target, keeps its active indicator, and both non-player
        /// frames are set inactive.
        /// </summary>
        private void AnimateTurnMeterArrowToPlayerFrame(int playerFrameIndex)
        {
            Transform target = playerFrames[playerFrameIndex].TurnMeterArrowTarget;
            for (int i = 0; i < playerFrames.Length; i++)
                playerFrames[i].SetIndicatorsForActivePayer(i == playerFrameIndex);
            AnimateTurnMeter(target, playerFrameIndex);
            enemyFrame.AnimateActiveState(false);
            friendFrame.AnimateActiveState(false);
        }

        /// <summary>
        /// Returns early while inactive or when the target is unchanged, so repeated calls with the
        /// same target do not restart the tween.
        /// </summary>
        private void AnimateTurnMeter(Transform targetTransform, int glowPlayerFrameIndex)
        {
            if (!gameObject.activeInHierarchy || currentTurnMeterTarget == targetTransform)
                return;

            currentTurnMeterTarget = targetTransform;
            currentGlowPlayerFrameIndex = glowPlayerFrameIndex;
            
            // Cancels the running tween so that two tweens never write the arrow position at once.
            if (turnMeterTweenId != -1)
            {
                LeanTween.cancel(gameObject, turnMeterTweenId);
                turnMeterTweenId = -1;
            }

            int playerFrameCount = playerFrames.Length;
            Vector3 turnMeterArrowFromPosition = Vector3.zero;
            Vector3 turnMeterArrowToPosition = Vector3.zero;
            Vector3 actionPointsFromPosition = Vector3.zero;
            Vector3 actionPointsToPosition = Vector3.zero;

            Transform actionPointsTransform = currentPlayerActionPointsGO.transform;

            // Start positions are read in setOnStart, when the tween actually begins, so a
            // retarget continues from wherever the arrow has stopped. Only Y changes. For example,
            // an arrow at (10, 200, 0) with a target at y 120 tweens to (10, 120, 0).
            // LerpUnclamped lets overshooting ease types pass the target.
            turnMeterTweenId = LeanTween.value(gameObject, 0f, 1f, turnMeterTweenDuration)
                .setEase(turnMeterTweenType)
                .setOnStart(() =>
                {
                    turnMeterArrowFromPosition = turnMeterArrow.position;
                    turnMeterArrowToPosition = turnMeterArrowFromPosition.WithY(targetTransform.position.y);
                    actionPointsFromPosition = actionPointsTransform.position;
                    actionPointsToPosition = actionPointsFromPosition;
                    // The action-points panel follows the arrow's Y only for a valid player-frame
                    // index. With -1, from and to are equal, so the panel stays put.
                    if (glowPlayerFrameIndex >= 0 && glowPlayerFrameIndex < playerFrameCount)
                        actionPointsToPosition = actionPointsFromPosition.WithY(turnMeterArrowToPosition.y);
                })
                .setOnUpdate(t =>
                {
                    turnMeterArrow.position = Vector3.LerpUnclamped(turnMeterArrowFromPosition, turnMeterArrowToPosition, t);
                    actionPointsTransform.position = Vector3.LerpUnclamped(actionPointsFromPosition, actionPointsToPosition, t);
                })
                .id;
        }

        /// <summary>
        /// Gets index of player frame with matching piece id.
        /// </summary>
        /// <param name="pieceId"></param>
        /// <param name="playerFrameIndex"></param>
        /// <returns></returns>
        private bool TryGetPlayerFrameIndexFromPieceId(int pieceId, out int playerFrameIndex)
        {
            for (int i = 0, playerFrameCount = playerFrames.Length; i < playerFrameCount; i++)
            {
                var frame = playerFrames[i];
                if (frame.PieceId != pieceId)
                    continue;
                playerFrameIndex = i;
                return true;
            }

            playerFrameIndex = -1;
            return false;
        }

        /// <summary>
        /// A null icon leaves the popup contents untouched. The callers set visibility separately.
        /// </summary>
        private void UpdatePlayerFrameStatusEffectPopup(NonVrStatusEffectIcon statusEffectIcon)
        {
            if (statusEffectIcon != null)
            {
                statusEffectPopup.SetPosition(statusEffectIcon.transform.position);
                statusEffectPopup.SetIcon(statusEffectIcon.IconImageSprite);
                statusEffectPopup.SetDuration(statusEffectIcon);
                statusEffectPopup.SetTitle(statusEffectIcon.Title);
                statusEffectPopup.SetDescription(statusEffectIcon.Description);
            }
        }

        /// <summary>
        /// Called each frame by the owner after Initialize. Frames are rebound before
        /// SetCurrentPiece, so that the arrow lookup in AnimateTurnMeterArrowToCurrentPiece sees
        /// the new PieceIds. Pieceless players are placed after the rebind so they fill only frames
        /// left free.
        /// </summary>
        public void Tick()
        {
            Vector3 mousePosition = NonVrInput.MousePosition;

            List<Piece> playerPieces = pieceAndTurnController.GetPlayerPieces();
            bool enemyExists = pieceAndTurnController.GetNumberOfEnemyPieces() > 0;
            bool botExists = pieceAndTurnController.GetNumberOfBotPieces() > 0;
            enemyFrame.Enable(enemyExists);
            friendFrame.Enable(botExists);

            bool playerPortraitDisplayChanged = SetPlayerPortraitDisplays(playerPieces);
            bool currentPieceChanged = SetCurrentPiece(startedTurnPieceId);
            UpdatePlayersWithoutPiece();
            SetPlayerHealthDisplays(playerPieces);
            SetCurrentPlayerActionPointsDisplay(GetCurrentPlayerActionPoints(), GetCurrentPlayerCorruptedActionPoints());
            SetPlayerGoldDisplay(GetPlayerGoldAmount());

            // Mouse mode drives the popups by hover. Gamepad mode updates the status control
            // prompt, and drops back to portrait selection when the selected frame no longer shows
            // any status.
            if (NonVrInput.IsKeyboardMouse)
            {
                // Update player frame portrait popup
                SetPlayerPortraitPopupDisplay(mousePosition, null);
            }
            else
            {
                bool currentGroupFrameHasStatuses = GetSelectedFrame().DisplayedStatusCount > 0;
                if (currentGroupFrameHasStatuses)
                {
                    statusControlPromptSwitcher.Activate1();
                }
                else
                {
                    statusControlPromptSwitcher.Activate2();
                    if (partyNavigationLevel == PartyNavigationLevel.LevelTwo_PortraitStatuses)
                        SetPartyNavigationLevel(PartyNavigationLevel.LevelOne_Portraits);
                }

                if (partyNavigationLevel == PartyNavigationLevel.LevelTwo_PortraitStatuses)
                    UpdateStatusEffectPopupForGamepad();
            }

            // The arrow is re-aimed only when the portraits or the turn's piece changed, which
            // avoids restarting the tween on every Tick.
            if (playerPortraitDisplayChanged || currentPieceChanged)
                AnimateTurnMeterArrowToCurrentPiece();
        }

        /// <summary>
        /// Turns the selected column and row into an icon. The popup shows only when an icon exists
        /// at that cell and the level is statuses.
        /// </summary>
        private void UpdateStatusEffectPopupForGamepad()
        {
            NonVrStatusEffectIcon statusEffectIcon = GetSelectedFrame().GetStatusEffectIconFromSelectionCoordinate(
                gamepadSelectedStatusColumn,
                gamepadSelectedStatusRow);

            UpdatePlayerFrameStatusEffectPopup(statusEffectIcon);

            statusEffectPopup.SetVisible(statusEffectIcon != null && partyNavigationLevel == PartyNavigationLevel.LevelTwo_PortraitStatuses);
        }

        /// <summary>
        /// Returns false without changes when the piece list matches the last one. Otherwise,
        /// frames 0 to count-1 are bound to pieces and the rest are reset. For example, 3 pieces
        /// and 4 frames bind frames 0 to 2 and reset frame 3.
        /// </summary>
        private bool SetPlayerPortraitDisplays(IReadOnlyList<Piece> playerPieces)
        {
            if (PlayerPortraitDisplaysEqual(playerPortraitDisplays, playerPieces))
                return false;

            // Detaches status views from the frames they were bound to under the previous list,
            // using the old indexes. Without this, a status controller could keep updating a frame
            // that now shows a different piece.
            for (int i = 0, previousPlayerPieceCount = playerPortraitDisplays.Count; i < previousPlayerPieceCount; i++)
            {
                Piece previousPlayerPiece = playerPortraitDisplays[i];
                NonVrGroupFrame previousPlayerFrame = playerFrames[i];

                previousPlayerPiece.GetStatusEffectsController()?.RemoveView(previousPlayerFrame);
            }

            int playerCount = playerPieces.Count;
            for (int i = 0, playerFrameCount = playerFrames.Length; i < playerFrameCount; i++)
            {
                NonVrGroupFrame playerFrame = playerFrames[i];
                if (i < playerCount)
                {
                    Piece player = playerPieces[i];
                    int playerPieceId = player.networkID;
                    PortraitSetting portrait = PortraitSetting.GetForPiece(player, pieceAndTurnController, cosmeticsArtConfig);
                    StatusEffectsController statusEffectsController = player.GetStatusEffectsController();
                    // slot is used below only when greater than -1.
                    pieceAndTurnController.TryGetPlayerSlotFromPieceId(playerPieceId, out var slot);

                    playerFrame.gameObject.SetActive(true);
                    playerFrame.PieceId = playerPieceId;
                    playerFrame.SetReferencedPlayerSlot(slot);
                    // The push-to-talk control is set only for frames that have a slot, and only
                    // once settings are loaded. Before loading, pushToTalkEnabled has not been
                    // read from settings yet.
                    if (userSettings != null && slot > -1 && userSettings.AreSettingsLoaded)
                        playerFrame.EnablePushToTalkControl(pushToTalkEnabled);
                    playerFrame.SetPortrait(portrait, cosmeticsArtConfig);
                    if (statusEffectsController != null)
                        statusEffectsController.AddAndSyncView(playerFrame);
                }
                else
                {
                    playerFrame.Reset();
                }
            }

            // The placeholder record is cleared because the rebind reset or reused frames. This
            // lets UpdatePlayersWithoutPiece assign frames again in the same Tick.
            playerPortraitDisplays = playerPieces;
            otherPlayersWithoutAnyPieceAddedToThePartyView.Clear();

            return true;
        }

        /// <summary>
        /// Compares with != index by index, so the same pieces in a new order count as a change and
        /// cause a rebind.
        /// </summary>
        private static bool PlayerPortraitDisplaysEqual(IReadOnlyList<Piece> a, IReadOnlyList<Piece> b)
        {
            int count = a.Count;
            if (count != b.Count)
                return false;
            for (int i = 0; i < count; i++)
            {
                if (a[i] != b[i])
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Relies on the same index mapping as the rebind, and needs no more pieces than frames.
        /// For example, 30 of 50 health gives Ratio(30, 50).
        /// </summary>
        private void SetPlayerHealthDisplays(IReadOnlyList<Piece> playerPieces)
        {
            for (int i = 0, playerPieceCount = playerPieces.Count; i < playerPieceCount; i++)
            {
                Piece player = playerPieces[i];
                NonVrGroupFrame playerFrame = playerFrames[i];

                playerFrame.SetHealth(new Ratio(player.GetHealth(), player.GetMaxHealth()));
                playerFrame.SetArmor(new Ratio(player.GetArmor(), player.GetMaxArmor()));
                playerFrame.SetMagicArmor(new Ratio(player.GetMagicArmor(), player.GetMaxMagicArmor()));
            }
        }

        /// <summary>
        /// Returns -1 when there is no current piece or it is not a player. This sentinel hides the
        /// action-points panel.
        /// </summary>
        private int GetCurrentPlayerActionPoints()
        {
            if (currentPiece != null && currentPiece.IsPlayer())
                return currentPiece.GetActionPoints();
            return -1;
        }

        private int GetCurrentPlayerCorruptedActionPoints()
        {
            if (currentPiece != null && currentPiece.IsPlayer())
                return currentPiece.GetCorruptionAP();
            return -1;
        }

        /// <summary>
        /// Only a change in ap causes a redraw. cap is read only when ap changes. A negative ap
        /// hides the panel. The text uses the singular template for exactly 1 and the plural one
        /// otherwise, including 0.
        /// </summary>
        private void SetCurrentPlayerActionPointsDisplay(int ap, int cap)
        {
            if (currentPlayerActionPointsDisplay == ap)
                return;

            if (ap < 0)
            {
                currentPlayerActionPointsGO.SetActive(false);
            }
            else
            {
                UpdateActionPointSlots(currentPlayerActionPoints, ap, cap);

                currentPlayerActionPointsText.text = string.Format(
                    ap == 1 ? actionsRemainingOneTemplateString : actionsRemainingOtherTemplateString, ap);

                currentPlayerActionPointsGO.SetActive(true);
            }

            currentPlayerActionPointsDisplay = ap;
        }

        /// <summary>
        /// Slot 0 stays active and shows only whether any corruption point exists. Slot 1 is always
        /// active and lit when ap + cap exceeds 1. Higher slots are active while their index is
        /// below ap + cap. For example, ap 2 and cap 1 give a total of 3: slot 0 shows corruption,
        /// slot 1 is lit, slot 2 is active and slot 3 is inactive.
        /// </summary>
        private static void UpdateActionPointSlots(
            [NotNull] IReadOnlyList<NonVrActionPoint> actionPointViews,
            int playerActionPoints, int playerCorruptionAP)
        {
            for (int i = 0, apViewCount = actionPointViews.Count; i < apViewCount; i++)
            {
                NonVrActionPoint apView = actionPointViews[i];
                if (i < 2)
                {
                    if (i == 0)
                    {
                        if (playerCorruptionAP > 0)
                        {
                            apView.ShowCorruption(true);
                        }
                        else
                        {
                            apView.ShowCorruption(false);
                        }
                    }
                    else
                    {
                        if (playerActionPoints == 1 && playerCorruptionAP == 1)
                        {
                            apView.Show(true);
                            apView.gameObject.SetActive(true);
                        }
                        else
                        {
                            apView.Show(i < playerActionPoints + playerCorruptionAP);
                            apView.gameObject.SetActive(true);
                        }
                    }
                }
                else
                {
                    apView.gameObject.SetActive((i < playerActionPoints + playerCorruptionAP));
                }
            }
        }

        /// <summary>
        /// Returns -1 to hide the gold view. While another piece's cards are previewed, the preview
        /// piece's gold is shown, except in skirmish during a non-player turn. Skirmish otherwise
        /// shows the current player piece's gold. Other modes show the gold of the local player's
        /// piece whose turn it is, or -1 if there is none.
        /// </summary>
        private int GetPlayerGoldAmount()
        {
            bool currentPieceIsNotPlayer = currentPiece == null || !currentPiece.IsPlayer();
            if (cardHandController.IsPreviewingOtherPieceCards)
                return GameHub.GameModeSkirmish && currentPieceIsNotPlayer
                    ? -1
                    : cardHandController.cardHandPreviewPiece.GetGoldAmount();

            if (GameHub.GameModeSkirmish)
            {
                return currentPieceIsNotPlayer
                    ? -1
                    : currentPiece.GetGoldAmount();
            }

            var myPieces = pieceAndTurnController.GetPlayerPieces(PlayerHub.MyPlayerID);
            return myPieces.Find(p => pieceAndTurnController.IsMyPieceAndMyTurn(p.networkID))
                ?.GetGoldAmount() ?? -1;
        }

        /// <summary>
        /// A missing gold view makes this a no-op. Negative amounts hide the view.
        /// </summary>
        private void SetPlayerGoldDisplay(int goldAmount)
        {
            if (currentPlayerGoldView == null)
                return;

            if (goldAmount < 0)
            {
                currentPlayerGoldView.gameObject.SetActive(false);
            }
            else
            {
                currentPlayerGoldView.gameObject.SetActive(true);
                currentPlayerGoldView.GoldAmount = goldAmount;
            }
        }

        /// <summary>
        /// Checks if portrait or status is currently being hovered on.
        /// Mouse version
        /// </summary>
        /// <param name="mousePosition"></param>
        /// <param name="canvasCamera"></param>
        private void SetPlayerPortraitPopupDisplay(Vector3 mousePosition, Camera canvasCamera)
        {
            bool mouseIsOverPortraitScreenSpace = false;

            for (int i = 0, playerFrameCount = playerFrames.Length; i < playerFrameCount; i++)
            {
                NonVrGroupFrame playerFrame = playerFrames[i];
                // Stops at the first inactive frame, relying on active frames coming first.
                if (!playerFrame.isActiveAndEnabled)
                    break;

                if (playerFrame.PortraitContainsScreenPoint(mousePosition, canvasCamera))
                {
                    // We found a hovered portrait
                    mouseIsOverPortraitScreenSpace = true;
                    portraitPopupController.SetPopupFromPlayerFrame(playerFrame, false);
                    portraitPopupController.SetPopupVisibility(true);
                    break;
                }
            }

            // Hides the popup only when the mouse is over neither a portrait nor the popup, so
            // moving from a portrait onto its popup keeps it open.
            if (!mouseIsOverPortraitScreenSpace
                && portraitPopupController.IsPopupVisible
                && !portraitPopupController.PopupContainsScreenPoint(mousePosition, canvasCamera))
            {
                HidePlayerPortraitPopup();
            }

            // Get new status effect display as well
            NonVrStatusEffectIcon statusEffectIcon = null;
            if (!portraitPopupController.IsPopupVisible)
            {
                for (int i = 0, playerFrameCount = playerFrames.Length; i < playerFrameCount; i++)
                {
                    NonVrGroupFrame playerFrame = playerFrames[i];
                    if (!playerFrame.isActiveAndEnabled)
                        break;

                    statusEffectIcon = playerFrame.GetStatusEffectIconAtScreenPoint(mousePosition, canvasCamera);
                    if (statusEffectIcon != null)
                    {
                        UpdatePlayerFrameStatusEffectPopup(statusEffectIcon);
                        break;
                    }
                }
            }

            statusEffectPopup.SetVisible(statusEffectIcon != null);
        }

        /// <summary>
        /// Forgets the player as pieceless. If they held a placeholder frame, the frame with their
        /// slot is reset. Frames that show pieces are left to the next rebind.
        /// </summary>
        public void OtherPlayerDisconnected(PlayerId disconnectedPlayerId, int slot)
        {
            otherPlayersWithoutAnyPiece.Remove(disconnectedPlayerId);
            if (otherPlayersWithoutAnyPieceAddedToThePartyView.ContainsKey(disconnectedPlayerId))
            {
                otherPlayersWithoutAnyPieceAddedToThePartyView.Remove(disconnectedPlayerId);
                for (int i = 0, playerFrameCount = playerFrames.Length; i < playerFrameCount; i++)
                {
                    NonVrGroupFrame playerFrame = playerFrames[i];
                    if (playerFrame.PlayerSlot == slot)
                    {
                        playerFrame.Reset();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Clears both pieceless records and resets every frame, so the next Tick rebinds from
        /// scratch.
        /// </summary>
        public void OnLocalPlayerDisconnects()
        {
            otherPlayersWithoutAnyPiece.Clear();
            otherPlayersWithoutAnyPieceAddedToThePartyView.Clear();

            for (int i = 0, playerFrameCount = playerFrames.Length; i < playerFrameCount; i++)
            {
                NonVrGroupFrame playerFrame = playerFrames[i];
                playerFrame.Reset();
            }
        }

        /// <summary>
        /// Runs in four steps. It drops pieceless entries whose slot's frame now shows a piece,
        /// syncs the pieceless set from PlayerHub.Players, gives each unplaced pieceless player the
        /// first free frame, and logs an error when some player got no frame. For example, 3
        /// players with only 2 piece-owning players bind frames 0 and 1, and the third player gets
        /// frame 2 as a placeholder.
        /// </summary>
        private void UpdatePlayersWithoutPiece()
        {
            // All players have a piece
            if (playerPortraitDisplays.Count == 4)
                return;

            for (int i = 0, playerFrameCount = playerFrames.Length; i < playerFrameCount; i++)
            {
                NonVrGroupFrame playerFrame = playerFrames[i];
                // ContainsValue searches by slot, and the value side holds slots.
                if (otherPlayersWithoutAnyPiece.ContainsValue(playerFrame.PlayerSlot) && playerFrame.PieceId > -1
                    && playerFrame.isActiveAndEnabled)
                {
                    PlayerId playerId = PlayerHub.GetPlayerFromSlot(playerFrame.PlayerSlot);
                    otherPlayersWithoutAnyPiece.Remove(playerId);
                    otherPlayersWithoutAnyPieceAddedToThePartyView.Remove(playerId);
                }
            }

            foreach (PlayerHub.PlayerData player in PlayerHub.Players)
            {
                if (pieceAndTurnController.PlayerHasPieces(player.PlayerId))
                {
                    otherPlayersWithoutAnyPiece.Remove(player.PlayerId);
                    if (otherPlayersWithoutAnyPieceAddedToThePartyView.ContainsKey(player.PlayerId))
                        otherPlayersWithoutAnyPieceAddedToThePartyView.Remove(player.PlayerId);
                }
                else if (!otherPlayersWithoutAnyPiece.ContainsKey(player.PlayerId))
                {
                    // Guarded by ContainsKey, so Add never meets a duplicate key.
                    otherPlayersWithoutAnyPiece.Add(player.PlayerId, player.Slot);
                }
            }

            foreach (KeyValuePair<PlayerId, int> piecelessPlayer in otherPlayersWithoutAnyPiece)
            {
                PlayerId playerId = piecelessPlayer.Key;
                if (otherPlayersWithoutAnyPieceAddedToThePartyView.ContainsKey(playerId))
                    continue;

                int playerSlot = piecelessPlayer.Value;
                for (int i = 0, playerFrameCount = playerFrames.Length; i < playerFrameCount; i++)
                {
                    NonVrGroupFrame playerFrame = playerFrames[i];
                    // Skips frames that show a piece or already hold a placeholder. The PieceId of
                    // -1 assigned below marks a frame that has no piece.
                    if (playerFrame.PieceId > -1 || playerFrame.IsPlayerWithoutPiece)
                        continue;

                    // The placeholder shows the filtered nickname and a team and slot color, with
                    // no portrait art.
                    var portrait = new PortraitSetting()
                    {
                        name = PlayerHub.GetFilteredPlayerNickName(playerId),
                        color = PortraitSetting.GetColor(PlayerHub.GetPlayerTeam(playerId), playerSlot),
                        portrait = CosmeticsArtConfig.PortraitType.None
                    };

                    playerFrame.gameObject.SetActive(true);
                    playerFrame.PieceId = -1;
                    playerFrame.IsPlayerWithoutPiece = true;
                    playerFrame.SetReferencedPlayerSlot(playerSlot);
                    if (userSettings != null && playerSlot > -1 && userSettings.AreSettingsLoaded)
                        playerFrame.EnablePushToTalkControl(pushToTalkEnabled);
                    playerFrame.SetPortrait(portrait, cosmeticsArtConfig);

                    otherPlayersWithoutAnyPieceAddedToThePartyView.Add(playerId, playerSlot);
                    Log(
                        $"added player without any piece, slot: {playerSlot.ToString()}, playersWithoutAnyPiece: {otherPlayersWithoutAnyPiece.Count}, playersWithoutAnyPieceAddedToThePartyView {otherPlayersWithoutAnyPieceAddedToThePartyView.Count}");
                    // One frame per pieceless player, then on to the next player.
                    break;
                }
            }

            {
                // The counts differ when the frames ran out before every pieceless player was
                // placed.
                if (otherPlayersWithoutAnyPiece.Count != otherPlayersWithoutAnyPieceAddedToThePartyView.Count)
                    LogError("Failed to assign frames to all players without piece, playersWithoutAnyPiece: " +
                             otherPlayersWithoutAnyPiece.Count.ToString());
            }
        }

        #region Gamepads

        /// <summary>
        /// Displays portrait popup frame for a given navigation index.
        /// </summary>
        private void SetPlayerPortraitPopupDisplayForGamepad(int navigationDirection, bool showPopupOnComplete)
        {
            // Negated so positive vertical input moves to a lower index. For example, with 3
            // active frames, index 0 and up (+1), the new index is (0 - 1 + 3) % 3 = 2. Adding the
            // count keeps the left side non-negative for C#'s %, for steps of at most the count. A
            // direction of 0 reselects the current frame.
            navigationDirection *= -1;

            // Get active players count
            int activePlayersCount = 0;
            for (int i = 0, playerFrameCount = playerFrames.Length; i < playerFrameCount; i++)
            {
                var playerFrame = playerFrames[i];
                if (!playerFrame.isActiveAndEnabled)
                    break;
                activePlayersCount++;
            }

            // With no active frame there is nothing to select, and the modulo below would divide
            // by zero.
            if (activePlayersCount == 0)
            {
                Prototyping.RG.Log("Missing active players frames");
                HidePlayerPortraitPopup();
                return;
            }

            // The prompts are hidden while the frames scale. The callback shows them again,
            // aligned to the selected frame's Y.
            controlPromptsHolder.SetActive(false);

            // Navigate portraits in a cycle
            gamepadSelectedPortraitIndex = 
                (gamepadSelectedPortraitIndex + navigationDirection + activePlayersCount) % activePlayersCount;

            // Scale selected frame
            var selectedFrame = GetSelectedFrame();
            // Scales up the selected frame and scales down the others. Once the selected frame
            // finishes, the callback sets the popup from it, shows the popup if asked, and
            // retweens the arrow toward its current target.
            foreach (var frame in playerFrames)
            {
                if (frame == selectedFrame)
                    frame.ScaleSelected(true, true, () =>
                    {
                        portraitPopupController.SetPopupFromPlayerFrame(selectedFrame, false);
                        portraitPopupController.SetPopupVisibility(showPopupOnComplete);
                        controlPromptsHolder.transform.position = controlPromptsHolder.transform.position.WithY(
                            selectedFrame.transform.position.y);
                        controlPromptsHolder.SetActive(true);

                        RefocusTurnMeterArrow();
                    });
                else
                    frame.ScaleSelected(false, true, null);
            }
        }

        /// <summary>
        /// Returns null when the index is outside the frame array.
        /// </summary>
        private NonVrGroupFrame GetSelectedFrame()
        {
            if (gamepadSelectedPortraitIndex < 0 ||
                gamepadSelectedPortraitIndex >= playerFrames.Length)
                return null;

            return playerFrames[gamepadSelectedPortraitIndex];
        }

        /// <summary>
        /// Clearing the stored target defeats AnimateTurnMeter's same-target guard, so the arrow
        /// retweens to the Y the target has now.
        /// </summary>
        private void RefocusTurnMeterArrow()
        {
            if (currentTurnMeterTarget != null)
            {
                var oldTurnMeterTarget = currentTurnMeterTarget;
                currentTurnMeterTarget = null;
                AnimateTurnMeter(oldTurnMeterTarget, currentGlowPlayerFrameIndex);
            }
        }

        private void HidePlayerPortraitPopup()
        {
            portraitPopupController.SetPopupVisibility(false);
        }

        /// <summary>
        /// Cancel button event.
        /// </summary>
        private void OnGamepadCancel()
        {
            portraitPopupController.TrySetControllerMode(false);

            if (partyNavigationLevel == PartyNavigationLevel.LevelOne_Portraits)
            {
                // Return to default gameplay context
                NonVrInput.Instance.GameplayContext.SetContextToDefault();
            }
            else if (partyNavigationLevel == PartyNavigationLevel.LevelTwo_PortraitOptions ||
                     partyNavigationLevel == PartyNavigationLevel.LevelTwo_PortraitStatuses)
            {
                // Return to group frame selection
                SetPartyNavigationLevel(PartyNavigationLevel.LevelOne_Portraits);
            }
        }

        /// <summary>
        /// Submit button event.
        /// </summary>
        private void OnGamepadSubmit()
        {
            if (partyNavigationLevel == PartyNavigationLevel.LevelOne_Portraits)
                SetPartyNavigationLevel(PartyNavigationLevel.LevelTwo_PortraitOptions);
            else if (partyNavigationLevel == PartyNavigationLevel.LevelTwo_PortraitOptions)
                portraitPopupController.ConfirmSelected();
        }

        /// <summary>
        /// Navigation input event.
        /// </summary>
        private void OnGamepadNavigatePartyView(Vector2 input)
        {
            if (input == Vector2.zero
                || Time.realtimeSinceStartup - gamepadSelectedPortraitNavigationTime <
                GamepadSelectedPortraitNavigationPauseTime)
                return;

            gamepadSelectedPortraitNavigationTime = Time.realtimeSinceStartup;

            // Rounding counts stick values past half on an axis as a step. A diagonal such as
            // (0.7, 0.7) gives 1 on both axes.
            int horizontalD = Mathf.RoundToInt(input.x);
            int verticalD = Mathf.RoundToInt(input.y);
            // At portrait level, left cancels, vertical cycles portraits, and right enters the
            // statuses level when the selected frame has any status. Left is checked first, then
            // vertical, so a down-left input cancels.
            if (partyNavigationLevel == PartyNavigationLevel.LevelOne_Portraits)
            {
                if (horizontalD < 0)
                {
                    OnGamepadCancel();
                }
                else if (verticalD != 0)
                {
                    // Display Portrait popup
                    SetPlayerPortraitPopupDisplayForGamepad(verticalD, false);
                }
                else
                {
                    //turn statuses on
                    if (horizontalD > 0 && GetSelectedFrame().DisplayedStatusCount > 0)
                        SetPartyNavigationLevel(PartyNavigationLevel.LevelTwo_PortraitStatuses);
                }
            }
            else if (partyNavigationLevel == PartyNavigationLevel.LevelTwo_PortraitOptions)
            {
                // In portrait options, left backs out and vertical moves the option selection by
                // the rounded step.
                if (horizontalD < 0)
                {
                    OnGamepadCancel();
                }
                else if (verticalD != 0)
                {
                    portraitPopupController.ChangeSelectionByDelta(verticalD);
                }
            }
            else if (partyNavigationLevel == PartyNavigationLevel.LevelTwo_PortraitStatuses)
            {
                // Horizontal input moves the column, and moving left of column 0 returns to
                // portraits. If the new cell is empty, moving past the last column wraps to 0, and
                // otherwise the row is moved up one, which handles a shorter last row.
                NonVrGroupFrame groupFrame = GetSelectedFrame();
                if (groupFrame != null && groupFrame.DisplayedStatusCount > 0)
                {
                    if (horizontalD != 0)
                    {
                        gamepadSelectedStatusColumn += horizontalD;

                        if (gamepadSelectedStatusColumn < 0)
                        {
                            SetPartyNavigationLevel(PartyNavigationLevel.LevelOne_Portraits);
                        }
                        else if (groupFrame.GetStatusEffectIconFromSelectionCoordinate(gamepadSelectedStatusColumn,
                                     gamepadSelectedStatusRow) == null)
                        {
                            if (gamepadSelectedStatusColumn >= groupFrame.StatusColumnCount)
                                gamepadSelectedStatusColumn = 0;
                            else
                                gamepadSelectedStatusRow--;
                        }
                    }
                    else
                    {
                        // The row count is capped by the number of shown statuses, and it is at
                        // least 1 here because of the check above. For example, with 3 rows but 2
                        // statuses, row 1 with input -1 gives (1 - 1 + 2) % 2 = 0. With one status
                        // there is nothing to move to, so it returns.
                        int statusRowCount = Mathf.Min(groupFrame.StatusRowCount, groupFrame.DisplayedStatusCount);
                        int newStatusRow = (gamepadSelectedStatusRow + verticalD + statusRowCount) % statusRowCount;
                        if (groupFrame.DisplayedStatusCount <= 1)
                            return;

                        gamepadSelectedStatusRow = newStatusRow;
                        // If the new row is shorter than the current column allows, the column
                        // steps back one so the selection lands on an icon.
                        if (groupFrame.GetStatusEffectIconFromSelectionCoordinate(gamepadSelectedStatusColumn,
                                gamepadSelectedStatusRow) == null)
                        {
                            gamepadSelectedStatusColumn--;
                        }
                    }

                    UpdateStatusEffectPopupForGamepad();
                }
            }
        }

        /// <summary>
        /// Leaving button navigation unscales every frame, so no frame stays enlarged under mouse
        /// control.
        /// </summary>
        private void OnNavigationStyleChanged(NavigationStyle navigationStyle)
        {
            if (navigationStyle != NavigationStyle.Buttons)
                ResetPlayersFramesScale();
        }

        /// <summary>
        /// Unscales every frame, then re-aims the arrow at its current target.
        /// </summary>
        private void ResetPlayersFramesScale()
        {
            foreach (NonVrGroupFrame frame in playerFrames)
                frame.ScaleSelected(false, false, null);

            RefocusTurnMeterArrow();
        }
        
        #endregion

        private void Log(string msg)
        {
        }

        /// <summary>
        /// Prefixes the error with this type's name.
        /// </summary>
        private void LogError(string msg)
        {
            Prototyping.RG.LogError(GetType().Name, msg);
        }
    }
}
