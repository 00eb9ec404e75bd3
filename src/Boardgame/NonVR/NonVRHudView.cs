/*
 * Drives the non-VR in-game HUD. Init builds the info panel, event indicator and received-cards
 * controllers from gameContext, wires the sidebar views, the dice outcome event, the NPC prompt
 * and the pause and concede buttons. OnEnable and OnDisable hook input, canvas-state and
 * gameplay-context events that keep the gamepad highlight in step between the NPC interaction
 * prompt and whichever NPC view is open. Tick has to be called from outside every frame; it
 * forwards to the child views and toggles the concede button. Init must run before Tick and the
 * info panel methods, because they use controllers that Init creates.
 */
using UnityEngine;
using Boardgame.BoardPiece;
using Boardgame.BoardEntities;
using Boardgame.Ui;
using Boardgame.NonVR.Ui;
using UnityEngine.Events;
using Prototyping;
using Boardgame.SerializableEvents;
using Boardgame.NonVR.Cards;

namespace Boardgame.NonVR
{
    /// <summary>
    /// Basic implementation of NonVR HUD for Board Game Local Hotseat MVP.
    /// </summary>
    public class NonVrHudView : StartupBehaviour, IHudController
    {
        public enum InfoPanelMode
        {
            Contextual,
            Docked,
        }

        [Header("Left Sidebar")]
        [SerializeField] private GameObject topLeft = null;
        [SerializeField] private NonVrHudMessageView messageView = null;
        [SerializeField] private NonVrGroupView groupView = null;

        [Header("Right Sidebar")]
        [SerializeField] private GameObject bottomRight = null;
        [SerializeField] private NonVrButton showPauseMenuButton = null;
        [SerializeField] private NonVrFillableMeterMana powderBar = null;

        [Header("Piece Info Panel")]
        [SerializeField] private NonVrInfoPanelView infoPanelView = null;
        [SerializeField] private RectTransform infoPanelRightPivot = null;
        [SerializeField] private RectTransform infoPanelRightTradePivot = null;
        [SerializeField] private RectTransform infoPanelLeftPivot = null;

        [Header("Informational Popups")]
        [SerializeField] private TeamReceivedCardsView receivedCardsView = null;
        [SerializeField] private NonVRDiceOutcomeView diceOutcomeView = null;
        [SerializeField] private NonVrEventIndicatorView eventView = null;

        [Header("NPC Interaction")]
        [SerializeField] private NonVrMerchantTradeCardSlot merchantTradeCardSlot = null;
        [SerializeField] private NonVrBeggarTradeCardSlot beggarTradeCardSlot = null;

        [SerializeField] private NonVrMerchantTradeUI nonVrMerchantTradeUI = null;
        [SerializeField] private NonVrSellswordInteractionUI nonVrSellswordInteractionUI = null;
        [SerializeField] private NonVrVillagerInteractionUI nonVrVillagerInteractionUI = null;
        [SerializeField] private NonVrBeggarInteractionUI nonVrBeggarInteractionUI = null;
        [SerializeField] private NonVrLoreDispenserInteractionUI nonVrLoreDispenserInteractionUI = null;
        [SerializeField] private NonVrNPCInteractionPrompt npcInteractionPrompt = null;

        [Header("PVP")]
        [SerializeField] private NonVrButton concedeButton = null;

        [Header("Control Prompts")]
        public NonVRCancelMoveView cancelMoveView = null;
        [SerializeField] private NonVrCursorControlPromptView contextualControlPromptView = null;
        [SerializeField] private GameObject gamepadPickUpPrompt = null;
        [SerializeField] private GameObject gamepadCancelPrompt = null;
        [SerializeField] private GamepadCrosshairScaler gamepadCrosshair = null;

        [Space]
        [SerializeField] private bool debugAddCardToHand = false;

        /// <summary>
        /// These controllers are null until Init runs. Tick, HideInfoPanel, ForceHideInfoPanel and
        /// GetCurrentInfoPanelPiece use infoPanelController without a null check.
        /// SetNPCInteractionButtonActive and SetWhetherTutorialPopupShown use ?. and so can be
        /// called before Init.
        /// </summary>
        private ReceivedCardsController receivedCardsController = null;
        private NonVrInfoPanelController infoPanelController = null;
        private EventIndicatorController eventIndicatorController = null;

        public override void InternalSetup()
        {
        }

        /// <summary>
        /// Exposes the message view to callers through the IEndTurnView interface.
        /// </summary>
        public IEndTurnView EndTurnView => messageView;

        public override void Init()
        {
            infoPanelController = new NonVrInfoPanelController(gameContext, infoPanelView, infoPanelLeftPivot,
                infoPanelRightPivot, infoPanelRightTradePivot);

            // The panel is hidden right after it is created. This call passes true, while
            // HideInfoPanel passes false.
            infoPanelController.Hide(true);

            eventIndicatorController = new EventIndicatorController(eventView, gameContext.pieceAndTurnController);

            messageView.Initialize(gameContext.pieceAndTurnController, gameContext.commonRegistry.cosmeticsArtConfigRegistry);
            groupView.Initialize(gameContext);
            powderBar.Initialize(gameContext.pieceAndTurnController.CardPowder);
            contextualControlPromptView.Initialize(gameContext.pieceAndTurnController);
            showPauseMenuButton.clickCallback = OnShowPauseMenuButtonClick;

            receivedCardsController = new ReceivedCardsController(gameContext, receivedCardsView);

            // Dice outcomes presented by the non-VR dice behaviour are routed to
            // OnPresentDiceOutcome.
            gameContext.nonVr.diceBehaviour.PresentDiceOutcome += OnPresentDiceOutcome;

            // The on-screen prompt starts an interaction with the closest NPC. HandleOpenNPCView
            // reaches the same callback from the gamepad binding through TriggerButtonCallback.
            npcInteractionPrompt.SetButtonCallback(gameContext.npcController.StartInteractionWithClosestNPC);

            concedeButton.clickCallback = OnConcedeButtonClick;

            gamepadCrosshair.InjectGameContext(gameContext);
            // The gamepad crosshair starts hidden until ShowCrosshair(true) is called.
            ShowCrosshair(false);
        }

        void OnEnable()
        {
            // Every subscription here has a matching removal in OnDisable, so any new handler
            // needs to be added in both places.
            NonVrInput.Instance.NavigationStyleResetsSelection += OnSelectionReset;
            NonVrInput.Instance.NavigationStyleClearsSelection += OnSelectionCleared;

            var inputSystem = NonVrInput.Instance.InputSystem;
            inputSystem.Interactions.switchToNPCView.performed += HandleOpenNPCView;
            // Menu submit and cancel are also bound here, but their handlers return at once unless
            // the input is in NPC context.
            inputSystem.Menu.submit.performed += HandleNPCViewAccept;
            inputSystem.Menu.cancel.performed += HandleNPCViewClose;

            GlobalCanvasSystem.Instance.UiStateChanged += UpdateSelectionFromUiStateChange;
            NonVrInput.Instance.GameplayContext.GameplayContextChanged += UpdateSelectionFromGameplayContextChange;
        }

        void OnDisable()
        {
            NonVrInput.Instance.NavigationStyleResetsSelection -= OnSelectionReset;
            NonVrInput.Instance.NavigationStyleClearsSelection -= OnSelectionCleared;

            var inputSystem = NonVrInput.Instance.InputSystem;
            inputSystem.Interactions.switchToNPCView.performed -= HandleOpenNPCView;
            inputSystem.Menu.submit.performed -= HandleNPCViewAccept;
            inputSystem.Menu.cancel.performed -= HandleNPCViewClose;

            GlobalCanvasSystem.Instance.UiStateChanged -= UpdateSelectionFromUiStateChange;
            NonVrInput.Instance.GameplayContext.GameplayContextChanged -= UpdateSelectionFromGameplayContextChange;
        }

        public void OnDestroy()
        {
            // Uses ?. because the object can be destroyed before Init has created the controller.
            eventIndicatorController?.ClearEventListeners();
        }

        private void UpdateSelectionFromUiStateChange(NonVrCanvasState newState)
        {
            if (!isActiveAndEnabled)
                return;

            // Player might be in the NPC view while the game is locked
            // In that case, don't update the selection until game exits lock state
            if (newState == NonVrCanvasState.Playing)
            {
                // The selection is only changed when the state becomes Playing. A gamepad gets its
                // default highlight back, while a mouse clears it. Every other state leaves the
                // highlight as it is.
                if (NonVrInput.IsGamepad)
                    OnSelectionReset();
                else 
                    OnSelectionCleared();
            }
        }

        private void UpdateSelectionFromGameplayContextChange(GameplayContextType newContext)
        {
            // Only gamepad users see a highlight, so mouse users skip this.
            if (!isActiveAndEnabled || !NonVrInput.IsGamepad)
            {
                return;
            }

            // The prompt is shown as selected only while focus is on the board, so moving to
            // another context removes its highlight.
            npcInteractionPrompt.ShowAsSelected(newContext == GameplayContextType.Board);
        }

        private void OnSelectionReset()
        {
            // Default focus is on game board
            npcInteractionPrompt.ShowAsSelected(NonVrInput.Instance.GameplayContext.currentContext == GameplayContextType.Board);

            // GetActiveNPCView returns null when no NPC view is open, so the accept highlight is
            // only set when one is showing.
            GetActiveNPCView()?.SetAcceptButtonHighlight(true);
        }

        private void OnSelectionCleared()
        {
            // Remove focus from NPC view button
            npcInteractionPrompt.ShowAsSelected(false);

            // Remove focus from NPC view accept button
            GetActiveNPCView()?.SetAcceptButtonHighlight(false);
        }

        private void HandleOpenNPCView()
        {
            // Ignored while already in NPC context, so the same binding cannot reopen an
            // interaction that is already open.
            if (NonVrInput.InNPCContext)
                return;

            npcInteractionPrompt.TriggerButtonCallback();
        }

        private void HandleNPCViewAccept()
        {
            if (!NonVrInput.InNPCContext)
                return;

            GetActiveNPCView()?.TryAccept();
        }

        /// <summary>
        /// Public, so other code can close the active NPC view too. It has the same NPC-context
        /// guard as the input handler.
        /// </summary>
        public void HandleNPCViewClose()
        {
            if (!NonVrInput.InNPCContext)
                return;

            GetActiveNPCView()?.TryClose();
        }

        /// <summary>
        /// Checks the views in a fixed order (merchant, beggar, sellsword, villager, lore
        /// dispenser) and returns the first active and enabled one. For example, if the merchant
        /// and beggar views are both active, the merchant view is returned. Returns null when none
        /// is active, so callers use ?.
        /// </summary>
        private INPCView GetActiveNPCView()
        {
            if (nonVrMerchantTradeUI.isActiveAndEnabled)
            {
                return nonVrMerchantTradeUI;
            }
            else if (nonVrBeggarInteractionUI.isActiveAndEnabled)
            {
                return nonVrBeggarInteractionUI;
            }
            else if (nonVrSellswordInteractionUI.isActiveAndEnabled)
            {
                return nonVrSellswordInteractionUI;
            }
            else if (nonVrVillagerInteractionUI.isActiveAndEnabled)
            {
                return nonVrVillagerInteractionUI;
            }
            else if (nonVrLoreDispenserInteractionUI.isActiveAndEnabled)
            {
                return nonVrLoreDispenserInteractionUI;
            }

            return null;
        }

        private void OnPresentDiceOutcome(Dice.Outcome outcome)
        {
            // An unassigned view is logged as an error rather than thrown, so the dice event keeps
            // working.
            if (diceOutcomeView != null)
            {
                diceOutcomeView.Show(outcome);
            }
            else
            {
                RG.LogError("Missing diceOutcomeView!");
            }
        }

        private void OnShowPauseMenuButtonClick()
        {
            GlobalCanvasSystem.SetState(NonVrCanvasState.Pause);
        }

        private void OnConcedeButtonClick()
        {
            // The concede is not applied here. It is sent as an event request for the local player
            // through the serializable event queue.
            SerializableEvent concede = SerializableEvent.CreateConcede(PlayerHub.MyPlayerID);
            gameContext.serializableEventQueue.SendEventRequest(concede);
        }

        public NonVrFillableMeterMana GetPowderBar()
        {
            return powderBar;
        }

        public NonVrMerchantTradeCardSlot GetMerchantTradeCardSlot()
        {
            return merchantTradeCardSlot;
        }

        public NonVrBeggarTradeCardSlot GetBeggarTradeCardSlot()
        {
            return beggarTradeCardSlot;
        }

        public void SetNPCInteractionButtonActive(bool isActive, DataKeys.BoardPieceId npc)
        {
            // Showing the prompt also switches the info panel to its offset docked position, and
            // hiding it switches the panel back. The npc id sets the prompt text.
            infoPanelController?.SetWhetherUsingOffsetDockedPositionFromNPC(isActive);

            npcInteractionPrompt.UpdateText(npc);
            npcInteractionPrompt.SetVisible(isActive);
        }

        public void SetWhetherTutorialPopupShown(bool isShown)
        {
            infoPanelController?.SetWhetherUsingOffsetDockedPositionFromTutorial(isShown);
        }

        public NonVrMerchantTradeUI GetNonVrMerchantTradeUI()
        {
            return nonVrMerchantTradeUI;
        }

        public NonVrSellswordInteractionUI GetNonVrSellswordInteractionUI()
        {
            return nonVrSellswordInteractionUI;
        }

        public NonVrVillagerInteractionUI GetNonVrVillagerInteractionUI()
        {
            return nonVrVillagerInteractionUI;
        }

        public NonVrBeggarInteractionUI GetNonVrBeggarInteractionUI()
        {
            return nonVrBeggarInteractionUI;
        }

        public NonVrLoreDispenserInteractionUI GetNonVrLoreDispenserInteractionUI()
        {
          return nonVrLoreDispenserInteractionUI;
        }

        public void SetTopLeftActive(bool active)
        {
            topLeft.SetActive(active);
        }

        public void SetBottomRightActive(bool active)
        {
            bottomRight.SetActive(active);
        }

        public void ShowCrosshair(bool show)
        {
            gamepadCrosshair.gameObject.SetActive(show);
        }

        public void ShowPickUpPrompt(bool show)
        {
            // The prompt appears only while a gamepad is the active input. With a mouse, show=true
            // still leaves it hidden.
            gamepadPickUpPrompt.SetActive(NonVrInput.IsGamepad && show);
        }

        public void ShowCancelPrompt(bool show)
        {
            gamepadCancelPrompt.SetActive(NonVrInput.IsGamepad && show);
        }

        public void HideInfoPanel()
        {
            infoPanelController.Hide(false);
        }

        public void ForceHideInfoPanel()
        {
            infoPanelController.ForceHide();
        }

        public Piece GetCurrentInfoPanelPiece()
        {
            return infoPanelController.CurrentlyShowedPiece;
        }

        public void Tick()
        {
            // Child views tick in this fixed order every frame. After them the concede button's
            // visibility is worked out again.
            messageView.Tick();
            groupView.Tick();
            powderBar.Tick();
            infoPanelController.Tick();
            contextualControlPromptView.Tick();

            merchantTradeCardSlot.Tick();
            beggarTradeCardSlot.Tick();
            
            int playerPiecesOnBoard = gameContext.pieceAndTurnController.GetPlayerPieces(PlayerHub.MyPlayerID).Count;
            // The concede button is shown only in PVP while the local player still owns pieces.
            // For example, with 2 pieces in PVP it is visible, and with 0 it is hidden.
            concedeButton.gameObject.SetActive(GameHub.GetGameMode == GameHub.GameMode.PVP && playerPiecesOnBoard > 0);
        }

        public void OtherPlayerDisconnected(PlayerId disconnectedPlayerId, int playerSlot)
        {
            // Disconnect notices go only to the group view.
            groupView.OtherPlayerDisconnected(disconnectedPlayerId, playerSlot);
        }

        public void OnLocalPlayerDisconnects()
        {
            groupView.OnLocalPlayerDisconnects();
        }
    }
}
