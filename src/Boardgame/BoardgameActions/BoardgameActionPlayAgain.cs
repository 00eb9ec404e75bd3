/*
 * Resets shared state when the host confirms a rematch. It clears the game-over flag, informs the
 * post-game controller, clears reconnect data, removes every player's board piece choice,
 * refreshes the party display, and flags tracking for the new game.
 */
using Boardgame.Data;
using UnityEngine.SceneManagement;
using UnityEngine;
using Boardgame.Sequence;
using Boardgame.BoardEntities;
using Boardgame.SerializableEvents;

namespace Boardgame.BoardgameActions {
    public class BoardgameActionPlayAgain : BoardgameAction {
        public BoardgameActionPlayAgain(GameContext gameContext, int randomSeed) {
            gameContext.pieceAndTurnController.GameOver = false;
            gameContext.postGameController.OnHostConfirmedPlayAgain();
            gameContext.reconnectController.Clear();
            PlayerHub.RemoveAllPlayerBoardPieces();
            gameContext.characterSelectController.RefreshPartyDisplay(false);
            GameHub.trackAndSaveCheckAfterGameHubSync = true;
            MotherTracker.startType = MotherTracker.StartType.PlayAgain;
        }
    }
}
