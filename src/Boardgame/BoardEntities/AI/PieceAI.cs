/*
 * Decides what an AI-controlled piece does on its turn by running a prioritised list of behaviours
 * and taking the first one that wants to act. AddBehaviour builds that list from the piece's
 * configured behaviour keys. It walks a static builder table, so the table's order sets each
 * behaviour's priority. CreatePlan refreshes the move heat map and the piece's memory, then asks
 * each behaviour in order to plan. It stops at the first score above -1 and returns that
 * behaviour's plan as serializable events.
 */
using System;
using System.Collections.Generic;
using Boardgame.Board;
using Boardgame.LevelLoading;
using Boardgame.SerializableEvents;
using Fidelity.Singleton;
using UnityEngine;

namespace Boardgame.BoardEntities.AI
{
    public class PieceAI
    {
        public AILogger aiLogger { get; private set; }
        /// <summary>
        /// Ordered list of the piece's behaviours, keyed by the behaviour kind they were built for;
        /// list order is the order CreatePlan tries them in.
        /// </summary>
        private List<KeyValuePair<DataKeys.Behaviour, Behaviour>> behaviours = new List<KeyValuePair<DataKeys.Behaviour, Behaviour>>();
        /// <summary>
        /// Pairs a behaviour key with a factory, so every call to AddBehaviour gets fresh behaviour
        /// instances instead of ones shared between pieces.
        /// </summary>
        private class BehaviourBuilder
        {
            private Func<Behaviour> builder;
            public DataKeys.Behaviour behaviourType { get; private set; }

            public BehaviourBuilder(DataKeys.Behaviour behaviourType, Func<Behaviour> builder)
            {
                this.behaviourType = behaviourType;
                this.builder = builder;
            }
            
            public Behaviour Build()
            {
                return this.builder.Invoke();
            }
        }
        
        /// <summary>
        /// Per-piece memory, refreshed by UpdateMemory before every planning pass and written to
        /// the logger afterwards.
        /// </summary>
        public PieceMemory memory = new PieceMemory();
        
        public PieceAI(Piece piece)
        {
            // The logger must exist before AddBehaviour runs, because AddBehaviour hands it to
            // every behaviour it creates.
            aiLogger = new NullAILogger();
            var ai = piece.GetPieceConfig().Behaviours;
            AddBehaviour(ai);

            this.behaviours.ForEach((b) =>
            {
                b.Value.SetLogger(aiLogger);
            });

            // Memory is woken for every piece in PVP mode and for Team.One pieces in other modes;
            // all other pieces keep the memory in whatever state PieceMemory starts in.
            if (GameHub.GetGameMode == GameHub.GameMode.PVP || piece.Team == Team.One)
            {
                this.memory.WakeUp();
            }
        }

        /// <summary>
        /// Static, so one table is shared by all PieceAI instances and is filled lazily by the
        /// first AddBehaviour call. Its order is the behaviour priority.
        /// </summary>
        private static List<BehaviourBuilder> orderedBuilders = new List<BehaviourBuilder>();

        private void SetupBuilder()
        {
            // Clearing first keeps a repeated setup from appending a second copy of every builder.
            orderedBuilders.Clear();
            
            // Entries higher in this list are tried earlier in CreatePlan, so boss, healing and
            // fleeing variants placed here take precedence over generic attacks and patrolling
            // further down.
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.AvoidElvenKingAttacks, () => new AvoidElvenKingAttacksBehaviour()));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.GuardTile, () => new GuardTileBehaviour()));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.HealFromFOW, () => new HealFromFOWBehaviour()));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.FleeToFOW, () => new FleeToFOWBehaviour()));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.FleeToFOWAndBurrow, () => new FleeToFowAndBurrowBehaviour()));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.HealAOE, () => new HealAOEBehaviour()));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.FleeAndHeal, () => new FleeAndHealBehaviour()));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.Heal, () => new HealBehaviour()));
            // Several keys reuse one behaviour class with different settings; here the heal
            // behaviour is built with the EnemyHumanHeal ability instead of its default.
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.SellswordHeal, () => new HealBehaviour().SetHealAbility(DataKeys.AbilityKey.EnemyHumanHeal)));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.AbilityBuildUp, () => new AbilityBuildUp()));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.SummoningRiftFusionBehaviour, () => new SummoningRiftFusionBehaviour()));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.UseBuildUpAbilityBehaviour, () => new AbilityBuildUp(false)));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.ExplosiveOrb, () => new ExplosiveOrbBehaviour()));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.EarthShatter, () => new EarthShatterBehaviour()));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.SpawnBuildUp, () => new SpawnBuildUpBehaviour()));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.VerminFrenzy, () => new VerminFrenzyBehaviour()));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.RootWall, () => new RootWallBehaviour()));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.AbsorbCorruptionBehaviour, () => new AbsorbCorruptionBehaviour()));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.ReptileArcherBehaviour, () => new ReptileArcherBehaviour()));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.RootLordBehaviour, () => new MotherCyRootLordBehaviour()));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.SpawnPiece, () => new SpawnPieceBehaviour()));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.MotherCyBossBehaviour, () => new MotherCyBossBehaviour()));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.SnakeBossBehaviour, () => new SnakeBossBehaviour()));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.WizardBossBehaviour, () => new WizardBossBehaviour()));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.TownBossBehaviour, () => new TownBossBehaviour()));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.VortexAbilityBehaviour, () => new VortexAbilityBehaviour()));
            // The overridden score only needs to beat -1 for CreatePlan to pick it. Its position
            // in this table, ahead of plain RangedSpellCaster, is what gives it priority here.
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.RangedAttackHighPrio, () => new RangedAttackBehaviour().OverrideScore(10.0f)));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.LeechMelee, () => new LeechAttackBehaviour()));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.StrengthenNodeBehaviour, () => new StrengthenNodeBehaviour()));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.SlimeFusion, () => new SlimeFusionBehaviour()));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.FollowPlayerRangedAttacker, () => new FollowPlayerRangedBehaviour()));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.FollowPlayerMeleeAttacker, () => new FollowPlayerMeleeBehaviour()));
            // Same melee-follow behaviour as the entry above, but with its maximum protection
            // distance set to 3.
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.FollowCloseToPlayerMeleeAttacker,
                () => new FollowPlayerMeleeBehaviour().SetMaxProtectionDistance(3)));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.GuardPost, () => new GuardPostBehaviour()));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.Swarm, () => new SwarmBehaviour()));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.Turret, () => new TurretBehaviour()));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.CastOnTeam, () => new CastOnTeamBehaviour()));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.CastOnSelf, () => new CastOnSelfBehaviour()));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.ConfusedTeleportEnemy, () => new ConfusedTeleportEnemyBehaviour()));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.SupportUnit, () => new SupportUnitBehaviour()));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.HostileTowardsEntangled, () => new HostileTowardsEntangledBehaviour()));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.Javelin, () => new JavelinBehaviour()));
            // These two keys and AttackPlayer all build MeleeAttackBehaviour, differing only in
            // the retreat strategy applied after attacking.
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.AttackAndRetreat, () => new MeleeAttackBehaviour().SetRetreatAfterAttackStrategy(MeleeAttackBehaviour.RetreatStrategy.RandomTile)));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.AttackAndRetreatToOwner, () => new MeleeAttackBehaviour().SetRetreatAfterAttackStrategy(MeleeAttackBehaviour.RetreatStrategy.ToOwner)));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.ChargeToSafety, () => new ChargeToSafetyBehaviour()));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.BurrowBehaviour, () => new BurrowBehaviour()));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.CorruptionBehaviour, () => new CorruptionBehaviour()));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.SandPileBehaviour, () => new SandPileBehaviour()));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.KeepDistance, () => new KeepDistanceBehaviour()));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.ChargeMove, () => new ChargeMoveBehaviour()));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.RootHoundMasterBehaviour, () => new RootHoundMasterBehaviour()));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.PikeAttack, () => new PikeAttackBehaviour()));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.AttackPlayer, () => new MeleeAttackBehaviour()));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.StationaryAbilityBehaviour, () => new StationaryAbilityBehaviour()));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.RangedSpellCaster, () => new RangedAttackBehaviour()));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.Patrol, () => new PatrolBehaviour()));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.TornadoCharge, () => new TornadoChargeBehaviour()));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.GuidingLightBehaviour, () => new GuidingLightBehaviour()));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.MadElvenKingHandBehaviour, () => new MadElvenKingHandBehaviour()));
            orderedBuilders.Add(new BehaviourBuilder(DataKeys.Behaviour.ElvenSummonerBehaviour, () => new ElvenSummonerBehaviour()));
        }

        /// <summary>
        /// Linear search of the required main array, then the optional secondary list. A null
        /// secondary list simply means only the main array is checked.
        /// </summary>
        private bool KeyExistsInAnyList(DataKeys.Behaviour check, DataKeys.Behaviour[] mainList, List<DataKeys.Behaviour> secondaryOptoinal = null)
        {
            for (int i = 0; i < mainList.Length; i++)
            {
                if (mainList[i] == check)
                    return true;
            }

            if (secondaryOptoinal == null)
            {
                return false;
            }
            
            for (int i = 0; i < secondaryOptoinal.Count; i++)
            {
                if (secondaryOptoinal[i] == check)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Rebuilds the behaviour list from scratch, discarding any existing behaviours and their
        /// state. The result is status effects first, flee second, then every configured key that
        /// has a builder, in builder-table order.
        /// </summary>
        public void AddBehaviour(DataKeys.Behaviour[] behaviourList, List<DataKeys.Behaviour> pieceSpecificBehaviours = null)
        {
            // The table is only built when empty, so after the first call every later call reuses
            // it.
            if (orderedBuilders.Count == 0)
            {
                SetupBuilder();
            }
            
            this.behaviours.Clear();
            
            // Status-effect handling is stored under the Invalid key and placed first, so it is
            // evaluated before anything the config asks for.
            this.behaviours.Add(new KeyValuePair<DataKeys.Behaviour, Behaviour>(DataKeys.Behaviour.Invalid, new StatusEffectBehaviour()));
            this.behaviours.Add(new KeyValuePair<DataKeys.Behaviour, Behaviour>(DataKeys.Behaviour.Flee, new FleeBehaviour()));

            // Looping over the builders instead of the input keys means duplicate keys in the
            // config add one behaviour only. Keys with no builder, such as Flee, are ignored.
            // Priority comes from the table, not from config order.
            for (int i = 0; i < orderedBuilders.Count; i++)
            {
                var currentBuilder = orderedBuilders[i];

                if (KeyExistsInAnyList(currentBuilder.behaviourType, behaviourList, pieceSpecificBehaviours))
                {
                    this.behaviours.Add(new KeyValuePair<DataKeys.Behaviour, Behaviour>(currentBuilder.behaviourType, currentBuilder.Build()));
                }
            }

            // Every newly built behaviour gets the current logger, including the two fixed
            // entries.
            this.behaviours.ForEach((b) =>
            {
                b.Value.SetLogger(aiLogger);
            });
        }

        /// <summary>
        /// Removes every entry with that key, which can include the fixed status-effect (Invalid)
        /// or Flee entries. The removal lasts until the next AddBehaviour rebuilds the list.
        /// </summary>
        public void RemoveBehaviour(DataKeys.Behaviour behaviourType)
        {
            this.behaviours.RemoveAll(kvp => kvp.Key == behaviourType);
        }

        /// <summary>
        /// Memory is updated with the round, while the turn number is only used for logging.
        /// </summary>
        public void UpdateMemory(BoardQuery boardQuery, BoardModel boardModel, int currentTurn, int currentRound)
        {
            this.memory.UpdateMemoryBeforeNewAction(boardQuery, boardModel, currentRound);
            this.LogMemory(currentTurn);
        }

        public void LogMemory(int currentTurn)
        {
            aiLogger.LogMemory(this.memory, currentTurn);
        }

        /// <summary>
        /// Returns an end-turn event if the piece cannot act this turn. Returns null when no
        /// behaviour scores above -1 or when an exception escapes, so callers must handle null.
        /// </summary>
        public SerializableEvent[] CreatePlan(Piece piece, PieceAndTurnController pieceAndTurnController, BoardModel boardModel, LevelManager levelManager)
        {
            try
            {
                // Logging for the round is prepared before the early end-turn exit, so even
                // skipped turns start a new log round.
                aiLogger.PrepareNewRound(pieceAndTurnController.CurrentRound);
                
                if (piece.CannotDoActionsThisTurn())
                {
                    return new SerializableEvent[]{ SerializableEvent.CreateEndTurn(piece.networkID) };
                }

                // The move map for this piece is refreshed before the board query and memory are
                // built, so every behaviour plans against current reachability.
                boardModel.levelHeatMaps.UpdateMoveMapForPiece(piece);

                // Deterministic seed from grid position and round. For example, min (3,5) in round
                // 2 gives 3 + 5*100 + 2*10000 = 20503, so replays of the same state draw the same
                // random numbers.
                var seed = piece.gridPos.min.x + piece.gridPos.min.y * 100 + (pieceAndTurnController.CurrentRound * 10000);
                var boardQuery = boardModel.CreateBoardQuery( piece.networkID, pieceAndTurnController, boardModel, global::Utils.Rnd.Factory(seed));
                int selectedBehaviour = -1;

                // Memory is updated with the same board query the behaviours will use, before any
                // of them plans.
                UpdateMemory(boardQuery, boardModel, pieceAndTurnController.CurrentTurn, pieceAndTurnController.CurrentRound);

                // The count is cached, since the behaviour list is not changed while planning.
                for(int i = 0, c = behaviours.Count; i < c; ++i)
                {
                    try
                    {
                        var behaviour = behaviours[i].Value;
                        aiLogger.LogBehaviour("---- Start behaviour ", behaviour);
                        // Prepare is called on each behaviour right before PlanNextAction on every
                        // pass, and CurrentScore is read only after planning.
                        behaviour.Prepare();
                        behaviour.PlanNextAction(boardQuery, pieceAndTurnController, boardModel, levelManager);
                        aiLogger.LogFloat("Behaviour got score: ", behaviour.CurrentScore);

                        // First match wins rather than highest score. A behaviour scoring -1.0 is
                        // skipped, one scoring -0.5 is chosen, and later behaviours are not
                        // evaluated at all.
                        if(behaviour.CurrentScore > -1.0f)
                        {
                            selectedBehaviour = i;
                            break;
                        }
                    }
                    catch(Exception e)
                    {
                        // A behaviour that throws is logged and skipped, and the loop goes on to
                        // the next one instead of aborting the whole plan.
                        aiLogger.LogBehaviour("------ Exception in behaviour: ", behaviours[i].Value);
                        Debug.LogException(e);
                    }
                }

                // Reached when every behaviour scored -1 or lower or threw, including the fixed
                // status-effect and flee entries.
                if(selectedBehaviour < 0)
                {
                    aiLogger.Log("No plan to execute");
                    return null;
                }

                aiLogger.LogBehaviour("USE BEHAVIOUR ==> ",behaviours[selectedBehaviour].Value);
                aiLogger.LogAttackTarget(boardQuery);

                // The selected behaviour builds its events from the state its own PlanNextAction
                // just produced in this pass.
                return behaviours[selectedBehaviour].Value.CreatePlan(pieceAndTurnController);
            }
            catch(Exception e)
            {
                // Catches failures outside the per-behaviour loop, including in the selected
                // behaviour's CreatePlan. These end with a null result rather than an end-turn
                // event.
                Debug.LogException(e);
            }

            return null;
        }
    }
}
