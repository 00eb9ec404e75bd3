/*
 * Tracks which gameplay context the non-VR player is in and raises GameplayContextChanged only
 * when that context actually changes. Initialize hooks the card and party view input actions, UI
 * canvas state changes and user action type changes, and each handler decides on a context through
 * SetCurrentContext. SetCurrentContext forces the context to None whenever the canvas is not in
 * the Playing state, so no other context can be set outside play. The Invoke methods only relay
 * gamepad piece-target, card-state, card-hover and prompt-visibility notifications to their
 * subscribers.
 */
using System;
using UnityEngine.InputSystem;

namespace Boardgame.NonVR
{
    public class GameplayContextController
    {
        public GameplayContextType currentContext;

        public event Action<GameplayContextType> GameplayContextChanged; 
        public event Action<CharacterControl.GamepadPieceTargetType> GamepadPieceTargetChanged;
        public event Action<Cards.GamepadCardControllerStateType> GamepadCardControllerStateChanged;
        public event Action<Cards.GamepadCardHoverInfo> GamepadCardHoverChanged;
        public event Action<bool> SetFloatingPromptVisibility;

        private PieceAndTurnController turnController;
        private InputSystem inputSystem;
        private const GameplayContextType DefaultContextType = GameplayContextType.Board;

        private NonVrSettings nonVrSettings;
        private ICardHandController cardHandController;

        public void Initialize(GameContext gameContext)
        {
            turnController = gameContext.pieceAndTurnController;

            inputSystem = NonVrInput.Instance.InputSystem;
            inputSystem.Interactions.switchToCardsView.performed += OnSwitchToCardsView;
            inputSystem.Interactions.switchToPartyView.performed += () => SetCurrentContext(GameplayContextType.Party);

            // Applies the canvas state already in effect before listening for later changes, so
            // the context matches the UI from the start.
            OnUIStateChanged(Ui.GlobalCanvasSystem.CurrentState);
            Ui.GlobalCanvasSystem.Instance.UiStateChanged += OnUIStateChanged;

            nonVrSettings = gameContext.nonVr.settings;
            nonVrSettings.UserActionTypeChanged += OnNonVrSettingsUserActionTypeChanged;

            // The cast requires the game context's card hand controller to be a
            // NonVRCardHandController. Any other type makes Initialize throw InvalidCastException.
            cardHandController = (NonVR.Cards.NonVRCardHandController)gameContext.cardHandController;
        }

        private void OnNonVrSettingsUserActionTypeChanged(UserActionType newUserActionType)
        {
            // Dice rolling always selects the Dice context. Any other action type leaves an
            // NPCCards context untouched and otherwise chooses Cards for UseCard or Board for the
            // rest.
            if (newUserActionType == UserActionType.RollDice)
                SetCurrentContext(GameplayContextType.Dice);
            else if (currentContext != GameplayContextType.NPCCards)
            {
                if (newUserActionType == UserActionType.UseCard)
                    SetCurrentContext(GameplayContextType.Cards);
                else
                    SetContextToDefault();
            }
        }

        private void OnUIStateChanged(Ui.NonVrCanvasState newState)
        {
            // Returning to play picks Dice when a roll is pending and Board otherwise. Every other
            // canvas state selects None.
            if (newState == Ui.NonVrCanvasState.Playing)
            {
                if (nonVrSettings.CurrentUserAction == UserActionType.RollDice)
                    SetCurrentContext(GameplayContextType.Dice);
                else 
                    SetContextToDefault();
            }
            else
                SetCurrentContext(GameplayContextType.None);
        }

        /// <summary>
        /// False only in the None context, which SetCurrentContext forces whenever the canvas is
        /// not Playing.
        /// </summary>
        public bool CanMoveCamera => currentContext != GameplayContextType.None;

        public void SetCurrentContext(GameplayContextType context)
        {
            // Overrides any requested context, so for example asking for Cards from the lobby
            // canvas state ends up as None.
            if(Ui.GlobalCanvasSystem.CurrentState != Ui.NonVrCanvasState.Playing)
            {
                context = GameplayContextType.None;
            }

            // Requesting the context that is already current raises no event and writes no log.
            if (currentContext != context)
            {
                Log($"Setting gameplay context to: <color=yellow>{context}</color>");
                currentContext = context;
                GameplayContextChanged?.Invoke(currentContext);
            }
        }

        public void SetContextToDefault()
        {
            SetCurrentContext(GameplayContextType.Board);
        }

        public void InvokeGamepadPieceTargetChanged(CharacterControl.GamepadPieceTargetType newTarget)
        {
            GamepadPieceTargetChanged?.Invoke(newTarget);
        }

        public void InvokeGamepadCardControllerStateChanged(Cards.GamepadCardControllerStateType newState)
        {
            GamepadCardControllerStateChanged?.Invoke(newState);
        }

        public void InvokeGamepadCardHoverChanged(Cards.GamepadCardHoverInfo hoverInfo)
        {
            GamepadCardHoverChanged?.Invoke(hoverInfo);
        }

        public void InvokeSetFloatingPromptVisibility(bool showPiecePrompts)
        {
            SetFloatingPromptVisibility?.Invoke(showPiecePrompts);
        }

        private void OnSwitchToCardsView()
        {
            // In skirmish mode the cards view opens only on the local player's turn. In every mode
            // it opens only when the hand holds at least one card.
            if (GameHub.GameModeSkirmish && !turnController.IsMyTurn())
                return;

            if (cardHandController.CardsInHandCount > 0)
                SetCurrentContext(GameplayContextType.Cards);
        }

        private void Log(string text)
        {
            Prototyping.RG.Log(GetType().Name, text);
        }

        protected void LogWarning(string text)
        {
            Prototyping.RG.LogWarn(GetType().Name, text);
        }

        protected void LogError(string text)
        {
            Prototyping.RG.LogError(GetType().Name, text);
        }
    }
}
