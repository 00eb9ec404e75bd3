/*
 * Colours the input device to match the piece whose turn it is, but only while the navigation
 * style is Buttons. The constructor resets the device colour, subscribes to navigation style
 * changes and applies the current style at once. Activate adds or removes the turn and UI-state
 * handlers. When enabling, it also applies the current canvas state and colours for the current
 * piece if the game is already playing. ProcessNewTurn takes a player-slot colour or a non-player
 * colour from the colour config and sends it only when it differs from the last colour sent.
 */
using Boardgame.BoardEntities;
using Prototyping;
using UnityEngine;

namespace Boardgame.NonVR
{
    public class InputDeviceColorController
    {
        private PieceAndTurnController pieceAndTurnController;

        private ColorConfig colorConfig;
        private GameContext gameContext;
        /// <summary>
        /// Starts as transparent black, so even an opaque black result from the first turn counts
        /// as a change and gets sent.
        /// </summary>
        private Color currentDeviceColor = new(0, 0, 0, 0);

        private NonVrInput nonVrInput;
        
        private bool isActive;

        public InputDeviceColorController(GameContext gameContext)
        {
            this.gameContext = gameContext;
            nonVrInput = gameContext.nonVr.Input;
            pieceAndTurnController = gameContext.pieceAndTurnController;
            colorConfig = CommonRegistry.Instance.colorConfigs;

            nonVrInput.NavigationStyleChanged += OnNavigationStyleChanged;
            nonVrInput.ResetDeviceColor();
            OnNavigationStyleChanged(NonVrInput.CurrentNavigationStyle);
        }

        private void OnNavigationStyleChanged(NavigationStyle style)
        {
            Activate(style == NavigationStyle.Buttons);
        }

        private void Activate(bool state)
        {
            // Keeps the turn and UI handlers from being added twice or removed when they were
            // never added.
            if (isActive == state)
                return;

            isActive = state;
            Log($"{(state ? "Enabling" : "Disabling")} device color controller");

            if (state)
            {
                PieceAndTurnController.OnNewTurn += OnNewTurn;
                Ui.GlobalCanvasSystem.Instance.UiStateChanged += OnUiStateChanged;
                OnUiStateChanged(Ui.GlobalCanvasSystem.CurrentState);
                // The colour is applied on enabling only when a state machine exists and it is in
                // PlayingState. Otherwise the first colour waits for the next turn event.
                if (gameContext.gameStateMachine != null && gameContext.gameStateMachine.GetCurrentGameState() == GameStates.PlayingState)
                    ProcessNewTurn(pieceAndTurnController.CurrentPiece);
            }
            else
            {
                PieceAndTurnController.OnNewTurn -= OnNewTurn;
                Ui.GlobalCanvasSystem.Instance.UiStateChanged -= OnUiStateChanged;
            }
        }

        private void OnUiStateChanged(Ui.NonVrCanvasState canvasState)
        {
            // Entering the lobby resets the device colour. The remembered currentDeviceColor keeps
            // its last value.
            if (canvasState == Ui.NonVrCanvasState.Lobby)
            {
                nonVrInput.ResetDeviceColor();
            }
        }

        private void OnNewTurn(int pieceId)
        {
            ProcessNewTurn(pieceAndTurnController.GetPiece(pieceId));
        }

        private void ProcessNewTurn(Piece piece)
        {
            if (piece == null)
                return;

            Color color = Color.black;
            
            // Pieces that map to a player slot use the slot and piece-index gamepad colour. All
            // others use the non-player colour chosen for the piece.
            if (pieceAndTurnController.TryGetPlayerSlotFromPieceId(piece.networkID, out int playerSlot))
            {
                pieceAndTurnController.TryGetPlayerPieceIndexFromPieceId(piece.networkID, out int playerPieceIndex);
                color = colorConfig.GetColorForPlayerSlotForGamepad(playerSlot, playerPieceIndex);
            }
            else
            {
                color = colorConfig.GetColorForNonPlayerPieceNameForGamepad(piece);
            }

            // Skips the device call when the colour is unchanged, such as consecutive turns that
            // resolve to the same colour.
            if (currentDeviceColor != color)
            {
                currentDeviceColor = color;
                nonVrInput.SetDeviceColor(color);
            }
        }

        private void Log(string log)
        {
        }

        private void LogError(string log)
        {
            Prototyping.RG.LogError(GetType().Name, log);
        }
    }
}
