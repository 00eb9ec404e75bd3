/*
 * Base for AI behaviours. A subclass's PlanNextAction fills the protected events list with
 * serializable move, interact, ability and end-turn events and sets CurrentScore, and the caller
 * takes the result with CreatePlan. Prepare must run before each planning pass because events and
 * score persist on the instance. The shared helpers plan paths over the level heat maps, turn
 * paths into move and interact events, decide whether an ability is usable, and roll chances
 * against one static random source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Board;
using Boardgame.Board.HeatMaps;
using Boardgame.Data;
using Boardgame.LevelLoading;
using Boardgame.SerializableEvents;
using Fidelity.Collections;
using UnityEngine;
using Utils;

namespace Boardgame.BoardEntities.AI
{
    public class Behaviour
    {
        /// <summary>
        /// Invalid means no move was possible, Partial that the path stops short of the goal, and
        /// Success that the goal was reached or the piece already stood there.
        /// </summary>
        public enum MoveResult
        {
            Invalid = 0,
            Partial = 1,
            Success = 2
        }

        protected List<SerializableEvent> events = new List<SerializableEvent>();
    
        private AILogger aiLogger = new NullAILogger();
        protected AILogger Logger => aiLogger;
        /// <summary>
        /// Static, so every behaviour instance draws from one sequence. DebugResetRnd replaces it
        /// with a fresh one.
        /// </summary>
        protected static IRnd rnd = Rnd.NetworkUnsafeRandom();
        public static void DebugResetRnd() => rnd = Rnd.NetworkUnsafeRandom();
        
        
        /// <summary>
        /// A pass that plans nothing leaves this at -1.
        /// </summary>
        public float CurrentScore { get; protected set; } = -1f;

        /// <summary>
        /// Clears the previous pass; without it, earlier events would be returned again by the next
        /// CreatePlan.
        /// </summary>
        public void Prepare()
        {
            events.Clear();
            CurrentScore = -1f;
        }

        /// <summary>
        /// A non-empty plan gets exactly the EndAction it needs. An existing EndAction anywhere
        /// leaves the list as is. A trailing EndTurn gets the EndAction inserted before it, so
        /// [Move, EndTurn] becomes [Move, EndAction, EndTurn]. Otherwise EndAction is appended. An
        /// empty plan stays empty.
        /// </summary>
        private void EnsureHasActionEndedEvent(PieceAndTurnController pieceAndTurnController)
        {
            if(events.Count == 0)
                return;

        
            foreach (SerializableEvent e in events)
            {
                if (e.type == SerializableEvent.Type.EndAction)
                {
                    return;
                }
            }

            int pieceId = pieceAndTurnController.CurrentPieceId;
            if (events[events.Count - 1].type == SerializableEvent.Type.EndTurn)
            {
                var endTurnEvent = events[events.Count - 1];
                events[events.Count - 1] = new SerializableEventEndAction(pieceId);
                events.Add(endTurnEvent);
            }
            else
            {
                events.Add(new SerializableEventEndAction(pieceId));
            }
        }
    
        /// <summary>
        /// Returns an array copy, so later changes to events do not alter the returned plan.
        /// </summary>
        public SerializableEvent[] CreatePlan(PieceAndTurnController pieceAndTurnController)
        {
            EnsureHasActionEndedEvent(pieceAndTurnController);
            SerializableEvent[] serializableEvents = events.ToArray();
            aiLogger.LogPlanToExecute(serializableEvents);
            return serializableEvents;
        }

        public void SetLogger(AILogger aiLogger)
        {
            this.aiLogger = aiLogger;
        }

        public virtual void PlanNextAction(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController,
            BoardModel boardModel)
        {
        }
        /// <summary>
        /// Behaviours that need no level manager override only the three-argument overload, which
        /// this one forwards to.
        /// </summary>
        public virtual void PlanNextAction(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController,
            BoardModel boardModel, LevelManager levelManager)
        {
            PlanNextAction(boardQuery, pieceAndTurnController, boardModel);
        }

        /// <summary>
        /// Adds an EndTurn unless an effect grants more. With CorruptedRage, the first call in a
        /// turn only bumps attacksThisTurn, giving one more attack. With Berserk, the turn goes on
        /// unless the board piece id's int value is defined in EndTurnAfterAttackWithBerserk.
        /// </summary>
        protected void TryEndTurnAfterAttack(Piece thisPiece)
        {
            if (thisPiece.HasEffectState(DataKeys.EffectStateType.CorruptedRage) && thisPiece.attacksThisTurn == 0)
            {
                thisPiece.attacksThisTurn++;
                return;
            }
            
            if (thisPiece.HasEffectState(DataKeys.EffectStateType.Berserk) && 
                !Enum.IsDefined(typeof(DataKeys.EndTurnAfterAttackWithBerserk), (int)thisPiece.boardPieceId))
            {
                return;
            }

            events.Add(SerializableEvent.CreateEndTurn(thisPiece.networkID));
        }

        /// <summary>
        /// Measures reachability only and adds no events. Heat 0 on the last path tile marks the
        /// goal, giving Success; any other last tile gives Partial.
        /// </summary>
        protected MoveResult GetPathTiles(out List<IntPoint2D> pathTiles, BoardQuery boardQuery,
            TileRect from, TileRect to, int maxSteps, bool onlyAdjacantToTarget, BoardModel boardModel)
        {
            HeatMap pathMap = boardModel.levelHeatMaps.UpdatePathMap(boardQuery.piece, to.min.x, to.min.y, onlyAdjacantToTarget);
            pathTiles = pathMap.FindPath(from.min, maxSteps, boardQuery.pieceAndTurnController, boardModel, false, Logger);
            
            if (pathTiles.Count == 0)
            {
                return MoveResult.Invalid;
            }
            
            IntPoint2D endTile = pathTiles[pathTiles.Count - 1];
            if (pathMap.GetHeatValue(endTile)== 0)
            {
                return MoveResult.Success;
            }
            
            return MoveResult.Partial;
        }
        
        protected MoveResult MoveTowardsAdjacentTile(BoardQuery boardQuery, TileRect from,
            TileRect to, int maxSteps, BoardModel boardModel, out TileRect endsUpAt)
        {
            return MoveTowardsTile(boardQuery, from, to, maxSteps, out endsUpAt, boardModel, true);
        }
    
        protected MoveResult MoveTowardsTile(BoardQuery boardQuery, TileRect from,
            TileRect to, int maxSteps, out TileRect endsUpAt, BoardModel boardModel, bool onlyAdjacantToTarget = false, bool allowedToStandOnGoldPiles = false)
        {
            return MoveTowardsTile(events, boardQuery, from, to, maxSteps, out endsUpAt, boardModel, onlyAdjacantToTarget, allowedToStandOnGoldPiles, Logger);
        }

        /// <summary>
        /// Plans a walk from from.min toward to.min within maxSteps and appends it to events. With
        /// onlyAdjacantToTarget the goal is any tile beside the target, which needs at least one
        /// walkable neighbour; otherwise the target itself must be walkable. endsUpAt gives the
        /// piece's resulting position.
        /// </summary>
        public static MoveResult MoveTowardsTile(List<SerializableEvent> events, BoardQuery boardQuery, TileRect from,
            TileRect to, int maxSteps, out TileRect endsUpAt, BoardModel boardModel, bool onlyAdjacantToTarget = false, bool allowedToStandOnGoldPiles = false, AILogger logger = null)
        {
            if (onlyAdjacantToTarget)
            {
                bool hasTileToStandOn = false;
                foreach (IntPoint2D neighbouringTile in to.min.GetNeighbouringTiles())
                {
                    if (boardModel.IsWalkable(neighbouringTile))
                    {
                        hasTileToStandOn = true;
                        break;
                    }
                }

                if (!hasTileToStandOn)
                {
                    endsUpAt = from;
                    return MoveResult.Invalid;
                }
            }
            else if (!boardModel.IsWalkable(to))
            {
                endsUpAt = from;
                return MoveResult.Invalid;
            }

            HeatMap pathMap = boardModel.levelHeatMaps.UpdatePathMap(boardQuery.piece, to.min.x, to.min.y, onlyAdjacantToTarget);
            List<IntPoint2D> pathTiles;
            // Zero steps means the piece is already at the goal, so this returns Success with no
            // events.
            if (pathMap.GetSteps(from.min.x, from.min.y) == 0)
            {
                endsUpAt = from;
                return MoveResult.Success;
            }
            
           
            pathTiles = pathMap.FindPath(from.min, maxSteps, boardQuery.pieceAndTurnController, boardModel, allowedToStandOnGoldPiles, logger);
            // An empty path reports the piece's current gridPos rather than from.
            if (pathTiles.Count == 0)
            {
                endsUpAt = boardQuery.piece.gridPos;
                return MoveResult.Invalid;
            }

            //In cases where pieces try to move over stuff that occupies a whole tile (like gold pile)
            //we may need to add interacting with those objects to the move.
            IntPoint2D previousMove = boardQuery.piece.gridPos.min;
            // Tiles are packed as x,y int pairs. A blocking tile (interactable and not stackable)
            // flushes the pending move and then gets an Interact from the tile before it, which is
            // the piece's own tile for the first step. The blocking tile itself still starts the
            // next move. Example: path (1,0), gold (2,0), (3,0) gives Move[1,0], Interact((2,0)
            // from (1,0)), then Move[2,0,3,0].
            List<int> moveToTiles = new List<int>(pathTiles.Count * 2);
            for (int i = 0, c = pathTiles.Count; i < c; ++i) {
                if (boardModel.IsInteractable(pathTiles[i]) && !boardModel.IsInteractableStackable(pathTiles[i])) {
                    if (moveToTiles.Count > 0) {
                        events.Add(SerializableEvent.CreateMove(boardQuery.PieceId, moveToTiles.ToArray()));
                        moveToTiles.Clear();
                    }
                    events.Add(SerializableEvent.CreateInteract(boardQuery.PieceId, pathTiles[i], previousMove));
                }
                moveToTiles.Add(pathTiles[i].x);
                moveToTiles.Add(pathTiles[i].y);
                previousMove = pathTiles[i];
            }
            // The last path tile is always in moveToTiles here, so a final Move is always emitted.
            events.Add(SerializableEvent.CreateMove(boardQuery.PieceId, moveToTiles.ToArray()));
            
            
            IntPoint2D lastInPathTile = pathTiles[pathTiles.Count - 1];
            endsUpAt = new TileRect(lastInPathTile);
            // Any other heat means the walk stops short of the goal, yet its events are still
            // kept.
            if (pathMap.GetHeatValue(lastInPathTile) == 0)
            {
                return MoveResult.Success;
            }

            return MoveResult.Partial; //We cannot reach all the way to destination
        }

        /// <summary>
        /// Uses the ability's configured probability. An Invalid key never passes and makes no
        /// roll.
        /// </summary>
        protected bool GetPassesRandomChance(DataKeys.AbilityKey abilityKey)
        {
            if (abilityKey == DataKeys.AbilityKey.Invalid)
                return false;

            float probability = AbilityFactory.GetAbility(abilityKey).probability;
            return GetPassesRandomChance(probability);
        }
        protected bool GetPassesRandomChance(float thresholdBetweenZeroAndOne)
        {
            // Exactly 1 passes without drawing, so certain abilities do not advance rnd.
            if (thresholdBetweenZeroAndOne == 1f) //Always pass if probabilty is tag to 100%
                return true;
        
            float roll = rnd.Value;
            Logger.LogTryPassRandom(roll, thresholdBetweenZeroAndOne);
            return roll < thresholdBetweenZeroAndOne;
        }

        /// <summary>
        /// Checks the configured abilities for the attribute, not whether any of them is usable
        /// now.
        /// </summary>
        protected bool HasAbilityWithAttributes(Piece p, Ability.AbilityAttribute attribute)
        {
            foreach (DataKeys.AbilityKey key in p.GetPieceConfig().Abilities)
            {
                if(AbilityFactory.AbilityHasAttribute(key, attribute))
                    return true;
            }

            return false;
        }
        protected DataKeys.AbilityKey TryGetUsableAbilityWithAttribute(Piece p, Ability.AbilityAttribute attribute)
        {
            return TryGetUsableAbilityWithAttribute(p, attribute, Logger);
        }

        /// <summary>
        /// A single ability is returned if it has the attribute and CanUseAbility allows it. With
        /// several, a shuffled copy is scanned, so the configured array stays in order and the
        /// first usable match in random order wins. No abilities or no match gives Invalid.
        /// </summary>
        public static DataKeys.AbilityKey TryGetUsableAbilityWithAttribute(Piece p, Ability.AbilityAttribute attribute, AILogger logger = null)
        {
            DataKeys.AbilityKey[] abilityKeys = p.GetPieceConfig().Abilities;

            if (abilityKeys.Length == 0)
            {
                return DataKeys.AbilityKey.Invalid;
            }

            if (abilityKeys.Length == 1)
            {
                if (!AbilityFactory.AbilityHasAttribute(abilityKeys[0], attribute))
                {
                    return DataKeys.AbilityKey.Invalid;
                }

                if (!CanUseAbility(p, abilityKeys[0], logger))
                {
                    return DataKeys.AbilityKey.Invalid;
                }

                return abilityKeys[0];
            }

            DataKeys.AbilityKey[] shuffledAbilityKeys = abilityKeys.ToArray();
            shuffledAbilityKeys.ShuffleArray();
            
			for (int i = 0; i < shuffledAbilityKeys.Length; ++i)
			{
			    if (AbilityFactory.AbilityHasAttribute(shuffledAbilityKeys[i], attribute))
			    {
			        if (CanUseAbility(p, shuffledAbilityKeys[i], logger))
			        {
			            return shuffledAbilityKeys[i];
			        }
			    }
			}

			return DataKeys.AbilityKey.Invalid;
        }

        protected bool CanUseAbility(Piece p, DataKeys.AbilityKey abilityKey)
        {
            return CanUseAbility(p, abilityKey, Logger);
        }

        /// <summary>
        /// Checks run in order and any failure returns false. Blocked abilities fail unless the
        /// ability ignores blocking. Charm-only abilities need a confused piece. See-player
        /// abilities need either confusion or memory of a visible player at turn start; that check
        /// needs pieceAI set. Cooldown and berserk rules come last.
        /// </summary>
        protected static bool CanUseAbility(Piece p, DataKeys.AbilityKey abilityKey, AILogger logger = null)
        {
            if (abilityKey == DataKeys.AbilityKey.Invalid)
                return false;

            var ability = AbilityFactory.GetAbility(abilityKey);
            if (!ability.IsUsableWhenAbilityBlocked())
            {
                if (p.IsAbilityBlocked())
                {
                    return false;
                }
            }

            if (ability.onlyUsableWhenCharmed)
            {
                if (!p.IsConfused())
                {
                    return false;
                }
            }
            
            if (ability.onlyIfCanSeePlayerAtStartOfTurn)
            {
                if( !p.IsConfused() && !p.pieceAI!.memory.CouldSeePlayerAtStartOfTurn )
                {
                    logger?.LogAbilityCanOnlyBeUsedIfEnemySawAnyPlayerAtStartOfTurn(abilityKey, false);
                    return false;
                }
                logger?.LogAbilityCanOnlyBeUsedIfEnemySawAnyPlayerAtStartOfTurn(abilityKey, true);
            }

            int abilityCooldown = ability.cooldown;
            // A negative ability cooldown means the ability is usable at once, skipping both the
            // piece cooldown and the berserk checks.
            if (abilityCooldown < 0)
            {
                logger?.LogCanUseAbility(abilityKey, true, abilityCooldown);
                return true;
            }

            // A piece cooldown below zero means ready, but the berserk modifier below can still
            // veto it.
            bool notOnCooldown = p.GetCooldownForAbility(abilityKey) < 0;
            logger?.LogCanUseAbility(abilityKey, notOnCooldown, abilityCooldown);
            
            bool berserk = p.HasEffectState(DataKeys.EffectStateType.Berserk);
            var abilityBerserkModifier = ability.abilityBerserkModifier;
            if (abilityBerserkModifier == Ability.BerserkModifier.OnlyIfBerserk && !berserk)
            {
                return false;
            }
            else if (abilityBerserkModifier == Ability.BerserkModifier.SkipIfBerserk && berserk)
            {
                return false;
            }
            
            return notOnCooldown;
        }

        /// <summary>
        /// Picks the player piece with the fewest walk steps, skipping distances of -1 and any of
        /// 999 or more. If none qualifies, the first piece's tile is returned and the result is
        /// still true. Only an empty list gives false with IntPoint2D.Invalid.
        /// </summary>
        protected bool GetClosestPlayerTile(BoardQuery boardQuery, List<Piece> playerPieces, out IntPoint2D tile)
        {
            tile = IntPoint2D.Invalid;
            if(playerPieces.Count == 0)
                return false;
            
            TileRect temp = playerPieces[0].gridPos;
            int steps = 999;
            for (int j = 0; j < playerPieces.Count; j++)
            {
                int playerSteps = boardQuery.GetWalkDistance(playerPieces[j].gridPos);
                if (playerSteps > -1 && playerSteps < steps)
                {
                    steps = playerSteps;
                    temp = playerPieces[j].gridPos;
                }
            }

            tile = temp.min;
            return true;
        }
    }
}
