/*
 * Builds, at construction time, the whole ordered sequence for one piece using one ability:
 * bringing the piece to the tile it acts from, facing the target, a spin on a player's failed
 * roll, an optional pause, the ability's own sequence and a cleanup step. Player and AI pieces
 * take different branches before the shared steps. Before the ability sequence is made, the target
 * tile can be redirected first by a paired portal and then by a deflecting piece, each adding an
 * AbilityBounce that is handed to the ability. Redirected targets are picked from a wedge-shaped
 * miss cone using a random generator seeded from the action's seed.
 */
using System;
using System.Collections.Generic;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.BoardEntities.BoardPieceBehaviourHelper;
using Boardgame.Data;
using Boardgame.GameplayEffects.Sequences;
using Boardgame.Sequence;
using Prototyping;
using UnityEngine;
using Utils;

namespace Boardgame.BoardgameActions
{
    public class BoardgameActionUseAbility : BoardgameAction
    {
        private readonly GameContext gameContext;
        private readonly IRnd random;

        public BoardgameActionUseAbility(GameContext gameContext, int pieceId, DataKeys.AbilityKey abilityKey, IntPoint2D targetTile, IntPoint2D tileToInteractFrom, Dice.Outcome diceResult, int randomSeed)
        {
            this.gameContext = gameContext;
            // Seeded from randomSeed; the same generator feeds the AI move node and every
            // miss-cone pick made below.
            random = Rnd.Factory(randomSeed);

            var sourcePiece = gameContext.pieceAndTurnController.GetPiece(pieceId, PieceAndTurnController.SearchPiece.All);
            var sourceGameObject = sourcePiece.GameObject;

            var grabbable = sourceGameObject.GetComponent<Grabbable>();

            // origGridPos keeps the rect from before any move, so the position update near the end
            // is queued only when the min corner actually changed.
            var origGridPos = sourcePiece.gridPos;
            var mergedGridPos = origGridPos;
            
            // The piece's gridPos is changed here, before any queued step runs, so the movement
            // and targeting built below already use the merged rect.
            if (tileToInteractFrom != IntPoint2D.Invalid)
            {
                mergedGridPos = mergedGridPos.GetMoveTo(tileToInteractFrom);
                sourcePiece.gridPos = mergedGridPos;   // Tile to interact from is used to create rotations, make the move nice and snappy.
            }
            
            // An unknown ability key stops construction with an exception before any sequence is
            // queued.
            if (!AbilityFactory.TryGetAbility(abilityKey, out Ability ability))
            {
                throw new Exception("Failed to get ability from AbilityFactory");
            }

            if (sourcePiece.IsCreature() && !sourcePiece.IsPlayer())
            {
                sourcePiece.effectSink.SetAbilityCountdown(abilityKey, ability.cooldown);   // AI mands cards are on a cooldown.
            }
            
            if (diceResult == Dice.Outcome.Crit && sourcePiece.HasEffectState(DataKeys.EffectStateType.Luck) ) // Only use luck status on successful rolls.
            {
                sourcePiece.effectSink.RemoveStatusEffect(DataKeys.EffectStateType.Luck);
            }
            
            var isPlayer = sourcePiece.IsPlayer();

            // Player pieces are snapped to the world centre of the merged rect rather than walked
            // there; the NPC buttons are disabled right now, at construction, not as a queued
            // step.
            if (isPlayer)
            {
                // For player rolls, asap we have checked our dice roll result, snap the gameobject back into the world.
                gameContext.npcController.DisableNPCInteractionButtons();

                AddSequence(new LambdaSequenceNode(() => { MotherbrainAudio.OnPieceDropped(sourcePiece, randomSeed); }).SetDebugLabel("playDropSound")); 
                AddSequence(SnapToWorldSequenceNode.Create(sourceGameObject, mergedGridPos.GetWorldCenter(gameContext.boardModel)));

                if (tileToInteractFrom != IntPoint2D.Invalid)
                {
                    AddSequence(new LambdaSequenceNode(() => { gameContext.pieceAndTurnController.SetPiecePosition(pieceId, tileToInteractFrom); }).SetDebugLabel("pos->interactFrom"));    // Snap back immediately.
                }

                if (diceResult != Dice.Outcome.None)  // Only interactions with dice roll have a cancel move.
                {
                    AddSequence(new LambdaSequenceNode(() =>
                    {
                        gameContext.diceRollingController.CancelDiceRoll(false);  // It needs to unsubscribe from rolls so that it doesn't immediately cancel other cached rolls.
                    }).SetDebugLabel("cancelDiceRoll"));

                    // ActionConfirmed is called now, while the dice-roll cancel above only happens
                    // once its node runs.
                    gameContext.cancelMoveController.ActionConfirmed();
                }
            }
            else
            {
                // AI pieces turn at the enemy turn speed, walk to the merged rect (told whether no
                // player can see the interact-from tile), and then have their position set and the
                // drop sound played.
                if (ability.faceTargetTile)
                {
                    var enemyTurnSpeed = gameContext.pieceAndTurnController.GetEnemyTurnSpeed();
                    AddSequence(new RotatePieceTowardsPointSequence(gameContext, sourceGameObject, targetTile, enemyTurnSpeed));
                }

                if (tileToInteractFrom != IntPoint2D.Invalid)
                {
                    var tileSeen = gameContext.pieceAndTurnController.CanAnyPlayerSeeTile(tileToInteractFrom);

                    var enemyMoveSpeed = gameContext.pieceAndTurnController.GetEnemyMoveSpeed();
                    AddSequence(LegacyMovePieceSequenceNode.Create(gameContext, random, sourcePiece, mergedGridPos, !tileSeen, enemyMoveSpeed));
                    AddSequence(new LambdaSequenceNode(() => { gameContext.pieceAndTurnController.SetPiecePosition(pieceId, tileToInteractFrom); MotherbrainAudio.OnPieceDropped(sourcePiece, randomSeed); }).SetDebugLabel("setPos+playDropSound"));
                }

                #region cctv
                // Misses by AI creatures queue an on-screen miss notice before the ability plays.
                if (sourcePiece.IsCreature() && diceResult == Dice.Outcome.Miss)
                {
                    AddSequence(new LambdaSequenceNode(() => Notification.ShowEnemyMiss(sourcePiece)).SetDebugLabel("showEnemyMiss"));
                }
                #endregion              
            }

            // For a player who acted from their own tile, or an AI with no interact-from tile, the
            // min corner is unchanged and no update is queued.
            if (!origGridPos.min.Equals(mergedGridPos.min))
            {
                AddSequence(new UpdatePiecePositionSequence(pieceId, mergedGridPos.min, randomSeed, gameContext));
            }
            // Only a player's missed roll on a dice ability reaches this branch;
            // CriticalFailController decides whether the fumble still deals damage.
            if (isPlayer && AbilityFactory.GetAbility(abilityKey).diceType != PrefabRegistries.DiceType.None && diceResult == Dice.Outcome.Miss)
            {
                CriticalFailController.CritFailData critFailData = CriticalFailController.GetCritFailData(sourcePiece, targetTile, abilityKey, gameContext.pieceAndTurnController);
                
                RG.Log("CritFail", $"UseAbility.CritFail! our target tile is: {targetTile}");
                
                if (critFailData.shouldDealDamage)
                {
                    // The ability sequence below reads this changed diceResult, so a damaging crit
                    // fail plays out as a hit.
                    diceResult = Dice.Outcome.Hit;
                }
                // Only the horizontal direction from the piece's min tile to the target is kept,
                // giving a pure yaw for the spin.
                Vector3 direction = gameContext.boardModel.GetLocalPosForTile(targetTile) - gameContext.boardModel.GetLocalPosForTile(mergedGridPos.min);
                direction.y = 0;
                direction = direction.normalized;
                
                Vector3 lookRotationEnd = (Quaternion.LookRotation(direction, Vector3.up)).eulerAngles;
                Vector3 rotation = sourceGameObject.transform.localRotation.eulerAngles;
                // The yaw tweens over 3 seconds to -1080 plus the target yaw: three full turns
                // backwards, ending facing the target. For a target yaw of 90 the end value is
                // -990, the same heading as 90.
                LTDescr tween = LeanTween.value(sourceGameObject, rotation.y, -1080f + lookRotationEnd.y, 3f).setEase(LeanTweenType.easeInOutCubic).setOnUpdate((float t) =>
                {
                    rotation.y = t;
                    sourceGameObject.transform.localRotation = Quaternion.Euler(rotation);
                });
                AddSequence(new TweenSequenceNode(tween));
            }

            // A second facing step, queued after any spin, with Math.PI passed as its turn speed.
            if (ability.faceTargetTile)
            {
                AddSequence(new RotatePieceTowardsPointSequence(gameContext, sourceGameObject, targetTile, (float)Math.PI));
            }
            #region cctv

            if (ability.pauseBeforeExecutingSequence > 0f)
            {
                AddSequence(new WaitSequenceNode(ability.pauseBeforeExecutingSequence));
            }

            // Bounces are worked out from the tile the piece acts from; for MinionCharge the
            // piece's minion position is used instead, when the piece has a minion.
            var direcitonToFaceToStrikeFrom = tileToInteractFrom;
            if (abilityKey == DataKeys.AbilityKey.MinionCharge)
            {
                var minion = gameContext.pieceAndTurnController.GetMinionForPiece(pieceId);
                if (minion != null)
                {
                    direcitonToFaceToStrikeFrom = minion.gridPos.min;
                }
            }
            
            // CalculateBounces can rewrite targetTile through the ref, so the ability sequence and
            // the tracking call at the end both use the redirected tile.
            var bounces = CalculateBounces(ability, sourcePiece, direcitonToFaceToStrikeFrom, ability.maxRange, ref targetTile);
            var abilitySequenceContainer = new ParallelSequence();
            abilitySequenceContainer.SetDebugLabel("AbilityContainer:" + abilityKey.ToString());
            // The ability sequence is created inside a lambda, so it is built only when the
            // sequence reaches this node, after the moves and rotations queued before it, and it
            // reads the final targetTile and diceResult. It then runs inside the container queued
            // next.
            AddSequence(new LambdaSequenceNode(() =>
            {
                abilitySequenceContainer.AddSequence(ability.CreateAbilitySequence(gameContext, sourcePiece, bounces, targetTile, randomSeed, diceResult));
                MotherbrainAudio.OnPieceUseAbility(sourcePiece, abilityKey, randomSeed);
            }).SetDebugLabel("runtimePopulateAbilityContainer"));
            AddSequence(abilitySequenceContainer);
            #endregion

            // Runs after the ability container, as the final queued step.
            AddSequence(new LambdaSequenceNode(() => OnAbilityFinished(grabbable, ability, sourceGameObject)).SetDebugLabel("onAbilityFinished"));

            if (sourcePiece != null && sourcePiece.IsPlayer())
            {
                MotherTracker.TrackCardPlay(abilityKey, sourcePiece.boardPieceId, sourcePiece, MotherTracker.CardAction.Use, MotherTracker.Context.None, 0, targetTile);
            }
        }

        /// <summary>
        /// Cleanup after the ability: the piece can be grabbed again, dice abilities report the
        /// piece's transform to the audio code, and fog of war is refreshed.
        /// </summary>
        private void OnAbilityFinished(Grabbable grabbable, Ability ability, GameObject sourceGameObject)
        {
            if (grabbable != null)
            {
                grabbable.DisableGrabbing = false;  // Allow the user to grab the piece again.
            }

            if (ability.diceType != PrefabRegistries.DiceType.None)  // Damage dealing abilities need to notify the pool as to where the damage is coming from.
            {
                MotherbrainAudio.OnDiceAbilityCompleted(sourceGameObject.transform);
            }

            gameContext.boardModel.UpdateFogOfWar(false);
        }
        
        
        /// <summary>
        /// Portals are checked first, and the deflect check then sees the target tile the portal
        /// already produced. With both present, the result is [PortalBounce, DeflectBounce]; if
        /// either is empty, the other array is returned without copying.
        /// </summary>
        private AbilityBounce[] CalculateBounces(Ability ability, Piece sourcePiece, IntPoint2D tileToInteractFrom, int abilityRange, ref IntPoint2D targetTile)
        {
            var bounces = ModifyTargetThroughPortals(sourcePiece, tileToInteractFrom, abilityRange, ref targetTile);
            var deflection = DeflectOffPiecesWithDeflect(ability, sourcePiece, tileToInteractFrom, abilityRange, ref targetTile);

            if (deflection.Length == 0)
            {
                return bounces;
            }

            if (bounces.Length == 0)
            {
                return deflection;
            }

            var aggregate = new AbilityBounce[bounces.Length + deflection.Length];
            Array.Copy(bounces, aggregate, bounces.Length);
            Array.Copy(deflection, 0, aggregate, bounces.Length, deflection.Length);
            
            return aggregate;
        }
        
        /// <summary>
        /// Yields at most one DeflectBounce, and only when the ability carries the IsDeflectable
        /// flag and the piece on the target tile has any deflect effect state.
        /// </summary>
        private AbilityBounce[] DeflectOffPiecesWithDeflect(Ability ability, Piece sourcePiece, IntPoint2D tileToInteractFrom, int abilityRange, ref IntPoint2D targetTile)
        {
            // Some abilities are deflectable, so check if the target tile has a piece which can deflect it.
            if (!ability.isDeflectable.HasFlag(Ability.CanBeDeflected.IsDeflectable))
            {
                return Array.Empty<AbilityBounce>();
            }

            // Is there a piece at the target tile?
            var pieceAtIntendedTarget = gameContext.pieceAndTurnController.FindPieceWithPosition(targetTile);
            if (pieceAtIntendedTarget == null || !pieceAtIntendedTarget.HasAnyEffectState(StatusEffectsConfig.effectsDeflect))
            {
                return Array.Empty<AbilityBounce>();
            }


            // The deflect status is consumed unless the ability carries
            // DoesntConsumeDeflectStatus.
            var consumeDeflect = !ability.isDeflectable.HasFlag(Ability.CanBeDeflected.DoesntConsumeDeflectStatus);
            // With DeflectsDirectlyBackToCaster, the new target is the tile the caster acts from.
            if (ability.isDeflectable.HasFlag(Ability.CanBeDeflected.DeflectsDirectlyBackToCaster))
            {
                var bounces = new[] { new DeflectBounce(pieceAtIntendedTarget, consumeDeflect) };
                targetTile = tileToInteractFrom;
                return bounces;
            }

            // Otherwise a miss cone is cast from the deflector's tile toward the caster's interact
            // tile, and the tile it picks becomes the new target.
            var intended = targetTile;
            var stationaryOrigin = tileToInteractFrom;
            targetTile = MissConeBounce(sourcePiece, intended, stationaryOrigin, abilityRange);

            return new AbilityBounce[] { new DeflectBounce(pieceAtIntendedTarget, consumeDeflect) };
        }

        /// <summary>
        /// Applies only when the target tile holds a Portal piece whose memory yields a paired
        /// portal; otherwise it returns an empty array and targetTile is left unchanged.
        /// </summary>
        private AbilityBounce[] ModifyTargetThroughPortals(Piece sourcePiece, IntPoint2D tileToInteractFrom, int abilityRange, ref IntPoint2D targetTile)
        {
            var pieceAtIntendedTarget = gameContext.pieceAndTurnController.FindPieceWithPosition(targetTile);
            if (pieceAtIntendedTarget == null || pieceAtIntendedTarget.boardPieceId != DataKeys.BoardPieceId.Portal || !pieceAtIntendedTarget.pieceAI.memory.TryGetAssociatedPiece(gameContext.pieceAndTurnController, out var pairedPortal))
            {
                return Array.Empty<AbilityBounce>();
            }

            // The incoming offset is carried through to the paired portal. For a portal at (5,5)
            // reached from (4,5), with its pair at (10,2), the result is (10,2)+(1,0)=(11,2).
            var new_direction = pairedPortal.gridPos.min + (pieceAtIntendedTarget.gridPos.min - tileToInteractFrom);

            // The point is clamped onto the board on both axes, so on a board with SizeX 10 the
            // (11,2) above becomes (9,2).
            if (new_direction.x < 0)
                new_direction.x = 0;
            if (new_direction.x >= gameContext.boardModel.tileSet.SizeX)
                new_direction.x = gameContext.boardModel.tileSet.SizeX - 1;
            if (new_direction.y < 0)
                new_direction.y = 0;
            if (new_direction.y >= gameContext.boardModel.tileSet.SizeY)
                new_direction.y =gameContext.boardModel.tileSet.SizeY - 1;
            
                // The miss cone starts at the paired portal and aims at the clamped point, so the
                // ability carries on roughly in the direction it entered.
                targetTile = MissConeBounce(sourcePiece, pairedPortal.gridPos.min, new_direction, abilityRange);
            return new AbilityBounce[] { new PortalBounce(pieceAtIntendedTarget, pairedPortal) };
        }

        // When an ability would miss another piece, it hits one of the adjacent tiles adjacent to the target tile.
        private IntPoint2D MissConeBounce(Piece sourcePiece, IntPoint2D origin, IntPoint2D pseudoTargetTile, int abilityRange)
        {
            // The cone is a Wedge area reaching abilityRange tiles, with 45 as its shape argument,
            // counting creatures and props of every team mode and no terrain types.
            var checkedTeams = new List<Ability.TeamMode>() { Ability.TeamMode.MyTeam, Ability.TeamMode.OpponentTeam, Ability.TeamMode.Teamless,};
            var checkedPieceTypes = new List<DataKeys.PieceType>{DataKeys.PieceType.Creature, DataKeys.PieceType.Prop, };
            var checkedTerrain = new List<DataKeys.PieceType>() { };
            var aoe = new AreaOfEffect(AreaOfEffect.Shape.Wedge, checkedPieceTypes, checkedTerrain, abilityRange, checkedTeams, 45);

            var missAreaOfEffect = aoe.CreateAreaOfEffect(pseudoTargetTile, new TileRect(origin), gameContext.pieceAndTurnController, gameContext.boardModel, sourcePiece.Team);

            // Tiles in the cone go into CriticalFailController's weighted list, and one is drawn
            // with the seeded generator.
            CriticalFailController.PopulateWeightedRandomList(sourcePiece, missAreaOfEffect, IntPoint2D.Invalid, origin, gameContext.pieceAndTurnController);
            var alternativeTile = CriticalFailController.ChooseFromWeightedRandomList(random.Value);
            // If the draw gives Invalid, the first walkable neighbour of origin from
            // NearbyTileIterator is used instead; with no walkable neighbour, Invalid is returned
            // as the new target.
            if (alternativeTile == IntPoint2D.Invalid)
            {
                foreach (IntPoint2D dir in IntPoint2D.NearbyTileIterator())
                {
                    var adjacentTile = origin + dir;
                    if (gameContext.boardModel.tileSet.IsTileWalkable(adjacentTile) && adjacentTile != origin)
                    {
                        alternativeTile = adjacentTile; // This is where we want to aim our attack to 'miss'
                        break;
                    }
                }
            }

            return alternativeTile;
        }
    }
}
