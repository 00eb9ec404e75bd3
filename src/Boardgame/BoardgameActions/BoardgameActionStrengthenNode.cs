/*
 * Replaces the node piece on targetTile with a newly spawned LargeCorruption piece of the caster's
 * team and animates the swap. Spawning, and snapping the caster to coordToInteractFrom, happen
 * immediately in the constructor. The queued steps then turn the caster toward the target, shrink
 * the old node to zero, raise the new piece and grow it from zero scale, and finally destroy the
 * old node.
 */
using UnityEngine;
using Utils;
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.GameplayEffects.Sequences;
using Boardgame.Sequence;

namespace Boardgame.BoardgameActions
{
    public class BoardgameActionStrengthenNode : BoardgameAction
    {
        GameObject gameObject;
        Piece caster;

        public BoardgameActionStrengthenNode(GameContext gameContext, int pieceId, IntPoint2D targetTile, IntPoint2D coordToInteractFrom, int randomSeed)
        {
            caster = gameContext.pieceAndTurnController.GetPiece(pieceId, PieceAndTurnController.SearchPiece.All);

            Piece targetNode = gameContext.pieceAndTurnController.FindPieceWithPosition(targetTile, PieceAndTurnController.SearchPiece.All);

            GameObject casterGO = caster.GameObject;
            GameObject targetNodeGO = targetNode.GameObject;

            Vector3 casterTileWorldPos = gameContext.boardModel.GetLocalPosForTile(coordToInteractFrom);
            Vector3 targetTileWorldPos = gameContext.boardModel.GetLocalPosForTile(targetTile);

            Vector3 position = targetTileWorldPos + new Vector3(0, 2, 0);

            casterGO.transform.position = casterTileWorldPos;
            // The id comes from GenerateLocalNetworkID rather than the network controller's
            // allocator used elsewhere for spawns.
            int networkId = NetworkIDController.GenerateLocalNetworkID();
            PieceSpawnSettings spawnSettings = new PieceSpawnSettings(DataKeys.BoardPieceId.LargeCorruption, caster.Team)
                .SetFixedRotation(targetNodeGO.transform.rotation.y)
                .SetSpawnTile(targetTile)
                .SetNetworkId(networkId);

            Piece largeCorruption = gameContext.pieceSpawner.SpawnNewPiece(spawnSettings, null);

            GameObject largeCorruptionGO = largeCorruption.GameObject;
            
            // The new piece is parked 5 units below its tile, so it stays out of view until a
            // later step moves it back up.
            largeCorruptionGO.transform.position = targetTileWorldPos + new Vector3(0, -5, 0);

            var moveSpeed = gameContext.pieceAndTurnController.GetEnemyTurnSpeed();
            AddSequence(new RotatePieceTowardsPointSequence(gameContext, casterGO, targetTile, moveSpeed));

            AddSequence(new LambdaSequenceNode(() =>
            {
                // Scales the old node from 1 to 0 over 0.6s after a 0.3s delay. The null check
                // keeps the update from touching the node object once it has been destroyed.
                LeanTween.value(1, 0, 0.6f)
                    .setDelay(0.3f)
                    .setEase(LeanTweenType.easeInBack)
                    .setOnUpdate((float scale) =>
                    {
                        Vector3 theScale = new Vector3(scale, scale, scale);
                        if (targetNodeGO != null)
                            targetNodeGO.transform.localScale = theScale;
                     });
            }));

            AddSequence(new LambdaSequenceNode(0.8f,() =>
            {
                MotherbrainAudio.OnStrengthenCorruptionNode(largeCorruptionGO.transform);

                // Position and zero scale are set before the tween so the piece grows in place on
                // its tile, starting from nothing.
                largeCorruptionGO.transform.position = targetTileWorldPos;

                largeCorruptionGO.transform.localScale = new Vector3(0, 0, 0);

                LeanTween.scale(largeCorruptionGO, Vector3.one, 1.0f).setEase(LeanTweenType.easeOutBack);
            }));

            AddSequence(new LambdaSequenceNode(0.1f, () =>
            {
                // Destroying the old node is queued last, after its shrink and the new piece's
                // growth step.
                gameContext.pieceAndTurnController.DestroyPiece(targetNode);
            }));

            AddSequence(new WaitSequenceNode(1.0f));
        }
    }
}
