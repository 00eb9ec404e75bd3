/*
 * Drives the gamepad cursor prompts on the non-VR HUD from input and turn events. OnEnable
 * subscribes to the NonVrInput gameplay-context events and the static
 * PieceAndTurnController.OnNewTurn, and OnDisable removes the same handlers. The context,
 * card-state and turn handlers store their state in fields and then call
 * UpdateFloatingPromptVisibility. That method lets the piece or card prompt show only when its
 * flag is set and it is the local player's turn. The target handlers pick which localized action
 * or warning key each prompt displays. Initialize has to run before OnEnable for the turn flag to
 * be synced on enable; otherwise the flag stays false until the next turn event.
 */
using Boardgame.NonVR.Cards;
using Boardgame.NonVR.CharacterControl;
using Boardgame.Ui;
using Fidelity;
using Fidelity.Localization;
using Fidelity.Singleton;
using UnityEngine;

namespace Boardgame.NonVR.Ui
{
    public class NonVrCursorControlPromptView : MonoBehaviour
    {
        [SerializeField] NonVrHudMessageView messageView;
        [SerializeField] NonVRCancelMoveView cancelActionPrompt;
        /// <summary>
        /// Shown only in the Board context, and after a return from Cards only once the delayed
        /// check passes.
        /// </summary>
        [SerializeField] GameObject changeContextPrompt;
        [SerializeField] GameObject recenterCameraPrompt;
        [SerializeField] GameObject cursorControlPromptsHolder;
        
        [Header("Piece Control Prompts")]
        [SerializeField] ShowOnlyInGamepadMode pieceControlPrompts;
        /// <summary>
        /// The positive localizer shows an action key and the negative one a warning key; after
        /// each target change exactly one of the pair is active.
        /// </summary>
        [SerializeField] LocalizedText pieceControlPromptActionPositiveLocalizer;
        [SerializeField] LocalizedText pieceControlPromptActionNegativeLocalizer;
        
        [Header("Card Control Prompts")]
        [SerializeField] ShowOnlyInGamepadMode cardControlPrompts;
        [SerializeField] LocalizedText cardControlPromptActionPositiveLocalizer;
        [SerializeField] LocalizedText cardControlPromptActionNegativeLocalizer;

        PieceAndTurnController pieceAndTurnController;
        GameplayContextType currentContext;
        GamepadPieceTargetType currentPieceTarget;
        /// <summary>
        /// Stored in every context, so that entering Cards can read whether a card is already on
        /// the board.
        /// </summary>
        GamepadCardControllerStateType currentCardState;

        /// <summary>
        /// These flags take effect only when combined with isMyTurn in
        /// UpdateFloatingPromptVisibility.
        /// </summary>
        bool shouldShowPiecePrompts;
        bool shouldShowCardPrompts;
        /// <summary>
        /// Stays false until OnNewTurn runs with a controller set, so both floating prompts start
        /// hidden.
        /// </summary>
        bool isMyTurn;
        
        bool IsCardOnBoard => currentCardState == GamepadCardControllerStateType.CardOnBoard;

        const string stringGameplayMove = "Ui/controlPrompts/gameplay/move";
        const string stringGameplayAttack = "Ui/controlPrompts/gameplay/attack";
        const string stringGameplayBackstab = "Ui/controlPrompts/gameplay/backstab";
        const string stringGameplayInteract = "Ui/controlPrompts/gameplay/interact";
        const string stringGameplayRevive = "Ui/controlPrompts/gameplay/revive";
        const string stringGameplayPickUp = "Ui/controlPrompts/gameplay/pickUp";
        const string stringWarningInvalidMoveTarget = "Ui/controlPrompts/warning/invalidMoveTarget";
        const string stringWarningInvalidCardTarget = "Ui/controlPrompts/warning/invalidCardTarget";
        const string stringWarningOutOfRange = "Ui/controlPrompts/warning/outOfRange";

        public void Initialize(PieceAndTurnController pieceAndTurnController)
        {
            this.pieceAndTurnController = pieceAndTurnController;
        }
        public void Tick()
        {
        }

        private void OnEnable()
        {
            SingleInstanceBehavior<NonVrInput>.Instance.GameplayContext.GameplayContextChanged += OnContextChanged;
            SingleInstanceBehavior<NonVrInput>.Instance.GameplayContext.GamepadPieceTargetChanged += OnPieceTargetChanged;
            SingleInstanceBehavior<NonVrInput>.Instance.GameplayContext.GamepadCardControllerStateChanged += OnCardStateChanged;
            SingleInstanceBehavior<NonVrInput>.Instance.GameplayContext.GamepadCardHoverChanged += OnCardTargetChanged;
            SingleInstanceBehavior<NonVrInput>.Instance.GameplayContext.SetFloatingPromptVisibility += OnSetFloatingPromptVisibility;
            SingleInstanceBehavior<NonVrInput>.Instance.NavigationStyleResetsSelection += EnterGamepadMode;
            SingleInstanceBehavior<NonVrInput>.Instance.NavigationStyleClearsSelection += ExitGamepadMode;
            
            // The turn event is static, so it is subscribed regardless of which controller was
            // passed to Initialize.
            PieceAndTurnController.OnNewTurn += OnNewTurn;

            // Turns may have passed while this view was disabled and unsubscribed, so the turn
            // state is resynced from the current piece.
            if (pieceAndTurnController != null)
            {
                OnNewTurn(pieceAndTurnController.CurrentPieceId);
            }

            // this element exists at the start, if nav style requires it, enter gamepad mode
            if (SingleInstanceBehavior<NonVrInput>.Instance.CurrentNavigationStyleRequiresInitializedSelection())
            {
                EnterGamepadMode();
            }
            else
            {
                ExitGamepadMode();
            }
        }

        private void OnDisable()
        {
            var nonVrInput = SingleInstanceBehavior<NonVrInput>.Instance;
            nonVrInput.GameplayContext.GameplayContextChanged -= OnContextChanged;
            nonVrInput.GameplayContext.GamepadPieceTargetChanged -= OnPieceTargetChanged;
            nonVrInput.GameplayContext.GamepadCardControllerStateChanged -= OnCardStateChanged;
            nonVrInput.GameplayContext.GamepadCardHoverChanged -= OnCardTargetChanged;
            nonVrInput.NavigationStyleResetsSelection -= EnterGamepadMode;
            nonVrInput.NavigationStyleClearsSelection -= ExitGamepadMode;

            PieceAndTurnController.OnNewTurn -= OnNewTurn;
            
            nonVrInput.GameplayContext.SetFloatingPromptVisibility -= OnSetFloatingPromptVisibility;
        }

        void OnContextChanged(GameplayContextType newContext)
        {
            // The previous context is needed to tell a return from Cards apart from any other
            // entry into Board.
            var oldContext = currentContext;
            currentContext = newContext;

            switch (newContext)
            {
                case GameplayContextType.Board:
                    if (oldContext == GameplayContextType.Cards)
                    {
                        // On a return from Cards, the change-context prompt waits 0.2 s and is
                        // then shown only if the cancel-action prompt is not active and enabled at
                        // that moment.
                        LeanTween.delayedCall(0.2f, ShowContextPromptAfterDelayIfNotRollingDice);
                    }
                    else
                    {
                        changeContextPrompt.SetActive(true);                        
                    }
                    recenterCameraPrompt.SetActive(false);
                    // The piece prompt flag is left as it is in Board; it is driven by
                    // SetFloatingPromptVisibility.
                    shouldShowCardPrompts = false;
                    break;
                
                case GameplayContextType.Cards:
                    changeContextPrompt.SetActive(false);
                    recenterCameraPrompt.SetActive(false);
                    shouldShowPiecePrompts = false;
                    // Card prompts appear at once only if the card controller already reports a
                    // card on the board; later state changes are applied in OnCardStateChanged.
                    shouldShowCardPrompts = IsCardOnBoard;
                    break;
                
                // None, Dice and any other value hide both static prompts and both floating
                // prompts.
                case GameplayContextType.None:
                case GameplayContextType.Dice:
                default:
                    changeContextPrompt.SetActive(false);
                    recenterCameraPrompt.SetActive(false);
                    shouldShowPiecePrompts = false;
                    shouldShowCardPrompts = false;
                    break;
            }
            // Every branch ends here, so CanShow always reflects the new flags.
            UpdateFloatingPromptVisibility();
        }

        void OnSetFloatingPromptVisibility(bool showPiecePrompts)
        {
            shouldShowPiecePrompts = showPiecePrompts;
            UpdateFloatingPromptVisibility();
        }

        void UpdateFloatingPromptVisibility()
        {
            // Example: shouldShowPiecePrompts true with isMyTurn false keeps the piece prompts
            // hidden; the flag stays stored, so the prompts appear once a later OnNewTurn sets
            // isMyTurn.
            pieceControlPrompts.CanShow = shouldShowPiecePrompts && isMyTurn;
            cardControlPrompts.CanShow = shouldShowCardPrompts && isMyTurn;
        }

        void ShowContextPromptAfterDelayIfNotRollingDice()
        {
            // Runs from the delayed call, so it reads the cancel prompt's state 0.2 s after the
            // context change rather than at the change itself.
            changeContextPrompt.SetActive(!cancelActionPrompt.isActiveAndEnabled);
        }

        void OnPieceTargetChanged(GamepadPieceTargetType newTarget)
        {
            // Invalid and OutOfRange both show the negative prompt; every other target shows an
            // action.
            bool targetIsValid = newTarget != GamepadPieceTargetType.Invalid &&
                                 newTarget != GamepadPieceTargetType.OutOfRange;

            pieceControlPromptActionPositiveLocalizer.gameObject.SetActive(targetIsValid);
            pieceControlPromptActionNegativeLocalizer.gameObject.SetActive(!targetIsValid);

            if (targetIsValid)
            {
                // Move is the fallback for every valid target that has no case of its own.
                var actionString = stringGameplayMove;
                switch (newTarget)
                {
                    case GamepadPieceTargetType.Attack: actionString = stringGameplayAttack; break;
                    case GamepadPieceTargetType.Backstab: actionString = stringGameplayBackstab; break;
                    case GamepadPieceTargetType.Interact: actionString = stringGameplayInteract; break;
                    case GamepadPieceTargetType.Revive: actionString = stringGameplayRevive; break;
                    case GamepadPieceTargetType.PickUp: actionString = stringGameplayPickUp; break;
                }

                pieceControlPromptActionPositiveLocalizer.ShowString(actionString);
            }
            else
            {
                // OutOfRange gets the range warning; Invalid gets the invalid-move warning.
                var warningString = newTarget == GamepadPieceTargetType.OutOfRange
                    ? stringWarningOutOfRange
                    : stringWarningInvalidMoveTarget;
                pieceControlPromptActionNegativeLocalizer.ShowString(warningString);
            }
        }

        void OnCardStateChanged(GamepadCardControllerStateType newState)
        {
            currentCardState = newState;
            
            // Outside Cards only the stored state changes; the card prompt flag is left to the
            // next context change.
            if (currentContext == GameplayContextType.Cards)
            {
                shouldShowCardPrompts = IsCardOnBoard;
                UpdateFloatingPromptVisibility();
            }
        }

        void OnCardTargetChanged(GamepadCardHoverInfo hoverInfo)
        {
            // Only the negative text is set here; the positive localizer keeps whatever string it
            // last showed.
            bool canUseHere = hoverInfo.canUseHere;
            cardControlPromptActionPositiveLocalizer.gameObject.SetActive(canUseHere);
            cardControlPromptActionNegativeLocalizer.gameObject.SetActive(!canUseHere);

            if (!canUseHere) // invalid target
            {
                // An unusable target within range gets the invalid-card warning; otherwise it gets
                // the out-of-range warning, the same key the piece prompts use.
                var warningString = hoverInfo.isInRange ? stringWarningInvalidCardTarget : stringWarningOutOfRange;
                cardControlPromptActionNegativeLocalizer.ShowString(warningString);
            }
        }
        
        void EnterGamepadMode()
        {
            messageView.InGamepadMode = true;
        }

        void ExitGamepadMode()
        {
            messageView.InGamepadMode = false;
        }
        void OnNewTurn(int pieceId)
        {
            // Without a controller the event is ignored and isMyTurn keeps its last value.
            if (pieceAndTurnController != null)
            {
                // pieceId is the id passed with the turn event, or CurrentPieceId when called from
                // OnEnable.
                isMyTurn = pieceAndTurnController.IsMyPieceAndMyTurn(pieceId);
                UpdateFloatingPromptVisibility();
            }
        }
    }
}
