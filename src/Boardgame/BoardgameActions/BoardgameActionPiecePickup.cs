/*
 * Removes a pickup from the board, credits gold to player pieces and plays the gold pile's
 * interaction sound at the tile.
 */
using System.Collections.Generic;
using Boardgame.BoardEntities;
using Boardgame.Data;
using UnityEngine;

namespace Boardgame.BoardgameActions
{
    public class BoardgameActionPiecePickup : BoardgameAction
    {
        public BoardgameActionPiecePickup(GameContext gameContext, int pieceId, IntPoint2D targetTile, int goldAmount, int randomSeed)
        {
            // IntPoint2D.Invalid means there is no pickup piece to remove. Gold is still granted.
            if (targetTile != IntPoint2D.Invalid)
            {
                Piece pickup = gameContext.pieceAndTurnController.FindPieceWithPosition(targetTile, PieceAndTurnController.SearchPiece.NonTurnQueue);
                pickup.GetInteractable();
                gameContext.boardModel.UnsetTileFlag(targetTile, TileFlags.Interactable);
                gameContext.pieceAndTurnController.DestroyPiece(pickup);
            }
            List<Piece> playerPieces = gameContext.pieceAndTurnController.GetPlayerPieces();
            bool goldGiven = false;
            for (int i = 0; i < playerPieces.Count; i++)
            {
                Piece piece = playerPieces[i];
                if (!piece.IsPlayer())
                {
                    return;
                }
                // Each player piece gets the whole goldAmount; it is not split. A non-player entry
                // returns from the constructor, which skips the remaining pieces and the sound.
                piece.AddGold(goldAmount);
                Notification.ShowGoldenTextWithCoinSprite(piece, piece.GameObject, string.Format("+{0}", goldAmount));
                goldGiven = true;
            }
            if (goldGiven)
            {
                // Any exception from the config lookup, haptics or playback is discarded.
                try
                {
                    Vector3 position = gameContext.boardModel.GetLocalPosForTile(targetTile);
                    PieceConfigData pieceConfig = gameContext.gameDataAPI.GetPieceConfig(DataKeys.BoardPieceId.GoldPile, MotherbrainGlobalVars.CurrentConfig);
                    pieceConfig.soundTriggers.onInteractedWith.InjectHapticModule(gameContext.hapticModule);
                    pieceConfig.soundTriggers.onInteractedWith.Play(position);
                }
                catch {}
            }
            
        }
    }
}
