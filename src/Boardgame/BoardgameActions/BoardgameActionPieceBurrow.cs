/*
 * Burrows a piece into the ground at a target tile and replaces it with a spawned pile. The pile
 * is ScorpionSandPile unless an optional id is given, and it joins team Two. The piece's Key,
 * Berserk and Aggroed states are cleared, and it is removed from the turn queue. The pile gets the
 * piece's health and, if the piece held it, the Key state. These state changes happen at
 * construction. The queued sequences only animate: the piece dips, sinks and shrinks away, the
 * pile rises from hidden and scales up, and a one-second wait follows.
 */
using Boardgame.BoardEntities;
using Boardgame.BoardPiece;
using UnityEngine;
using Boardgame.Data;
using Boardgame.Sequence;
using DataKeys;
using System;
using Boardgame.GameplayEffects.Sequences;

namespace Boardgame.BoardgameActions
{
    public class BoardgameActionPieceBurrow : BoardgameAction
    {
        GameObject gameObject;
        Piece piece;
        public BoardgameActionPieceBurrow(GameContext gameContext, int pieceId, IntPoint2D targetTile, IntPoint2D coordToInteractFrom , int randomSeed, DataKeys.BoardPieceId optionalSpawnObject = DataKeys.BoardPieceId.None)
        {
            piece = gameContext.pieceAndTurnController.GetPiece(pieceId, PieceAndTurnController.SearchPiece.All);

            GameObject pieceGO = piece.GameObject;
            bool hasKey = false;
            // Whether the piece holds the Key state is remembered so it can be moved onto the pile
            // after the spawn.
            if (piece.HasEffectState(EffectStateType.Key))
            {
                piece.DisableEffectState(EffectStateType.Key);
                hasKey = true;
            }
            piece.DisableEffectState(EffectStateType.Berserk);
            piece.DisableEffectState(EffectStateType.Aggroed);
            
            Vector3 oldWorldPos = gameContext.boardModel.GetLocalPosForTile(coordToInteractFrom);
            Vector3 newWorldPos = gameContext.boardModel.GetLocalPosForTile(targetTile);
            
            // Despite its name, this is one unit below the target tile's position, the point of
            // the first dip.
            Vector3 oldPiecePosition = newWorldPos + new Vector3(0, -1, 0);

            // The piece is first placed at the tile it burrows from, so the dip starts from there.
            pieceGO.transform.position = oldWorldPos;
            
            // Health is read before the piece leaves the turn queue and is copied onto the pile
            // with TrySetStatScaled.
            int health = piece.GetStat(Stats.Type.Health, 0);
            
            gameContext.pieceAndTurnController.RemovePieceFromTurnQueue(pieceId);
            
            var sandPileId = NetworkIDController.GenerateLocalNetworkID();
            PieceSpawnSettings settings = new PieceSpawnSettings(optionalSpawnObject != DataKeys.BoardPieceId.None ? optionalSpawnObject : DataKeys.BoardPieceId.ScorpionSandPile, BoardEntities.Team.Two)
                .SetFixedRotation(pieceGO.transform.rotation.y)
                .SetSpawnTile(targetTile)
                .SetNetworkId(sandPileId);
            
            Piece spawnedSandPile = gameContext.pieceSpawner.SpawnNewPiece(settings);
            spawnedSandPile.effectSink.TrySetStatScaled(Stats.Type.Health, health);
            GameObject sandPileGO = spawnedSandPile.GameObject;
            // The pile is parked five units below the target tile until the reveal node moves it
            // up.
            sandPileGO.transform.position = newWorldPos + new Vector3(0, -5, 0);

            AddSequence(new TweenSequenceNode(LeanTween.move(pieceGO, oldPiecePosition, .4f).setEase(LeanTweenType.easeOutQuad)));
            AddSequence(new LambdaSequenceNode(() =>
            {
                // Sinks the piece to 0.25 units above the target tile over 0.8 seconds. At the
                // same time, a 0.6-second tween delayed by 0.3 seconds shrinks its scale from 1 to
                // 0, and the burrow sound plays once the shrink completes.
                LeanTween.move(pieceGO,
                        newWorldPos + new Vector3(0, .25f, 0 ),
                        .8f)
                    .setEase(LeanTweenType.easeInBack).setOnUpdate((float dt) => { });
                LeanTween.value(1, 0, .6f)
                    .setDelay(.3f)
                    .setEase(LeanTweenType.easeInBack)
                    .setOnUpdate((float scale) =>
                    {
                        var newScale = new Vector3(scale, scale, scale);
                        pieceGO.transform.localScale = newScale;
                    }).addOnComplete(() =>
                    {
                        MotherbrainAudio.OnBurrow(pieceGO.transform);
                        
                    });
            }));

            // Takes 0.8, the same length as the sink tween started by the previous node. The pile
            // then jumps from zero scale to full size over one second.
            AddSequence(new LambdaSequenceNode(0.8f, () =>
            {
                sandPileGO.transform.position = newWorldPos;
                sandPileGO.transform.localScale = new Vector3(0, 0, 0);
                LeanTween.scale(sandPileGO, Vector3.one, 1f)
                    .setEase(LeanTweenType.easeOutBack);
            }));

            // The Key is moved onto the pile immediately at construction, not when the animation
            // finishes.
            if (hasKey)
            {
                spawnedSandPile.EnableEffectState(EffectStateType.Key);
            }
            AddSequence(new WaitSequenceNode(1f));
        }
    }
}
