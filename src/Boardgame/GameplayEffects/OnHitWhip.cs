/*
 * Knocks the first defender of a hit away from the attacker and animates it there in an arc.
 * OnHitSequence asks GetDestTile for a weighted random landing tile between minTilesWhipBack and
 * maxTilesWhipBack tiles from the target tile, using a transient board state built for that piece.
 * It then chains an optional wait for the attacker's hit frame, the flight from
 * SendPieceFlyingInArc and an UpdatePiecePositionSequence, so the board position changes only
 * after the piece has landed.
 */
using System;
using Boardgame.Board;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using UnityEngine;
using Transform = UnityEngine.Transform;

namespace Boardgame.GameplayEffects
{
    public class OnHitWhip : CustomSpellSequenceHitEffect
    {
        /// <summary>
        /// Range in tiles, measured as the larger of the x and y offsets from the target tile; both
        /// ends are inclusive in GetDestTile.
        /// </summary>
        public int minTilesWhipBack = 3;
        public int maxTilesWhipBack = 7;

        /// <summary>
        /// When set, the flight waits for the attacker's hit time in its Attack or AttackCrit
        /// animation, so the piece leaves at the moment of impact.
        /// </summary>
        public bool useAnimationHitTime;

        public override Sequence.ISequenceNode OnHitSequence(Ability ability, AbilityContext abilityContext, GameContext gameContext)
        {

            TileSet tileSet = gameContext.boardModel.tileSet;

            // Only defenders[0] is whipped; any other defenders are left where they are by this
            // effect.
            var whippedPieceId = abilityContext.defenders[0].piece.networkID;
            var state = Board.TransientBoardState.CreateTransientBoardState(tileSet,
                abilityContext.pieceAndTurnController, whippedPieceId);
            // If no landing tile qualifies, GetDestTile returns the target tile itself and the
            // piece arcs back onto its own tile.
            IntPoint2D tileWhippedTo = GetDestTile(abilityContext, gameContext, state, minTilesWhipBack, maxTilesWhipBack);

            Vector3 v3destination = gameContext.boardModel.GetLocalPosForTile(tileWhippedTo);

            var jumpHeight = 4.0f;
            var time = 2.0f;
            GameObject whippedObject = abilityContext.defenders[0].gameObject;
            var sequence = new Sequence.SequentialSequence();
            
            if(useAnimationHitTime)
            {
                var animationPhase = abilityContext.damage.IsCritical ? "AttackCrit" : "Attack";
                float animationHitTime = abilityContext.attacker.pieceConfig.GetAnimationHitTime(animationPhase);
                sequence.AddSequence(new Sequence.WaitSequenceNode(animationHitTime));
            }
            sequence.AddSequence(SendPieceFlyingInArc(whippedObject, v3destination, jumpHeight, time));
            sequence.AddSequence(new UpdatePiecePositionSequence(abilityContext.defenders[0].piece.networkID, tileWhippedTo, abilityContext.randomSeed, gameContext));
            return sequence;
        }
        
        /// <summary>
        /// Will try to find possible destinations with the specified distance (higher dot == higher chance)
        /// </summary>
        public static IntPoint2D GetDestTile(AbilityContext abilityContext, GameContext gameContext, Board.TransientBoardState boardState, int minDist,
            int maxDist)
        {
            // Set maximum elevation the piece can move.
            float maxHeight = gameContext.boardModel.tileSet.GetTileHeight(abilityContext.attacker.piecePosition) + 3;

            // direction to target.  
            var normalizedDirectionVector = (abilityContext.targetTile - abilityContext.attacker.piecePosition).Vector.normalized;
            var possiblePositions = new global::Utils.WeightedRandom<IntPoint2D>();

            // find all possible landing points around the original. 
            foreach (var posToInspect in IntPoint2D.NearbyTileIterator())
            {
                // Chebyshev distance of the offset, e.g. (3, -5) gives 5; the first offset beyond
                // maxDist ends the whole search with break, so offsets yielded after it are never
                // inspected.
                var distance = posToInspect.LargestAbsoluteComponent();

                // must travel a minimum distance 
                if (distance < minDist) continue;
                // outside our search range   
                if (distance > maxDist) break;

                // only calculate angle from candidate point.
                var posNormalizedVector = posToInspect.Vector.normalized;

                // compare to direction aimed at.  
                var dotProduct = Vector2.Dot(posNormalizedVector, normalizedDirectionVector);

                // behind us - piece would fly backwards
                // if the dot was negative it would go the opposite way.
                if (dotProduct < 0) continue;

                // Clamping keeps Acos valid if rounding pushes the dot slightly past 1; since
                // negative dots were skipped, the angle lies between 0 and π/2.
                var angle = Mathf.Acos(Mathf.Clamp(dotProduct, -1f, 1));
                // The reference direction runs from attacker to target and offsets are applied to
                // the target tile, so accepted landings lie on the far side of the target from the
                // attacker.
                var landingPosition = abilityContext.targetTile + posToInspect;

                if (!boardState.CanMoveTo(landingPosition, false, false)) continue;
                // Find the tiles the throw passes through.   
                var tilesAlongLine = IntPoint2D.Bresenhams(abilityContext.targetTile, landingPosition);
                // reject paths crossing tiles that are higher than the maximum height
                var success = true;
                foreach (var posOnTheLine in tilesAlongLine )
                {
                    var tileExist = gameContext.boardModel.tileSet.TileExist(posOnTheLine.x, posOnTheLine.y);
                    // Tiles outside the tile set never block the path; an existing tile blocks
                    // only when it is more than 3 units higher than the attacker's tile.
                    var tooHigh_and_WallPresent = tileExist && gameContext.boardModel.tileSet.GetTileHeight(posOnTheLine) > maxHeight;

                    if (tooHigh_and_WallPresent)
                    {
                        success = false;
                        break;
                    }
                }

                if (!success) continue;

                const float angleAt180 = 180 * Mathf.Deg2Rad;
                // Weight is (1 - angle/π)², from 1 straight ahead down to 0.25 at a right angle; a
                // dot of 0.5 gives angle π/3 and weight (2/3)² ≈ 0.44.
                var orientation = 1 - (angle / angleAt180);
                orientation *= orientation;
                
                possiblePositions.Add(landingPosition, orientation);

                Debug.Log($"{landingPosition} has probability {orientation} - {posToInspect.Vector.normalized} dot {normalizedDirectionVector} = {Vector2.Dot(posToInspect.Vector.normalized, normalizedDirectionVector)} = {angle} radians");
            }

            // With no candidates the piece stays on the target tile; otherwise the ability's
            // random source picks a tile, favouring higher weights.
            return possiblePositions.Count == 0 ? abilityContext.targetTile : possiblePositions.GetFromRandom(abilityContext.Random.Value);
        }

        /// <summary>
        /// Runs three parts in parallel: x and z ease to the destination over the full time, while
        /// y rises to jumpHeight above the destination in the first half and bounces down in the
        /// second, so both motions end together. For a destination at y = 1 with jumpHeight 4 the
        /// peak is y = 5.
        /// </summary>
        public static Sequence.ISequenceNode SendPieceFlyingInArc(GameObject pieceGameObject, Vector3 v3endUpAt, float jumpHeight, float time)
        {
            float heightToJumpTo = v3endUpAt.y + jumpHeight;

            var xTween = LeanTween.moveX(pieceGameObject, v3endUpAt.x, time).setEase(LeanTweenType.easeOutCubic);
            var zTween = LeanTween.moveZ(pieceGameObject, v3endUpAt.z, time).setEase(LeanTweenType.easeOutCubic);
            var yTweenUp = LeanTween.moveY(pieceGameObject, heightToJumpTo, time / 2f).setEase(LeanTweenType.easeOutCubic);
            var yTweenDown = LeanTween.moveY(pieceGameObject, v3endUpAt.y, time / 2f).setEase(LeanTweenType.easeOutBounce);

            //Sequences
            var yTweenSequences = new Sequence.SequentialSequence();
            yTweenSequences.AddSequence(new Sequence.TweenSequenceNode(yTweenUp));
            yTweenSequences.AddSequence(new Sequence.TweenSequenceNode(yTweenDown));

            return Sequence.ParallelSequence.InParallel(new Sequence.TweenSequenceNode(xTween),
                new Sequence.TweenSequenceNode(zTween),
                yTweenSequences);
        }
    }
}
