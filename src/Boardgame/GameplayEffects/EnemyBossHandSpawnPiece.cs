/*
 * Builds a sequence in which a boss hand picks up the piece standing on the ability's target tile
 * and carries it to a tile near the player pieces. The constructor first chooses the destination
 * with FindSpawnPositionNearPlayer, then works out the pick-up, carry and put-down positions from
 * the piece's height marker and the settings, and queues tweens, sounds and waits. Each tween time
 * is distance divided by speed, computed at build time from positions known then. The board
 * position of the piece changes only through SetPiecePosition in a node near the end, after the
 * visual move. If there is no piece on the target tile or no destination tile, nothing is queued.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Boardgame.Data;
using Boardgame.Sequence;
using UnityEngine;
using Utils;
using Ability = Boardgame.BoardEntities.Abilities.Ability;
using BoardModel = Boardgame.BoardModel;
using PieceTags = Boardgame.BoardPiece.PieceTags;
using Piece = Boardgame.BoardEntities.Piece;
using Team = Boardgame.BoardEntities.Team;

namespace Boardgame.GameplayEffects
{
    /// <summary>
    /// Ability component whose BuildSequence passes its settings and owning Ability to a new
    /// EnemyBossHandSpawnPieceSequence on each use.
    /// </summary>
    public class EnemyBossHandSpawnPiece : GameplaySequence
    {
        public BossHandSpawnPieceSettings spawnPieceSettings;

        public const int MAX_SPAWN_DISTANCE_FROM_TARGET = 20;
        public const int MIN_SPAWN_DISTANCE_FROM_PLAYER = 6; 
        /// <summary>
        /// The move range given to GetMoves when collecting candidate spawn tiles around each
        /// player piece.
        /// </summary>
        public const int MAX_SPAWN_DISTANCE_FROM_PLAYER = 10; 
        public const int MAX_SPAWNED_UNITS_PER_TURN = 1;

        internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
        {
            return new EnemyBossHandSpawnPieceSequence(abilityContext, Ability, spawnPieceSettings, gameContext);
        }
        
        [Serializable]
        public class BossHandSpawnPieceSettings
        {
            /// <summary>
            /// Added on top of the carried piece's height marker to get the point where the hand
            /// grips it.
            /// </summary>
            public float pickUpPositionYOffset;
            /// <summary>
            /// Applied along the hand's forward direction, so the grip point sits in front of the
            /// marker.
            /// </summary>
            public float pickUpPositionForwardOffset;
            /// <summary>
            /// The height at which the hand and the carried piece travel above the board.
            /// </summary>
            public float heightAboveGround;
            public float moveSpeed = 10f;
            public float pickUpSpeed = 10f;
            public float putDownSpeed = 10f;
            public string animation;
            /// <summary>
            /// Used both as the tween time while lifting and as the wait after the animation bool
            /// is cleared.
            /// </summary>
            public float animationDuration = 1f;
            public SoundTriggerCollection moveSound;
            public SoundTriggerCollection pickUpSound;
            public SoundTriggerCollection putDownSound;
        }
        
        private class EnemyBossHandSpawnPieceSequence : SequentialSequence
        {
            private readonly BoardModel boardModel;
            private readonly PieceAndTurnController pieceAndTurnController;
            private readonly Ability ability;
            private readonly PieceInternalAssets attackerInternalAssets;
            private readonly IRnd rng;
            private BossHandSpawnPieceSettings settings;
            

            /// <summary>
            /// Destination and positions are all fixed here, so a piece that moves before the
            /// sequence plays is still carried along the paths computed now.
            /// </summary>
            public EnemyBossHandSpawnPieceSequence(AbilityContext abilityContext, Ability ability, 
                BossHandSpawnPieceSettings settings, GameContext gameContext)
            {
                boardModel = abilityContext.boardModel;
                pieceAndTurnController = abilityContext.pieceAndTurnController;
                this.ability = ability;
                this.settings = settings;
                rng = abilityContext.Random;
                int randomSeed = abilityContext.randomSeed;
            
                Target attacker = abilityContext.attacker;
            
                // The piece on the selected tile, of any team, is the one that gets moved.
                Piece spawnPiece = pieceAndTurnController.FindPieceWithPosition(abilityContext.targetTile, 
                    PieceAndTurnController.SearchPiece.All);
                if (spawnPiece == null)
                {
                    LogWarn("No target piece found, we need to know which piece should be spawned. Aborting.");
                    return;
                }

                IntPoint2D goalTile = FindSpawnPositionNearPlayer();
                if (!goalTile.IsValid)
                {
                    LogWarn("No spawn position found. Aborting.");
                    return;
                }

                Vector3 spawnLocation = boardModel.GetLocalPosForTile(goalTile);
                

                // The tags are read from the piece being carried, and are used only to find its
                // height marker.
                PieceTags attackerPieceTags = new PieceTags(spawnPiece.GameObject);
                
                Vector3 tilePosition = boardModel.GetLocalPosForTile(spawnPiece.gridPos.min);
                Vector3 pickupOffset = tilePosition + (Vector3.up * 2f); //default value in case nothing can be found
                
                Vector3 aboveTargetPos = tilePosition + (Vector3.up * settings.heightAboveGround);
                
                // If the marker lookup throws, pickupOffset keeps its fallback of 2 units above
                // the piece's tile.
                try 
                { 
                    pickupOffset = attackerPieceTags.GetCharacterHeightMarker().position; 
                }
                catch (Exception e) 
                { 
                    LogWarn("No character height marker found on piece. Falling back to using a default offset."); 
                    LogWarn(e.Message); 
                }
                
                
                attackerInternalAssets = abilityContext.attacker.piece.GetPieceInternalAssets();

                GameObject attackerGO = attackerInternalAssets.pieceAnimator.gameObject;
                // The final tween returns the hand to this position.
                Vector3 originalPos = attackerGO.transform.position;
                
                // localPickupPosition is the grip point relative to the piece's tile, so adding it
                // to the spawn tile puts the hand at the same spot over the new tile. For example,
                // a tile at the origin, a marker at height 1.5, a Y offset of 0.5 and a forward
                // offset of 0.3 along +z give a grip at (0,2,0) and a local offset of (0,2,0.3).
                Vector3 adjustedPickupPosition = pickupOffset + Vector3.up * settings.pickUpPositionYOffset;
                Vector3 dirForwardOffset = attackerGO.transform.forward * settings.pickUpPositionForwardOffset;
                Vector3 localPickupPosition = adjustedPickupPosition + dirForwardOffset - tilePosition;

                
                // Asks EnemyBossHandSwitchStateHelper to switch the hand to BossHandIdleState with
                // no visual state flags before any movement starts.
                AddSequence(new LambdaSequenceNode(() =>
                {
                    EnemyBossHandSwitchStateHelper.SwitchState(attacker.piece, 
                        new BossHandSwitchStateData(EnemyBossHandSwitchStateHelper.bossHandStates,
                            new[] {DataKeys.EffectStateType.BossHandIdleState}, Array.Empty<BoardPiece.PieceVisualStateFlag>()));
                }));
            
                AddSequence(new WaitSequenceNode(0.3f)); //Wait until the hand is where it should be

                // Without this animator parameter, the lift tween, the pick-up sound and the
                // release animation are all left out.
                bool isPickingUp = attackerInternalAssets.HasAnimationParameter(settings.animation);


                // As in the smash, distance over speed is the travel time; a distance of 4 at
                // speed 2 lasts 2 s.
                float duration = (aboveTargetPos - adjustedPickupPosition).magnitude / 
                                 settings.pickUpSpeed;

                // Measured from the hand's position at build time, which is where it still sits
                // when this tween starts.
                float moveTwoDuration = (attackerGO.transform.position - aboveTargetPos).magnitude / 
                                        settings.moveSpeed;
                
                AddSequence(new LambdaSequenceNode(()=>
                {
                    settings.moveSound.InjectHapticModule(gameContext.hapticModule);
                    settings.moveSound.Play(attackerGO.transform, randomSeed, true);
                }));
                
                AddSequence(
                    new TweenSequenceNode(LeanTween.move(
                        attackerGO,
                        aboveTargetPos,
                        moveTwoDuration)));
                
                AddSequence(new WaitSequenceNode(0.2f)); //Wait a bit before picking up anim is played
                
                //Pick up piece
                AddSequence(new TweenSequenceNode(LeanTween.move(attackerGO,
                    adjustedPickupPosition,
                    duration)));
                AddSequence(new LambdaSequenceNode(duration, () => settings.moveSound.Stop(attackerGO.transform)));
                
                // With the animation, the hand also moves forward by the forward offset over
                // animationDuration while the pick-up sound plays.
                if (isPickingUp)
                {
                    AddSequence(new LambdaSequenceNode(() => attackerInternalAssets.SetAnimationBool(settings.animation, true)));
                    AddSequence(new TweenSequenceNode(LeanTween.move(attackerGO, adjustedPickupPosition + dirForwardOffset, settings.animationDuration))); //Taking it up, wait until animation is done
                    AddSequence(new LambdaSequenceNode(()=> {
                        settings.pickUpSound.InjectHapticModule(gameContext.hapticModule);
                        settings.pickUpSound.Play(attackerGO.transform, abilityContext.randomSeed, false);
                    }));
                }
                
                AddSequence(new WaitSequenceNode(0.2f)); //Wait a bit before putting down anim is played

                //Place piece
                Vector3 putDownTilePosition = spawnLocation + Vector3.up * settings.heightAboveGround;

                // The hand ends its carry at the grip offset above the spawn tile, so it stays in
                // the same relation to the piece as at pick-up.
                Vector3 adjustedPutDownPosForPiece = putDownTilePosition + localPickupPosition;
                
                // The carry time is measured from the grip point, whether or not the animated lift
                // moved the hand forward from it.
                moveTwoDuration = (adjustedPickupPosition - adjustedPutDownPosForPiece).magnitude / 
                                  settings.moveSpeed;
                
                //Move to placing position
                ParallelSequence moveSequence = new ParallelSequence();
                // The hand and the piece run in parallel with the same duration, so the piece
                // appears to travel in the hand.
                moveSequence.AddSequence(new TweenSequenceNode(LeanTween.move(attackerGO, adjustedPutDownPosForPiece,
                    moveTwoDuration)));
                
                //Place down 
                moveSequence.AddSequence(new TweenSequenceNode(
                    LeanTween.move(spawnPiece.GameObject, putDownTilePosition, moveTwoDuration)));

                AddSequence(moveSequence);
                AddSequence(new WaitSequenceNode(0.5f));
                
                //Put down
                float putDownDuration = (putDownTilePosition - spawnLocation).magnitude / 
                                        settings.putDownSpeed;
                // The hand and the piece both drop by the same vector over the same time, keeping
                // the grip offset between them.
                ParallelSequence putDownSequence = new ParallelSequence();
                putDownSequence.AddSequence(new TweenSequenceNode(LeanTween.move(attackerGO,
                    spawnLocation + localPickupPosition, putDownDuration)));
                putDownSequence.AddSequence(new TweenSequenceNode( LeanTween.move(spawnPiece.GameObject, spawnLocation, putDownDuration)));
                AddSequence(putDownSequence);

                AddSequence(new LambdaSequenceNode(()=>
                {
                    settings.putDownSound.InjectHapticModule(gameContext.hapticModule);
                    settings.putDownSound.Play(spawnPiece.GameObject.transform, randomSeed, false);
                }));

                AddSequence(new WaitSequenceNode(0.2f));
                if (isPickingUp)
                {
                    AddSequence(new LambdaSequenceNode(() => attackerInternalAssets.SetAnimationBool(settings.animation, false))); //Leaving, wait until animation is done
                    AddSequence(new WaitSequenceNode(settings.animationDuration));
                }
                
                // Measured from the grip point over the spawn tile, which is where the put-down
                // leaves the hand.
                float returnDuration = (spawnLocation + localPickupPosition - originalPos).magnitude / 
                                       settings.moveSpeed;
                AddSequence(new TweenSequenceNode(
                    LeanTween.move(attackerGO, originalPos,returnDuration)));
                // Until this node runs, the board model still has the piece on its old tile; the
                // spawnable-target effect states are cleared at the same moment.
                AddSequence(new LambdaSequenceNode(()=>
                {
                    spawnPiece.DisableEffectStates(StatusEffectsConfig.effectsBossHandSpawnableTarget);
                    pieceAndTurnController.SetPiecePosition(spawnPiece.networkID, goalTile);
                }));

                AddSequence(new WaitSequenceNode(1f));
            }


            /// <summary>
            /// Collects tiles reachable within MAX_SPAWN_DISTANCE_FROM_PLAYER moves of any player
            /// piece, removes those within 5 moves of any of them, and prefers tiles visible in the
            /// fog of war over hidden ones. A tile reachable from several players is listed once
            /// per player, which gives it more entries in the shuffle. Returns Invalid when both
            /// lists end up empty.
            /// </summary>
            private IntPoint2D FindSpawnPositionNearPlayer()
            {
                List<IntPoint2D> validFogOfWarSpawnTiles = new();
                List<IntPoint2D> validVisibleSpawnTiles = new();
                var playerPieces = pieceAndTurnController.GetAllPlayerPieces();
                foreach (var (_, piece) in playerPieces)
                {
                    boardModel.tileSet.GetMoves(piece, piece.gridPos, MAX_SPAWN_DISTANCE_FROM_PLAYER,
                        pieceAndTurnController, boardModel).ForEachMove((tile, action, dist) =>
                    {
                        if (boardModel.IsVisibleInFogOfWar(tile))
                        {
                            validVisibleSpawnTiles.Add(tile);
                        }
                        else
                        {
                            validFogOfWarSpawnTiles.Add(tile);
                        }
                    });
                }

                foreach (var (_, piece) in playerPieces)
                {
                    // The inner limit of 5 is applied by removal. A tile reachable by two players
                    // was added twice, and RemoveAll takes out every copy.
                    boardModel.tileSet.GetMoves(piece, piece.gridPos, 5,
                        pieceAndTurnController, boardModel).ForEachMove((tile, action, dist) =>
                    {
                        if (validVisibleSpawnTiles.Contains(tile))
                        {
                            validVisibleSpawnTiles.RemoveAll(t => t.Equals(tile));
                        }

                        if (validFogOfWarSpawnTiles.Contains(tile))
                        {
                            validFogOfWarSpawnTiles.RemoveAll(t => t.Equals(tile));
                        }
                    });
                }

                // Visible tiles are always used first, and hidden tiles only when no visible tile
                // is left.
                if (validVisibleSpawnTiles.Count > 0)
                {
                    // The list is shuffled with the ability's random source, and its first element
                    // is the pick.
                    rng.DeterministicShuffle(ref validVisibleSpawnTiles);
                    return validVisibleSpawnTiles[0];
                }
                if (validFogOfWarSpawnTiles.Count > 0)
                {
                    rng.DeterministicShuffle(ref validFogOfWarSpawnTiles);
                    return validFogOfWarSpawnTiles[0];
                }

                return IntPoint2D.Invalid;
            }
            
            
            private void Log(string msg)
            {
                Debug.Log("EnemyBossHandSpawnPiece: " + msg);
            }

            /// <summary>
            /// Prefixes warnings with the class name, as used by the two abort paths and the marker
            /// fallback.
            /// </summary>
            private void LogWarn(string msg)
            {
                Debug.LogWarning("EnemyBossHandSpawnPiece: " + msg);
            }
            
        }
    }
}
