/*
 * Removes a piece from the board with a short animation. The piece is placed at the interaction
 * tile, dropped below the target tile, then popped up while it shrinks to nothing. The turn-queue
 * removal and the starting placement happen immediately in the constructor; only the movement
 * plays through queued sequences.
 */
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.Sequence;
using UnityEngine;

namespace Boardgame.BoardgameActions
{
    public class BoardgameActionDespawnPiece : BoardgameAction
    {
        Piece piece;

        public BoardgameActionDespawnPiece(GameContext gameContext, int pieceId, IntPoint2D targetTile, IntPoint2D coordToInteractFrom, int randomSeed)
        {
            piece = gameContext.pieceAndTurnController.GetPiece(pieceId);
            var pieceGO = piece.GameObject;
            var fromPos = gameContext.boardModel.GetLocalPosForTile(coordToInteractFrom);
            var v3To = gameContext.boardModel.GetLocalPosForTile(targetTile);
            // This point sits one unit below the target tile.
            var v3ToBelow = v3To + new Vector3(0f, -1f, 0f);
            pieceGO.transform.position = fromPos;
            // The piece is taken out of the turn queue at once, so the queue no longer holds it
            // while the animation plays.
            gameContext.pieceAndTurnController.RemovePieceFromTurnQueue(pieceId);
            
            // Send the player member toward it's doom
            this.AddSequence(new TweenSequenceNode(LeanTween.move(pieceGO, v3ToBelow, 0.4f).setEase(LeanTweenType.easeOutQuad)));
            
            // Play popping upp boing boing animation and then drop to it's doom.
            this.AddSequence(new LambdaSequenceNode(() => 
            {
                // Both tweens start together: the rise lasts 0.8 s, and the shrink from scale 1 to
                // 0 starts after 0.3 s and ends at 0.9 s.
                LeanTween.move(pieceGO, v3To + new Vector3(0f, 0.25f, 0f), 0.8f)
                    .setEase(LeanTweenType.easeInBack)
                    .setOnUpdate((float dt) => { });
                // This lambda returns at once, so the 1 s wait queued after it is what holds the
                // sequence open until the shrink ends at 0.9 s.
                LeanTween.value(1, 0, 0.6f)
                    .setDelay(0.3f)
                    .setEase(LeanTweenType.easeInBack)
                    .setOnUpdate((float scale) => {
                        var s = new Vector3(scale, scale, scale);
                        pieceGO.transform.localScale = s;
                    });
            }));
            
            // Wait a bit while the fading happens
            this.AddSequence(new WaitSequenceNode(1f));
        }
    }
}
