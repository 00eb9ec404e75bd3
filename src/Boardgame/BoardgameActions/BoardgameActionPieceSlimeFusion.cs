/*
 * Fuses the acting slime with the slime on targetTile into a giant slime on the acting piece's
 * team. The giant is spawned immediately 5 units under the target tile. Queued nodes then make the
 * slime jump onto the target, shrink both originals, reveal the giant growing in place and destroy
 * both original pieces. Key state carries over if either original held it.
 */
using Boardgame.GameplayEffects.Sequences;
using Boardgame.Sequence;
using UnityEngine;
using Boardgame.BoardEntities;
using Boardgame.Data;

namespace Boardgame.BoardgameActions
{
    public class BoardgameActionPieceSlimeFusion : BoardgameAction
    {
        private GameObject gameObject;
        private Piece piece;

        public BoardgameActionPieceSlimeFusion(GameContext gameContext, int pieceId, IntPoint2D targetTile, IntPoint2D coordToInteractFrom, int randomSeed)
        {
            piece = gameContext.pieceAndTurnController.GetPiece(pieceId);
            Piece mirrorSlime = gameContext.pieceAndTurnController.FindPieceWithPosition(targetTile);

            GameObject slime = piece.GameObject;
            GameObject mirror = mirrorSlime.GameObject;
            bool hasKeyObject = false;

            if (piece.HasEffectState(DataKeys.EffectStateType.Key) || mirrorSlime.HasEffectState(DataKeys.EffectStateType.Key))
            {
                hasKeyObject = true;
            }

            Vector3 slimePos = gameContext.boardModel.GetLocalPosForTile(coordToInteractFrom);
            Vector3 destination = gameContext.boardModel.GetLocalPosForTile(targetTile);
            // The jump apex is 2 units above the target tile.
            Vector3 jump = destination + new Vector3(0f, 2f, 0f);

            slime.transform.position = slimePos;
            int giantSlimeId = NetworkIDController.GenerateLocalNetworkID();
            PieceSpawnSettings giantSlimeSpawnSettings = new PieceSpawnSettings(DataKeys.BoardPieceId.GiantSlime, piece.Team)
                .SetFixedRotation(mirror.transform.rotation.y)
                .SetSpawnTile(targetTile)
                .SetNetworkId(giantSlimeId);
            Piece giantSlime = gameContext.pieceSpawner.SpawnNewPiece(giantSlimeSpawnSettings);
            GameObject giantSlimeGO = giantSlime.GameObject;
            giantSlimeGO.transform.position = destination + new Vector3(0f, -5f, 0f);

            AddSequence(new TweenSequenceNode(LeanTween.move(slime, jump, 0.4f).setEase(LeanTweenType.easeOutQuad)));
            AddSequence(new LambdaSequenceNode(delegate
            {
                LeanTween.move(slime, destination + new Vector3(0f, 0.25f, 0f), 0.8f).setEase(LeanTweenType.easeInBack).setOnUpdate(delegate (float dt)
                {
                });
                // Both originals shrink together. The null checks let the update run if either
                // GameObject has been destroyed by the later node while the tween is still active.
                LeanTween.value(1f, 0f, 0.6f).setDelay(0.3f).setEase(LeanTweenType.easeInBack).setOnUpdate(delegate (float scale)
                {
                    Vector3 localScale = new Vector3(scale, scale, scale);
                    if (slime != null)
                    {
                        slime.transform.localScale = localScale;
                    }
                    if (mirror != null)
                    {
                        mirror.transform.localScale = localScale;
                    }
                });
            }));
            // The 0.8f matches the slime's fall; the giant is then placed on the tile at zero
            // scale and grows over 1s.
            AddSequence(new LambdaSequenceNode(0.8f, delegate
            {
                giantSlimeGO.transform.position = destination;
                giantSlimeGO.transform.localScale = new Vector3(0f, 0f, 0f);
                LeanTween.scale(giantSlimeGO, Vector3.one, 1f).setEase(LeanTweenType.easeOutBack);
            }));
            // The original pieces are destroyed only after the giant's reveal node.
            AddSequence(new LambdaSequenceNode(0.1f, delegate
            {
                gameContext.pieceAndTurnController.DestroyPiece(piece);
                gameContext.pieceAndTurnController.DestroyPiece(mirrorSlime);
            }));
            // Set at construction, before any of the animation plays.
            if (hasKeyObject)
            {
                giantSlime.EnableEffectState(DataKeys.EffectStateType.Key);
            }
            AddSequence(new WaitSequenceNode(1f));
        }
    }
}
