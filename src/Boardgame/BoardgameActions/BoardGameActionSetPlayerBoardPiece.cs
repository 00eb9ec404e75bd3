/*
 * Records a player's hero choice in PlayerHub, plays the selection sound at the matching hero's
 * tile if one exists, and refreshes the party displays on the character select, card shop and
 * post-game screens.
 */
using System.Linq;
using Boardgame.Board;
using Boardgame.Data;
using UnityEngine;
using static Prototyping.RG;

namespace Boardgame.BoardgameActions {
    public class BoardGameActionSetPlayerBoardPiece : BoardgameAction {
        public BoardGameActionSetPlayerBoardPiece(GameContext gameContext, PlayerId playerId, 
            DataKeys.BoardPieceId pieceId, int randomSeed) {

            PlayerHub.AddPlayerBoardPiece(playerId, pieceId);

            // If several of the player's pieces match, the last in the list is used. Null entries
            // are skipped.
            var hero = gameContext.pieceAndTurnController.GetPlayerPieces(playerId).LastOrDefault(p => p != null && p.boardPieceId == pieceId);
            if (hero == null) 
            {
                // During brain tests a missing hero ends the constructor before any UI refresh.
                // Outside tests, a missing hero only skips the sound.
                if (MotherbrainGlobalVars.isRunningBrainTests) {
                    return;
                }
            } else {
                Vector3 pos = gameContext.boardModel.GetLocalPosForTile(hero.gridPos.min);
                MotherbrainAudio.OnSelectHero(pieceId, pos);
            }

            gameContext.characterSelectController.RefreshPartyDisplay();
            gameContext.cardShopController.ResetOnReadyButtonToExit();
            gameContext.cardShopController.RefreshPartyDisplay();
            gameContext.postGameController.RefreshPartyDisplay();
        }
    }
}
