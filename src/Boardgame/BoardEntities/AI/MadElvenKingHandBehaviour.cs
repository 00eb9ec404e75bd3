/*
 * Plans each turn for a boss hand piece. The plan is driven by the boss-hand state effects on the
 * piece: on ground, idle, charging, smashing or healing. PlanNextAction first stores the board,
 * turn controller, charge provider, smash positions and hand in fields; the Try* helpers read
 * those fields, so they only work after that setup. Actions are queued as serializable events,
 * usually followed by an end-turn event. Charge and smash take two turns: one turn telegraphs the
 * attack and saves the target tile in the hand's AI memory, and a later turn uses that saved tile.
 * The static OnHandDamaged moves a badly hurt hand into the ground state.
 */
using System;
using System.Collections.Generic;
using Boardgame.GameplayEffects;
using Boardgame.BoardEntities.Abilities;
using Boardgame.BoardEntities.MadElvenKingHandHelpers;
using Boardgame.Data;
using Boardgame.LevelLoading;
using Boardgame.SerializableEvents;
using UnityEngine;
using Boardgame.Board;

namespace Boardgame.BoardEntities.AI
{
    public class MadElvenKingHandBehaviour : Behaviour
    {
        /// <summary>
        /// Replaced on every planning call with the boss-hand states found on the hand; the Is*
        /// properties below only check membership in this list.
        /// </summary>
        private List<DataKeys.EffectStateType> states = new List<DataKeys.EffectStateType>();

        private bool IsOnGround => states.Contains(DataKeys.EffectStateType.BossHandOnGroundState);
        private bool IsIdle => states.Contains(DataKeys.EffectStateType.BossHandIdleState);
        private bool IsCharging => states.Contains(DataKeys.EffectStateType.BossHandChargeState);
        private bool IsSmashing => states.Contains(DataKeys.EffectStateType.BossHandSmashState);
        private bool IsHealing => states.Contains(DataKeys.EffectStateType.BossHandHealState);

        /// <summary>
        /// Compared against the hand's health divided by its max health in OnHandDamaged; a ratio
        /// at or below this sends the hand to the ground.
        /// </summary>
        private const float INACTIVATE_HAND_HP_PERCENTAGE_THRESHOLD = 0.5f;
        /// <summary>
        /// Chessboard distance from a target at or under which a smash tile is taken at once,
        /// without looking for a closer one.
        /// </summary>
        private const int SMASH_DISTANCE_INTERRUPT_THRESHOLD = 2;
        /// <summary>
        /// Largest offset on either axis around a target that a charge trajectory may cross, so the
        /// search covers a 3x3 area.
        /// </summary>
        private const int CHARGE_MAX_DISTANCE_TO_TARGET = 1;
        private const float HEAL_OWNER_HP_THRESHOLD = 0.5f;

        /// <summary>
        /// Indexed by player piece count minus one, clamped to the array bounds. It caps how many
        /// heal events TryHealOwner queues in one turn; for example, 5 players clamp to index 3 and
        /// a cap of 4.
        /// </summary>
        private static readonly int[] NUM_OF_HEALS_PER_PLAYER_COUNT = new int[] { 1, 2, 3, 4 };

        /// <summary>
        /// Candidate actions for an idle hand; TryUseRandomAbility shuffles them and queues the
        /// first one that succeeds.
        /// </summary>
        private static readonly DataKeys.AbilityKey[] idleAbilities = new[]
        {
            DataKeys.AbilityKey.EnemyTelegraphBossHandSmash,
            DataKeys.AbilityKey.EnemyTelegraphBossHandCharge,
            DataKeys.AbilityKey.EnemyBossHandSpawnPiece
        };
        
        private const string LOG_CAT = "MadElvenKingHandBehaviour";

        #region References
        private BoardModel boardModel;
        private PieceAndTurnController pieceAndTurnController;

        private IMadElvenKingHandChargePositionProvider chargeProvider;
        private List<IntPoint2D> smashPositions;
        
        private Piece hand;
        private bool hasOwner;
        private Piece ownerPiece;
        #endregion

        /// <summary>
        /// A sleeping hand returns before the fields are set, so no events are queued and no score
        /// is set.
        /// </summary>
        public override void PlanNextAction(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController,
            BoardModel boardModel, LevelManager levelManager)
        {
            if (!boardQuery.pieceMemory.isAwake)
            {
                Log("sleeping");
                return;
            }
            
            // Cached so the private helpers can reach them without parameters; they stay valid
            // only for this planning call.
            this.boardModel = boardModel;
            this.pieceAndTurnController = pieceAndTurnController;

            chargeProvider = levelManager.GetMadElvenKingHandChargePositionProvider();
            smashPositions = levelManager.MadElvenKingHandSmashPositions;

            hand = boardQuery.piece;
            // Only boss-hand states are kept, in the order of the helper's state list.
            states = GetBossHandStates(hand.effectSink.GetActiveStatusEffects());
            
            if (states.Count == 0)
            {
                LogWarn("Hand is missing boss hand states. Will do nothing.");
                return;
            }

            // True only while the current action points equal the configured full amount, which
            // means the hand has not acted yet this turn.
            bool hasActionPoints =
                hand.GetStat(Stats.Type.ActionPoints) == hand.GetPieceConfig().ActionPoint;
            
            // The owner is the piece linked in the hand's AI memory; hasOwner and ownerPiece are
            // later read by TrySpawnPiece and the healing branch.
            hasOwner = hand.pieceAI.memory.TryGetAssociatedPiece(pieceAndTurnController, out ownerPiece);
            // The self-heal is queued before the state branches run, so its event comes ahead of
            // whatever the branch adds. The max health is rounded, so a fractional max is compared
            // as a whole number.
            if (hasActionPoints && hand.GetHealth() < MathUtils.RoundToInt(hand.GetMaxHealth()))
            {
                HealSelf();
            }
            
            if (IsOnGround)
            {
                // Since the hand spawns a ground tile when moving to the ground state when the game starts, we need to end the turn instead of doing nothing. 
                EndTurn();
                return;
            }
            else if (IsIdle)
            {
                // Whether or not an ability is used, this turn ends; on failure,
                // TryUseRandomAbility has already queued the end turn.
                TrySpawnPieceOrTelegraphAbility();
                return;
            }
            else if (IsCharging && hasActionPoints)
            {
                
                // Once the hand has left the tile saved when the attack was telegraphed, the
                // pending charge is dropped, and the hand picks a new idle action or rises to the
                // idle-in-air state.
                if (HasMovedSinceLastTurn())
                {
                    if(!TrySpawnPieceOrTelegraphAbility()) GoToIdleInAirState();
                    return;
                }
                // Uses the target tile saved by TryTelegraphCharge on an earlier turn; the tile is
                // cleared once it is used.
                if(TryUseTelegraphedAbility(DataKeys.AbilityKey.EnemyBossHandCharge)) return;
                LogWarn("No target found. Trying to telegraph charge again or go to idle state.");
                if(!TryTelegraphCharge()) GoToIdleInAirState();
                return;
            }
            else if (IsSmashing && hasActionPoints)
            {
                if (HasMovedSinceLastTurn())
                {
                    if (!TrySpawnPieceOrTelegraphAbility()) GoToIdleInAirState();
                    return;
                }
                if(TryUseTelegraphedAbility(DataKeys.AbilityKey.EnemyBossHandSmash)) return;
                LogWarn("No target found. Trying to telegraph smash again or go to idle state.");
                if(!TryTelegraphSmash()) GoToIdleInAirState();
                return;
            }
            else if (IsHealing)
            {
                // A healing hand with no linked owner ends its turn at once.
                if (!hasOwner)
                {
                    Log("No owner exists in level, cannot heal");
                    EndTurn();
                    return;
                }
                // If the owner is above the heal threshold or is not a valid target, control falls
                // through to the shared end turn below.
                if(TryHealOwner(ownerPiece)) return;
                // Has owner but owner does not need healing
            }
            // Also reached when a charging or smashing hand has already spent its action points.
            EndTurn();
            Log("No action");
        }
        private void EndTurn()
        {
            events.Add(SerializableEvent.CreateEndTurn(hand.networkID));
        }
        
        /// <summary>
        /// Targets the hand's own tile and does not end the turn itself.
        /// </summary>
        private void HealSelf()
        {
            if (!CanUseAbility(hand, DataKeys.AbilityKey.EnemyBossHandHealSelf)) return;
            events.Add(SerializableEvent.CreateUseAbility(hand.networkID, DataKeys.AbilityKey.EnemyBossHandHealSelf, hand.gridPos.min,hand.gridPos.min));
            CurrentScore = 123;
        }
        
        //Used to verify whether the hand moved by using an ability an prevent it from using multiple attacks in a turn.
        //This is not ideal because it will fail to work if you're moving back to the same tile again, which should be ok-ish.
        private bool HasMovedSinceLastTurn() => hand.pieceAI.memory.HasGuardPost && hand.pieceAI.memory.GuardPostTile!= hand.gridPos.min;

        /// <summary>
        /// The array is shuffled in place through ref; callers pass the static idleAbilities array,
        /// so that field's order changes between calls. Each helper is tried in turn until one
        /// reports success.
        /// </summary>
        private bool TryUseRandomAbility(DataKeys.AbilityKey[] abilities)
        {
            bool wasAbilityUsed = false;
            rnd.DeterministicShuffle(ref abilities);
            foreach (var ability in abilities)
            {
                wasAbilityUsed = TryUseAbility(ability);
                if (wasAbilityUsed) break;
            }
            // When no candidate works, the turn is ended here, so callers don't need to queue
            // their own end turn in that case.
            if (!wasAbilityUsed)
            {
                Log("Didn't manage to use any ability. Skipping this turn.");
                events.Add(SerializableEvent.CreateEndTurn(hand.networkID));
            }

            return wasAbilityUsed;
        }

        private bool TrySpawnPieceOrTelegraphAbility()
        {
           return TryUseRandomAbility(idleAbilities);
        }
        
        /// <summary>
        /// Casts the raise ability on the hand's own tile; no end-turn event is added here.
        /// </summary>
        private void GoToIdleInAirState()
        {
            events.Add(new SerializableEventUseAbility(hand.networkID, hand.gridPos.min, DataKeys.AbilityKey.EnemyRaiseBossHands, hand.gridPos.min));
            Log("Moving hand to idle in air state");
            CurrentScore = 123;
        }

        /// <summary>
        /// Only the three idle abilities have helpers; any other key counts as not used.
        /// </summary>
        private bool TryUseAbility(DataKeys.AbilityKey ability)
        {
            switch (ability)
            {
                case DataKeys.AbilityKey.EnemyTelegraphBossHandCharge:
                    return TryTelegraphCharge();
                case DataKeys.AbilityKey.EnemyTelegraphBossHandSmash:
                    return TryTelegraphSmash();
                case DataKeys.AbilityKey.EnemyBossHandSpawnPiece:
                    return TrySpawnPiece();
                default:
                    return false;
            }
        }
        
        /// <summary>
        /// Each state is added at most once, even when the effect array lists it several times; an
        /// empty result makes PlanNextAction log a warning and do nothing.
        /// </summary>
        private List<DataKeys.EffectStateType> GetBossHandStates(DataKeys.EffectStateType[] statusEffects)
        {
            List<DataKeys.EffectStateType> states = new List<DataKeys.EffectStateType>();
            foreach (DataKeys.EffectStateType state in EnemyBossHandSwitchStateHelper.bossHandStates)
            {
                foreach (DataKeys.EffectStateType s in statusEffects)
                {
                    if (s == state && !states.Contains(state))
                    {
                        states.Add(state);
                        break;
                    }
                }
            }

            return states;
        }
        
        private void LogWarn(string msg)
        {
            Debug.LogWarning(LOG_CAT +": "+msg);
        }
        private void Log(string msg)
        {
            Debug.Log(LOG_CAT +": "+msg);
        }

        /// <summary>
        /// On success it stores the charge target and start position in the AI memory, syncs that
        /// memory, queues the telegraph and ends the turn. Any failed check returns false with
        /// nothing queued.
        /// </summary>
        private bool TryTelegraphCharge()
        {
            var ability = AbilityFactory.GetAbility(DataKeys.AbilityKey.EnemyTelegraphBossHandCharge);
            if (!CanUseAbility(hand, ability.abilityKey))
            {
                return false;
            }
            
            // With no free charge positions, the scan of targets is skipped and false is returned.
            var availableChargePositions = chargeProvider.GetAvailableChargePositions(boardModel);
            if (availableChargePositions.Count == 0) return false;

            //What pieces can we attack that will be valid targets. We want to use the charge ability to attack a piece, NOT heal a friendly that happens to be within range at the end of a charge sequence
            
            Piece[] validAttackableTargetPieces = GetValidAttackableTargets(ability);
            
            if (validAttackableTargetPieces.Length == 0) return false;
            // For all the valid targets, check which positions around the target (tiles within a 3x3 area centered on the target) are hit by an available charge.
            IntPoint2D firstPossibleChargePoint = IntPoint2D.Invalid;
            bool aTargetWasFound = false;
            
            foreach (Piece p in validAttackableTargetPieces)
            {
                if (aTargetWasFound) break;
                IntPoint2D targetPos = p.gridPos.min;
                // The loop breaks, rather than skips, at the first offset beyond the distance
                // limit, so only offsets the iterator yields before that point are checked.
                foreach (IntPoint2D nearbyOffset in IntPoint2D.NearbyTileIterator())
                {
                    if (aTargetWasFound) break;
                    if (nearbyOffset.LargestAbsoluteComponent() > CHARGE_MAX_DISTANCE_TO_TARGET)
                    {
                        break;
                    }
                    
                    IntPoint2D possibleTarget = targetPos + nearbyOffset;
                    // The result is taken from the first target and offset hit by any free charge,
                    // in the order GetPieces returns the targets; no closer or better charge is
                    // searched for.
                    firstPossibleChargePoint = GetFirstChargePositionHittingTarget(availableChargePositions, possibleTarget);
                    if (firstPossibleChargePoint.IsValid)
                    {
                        aTargetWasFound = true;
                    }

                }
            }

            if (!aTargetWasFound)
            {
                return false;
            }
            
            // Get first charge position that would result in a hit
            
            //Hack for fetching the correct charge data.
            if (!chargeProvider.TryGetIndexForChargePosition(firstPossibleChargePoint, out int chargePosIndex))
            {
                return false;
            }
            
            // The charge data gives both where the hand starts the charge and which tile it aims
            // at.
            MadElvenKingHandChargeData chargeData =
                chargeProvider.GetChargeData(chargePosIndex, boardModel);
            if (chargeData == null)
            {
                return false;
            }
            
            // The guard post holds the charge start tile; next turn HasMovedSinceLastTurn compares
            // the hand's position against it.
            hand.pieceAI.memory.SetPatrolTargetTile(chargeData.target, int.MaxValue);
            hand.pieceAI.memory.SetGuardpost(chargeData.position, 0);
            
            // The memory sync is queued before the telegraph, so the saved target tile goes out
            // with the events.
            events.Add(new SerializableEventSyncPieceMemory(hand.networkID, hand.pieceAI.memory));
            events.Add(new SerializableEventUseAbility(
                hand.networkID,
                chargeData.position,
                ability.abilityKey,
                hand.gridPos.min
            ));
            events.Add(SerializableEvent.CreateEndTurn(hand.networkID));
            Log("Telegraphing charge and ending turn.");
            CurrentScore = 123;
            return true;
        }
        
        
        
        /// <summary>
        /// Returns the position of the first charge, in list order, whose trajectory passes through
        /// the given tile, or Invalid when none does.
        /// </summary>
        private IntPoint2D GetFirstChargePositionHittingTarget(List<ChargePosition> availableChargePositions, IntPoint2D target)
        {
            foreach (var chargePosition in availableChargePositions)
            {
                if (chargeProvider.IsPointInChargeTrajectory(chargePosition, target))
                {
                    return chargePosition.pos;
                }
            }
            return IntPoint2D.Invalid;
        }

        /// <summary>
        /// Leaves out the hand itself, non-attackable pieces, pieces the ability can't target for
        /// the hand's team, and pieces with a state listed as not targetable by enemies.
        /// </summary>
        private Piece[] GetValidAttackableTargets(Ability ability)
        {
            return pieceAndTurnController.GetPieces((p) =>
                p != hand &&
                !p.IsNonAttackable() &&
                ability.IsValidTarget(p, hand.Team) &&
                !p.HasAnyEffectState(StatusEffectsConfig.effectsNotTargetableByEnemies)
            );
        }

        /// <summary>
        /// Fires the ability at the tile saved in memory and clears that tile, so a later turn
        /// can't fire it again without a new telegraph. This method queues no end turn.
        /// </summary>
        private bool TryUseTelegraphedAbility(DataKeys.AbilityKey ability)
        {
            if (!CanUseAbility(hand, ability))
            {
                return false;
            }
            if (!hand.pieceAI.memory.HasValidPatrolTargetTile)
            {
                LogWarn("No valid patrol target tile found in pieceAI, needed to determine charge or smash target.");
                return false;
            }
            events.Add(new SerializableEventUseAbility(
                hand.networkID,
                hand.pieceAI.memory.PatrolTargetTile,
                ability,
                hand.gridPos.min
            ));
            hand.pieceAI.memory.ClearPatrolTargetTile();
            
            Log($"Using {ability}");
            
            CurrentScore = 123;
            return true;
        }

        /// <summary>
        /// Checks run in order: an owner exists, the owner's spawn counter has under one turn left,
        /// the ability is usable, the owner is berserk, a spawnable target exists, and a free tile
        /// exists.
        /// </summary>
        private bool TrySpawnPiece()
        {
            if(!hasOwner)
            {
                return false;
            }

            // The counter is read as the effect's remaining turns; any value of one or more blocks
            // another spawn.
            int summonsCounter = ownerPiece.effectSink.GetEffectStateDurationTurnsLeft(DataKeys.EffectStateType.UnitSpawnCounter);
            if (summonsCounter >= 1) return false;

            if (!CanUseAbility(hand, DataKeys.AbilityKey.EnemyBossHandSpawnPiece)) return false;

            if (!ownerPiece.HasEffectState(DataKeys.EffectStateType.Berserk))
            {
                Log("Owner piece was not berserked.");
                return false;
            }
            
            Ability ability = AbilityFactory.GetAbility(DataKeys.AbilityKey.EnemyBossHandSpawnPiece);
            Piece[] validAttackableTargetPieces = pieceAndTurnController.GetPieces((p) => p.HasEffectState(DataKeys.EffectStateType.BossHandSpawnableTarget) && ability.IsValidTarget(p, hand.Team));

            if (validAttackableTargetPieces.Length == 0)
            {
                Log("No spawnable pieces found on the board.");
                return false;
            }
            
            // Searches for a free spawn tile starting at the board centre; integer division puts a
            // 10x8 grid at (5,4). The tile found is only checked for validity and is not used in
            // the event.
            IntPoint2D gridSize = boardModel.GetGridDimension();
            TileRect spawnPointTile = boardModel.TryFindFreeSpawnPoint(new TileRect(gridSize.x/2,gridSize.y/2,1), int.MaxValue);
            if (spawnPointTile == TileRect.Invalid)
            {
                Log("Found no empty tiles where piece could be spawned on the board.");
                return false;
            }
            
            // A shuffle picks a random spawnable piece, and its tile becomes the ability target.
            rnd.DeterministicShuffle(ref validAttackableTargetPieces);
            events.Add(new SerializableEventUseAbility(
                hand.networkID,
                validAttackableTargetPieces[0].gridPos.min,
                ability.abilityKey,
                hand.gridPos.min
            ));
            // Raises the owner's counter by one, e.g. 0 to 1, so the next TrySpawnPiece call fails
            // until that duration has run out.
            events.Add(SerializableEvent.CreateAddEffectState(ownerPiece.networkID, DataKeys.EffectStateType.UnitSpawnCounter, summonsCounter+1));
            events.Add(SerializableEvent.CreateAddEffectState(validAttackableTargetPieces[0].networkID, DataKeys.EffectStateType.SummoningSickness, -1));
            
            CurrentScore = 123;
            return true;
        }
        
        /// <summary>
        /// Works like TryTelegraphCharge, but the target tile and the guard post are both the
        /// chosen smash tile.
        /// </summary>
        private bool TryTelegraphSmash()
        {
            var ability = AbilityFactory.GetAbility(DataKeys.AbilityKey.EnemyTelegraphBossHandSmash);
            if (!CanUseAbility(hand, ability.abilityKey))
            {
                return false;
            }

            if (smashPositions.Count == 0)
            {
                return false;
            }

            // Only smash positions that are walkable and hold no piece are kept.
            List<IntPoint2D> availableSmashPositions = GetAvailableSmashPositions();
            if (availableSmashPositions.Count == 0) return false;
            
            Piece[] validPlayerPieces = GetValidAttackableTargets(ability);
            
            if (validPlayerPieces.Length == 0) return false;
            
            rnd.DeterministicShuffle(ref validPlayerPieces);
            // Both lists are non-empty here, so the first comparison against Int32.MaxValue always
            // sets this to a real tile.
            IntPoint2D closestSmashTile = IntPoint2D.Invalid;
            int closestDistance = Int32.MaxValue;
            bool foundEpicentre = false;
            foreach (Piece p in validPlayerPieces)
            {
                IntPoint2D playerPos = p.gridPos.min;
                foreach (IntPoint2D smashPos in availableSmashPositions)
                {
                    int thisDistance = IntPoint2D.ChessboardDistance(playerPos, smashPos);
                    // Recomputed for every pair. With distances 5, 3 and then 2, the tile at 3 is
                    // kept as closest until 2 meets the threshold, which takes that tile and ends
                    // both loops.
                    foundEpicentre = thisDistance <= SMASH_DISTANCE_INTERRUPT_THRESHOLD;
                    if (foundEpicentre || thisDistance < closestDistance)
                    {
                        closestSmashTile = smashPos;
                        closestDistance = thisDistance;
                    }
                    if(foundEpicentre) break;
                }
                
                if (foundEpicentre) break;
            }

            hand.pieceAI.memory.SetPatrolTargetTile(closestSmashTile, int.MaxValue);
            hand.pieceAI.memory.SetGuardpost(closestSmashTile, 0);

            events.Add(new SerializableEventSyncPieceMemory(hand.networkID, hand.pieceAI.memory));
            events.Add(new SerializableEventUseAbility(
                hand.networkID,
                closestSmashTile,
                ability.abilityKey,
                hand.gridPos.min
            ));
            events.Add(SerializableEvent.CreateEndTurn(hand.networkID));
            Log("Telegraphing smash and ending turn.");
            CurrentScore = 123;
            return true;
        }

        /// <summary>
        /// Keeps the configured order of the smash positions.
        /// </summary>
        private List<IntPoint2D> GetAvailableSmashPositions()
        {
            List<IntPoint2D> availableSmashPositions = new List<IntPoint2D>();
            
            for (int i = 0; i < smashPositions.Count; i++)
            {
                var smashPos = smashPositions[i];
                if(boardModel.IsWalkable(smashPos) && pieceAndTurnController.FindPieceWithPosition(smashPos) == null)
                {
                    availableSmashPositions.Add(smashPos);
                }
            }
            return availableSmashPositions;
        }



        /// <summary>
        /// Heals the owner only up to half its max health, in repeated heal events capped by the
        /// player count, and then ends the turn.
        /// </summary>
        private bool TryHealOwner(Piece ownerPiece)
        {
            Log("Trying to heal owner");
            var ability = AbilityFactory.GetAbility(DataKeys.AbilityKey.EnemyBossHandHeal);
            if (!CanUseAbility(hand, ability.abilityKey))
            {
                return false;
            }
            int healAmount = ability.abilityHeal.GetHealAmount(false);
            // Rounded up, this is the health still missing to reach half of max. With max 40 and
            // health 13, 20 minus 13 gives 7; zero or less means no heal is needed.
            int diff = Mathf.CeilToInt((ownerPiece.GetMaxHealth() * HEAL_OWNER_HP_THRESHOLD) - ownerPiece.GetHealth());

            if (diff <= 0 || !ability.IsValidTarget(ownerPiece, hand.Team))
            {
                Log("Owner does not need to be healed or is invalid target.");
                return false;
            }
            
            // Continuing the example with a heal amount of 3, 7 divided by 3 rounds up to 3 casts.
            int timesOfHealNeeded = Mathf.CeilToInt((float)diff / (float)healAmount);
            // With 2 player pieces the index is 1, so the cap is 2, and 2 casts are queued instead
            // of 3.
            int index = Mathf.Clamp(pieceAndTurnController.GetNumberOfPlayerPieces()-1, 0,NUM_OF_HEALS_PER_PLAYER_COUNT.Length-1);
            int timesToHeal = Math.Min(timesOfHealNeeded, NUM_OF_HEALS_PER_PLAYER_COUNT[index]);
            
            // Each cast is its own use-ability event aimed at the owner's tile.
            for (int i = 0; i < timesToHeal; i++)
            {
                events.Add(SerializableEvent.CreateUseAbility(hand.networkID, ability.abilityKey, ownerPiece.gridPos.min, hand.gridPos.min));
            }

            events.Add(SerializableEvent.CreateEndTurn(hand.networkID));

            CurrentScore = 123;
            return true;
        }

        /// <summary>
        /// Returns early for a null hand or a hand already on the ground. Float division makes, for
        /// example, 15 of 30 health a ratio of 0.5, which triggers the switch.
        /// </summary>
        public static void OnHandDamaged(Piece hand)
        {
            if (hand == null || hand.HasEffectState(DataKeys.EffectStateType.BossHandOnGroundState))
            {
                return;
            }

            float maxHealth = hand.GetMaxHealth();
            float handHealth = hand.GetHealth();
            
            if (handHealth/maxHealth <= INACTIVATE_HAND_HP_PERCENTAGE_THRESHOLD)
            {
                SwitchToIdleGroundState(hand);
            }
        }

        /// <summary>
        /// Uses the status and visual settings from the lower-hands ability; if that ability or its
        /// component is missing, nothing changes.
        /// </summary>
        private static void SwitchToIdleGroundState(Piece hand)
        {
            var lowerBossHandAbility = AbilityFactory.GetAbility(DataKeys.AbilityKey.EnemyLowerBossHands);
            if (lowerBossHandAbility == null) return;
            if (lowerBossHandAbility.TryGetComponent(out EnemyLowerBossHands lowerBossHandsComponent))
            {
                var settings = lowerBossHandsComponent.settings;
                EnemyBossHandSwitchStateHelper.SwitchState(hand, new BossHandSwitchStateData(
                    settings.statusesToRemove,
                    settings.statusesToAdd,
                    settings.newVisualStateFlags));
            }
        }

    }
}
