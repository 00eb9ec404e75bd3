/*
 * Tests the MadElvenKingHand boss-hand piece in two ways. One way plans its turn with
 * MadElvenKingHandBehaviour on a test fixture and inspects the serializable events the plan emits.
 * The other has the hand use one ability directly and then checks health, position, status effects
 * and inventory. Awake builds the piece configurations the cases share, declares one local
 * function per case, and calls them in sequence at its end. Planning cases call WakeUpPiece,
 * PlanNextAction and CreatePlan in that order, after any fixture memory seeding;
 * AssertHasOnlyOneBossHandState is the shared check that exactly one boss-hand state remains.
 */
using UnityEngine;
using Boardgame;
using Boardgame.Data;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.AI;
using Boardgame.GameplayEffects;
using Boardgame.SerializableEvents;
using Boardgame.Testing.Impl;
using static Boardgame.Testing.BrainTest;
using static TestAI;

/// <summary>
/// The class keeps no instance state. Case data lives in the locals of Awake, in the static tile
/// positions below, and in the pieces each case creates.
/// </summary>
public class TestMadElvenKingHand : MonoBehaviour
{
    /// <summary>
    /// Start health for every configuration built in Awake, not only the hand. Damage and heal
    /// assertions are written as offsets from it; for example, a charge hit on a non-opponent
    /// leaves HAND_MAX_HP - 3 = 97.
    /// </summary>
    private const int HAND_MAX_HP = 100;
    private const int ENEMY_MAX_HP = 100;

    /// <summary>
    /// The two tiles the planning cases treat as smash positions. To make smash unavailable, a case
    /// puts the hand on smashPos1 and a second enemy on smashPos2, so both are occupied.
    /// </summary>
    private static readonly IntPoint2D smashPos1 = new IntPoint2D(7, 12);
    private static readonly IntPoint2D smashPos2 = new IntPoint2D(14, 6);
    /// <summary>
    /// The four charge start tiles: north and south are at y 0 and y 23, and east and west are at x
    /// 0 and x 23. To make charge unavailable, a case fills three of them with the hand and two
    /// enemies and puts the player on the fourth.
    /// </summary>
    private static readonly IntPoint2D chargeNorthPos = new IntPoint2D(13, 0);
    private static readonly IntPoint2D chargeSouthPos = new IntPoint2D(9, 23);
    private static readonly IntPoint2D chargeEastPos = new IntPoint2D(0, 14);
    private static readonly IntPoint2D chargeWestPos = new IntPoint2D(23, 10);

    /// <summary>
    /// Unity calls Awake when the component initialises. The cases are therefore declared here and
    /// started in the order of the calls at the end of this method.
    /// </summary>
    private void Awake()
    {
        // Generic Team.Two opponent. It serves as the hand's owner when linked through fixture
        // memory, as a blocker on smash and charge tiles, and as a target in the damage and heal
        // cases.
        var enemy = ConfigurePieceConfigDTO()
            .SetupEnemy()
            .SetStartHealth(HAND_MAX_HP)
            .SetTeam(Team.Two);
        // The hand under test. Nothing in this configuration names an owner. Cases that need one
        // call SetAssociatedPieces on the fixture memory with the owner piece's networkID.
        var handWithOwner = ConfigurePieceConfigDTO()
            .SetupEnemy()
            .AddPieceType(DataKeys.PieceType.MadElvenKingHand)
            .SetStartHealth(HAND_MAX_HP)
            .SetTeam(Team.Two);
        // Prop and exploding lamp are both Team.None. The charge damage case uses them to show
        // that teamless pieces lose the same 3 HP as same-team pieces.
        var prop = ConfigurePieceConfigDTO()
            .AddPieceType(DataKeys.PieceType.Prop)
            .SetStartHealth(HAND_MAX_HP)
            .SetTeam(Team.None);
        var explodingLamp = ConfigurePieceConfigDTO()
            .AddPieceType(DataKeys.PieceType.ExplodingLamp)
            .SetStartHealth(HAND_MAX_HP)
            .SetTeam(Team.None);
        // Team.One creature. In the smash case it stands next to the hand on the side opposite the
        // player, and it must keep its full 100 HP.
        var ally = ConfigurePieceConfigDTO()
            .AddPieceType(DataKeys.PieceType.Creature)
            .SetStartHealth(HAND_MAX_HP)
            .SetTeam(Team.One);

        // Card-drop case. A hand already in smash state, with an owner set in its memory, smashes
        // and kills a 1 HP ElvenSpearman. The dropped card must land in the player's inventory
        // while the owner's stays empty. The random value is fixed at 0f so the rolls repeat from
        // run to run.
        void RunTest()
        {
            NewTestCase("DropCardOnDeath_IfHandWithOwnerKillsEnemyThatDropsCards_CardIsAwardedToPlayerAndNotOwner", 1)
                .DisableEnemyAI()
                .SetRndAlwaysReturnValue(0f)
                .CreatePiece(handWithOwner, TestTag.Tag.Enemy1)
                .CreatePiece(enemy, TestTag.Tag.Enemy2)
                .CreatePiece(DataKeys.BoardPieceId.ElvenSpearman, TestTag.Tag.Enemy3);
            // The player stands at (0,0), well away from the hand at (11,10) and the spearman at
            // (10,10).
            GetPiece(TestTag.Tag.Player1)
                .Init()
                .SetPosition(0, 0);
            GetPiece(TestTag.Tag.Enemy1)
                .Init()
                .SetPosition(new IntPoint2D(11, 10))
                .SetStatusEffect(DataKeys.EffectStateType.BossHandSmashState, -1);
            GetPiece(TestTag.Tag.Enemy2)
                .Init()
                .SetPosition(new IntPoint2D(0, 23));
            // With health 1, a single smash is enough to kill the spearman, and the death is what
            // causes the drop.
            GetPiece(TestTag.Tag.Enemy3)
                .Init()
                .SetPosition(10, 10)
                .SetHealth(1);
            AddPause(2f);
            CustomFunc((context) =>
            {
                // CardPowder is cleared before the hand acts, so the drop is measured from a known
                // starting value.
                gameContext.pieceAndTurnController.CardPowder.SetSyncedValue(0f);
                // Here the fixture is used only to write the owner into the hand's memory. No
                // planning calls follow, because the smash is driven directly further down.
                var fixture = SetupTestFixture(TestTag.Tag.Enemy1, new MadElvenKingHandBehaviour());
                var ownerPiece = GetPieceFromTag(TestTag.Tag.Enemy2);
                fixture.Memory.SetAssociatedPieces(new[] { ownerPiece.networkID });
                // Both inventories are confirmed empty first, and the player's is cleared
                // outright. The later counts of 0 and 1 can then only come from this smash.
                context.AssertTrue(ownerPiece.inventory.Items.Count == 0, $"Owner piece should have 0 cards in inventory, has {ownerPiece.inventory.Items.Count}!");
                var playerPiece = GetPieceFromTag(TestTag.Tag.Player1);
                playerPiece.inventory.ClearInventory();
                context.AssertTrue(playerPiece.inventory.Items.Count == 0, $"Player piece should have 0 cards in inventory, has {playerPiece.inventory.Items.Count}!");
            });
            // Turns are ended until Enemy1 is the current piece, so Action1 on CurrentPiece acts
            // as the hand.
            EndTurnsUntil(TestTag.Tag.Enemy1);
            CurrentPiece().Action1().UseAbility(
                DataKeys.AbilityKey.EnemyBossHandSmash,
                S,
                Dice.Outcome.None
            );
            // The spearman must be dead before the inventory check. Otherwise no drop occurred,
            // and the counts below would prove nothing.
            GetPiece(TestTag.Tag.Enemy3).AssertIsDead();
            CustomFunc((context) =>
            {
                var ownerPiece = GetPieceFromTag(TestTag.Tag.Enemy2);
                context.AssertTrue(ownerPiece.inventory.Items.Count == 0, $"Owner piece should have 0 cards in inventory, has {ownerPiece.inventory.Items.Count}!");
                var playerPiece = GetPieceFromTag(TestTag.Tag.Player1);
                context.AssertTrue(playerPiece.inventory.Items.Count == 1, $"Player piece should have 1 card in inventory, has {playerPiece.inventory.Items.Count}!");
            });
        }

        // A hand with no boss-hand status effect must plan nothing at all, not even EndAction or
        // EndTurn, so the expected event count is 0.
        void RunTest_IfHasNoBossHandState_DoesNothing()
        {
            NewTestCase($"{nameof(MadElvenKingHandBehaviour)}_IfHasNoBossHandState_DoesNothing", 1)
                .DisableEnemyAI()
                .CreatePiece(handWithOwner, TestTag.Tag.Enemy1);
            GetPiece(TestTag.Tag.Enemy1)
                .Init()
                .SetPosition(10, 10);
            AddPause(2f);
            CustomFunc((context) =>
            {
                var fixture = SetupTestFixture(TestTag.Tag.Enemy1, new MadElvenKingHandBehaviour());
                fixture.WakeUpPiece();
                fixture.PlanNextAction();
                fixture.CreatePlan();
                context.AssertEQ(fixture.NumSerializableEvents, 0, "");
            });
        }

        // Idle hand on smashPos1 with an enemy on smashPos2, so neither smash tile is free. The
        // player at (0,0) is off any charge line. The plan must be exactly EndAction followed by
        // EndTurn.
        void RunTest_IfIdleAndAllSmashPositionsOccupiedAndTargetNotInChargeTrajectory_EndsTurn()
        {
            NewTestCase($"{nameof(MadElvenKingHandBehaviour)}_IfIdleAndAllSmashPositionsOccupiedAndTargetNotInChargeTrajectory_EndsTurn", 1)
                .DisableEnemyAI()
                .CreatePiece(handWithOwner, TestTag.Tag.Enemy1)
                .CreatePiece(enemy, TestTag.Tag.Enemy2);
            GetPiece(TestTag.Tag.Enemy1)
                .Init()
                .SetPosition(smashPos1)
                .SetStatusEffect(DataKeys.EffectStateType.BossHandIdleState, -1);
            GetPiece(TestTag.Tag.Enemy2)
                .Init()
                .SetPosition(smashPos2);
            GetPiece(TestTag.Tag.Player1)
                .Init()
                .SetPosition(0, 0);
            AddPause(2f);
            CustomFunc((context) =>
                        {
                            var fixture = SetupTestFixture(TestTag.Tag.Enemy1, new MadElvenKingHandBehaviour());
                            fixture.WakeUpPiece();

                            fixture.PlanNextAction();
                            fixture.CreatePlan();
                            // The count of 2 excludes any UseAbility event. The two type checks
                            // then pin the order: EndAction first, EndTurn second.
                            context.AssertEQ(fixture.NumSerializableEvents, 2, "");
                            context.AssertEQ(fixture.GetEvent(0).type, SerializableEvent.Type.EndAction, "");
                            context.AssertEQ(fixture.GetEvent(1).type, SerializableEvent.Type.EndTurn, "");
                        });
        }

        // Idle hand with 2 action points and 99 of its 100 HP. Its first action must be
        // EnemyBossHandHealSelf. The next case keeps the full 100 HP and expects no self-heal, so
        // missing even 1 HP is enough to trigger it.
        void RunTest_IfFirstActionAndNotAtMaxHealth_UsesEnemyBossHandHealSelfAbility()
        {
            NewTestCase("MadElvenKingHandBehaviour_IfFirstActionAndNotAtMaxHealth_UsesEnemyBossHandHealSelfAbility", 1)
                .DisableEnemyAI()
                .CreatePiece(handWithOwner, TestTag.Tag.Enemy1);
            GetPiece(TestTag.Tag.Enemy1)
                .Init()
                .SetPosition(10, 10)
                .SetStatusEffect(DataKeys.EffectStateType.BossHandIdleState, -1)
                .SetStat(Stats.Type.ActionPoints, 2)
                .SetHealth(99);
            AddPause(2f);
            CustomFunc((context) =>
            {
                var fixture = SetupTestFixture(TestTag.Tag.Enemy1, new MadElvenKingHandBehaviour());
                fixture.WakeUpPiece();
                fixture.PlanNextAction();
                fixture.CreatePlan();
                context.AssertTrue(fixture.HasUseAbilityEventWithAbilityKey(DataKeys.AbilityKey.EnemyBossHandHealSelf), "");
            });
        }

        // Same setup as the previous case except that health stays at the 100 start value. No
        // EnemyBossHandHealSelf event may appear anywhere in the plan.
        void RunTest_IfFirstActionAndAtMaxHealth_DoesNotUseEnemyBossHandHealSelfAbility()
        {
            NewTestCase($"{nameof(MadElvenKingHandBehaviour)}_IfFirstActionAndAtMaxHealth_DoesNotUseEnemyBossHandHealSelfAbility", 1)
                .DisableEnemyAI()
                .CreatePiece(handWithOwner, TestTag.Tag.Enemy1);
            GetPiece(TestTag.Tag.Enemy1)
                .Init()
                .SetPosition(10, 10)
                .SetStatusEffect(DataKeys.EffectStateType.BossHandIdleState, -1)
                .SetStat(Stats.Type.ActionPoints, 2);
            AddPause(2f);
            CustomFunc((context) =>
            {
                var fixture = SetupTestFixture(TestTag.Tag.Enemy1, new MadElvenKingHandBehaviour());
                fixture.WakeUpPiece();
                fixture.PlanNextAction();
                fixture.CreatePlan();
                context.AssertFalse(fixture.HasUseAbilityEventWithAbilityKey(DataKeys.AbilityKey.EnemyBossHandHealSelf), "");
            });
        }

        // In on-ground state at full health, the hand has nothing to do. The plan must be only
        // EndAction then EndTurn, even with 2 action points left.
        void RunTest_IfFirstActionAndOnGroundAndAtMaxHealth_EndsTurn()
        {
            NewTestCase("MadElvenKingHandBehaviour_IfFirstActionAndOnGroundAndAtMaxHealth_EndsTurn", 1)
                .DisableEnemyAI()
                .CreatePiece(handWithOwner, TestTag.Tag.Enemy1);
            GetPiece(TestTag.Tag.Enemy1)
                .Init()
                .SetPosition(10, 10)
                .SetStatusEffect(DataKeys.EffectStateType.BossHandOnGroundState, -1)
                .SetStat(Stats.Type.ActionPoints, 2);
            AddPause(2f);
            CustomFunc((context) =>
            {
                var fixture = SetupTestFixture(TestTag.Tag.Enemy1, new MadElvenKingHandBehaviour());
                fixture.WakeUpPiece();
                fixture.PlanNextAction();
                fixture.CreatePlan();
                context.AssertEQ(fixture.NumSerializableEvents, 2, "");
                context.AssertEQ(fixture.GetEvent(0).type, SerializableEvent.Type.EndAction, "");
                context.AssertEQ(fixture.GetEvent(1).type, SerializableEvent.Type.EndTurn, "");
            });
        }

        // In on-ground state with 99 of 100 HP, the hand must both heal itself and end its turn.
        // Unlike the idle self-heal case, this one also asserts an EndTurn event.
        void RunTest_IfFirstActionAndOnGroundAndNotAtMaxHealth_UsesEnemyBossHandHealSelfAbilityAndEndsTurn()
        {
            NewTestCase(
                $"{nameof(MadElvenKingHandBehaviour)}_IfFirstActionAndOnGroundAndNotAtMaxHealth_UsesEnemyBossHandHealSelfAbilityAndEndsTurn",
                1
            )
                .DisableEnemyAI()
                .CreatePiece(handWithOwner, TestTag.Tag.Enemy1);
            GetPiece(TestTag.Tag.Enemy1)
                .Init()
                .SetPosition(10, 10)
                .SetStatusEffect(DataKeys.EffectStateType.BossHandOnGroundState, -1)
                .SetStat(Stats.Type.ActionPoints, 2)
                .SetHealth(99);
            AddPause(2f);
            CustomFunc((context) =>
            {
                var fixture = SetupTestFixture(TestTag.Tag.Enemy1, new MadElvenKingHandBehaviour());
                fixture.WakeUpPiece();
                fixture.PlanNextAction();
                fixture.CreatePlan();
                context.AssertTrue(fixture.HasUseAbilityEventWithAbilityKey(DataKeys.AbilityKey.EnemyBossHandHealSelf), "");
                context.AssertTrue(fixture.HasAnyEventOfType(SerializableEvent.Type.EndTurn), "");
            });
        }

        // Charge start tiles north, east and west hold the hand and two enemies, and the player
        // stands on chargeSouthPos, so no charge is available. The idle hand must telegraph a
        // smash aimed at smashPos1 and then end its turn.
        void RunTest_IfIdleAndAllChargePositionsOccupied_UsesEnemyTelegraphBossHandSmashAbilityWithClosestSmashPositionAndEndsTurn()
        {
            NewTestCase($"{nameof(MadElvenKingHandBehaviour)}_IfIdleAndAllChargePositionsOccupied_UsesEnemyTelegraphBossHandSmashAbilityWithClosestSmashPositionAndEndsTurn", 1)
                .DisableEnemyAI()
                .CreatePiece(handWithOwner, TestTag.Tag.Enemy1)
                .CreatePiece(enemy, TestTag.Tag.Enemy2)
                .CreatePiece(enemy, TestTag.Tag.Enemy3);
            GetPiece(TestTag.Tag.Enemy1)
                .Init()
                .SetPosition(chargeNorthPos)
                .SetStatusEffect(DataKeys.EffectStateType.BossHandIdleState, -1);
            GetPiece(TestTag.Tag.Enemy2)
                .Init()
                .SetPosition(chargeEastPos);
            GetPiece(TestTag.Tag.Enemy3)
                .Init()
                .SetPosition(chargeWestPos);
            GetPiece(TestTag.Tag.Player1)
                .Init()
                .SetPosition(chargeSouthPos);
            AddPause(2f);
            CustomFunc((context) =>
            {
                var fixture = SetupTestFixture(TestTag.Tag.Enemy1, new MadElvenKingHandBehaviour());
                fixture.WakeUpPiece();
                fixture.PlanNextAction();
                fixture.CreatePlan();
                context.AssertTrue(fixture.HasUseAbilityEventWithAbilityKey(DataKeys.AbilityKey.EnemyTelegraphBossHandSmash), "");
                // GetUseAbilityEvent returns the plan's use-ability event. Its targetTile is
                // compared with smashPos1 to confirm which smash tile was chosen.
                var event_ = fixture.GetUseAbilityEvent();
                context.AssertEQ(event_.abilityKey, DataKeys.AbilityKey.EnemyTelegraphBossHandSmash, "");
                context.AssertEQ(event_.targetTile, smashPos1, "");
                context.AssertTrue(fixture.HasAnyEventOfType(SerializableEvent.Type.EndTurn), "");
            });
        }
        
        // Same board as the previous case. After planning, both the guard post and the patrol
        // target in the hand's memory must be set to smashPos1, the same tile the telegraphed
        // smash aims at.
        void RunTest_IfIdleAndAllChargePositionsOccupied_UpdatesPatrolTargetAndGuardPostWithClosestSmashPosition()
        {
            NewTestCase(
                $"{nameof(MadElvenKingHandBehaviour)}_IfIdleAndAllChargePositionsOccupied_UpdatesPatrolTargetAndGuardPostWithClosestSmashPosition",
                1
            )
                .DisableEnemyAI()
                .CreatePiece(handWithOwner, TestTag.Tag.Enemy1)
                .CreatePiece(enemy, TestTag.Tag.Enemy2)
                .CreatePiece(enemy, TestTag.Tag.Enemy3);
            GetPiece(TestTag.Tag.Enemy1)
                .Init()
                .SetPosition(chargeNorthPos)
                .SetStatusEffect(DataKeys.EffectStateType.BossHandIdleState, -1);
            GetPiece(TestTag.Tag.Enemy2)
                .Init()
                .SetPosition(chargeEastPos);
            GetPiece(TestTag.Tag.Enemy3)
                .Init()
                .SetPosition(chargeWestPos);
            GetPiece(TestTag.Tag.Player1)
                .Init()
                .SetPosition(chargeSouthPos);
            AddPause(2f);
            CustomFunc((context) =>
            {
                var fixture = SetupTestFixture(TestTag.Tag.Enemy1, new MadElvenKingHandBehaviour());
                fixture.WakeUpPiece();
                fixture.PlanNextAction();
                fixture.CreatePlan();
                var piece = GetPieceFromTag(TestTag.Tag.Enemy1);
                var memory = fixture.Memory;
                context.AssertTrue(memory.HasGuardPost, "");
                context.AssertEQ(memory.GuardPostTile, smashPos1, "");
                
                context.AssertTrue(memory.HasValidPatrolTargetTile, "");
                context.AssertEQ(memory.PatrolTargetTile, smashPos1, "");
            });
        }
        
        // Both smash tiles are occupied. The player stands at chargeEastPos + (1,0) = (1,14), on
        // row 14, which the charge from (0,14) sweeps. The idle hand must telegraph a charge and
        // end its turn.
        void RunTest_IfIdleAndAllSmashPositionsOccupiedAndOpponentIsInChargeTrajectory_UsesEnemyTelegraphBossHandChargeAbilityAndEndsTurn()
        {
            NewTestCase(
                $"{nameof(MadElvenKingHandBehaviour)}_IfIdleAndAllSmashPositionsOccupiedAndOpponentIsInChargeTrajectory_UsesEnemyTelegraphBossHandChargeAbilityAndEndsTurn",
                1
            )
                .DisableEnemyAI()
                .CreatePiece(handWithOwner, TestTag.Tag.Enemy1)
                .CreatePiece(enemy, TestTag.Tag.Enemy2);
            GetPiece(TestTag.Tag.Player1)
                .Init()
                .SetPosition(chargeEastPos + new IntPoint2D(1, 0));
            GetPiece(TestTag.Tag.Enemy1)
                .Init()
                .SetPosition(smashPos1)
                .SetStatusEffect(DataKeys.EffectStateType.BossHandIdleState, -1);
            GetPiece(TestTag.Tag.Enemy2)
                .Init()
                .SetPosition(smashPos2);
            AddPause(2f);
            CustomFunc((context) =>
            {
                var fixture = SetupTestFixture(TestTag.Tag.Enemy1, new MadElvenKingHandBehaviour());
                fixture.WakeUpPiece();
                fixture.PlanNextAction();
                fixture.CreatePlan();
                context.AssertTrue(fixture.HasUseAbilityEventWithAbilityKey(DataKeys.AbilityKey.EnemyTelegraphBossHandCharge), "");
                context.AssertTrue(fixture.HasAnyEventOfType(SerializableEvent.Type.EndTurn), "");
            });
        }
        
        // Same board as the previous case. Planning must set the guard post to the charge start
        // (0,14) and the patrol target to the last column of row 14. On a board 24 columns wide,
        // that is (23,14).
        void RunTest_IfIdleAndAllSmashPositionsOccupiedAndOpponentIsInChargeTrajectory_UpdatesPatrolTargetAndGuardPost()
        {
            NewTestCase(
                $"{nameof(MadElvenKingHandBehaviour)}_IfIdleAndAllSmashPositionsOccupiedAndOpponentIsInChargeTrajectory_UpdatesPatrolTargetAndGuardPost",
                1
            )
                .DisableEnemyAI()
                .CreatePiece(handWithOwner, TestTag.Tag.Enemy1)
                .CreatePiece(enemy, TestTag.Tag.Enemy2);
            GetPiece(TestTag.Tag.Player1)
                .Init()
                .SetPosition(chargeEastPos + new IntPoint2D(1, 0));
            GetPiece(TestTag.Tag.Enemy1)
                .Init()
                .SetPosition(smashPos1)
                .SetStatusEffect(DataKeys.EffectStateType.BossHandIdleState, -1);
            GetPiece(TestTag.Tag.Enemy2)
                .Init()
                .SetPosition(smashPos2);
            AddPause(2f);
            CustomFunc((context) =>
            {
                var fixture = SetupTestFixture(TestTag.Tag.Enemy1, new MadElvenKingHandBehaviour());
                fixture.WakeUpPiece();
                fixture.PlanNextAction();
                fixture.CreatePlan();
                var memory = fixture.Memory;
                context.AssertTrue(memory.HasGuardPost, "");
                context.AssertEQ(memory.GuardPostTile, chargeEastPos, "");
                
                context.AssertTrue(memory.HasValidPatrolTargetTile, "");
                // The expected x comes from the live grid, so the assertion follows the board
                // size: GetGridDimension().x - 1 is the last column index.
                context.AssertEQ(memory.PatrolTargetTile, new IntPoint2D(gameContext.boardModel.GetGridDimension().x - 1, chargeEastPos.y), "");
            });
        }
        
        // Same setup as the end-turn case with the player at (0,0), off every charge line. This
        // case checks only that no UseAbility event of any kind is planned.
        void RunTest_IfIdleAndAllSmashPositionsOccupiedAndOpponentIsNotInChargeTrajectory_DoesNothing()
        {
            NewTestCase($"{nameof(MadElvenKingHandBehaviour)}_IfIdleAndAllSmashPositionsOccupiedAndOpponentIsNotInChargeTrajectory_DoesNothing", 1)
                .DisableEnemyAI()
                .CreatePiece(handWithOwner, TestTag.Tag.Enemy1)
                .CreatePiece(enemy, TestTag.Tag.Enemy2);
            GetPiece(TestTag.Tag.Player1)
                .Init()
                .SetPosition(0, 0);
            GetPiece(TestTag.Tag.Enemy1)
                .Init()
                .SetPosition(smashPos1)
                .SetStatusEffect(DataKeys.EffectStateType.BossHandIdleState, -1);
            GetPiece(TestTag.Tag.Enemy2)
                .Init()
                .SetPosition(smashPos2);
            AddPause(2f);
            CustomFunc((context) =>
            {
                var fixture = SetupTestFixture(TestTag.Tag.Enemy1, new MadElvenKingHandBehaviour());
                fixture.WakeUpPiece();
                fixture.PlanNextAction();
                fixture.CreatePlan();
                context.AssertFalse(fixture.HasUseAbilityEvent(), "");
            });
        }

        // In charge state, the hand uses EnemyBossHandCharge against whatever tile is stored as
        // its patrol target. Memory is seeded with chargeEastPos before WakeUpPiece so the planner
        // can read it.
        void RunTest_IfFirstActionAndIsCharging_UsesEnemyBossHandChargeAbilityAndClearsPatrolTarget()
        {
            NewTestCase(
                $"{nameof(MadElvenKingHandBehaviour)}_IfFirstActionAndIsCharging_UsesEnemyBossHandChargeAbilityAndClearsPatrolTarget",
                1
            )
                .DisableEnemyAI()
                .CreatePiece(handWithOwner, TestTag.Tag.Enemy1);
            GetPiece(TestTag.Tag.Enemy1)
                .Init()
                .SetPosition(10, 10)
                .SetStatusEffect(DataKeys.EffectStateType.BossHandChargeState, -1)
                .SetStat(Stats.Type.ActionPoints, 2);
            AddPause(2f);
            CustomFunc((context) =>
            {
                var fixture = SetupTestFixture(TestTag.Tag.Enemy1, new MadElvenKingHandBehaviour());
                fixture.Memory.SetPatrolTargetTile(chargeEastPos, int.MaxValue);
                
                fixture.WakeUpPiece();
                fixture.PlanNextAction();
                fixture.CreatePlan();
                context.AssertTrue(fixture.HasUseAbilityEventWithAbilityKey(DataKeys.AbilityKey.EnemyBossHandCharge), "");
                var event_ = fixture.GetUseAbilityEvent();
                context.AssertEQ(event_.abilityKey, DataKeys.AbilityKey.EnemyBossHandCharge, "");
                // The charge must aim at exactly the seeded patrol target. After planning, memory
                // must report no valid patrol target, meaning the charge consumed it.
                context.AssertEQ(event_.targetTile, chargeEastPos, "");

                context.AssertFalse(fixture.Memory.HasValidPatrolTargetTile, "");
            });
        }

        // Same charge-state setup as the previous case. With 2 action points the charge is not the
        // end of the turn, so no EndTurn event may be planned.
        void RunTest_IfFirstActionAndIsCharging_DoesNotEndTurn()
        {
            NewTestCase(
                $"{nameof(MadElvenKingHandBehaviour)}_IfFirstActionAndIsCharging_DoesNotEndTurn",
                1
            )
                .DisableEnemyAI()
                .CreatePiece(handWithOwner, TestTag.Tag.Enemy1);
            GetPiece(TestTag.Tag.Enemy1)
                .Init()
                .SetPosition(10, 10)
                .SetStatusEffect(DataKeys.EffectStateType.BossHandChargeState, -1)
                .SetStat(Stats.Type.ActionPoints, 2);
            AddPause(2f);
            CustomFunc((context) =>
            {
                var fixture = SetupTestFixture(TestTag.Tag.Enemy1, new MadElvenKingHandBehaviour());
                
                fixture.Memory.SetPatrolTargetTile(chargeEastPos, int.MaxValue);
                
                fixture.WakeUpPiece();
                fixture.PlanNextAction();
                fixture.CreatePlan();
                context.AssertFalse(fixture.HasAnyEventOfType(SerializableEvent.Type.EndTurn), "");
            });
        }

        // The smash-state counterpart of the charge case. The patrol target is seeded with
        // smashPos1, the planned EnemyBossHandSmash must aim there, and the patrol target must be
        // cleared afterwards.
        void RunTest_IfFirstActionAndIsSmashing_UsesEnemyBossHandSmashAbilityAndClearsPatrolTarget()
        {
            NewTestCase(
                $"{nameof(MadElvenKingHandBehaviour)}_IfFirstActionAndIsSmashing_UsesEnemyBossHandSmashAbilityAndClearsPatrolTarget",
                1
            )
                .DisableEnemyAI()
                .CreatePiece(handWithOwner, TestTag.Tag.Enemy1);
            GetPiece(TestTag.Tag.Enemy1)
                .Init()
                .SetPosition(10, 10)
                .SetStatusEffect(DataKeys.EffectStateType.BossHandSmashState, -1)
                .SetStat(Stats.Type.ActionPoints, 2);
            AddPause(2f);
            CustomFunc((context) =>
            {
                var fixture = SetupTestFixture(TestTag.Tag.Enemy1, new MadElvenKingHandBehaviour());
                fixture.Memory.SetPatrolTargetTile(smashPos1, int.MaxValue);
                fixture.WakeUpPiece();
                fixture.PlanNextAction();
                fixture.CreatePlan();
                context.AssertTrue(fixture.HasUseAbilityEventWithAbilityKey(DataKeys.AbilityKey.EnemyBossHandSmash), "");
                var event_ = fixture.GetUseAbilityEvent();
                context.AssertEQ(event_.abilityKey, DataKeys.AbilityKey.EnemyBossHandSmash, "");
                context.AssertEQ(event_.targetTile, smashPos1, "");

                context.AssertFalse(fixture.Memory.HasValidPatrolTargetTile, "");
            });
        }

        // The smash-state counterpart of the charge no-end-turn case. Even after planning the
        // smash, no EndTurn event may appear.
        void RunTest_IfFirstActionAndIsSmashing_DoesNotEndTurn()
        {
            NewTestCase(
                $"{nameof(MadElvenKingHandBehaviour)}_IfFirstActionAndIsSmashing_DoesNotEndTurn",
                1
            )
                .DisableEnemyAI()
                .CreatePiece(handWithOwner, TestTag.Tag.Enemy1);
            GetPiece(TestTag.Tag.Enemy1)
                .Init()
                .SetPosition(10, 10)
                .SetStatusEffect(DataKeys.EffectStateType.BossHandSmashState, -1)
                .SetStat(Stats.Type.ActionPoints, 2);
            AddPause(2f);
            CustomFunc((context) =>
            {
                var fixture = SetupTestFixture(TestTag.Tag.Enemy1, new MadElvenKingHandBehaviour());
                
                fixture.Memory.SetPatrolTargetTile(smashPos1, int.MaxValue);
                
                fixture.WakeUpPiece();
                fixture.PlanNextAction();
                fixture.CreatePlan();
                context.AssertFalse(fixture.HasAnyEventOfType(SerializableEvent.Type.EndTurn), "");
            });
        }
        
        // Smash is blocked by the two occupied smash tiles, and charge is blocked because the
        // player at (0,0) is off every charge line. The owner carries Berserk, and Enemy3 carries
        // BossHandSpawnableTarget. The idle hand must then use EnemyBossHandSpawnPiece and keep
        // its turn open.
        void RunTest_IfIdleAndOwnerIsBerserkedAndSpawnablePiecesExistAndSmashAndChargeNotAvailable_UsesEnemyBossHandSpawnPieceAbilityAndDoesNotEndTurn()
        {
            NewTestCase(
                $"{nameof(MadElvenKingHandBehaviour)}_IfIdleAndOwnerIsBerserkedAndSpawnablePiecesExistAndSmashAndChargeNotAvailable_UsesEnemyBossHandSpawnPieceAbilityAndDoesNotEndTurn",
                1
            )
                .DisableEnemyAI()
                .CreatePiece(handWithOwner, TestTag.Tag.Enemy1)
                .CreatePiece(enemy, TestTag.Tag.Enemy2)
                .CreatePiece(enemy, TestTag.Tag.Enemy3);
            GetPiece(TestTag.Tag.Player1)
                .Init()
                .SetPosition(0, 0);
            GetPiece(TestTag.Tag.Enemy1)
                .Init()
                .SetPosition(smashPos1)
                .SetStatusEffect(DataKeys.EffectStateType.BossHandIdleState, -1);
            GetPiece(TestTag.Tag.Enemy2)
                .Init()
                .SetPosition(smashPos2)
                .SetStatusEffect(DataKeys.EffectStateType.Berserk, -1);
            GetPiece(TestTag.Tag.Enemy3)
                .Init()
                .SetPosition(10, 10)
                .SetStatusEffect(DataKeys.EffectStateType.BossHandSpawnableTarget, -1);
            AddPause(2f);
            CustomFunc((context) =>
            {
                var fixture = SetupTestFixture(TestTag.Tag.Enemy1, new MadElvenKingHandBehaviour());
                var ownerPiece = GetPieceFromTag(TestTag.Tag.Enemy2);
                // The owner link is written before WakeUpPiece. Without it, the hand has no owner
                // whose Berserk state it could check.
                fixture.Memory.SetAssociatedPieces(new[] { ownerPiece.networkID });
                fixture.WakeUpPiece();
                fixture.PlanNextAction();
                fixture.CreatePlan();
                context.AssertTrue(fixture.HasUseAbilityEventWithAbilityKey(DataKeys.AbilityKey.EnemyBossHandSpawnPiece), "");
                context.AssertFalse(fixture.HasAnyEventOfType(SerializableEvent.Type.EndTurn), "");
            });
        }
        
        // The board matches the spawn case, but the owner also carries UnitSpawnCounter with value
        // 1 instead of the -1 used elsewhere. That value must block the spawn, leaving only
        // EndAction and EndTurn.
        void RunTest_IfIdleAndOwnerIsBerserkedAndSpawnablePiecesExistAndSmashAndChargeNotAvailableAndSpawnCounterIsTooHigh_EndsTurn()
        {
            NewTestCase(
                $"{nameof(MadElvenKingHandBehaviour)}_IfIdleAndOwnerIsBerserkedAndSpawnablePiecesExistAndSmashAndChargeNotAvailableAndSpawnCounterIsTooHigh_EndsTurn",
                1
            )
                .DisableEnemyAI()
                .CreatePiece(handWithOwner, TestTag.Tag.Enemy1)
                .CreatePiece(enemy, TestTag.Tag.Enemy2)
                .CreatePiece(enemy, TestTag.Tag.Enemy3);
            GetPiece(TestTag.Tag.Player1)
                .Init()
                .SetPosition(0, 0);
            GetPiece(TestTag.Tag.Enemy1)
                .Init()
                .SetPosition(smashPos1)
                .SetStatusEffect(DataKeys.EffectStateType.BossHandIdleState, -1);
            GetPiece(TestTag.Tag.Enemy2)
                .Init()
                .SetPosition(smashPos2)
                .SetStatusEffect(DataKeys.EffectStateType.Berserk, -1)
                .SetStatusEffect(DataKeys.EffectStateType.UnitSpawnCounter, 1);
            GetPiece(TestTag.Tag.Enemy3)
                .Init()
                .SetPosition(10, 10)
                .SetStatusEffect(DataKeys.EffectStateType.BossHandSpawnableTarget, -1);
            AddPause(2f);
            CustomFunc((context) =>
            {
                var fixture = SetupTestFixture(TestTag.Tag.Enemy1, new MadElvenKingHandBehaviour());
                var ownerPiece = GetPieceFromTag(TestTag.Tag.Enemy2);
                fixture.Memory.SetAssociatedPieces(new[] { ownerPiece.networkID });
                fixture.WakeUpPiece();
                fixture.PlanNextAction();
                fixture.CreatePlan();
                context.AssertEQ(fixture.NumSerializableEvents, 2, "");
                context.AssertEQ(fixture.GetEvent(0).type, SerializableEvent.Type.EndAction, "");
                context.AssertEQ(fixture.GetEvent(1).type, SerializableEvent.Type.EndTurn, "");
            });
        }

        // Hand in heal state with no owner written to memory. Enemy2 exists but is never linked,
        // so the hand has no one to heal and must plan only EndAction then EndTurn.
        void RunTest_IfHealingAndHasNoOwner_EndsTurn()
        {
            NewTestCase($"{nameof(MadElvenKingHandBehaviour)}_IfHealingAndHasNoOwner_EndsTurn", 1)
                .DisableEnemyAI()
                .CreatePiece(handWithOwner, TestTag.Tag.Enemy1)
                .CreatePiece(enemy, TestTag.Tag.Enemy2);
            GetPiece(TestTag.Tag.Enemy1)
                .Init()
                .SetPosition(10, 10)
                .SetStatusEffect(DataKeys.EffectStateType.BossHandHealState, -1);
            AddPause(2f);
            CustomFunc((context) =>
            {
                var fixture = SetupTestFixture(TestTag.Tag.Enemy1, new MadElvenKingHandBehaviour());
                fixture.WakeUpPiece();
                fixture.PlanNextAction();
                fixture.CreatePlan();
                context.AssertEQ(fixture.NumSerializableEvents, 2, "");
                context.AssertEQ(fixture.GetEvent(0).type, SerializableEvent.Type.EndAction, "");
                context.AssertEQ(fixture.GetEvent(1).type, SerializableEvent.Type.EndTurn, "");
            });
        }

        // The owner has 49 of its 100 start HP, under half. The planned ability must be
        // EnemyBossHandHeal aimed at the owner's own tile (gridPos.min), followed by an EndTurn.
        void RunTest_IfHealingAndOwnerHasLessThan50PercentHP_UsesEnemyBossHandHealAbilityAndEndsTurn()
        {
            NewTestCase($"{nameof(MadElvenKingHandBehaviour)}_IfHealingAndOwnerHasLessThan50PercentHP_UsesEnemyBossHandHealAbilityAndEndsTurn", 1)
                .DisableEnemyAI()
                .CreatePiece(handWithOwner, TestTag.Tag.Enemy1)
                .CreatePiece(enemy, TestTag.Tag.Enemy2);
            GetPiece(TestTag.Tag.Enemy1)
                .Init()
                .SetPosition(10, 10)
                .SetStatusEffect(DataKeys.EffectStateType.BossHandHealState, -1);
            GetPiece(TestTag.Tag.Enemy2)
                .Init()
                .SetHealth(49);
            AddPause(2f);
            CustomFunc((context) =>
            {
                var fixture = SetupTestFixture(TestTag.Tag.Enemy1, new MadElvenKingHandBehaviour());
                var ownerPiece = GetPieceFromTag(TestTag.Tag.Enemy2);
                fixture.Memory.SetAssociatedPieces(new[] { ownerPiece.networkID });
                fixture.WakeUpPiece();
                fixture.PlanNextAction();
                fixture.CreatePlan();
                context.AssertTrue(fixture.HasUseAbilityEvent(), "");
                var event_ = fixture.GetUseAbilityEvent();
                context.AssertEQ(event_.abilityKey, DataKeys.AbilityKey.EnemyBossHandHeal, "");
                context.AssertEQ(event_.targetTile, ownerPiece.gridPos.min, "");

                context.AssertTrue(fixture.HasAnyEventOfType(SerializableEvent.Type.EndTurn), "");
            });
        }

        // The owner has exactly 50 of 100 HP. Together with the 49 HP case, this shows the heal
        // needs strictly less than half: 50 does not trigger it, and the plan is only EndAction
        // then EndTurn.
        void RunTest_IfHealingAndOwnerHas50PercentHP_EndsTurn()
        {
            NewTestCase($"{nameof(MadElvenKingHandBehaviour)}_IfHealingAndOwnerHas50PercentHP_EndsTurn", 1)
                .DisableEnemyAI()
                .CreatePiece(handWithOwner, TestTag.Tag.Enemy1)
                .CreatePiece(enemy, TestTag.Tag.Enemy2);
            GetPiece(TestTag.Tag.Enemy1)
                .Init()
                .SetPosition(10, 10)
                .SetStatusEffect(DataKeys.EffectStateType.BossHandHealState, -1);
            GetPiece(TestTag.Tag.Enemy2)
                .Init()
                .SetHealth(50);
            AddPause(2f);
            CustomFunc((context) =>
            {
                var fixture = SetupTestFixture(TestTag.Tag.Enemy1, new MadElvenKingHandBehaviour());
                var ownerPiece = GetPieceFromTag(TestTag.Tag.Enemy2);
                fixture.Memory.SetAssociatedPieces(new[] { ownerPiece.networkID });
                fixture.WakeUpPiece();
                fixture.PlanNextAction();
                fixture.CreatePlan();
                context.AssertEQ(fixture.NumSerializableEvents, 2, "");
                context.AssertEQ(fixture.GetEvent(0).type, SerializableEvent.Type.EndAction, "");
                context.AssertEQ(fixture.GetEvent(1).type, SerializableEvent.Type.EndTurn, "");
            });
        }

        // The hand charges from (0,10) toward target tile (23,0). The assertions expect an enemy
        // at (5,10), a teamless prop at (6,10) and a teamless lamp at (23,10), all on row 10, to
        // each drop from 100 to 97.
        void RunTest_EnemyBossHandCharge_WhenHittingTeamlessOrSameTeamPieces_Deals3HPDamage()
        {
            NewTestCase($"{nameof(EnemyBossHandCharge)}_WhenHittingTeamlessOrSameTeamPieces_Deals3HPDamage", 1)
                .CreatePiece(handWithOwner, TestTag.Tag.Enemy1)
                .CreatePiece(enemy, TestTag.Tag.Enemy2)
                .CreatePiece(prop, TestTag.Tag.Enemy3)
                .CreatePiece(explodingLamp, TestTag.Tag.Enemy4)
                .DisableEnemyAI();
            GetPiece(TestTag.Tag.Enemy1)
                .Init()
                .SetPosition(new IntPoint2D(0, 10));
            GetPiece(TestTag.Tag.Enemy2)
                .Init()
                .SetPosition(new IntPoint2D(5, 10));
            GetPiece(TestTag.Tag.Enemy3)
                .Init()
                .SetPosition(new IntPoint2D(6, 10));
            GetPiece(TestTag.Tag.Enemy4)
                .Init()
                .SetPosition(new IntPoint2D(23, 10));
            EndTurnsUntil(TestTag.Tag.Enemy1);
            CurrentPiece().Action1().UseAbility(
                DataKeys.AbilityKey.EnemyBossHandCharge,
                new IntPoint2D(23, 0),
                Dice.Outcome.None
            );
            GetPiece(TestTag.Tag.Enemy2).AssertHasHealth(HAND_MAX_HP - 3);
            GetPiece(TestTag.Tag.Enemy3).AssertHasHealth(HAND_MAX_HP - 3);
            GetPiece(TestTag.Tag.Enemy4).AssertHasHealth(HAND_MAX_HP - 3);
        }

        // The charging hand hits Player1, a Bard, at (5,10) on row 10. Opponents take 7 rather
        // than the 3 dealt to teamless or same-team pieces, so the Bard's 10 HP becomes 3.
        void RunTest_EnemyBossHandCharge_WhenHittingOpponentTeamPieces_Deals7HPDamage()
        {
            NewTestCase($"{nameof(EnemyBossHandCharge)}_WhenHittingOpponentTeamPieces_Deals7HPDamage", 1)
                .CreatePiece(handWithOwner, TestTag.Tag.Enemy1)
                .SetCharacterClass(DataKeys.CharacterClass.Bard)
                .DisableEnemyAI();
            GetPiece(TestTag.Tag.Enemy1)
                .Init()
                .SetPosition(new IntPoint2D(0, 10));
            GetPiece(TestTag.Tag.Player1)
                .Init()
                .SetPosition(new IntPoint2D(5, 10));
            EndTurnsUntil(TestTag.Tag.Enemy1);
            CurrentPiece().Action1().UseAbility(
                DataKeys.AbilityKey.EnemyBossHandCharge,
                new IntPoint2D(23, 0),
                Dice.Outcome.None
            );
            GetPiece(TestTag.Tag.Player1).AssertHasHealth(10 - 7);
        }

        // Five enemies fill column 1 from y 8 to y 12 next to the hand at (0,10). Rows 9, 10 and
        // 11 must each take 3, and rows 8 and 12 must stay at 100, so the charge covers one row on
        // each side of its own row.
        void RunTest_EnemyBossHandCharge_WhenUsed_Hits3TilesWide()
        {
            NewTestCase($"{nameof(EnemyBossHandCharge)}_WhenUsed_Hits3TilesWide", 1)
                .CreatePiece(handWithOwner, TestTag.Tag.Enemy1)
                .CreatePiece(enemy, TestTag.Tag.Enemy2)
                .CreatePiece(enemy, TestTag.Tag.Enemy3)
                .CreatePiece(enemy, TestTag.Tag.Enemy4)
                .CreatePiece(enemy, TestTag.Tag.Enemy5)
                .CreatePiece(enemy, TestTag.Tag.Enemy6)
                .DisableEnemyAI();
            GetPiece(TestTag.Tag.Enemy1)
                .Init()
                .SetPosition(new IntPoint2D(0, 10));
            GetPiece(TestTag.Tag.Enemy2)
                .Init()
                .SetPosition(new IntPoint2D(1, 12));
            GetPiece(TestTag.Tag.Enemy3)
                .Init()
                .SetPosition(new IntPoint2D(1, 11));
            GetPiece(TestTag.Tag.Enemy4)
                .Init()
                .SetPosition(new IntPoint2D(1, 10));
            GetPiece(TestTag.Tag.Enemy5)
                .Init()
                .SetPosition(new IntPoint2D(1, 9));
            GetPiece(TestTag.Tag.Enemy6)
                .Init()
                .SetPosition(new IntPoint2D(1, 8));
            EndTurnsUntil(TestTag.Tag.Enemy1);
            CurrentPiece().Action1().UseAbility(
                DataKeys.AbilityKey.EnemyBossHandCharge,
                new IntPoint2D(23, 0),
                Dice.Outcome.None
            );
            GetPiece(TestTag.Tag.Enemy2).AssertHasHealth(HAND_MAX_HP);
            GetPiece(TestTag.Tag.Enemy3).AssertHasHealth(HAND_MAX_HP - 3);
            GetPiece(TestTag.Tag.Enemy4).AssertHasHealth(HAND_MAX_HP - 3);
            GetPiece(TestTag.Tag.Enemy5).AssertHasHealth(HAND_MAX_HP - 3);
            GetPiece(TestTag.Tag.Enemy6).AssertHasHealth(HAND_MAX_HP);
        }

        // Pieces at (0,11) and (0,9) share the hand's own column at the start of the charge. They
        // must still be hit, for 3 each, so the sweep includes the starting column.
        void RunTest_EnemyBossHandCharge_WhenUsed_HitsPiecesNextToTheAttacker()
        {
            NewTestCase($"{nameof(EnemyBossHandCharge)}_WhenUsed_HitsPiecesNextToTheAttacker", 1)
                .CreatePiece(handWithOwner, TestTag.Tag.Enemy1)
                .CreatePiece(enemy, TestTag.Tag.Enemy2)
                .CreatePiece(enemy, TestTag.Tag.Enemy3)
                .DisableEnemyAI();
            GetPiece(TestTag.Tag.Enemy1)
                .Init()
                .SetPosition(new IntPoint2D(0, 10));
            GetPiece(TestTag.Tag.Enemy2)
                .Init()
                .SetPosition(new IntPoint2D(0, 11));
            GetPiece(TestTag.Tag.Enemy3)
                .Init()
                .SetPosition(new IntPoint2D(0, 9));
            EndTurnsUntil(TestTag.Tag.Enemy1);
            CurrentPiece().Action1().UseAbility(
                DataKeys.AbilityKey.EnemyBossHandCharge,
                new IntPoint2D(23, 0),
                Dice.Outcome.None
            );
            GetPiece(TestTag.Tag.Enemy2).AssertHasHealth(HAND_MAX_HP - 3);
            GetPiece(TestTag.Tag.Enemy3).AssertHasHealth(HAND_MAX_HP - 3);
        }

        // A second hand sits at (5,10) on the charge line. Neither it nor the charging hand may
        // lose any HP.
        void RunTest_EnemyBossHandCharge_WhenUsed_DoesNotHitSelfOrOtherMadElvenKingHands()
        {
            NewTestCase($"{nameof(EnemyBossHandCharge)}_WhenUsed_DoesNotHitSelfOrOtherMadElvenKingHands", 1)
                .CreatePiece(handWithOwner, TestTag.Tag.Enemy1)
                .CreatePiece(handWithOwner, TestTag.Tag.Enemy2)
                .DisableEnemyAI();
            GetPiece(TestTag.Tag.Enemy1)
                .Init()
                .SetPosition(new IntPoint2D(0, 10));
            GetPiece(TestTag.Tag.Enemy2)
                .Init()
                .SetPosition(new IntPoint2D(5, 10));
            EndTurnsUntil(TestTag.Tag.Enemy1);
            CurrentPiece().Action1().UseAbility(
                DataKeys.AbilityKey.EnemyBossHandCharge,
                new IntPoint2D(23, 0),
                Dice.Outcome.None
            );
            GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(HAND_MAX_HP);
            GetPiece(TestTag.Tag.Enemy2).AssertHasHealth(HAND_MAX_HP);
        }

        // After a charge, the hand must have BossHandIdleState as its only boss-hand state.
        void RunTest_EnemyBossHandCharge_WhenUsed_AddsBossHandIdleStateAndRemovesOtherBossHandStates()
        {
            NewTestCase($"{nameof(EnemyBossHandCharge)}_WhenUsed_AddsBossHandIdleStateAndRemovesOtherBossHandStates", 1)
                .CreatePiece(handWithOwner, TestTag.Tag.Enemy1)
                .DisableEnemyAI();
            GetPiece(TestTag.Tag.Enemy1)
                .Init()
                .SetPosition(new IntPoint2D(0, 10));
            EndTurnsUntil(TestTag.Tag.Enemy1);
            CurrentPiece().Action1().UseAbility(
                DataKeys.AbilityKey.EnemyBossHandCharge,
                new IntPoint2D(23, 0),
                Dice.Outcome.None
            );
            CustomFunc((context) =>
            {
                var piece = GetPieceFromTag(TestTag.Tag.Enemy1);
                AssertHasOnlyOneBossHandState(context, piece, DataKeys.EffectStateType.BossHandIdleState);
            });
        }

        // Heal aimed at (5,0) while the ally stands at (5,10) with 100 - 6 = 94 HP. The ally must
        // rise to 95, so one use heals 1 HP.
        void RunTest_EnemyBossHandHeal_WhenUsedOnAlly_Heals1HP()
        {
            NewTestCase($"{nameof(DataKeys.AbilityKey.EnemyBossHandHeal)}_WhenUsedOnAlly_Heals1HP", 1)
                .CreatePiece(handWithOwner, TestTag.Tag.Enemy1)
                .CreatePiece(enemy, TestTag.Tag.Enemy2)
                .DisableEnemyAI();
            GetPiece(TestTag.Tag.Enemy1)
                .Init()
                .SetPosition(new IntPoint2D(0, 10));
            GetPiece(TestTag.Tag.Enemy2)
                .Init()
                .SetPosition(new IntPoint2D(5, 10))
                .SetHealth(HAND_MAX_HP - 6);
            EndTurnsUntil(TestTag.Tag.Enemy1);
            CurrentPiece().Action1().UseAbility(
                DataKeys.AbilityKey.EnemyBossHandHeal,
                new IntPoint2D(5, 0),
                Dice.Outcome.None
            );
            GetPiece(TestTag.Tag.Enemy2).AssertHasHealth(HAND_MAX_HP - 5);
        }

        // Player1, a Bard with 5 HP, stands where the ally did in the previous case. Its HP must
        // stay at 5, so the heal skips opposing pieces.
        void RunTest_EnemyBossHandHeal_WhenUsedOnOpponentTeam_DoesNotHeal()
        {
            NewTestCase($"{nameof(DataKeys.AbilityKey.EnemyBossHandHeal)}_WhenUsedOnOpponentTeam_DoesNotHeal", 1)
                .CreatePiece(handWithOwner, TestTag.Tag.Enemy1)
                .SetCharacterClass(DataKeys.CharacterClass.Bard)
                .DisableEnemyAI();
            GetPiece(TestTag.Tag.Enemy1)
                .Init()
                .SetPosition(new IntPoint2D(0, 10));
            GetPiece(TestTag.Tag.Player1)
                .Init()
                .SetPosition(new IntPoint2D(5, 10))
                .SetHealth(5);
            EndTurnsUntil(TestTag.Tag.Enemy1);
            CurrentPiece().Action1().UseAbility(
                DataKeys.AbilityKey.EnemyBossHandHeal,
                new IntPoint2D(5, 0),
                Dice.Outcome.None
            );
            GetPiece(TestTag.Tag.Player1).AssertHasHealth(5);
        }

        // The hand starts at 100 - 6 = 94 and must end at 97, so one self-heal restores 3 HP. The
        // 6 HP gap keeps the heal clear of the 100 HP cap.
        void RunTest_EnemyBossHandHealSelf_WhenUsedOnSelf_Heals3HP()
        {
            NewTestCase($"{nameof(DataKeys.AbilityKey.EnemyBossHandHealSelf)}_WhenUsedOnSelf_Heals3HP", 1)
                .CreatePiece(handWithOwner, TestTag.Tag.Enemy1)
                .DisableEnemyAI();
            GetPiece(TestTag.Tag.Enemy1)
                .Init()
                .SetPosition(new IntPoint2D(0, 10))
                .SetHealth(HAND_MAX_HP - 6);
            EndTurnsUntil(TestTag.Tag.Enemy1);
            CurrentPiece().Action1().UseAbility(
                DataKeys.AbilityKey.EnemyBossHandHealSelf,
                new IntPoint2D(0, 0),
                Dice.Outcome.None
            );
            GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(HAND_MAX_HP - 3);
        }

        // The hand uses SpawnPiece aimed at (1,0), the tile column of Enemy2 at (1,10). Player1
        // stands at (23,0). Enemy2 must end up in row y 0, the player's row, meaning it was moved
        // toward the player rather than left in place.
        void RunTest_EnemyBossHandSpawnPiece_IfPlayerHasMovableTiles_SpawnsPieceCloseToPlayer()
        {
            NewTestCase($"{nameof(EnemyBossHandSpawnPiece)}_IfPlayerHasMovableTiles_SpawnsPieceCloseToPlayer", 1)
                .CreatePiece(handWithOwner, TestTag.Tag.Enemy1)
                .CreatePiece(enemy, TestTag.Tag.Enemy2)
                .SetCharacterClass(DataKeys.CharacterClass.Bard)
                .DisableEnemyAI();
            GetPiece(TestTag.Tag.Enemy1)
                .Init()
                .SetPosition(new IntPoint2D(0, 10));
            GetPiece(TestTag.Tag.Enemy2)
                .Init()
                .SetPosition(new IntPoint2D(1, 10));
            GetPiece(TestTag.Tag.Player1)
                .Init()
                .SetPosition(new IntPoint2D(23, 0));
            EndTurnsUntil(TestTag.Tag.Enemy1);
            CurrentPiece().Action1().UseAbility(
                DataKeys.AbilityKey.EnemyBossHandSpawnPiece,
                new IntPoint2D(1, 0),
                Dice.Outcome.None
            );
            CustomFunc((context) =>
            {
                var enemy2Piece = GetPieceFromTag(TestTag.Tag.Enemy2);
                context.AssertEQ(enemy2Piece.gridPos.min.y, 0, "");
            });
        }
        
        // Enemy2 is given every effect in effectsBossHandSpawnableTarget before the spawn.
        // Afterwards it must carry none of them.
        void RunTest_EnemyBossHandSpawnPiece_IfPlayerHasMovableTiles_RemovesAllExpectedStatusEffectsFromSpawnedPiece()
        {
            NewTestCase($"{nameof(EnemyBossHandSpawnPiece)}_IfPlayerHasMovableTiles_RemovesAllExpectedStatusEffectsFromSpawnedPiece", 1)
                .CreatePiece(handWithOwner, TestTag.Tag.Enemy1)
                .CreatePiece(enemy, TestTag.Tag.Enemy2)
                .SetCharacterClass(DataKeys.CharacterClass.Bard)
                .DisableEnemyAI();
            GetPiece(TestTag.Tag.Enemy1)
                .Init()
                .SetPosition(new IntPoint2D(0, 10));
            CustomFunc((context) =>
            {
                // This confirms the list has exactly three entries before the fixed indexes 0 to 2
                // below are used. A different length would fail here instead of indexing past the
                // end or silently skipping an effect.
                context.AssertEQ(StatusEffectsConfig.effectsBossHandSpawnableTarget.Length, 3, "");
            });
            GetPiece(TestTag.Tag.Enemy2)
                .Init()
                .SetPosition(new IntPoint2D(1, 10))
                .SetStatusEffect(StatusEffectsConfig.effectsBossHandSpawnableTarget[0], -1)
                .SetStatusEffect(StatusEffectsConfig.effectsBossHandSpawnableTarget[1], -1)
                .SetStatusEffect(StatusEffectsConfig.effectsBossHandSpawnableTarget[2], -1);
            GetPiece(TestTag.Tag.Player1)
                .Init()
                .SetPosition(new IntPoint2D(23, 0));
            EndTurnsUntil(TestTag.Tag.Enemy1);
            CurrentPiece().Action1().UseAbility(
                DataKeys.AbilityKey.EnemyBossHandSpawnPiece,
                new IntPoint2D(1, 0),
                Dice.Outcome.None
            );
            CustomFunc((context) =>
            {
                var enemy2Piece = GetPieceFromTag(TestTag.Tag.Enemy2);
                context.AssertFalse(enemy2Piece.HasEffectState(StatusEffectsConfig.effectsBossHandSpawnableTarget[0]), "");
                context.AssertFalse(enemy2Piece.HasEffectState(StatusEffectsConfig.effectsBossHandSpawnableTarget[1]), "");
                context.AssertFalse(enemy2Piece.HasEffectState(StatusEffectsConfig.effectsBossHandSpawnableTarget[2]), "");
            });
        }

        // Player1 at (10,10) is boxed in by enemies at (9,10), (11,10), (10,11) and (10,9). With
        // no free tile beside the player, Enemy2 must stay at its starting tile (1,10).
        void RunTest_EnemyBossHandSpawnPiece_IfPlayerHasNoMovableTiles_DoesNotSpawnPiece()
        {
            NewTestCase($"{nameof(EnemyBossHandSpawnPiece)}_IfPlayerHasNoMovableTiles_DoesNotSpawnPiece", 1)
                .CreatePiece(handWithOwner, TestTag.Tag.Enemy1)
                .CreatePiece(enemy, TestTag.Tag.Enemy2)
                .CreatePiece(enemy, TestTag.Tag.Enemy3)
                .CreatePiece(enemy, TestTag.Tag.Enemy4)
                .CreatePiece(enemy, TestTag.Tag.Enemy5)
                .CreatePiece(enemy, TestTag.Tag.Enemy6)
                .SetCharacterClass(DataKeys.CharacterClass.Bard)
                .DisableEnemyAI();
            GetPiece(TestTag.Tag.Enemy1)
                .Init()
                .SetPosition(new IntPoint2D(0, 10));
            GetPiece(TestTag.Tag.Player1)
                .Init()
                .SetPosition(new IntPoint2D(10, 10));
            GetPiece(TestTag.Tag.Enemy2)
                .Init()
                .SetPosition(new IntPoint2D(1, 10));
            GetPiece(TestTag.Tag.Enemy3)
                .Init()
                .SetPosition(new IntPoint2D(9, 10));
            GetPiece(TestTag.Tag.Enemy4)
                .Init()
                .SetPosition(new IntPoint2D(11, 10));
            GetPiece(TestTag.Tag.Enemy5)
                .Init()
                .SetPosition(new IntPoint2D(10, 11));
            GetPiece(TestTag.Tag.Enemy6)
                .Init()
                .SetPosition(new IntPoint2D(10, 9));
            EndTurnsUntil(TestTag.Tag.Enemy1);
            CurrentPiece().Action1().UseAbility(
                DataKeys.AbilityKey.EnemyBossHandSpawnPiece,
                new IntPoint2D(1, 0),
                Dice.Outcome.None
            );
            CustomFunc((context) =>
            {
                var enemy2Piece = GetPieceFromTag(TestTag.Tag.Enemy2);
                context.AssertEQ(enemy2Piece.gridPos.min, new IntPoint2D(1, 10), "");
            });
        }

        // The hand at (8,10) has the Bard player at (7,10) on one side and the Team.One creature
        // at (9,10) on the other. The smash must take the player from 10 to 1, a 9 HP hit that
        // leaves it alive, and leave the creature at 100.
        void RunTest_EnemyBossHandSmash_IfPlayerAndPlayerAllyCloseBy_Deals9HPDamageToPlayer()
        {
            NewTestCase($"{nameof(EnemyBossHandSmash)}_IfPlayerAndPlayerAllyCloseBy_Deals9HPDamageToPlayer", 1)
                .CreatePiece(handWithOwner, TestTag.Tag.Enemy1)
                .CreatePiece(ally, TestTag.Tag.Enemy2)
                .DisableEnemyAI()
                .SetRndAlwaysReturnValue(0f)
                .SetCharacterClass(DataKeys.CharacterClass.Bard);
            GetPiece(TestTag.Tag.Enemy1)
                .Init()
                .SetPosition(new IntPoint2D(8, 10));
            GetPiece(TestTag.Tag.Enemy2)
                .Init()
                .SetPosition(new IntPoint2D(9, 10));
            GetPiece(TestTag.Tag.Player1)
                .Init()
                .SetPosition(new IntPoint2D(7, 10));
            GetPiece(TestTag.Tag.Player1).AssertHasHealth(10);
            EndTurnsUntil(TestTag.Tag.Enemy1);
            CurrentPiece().Action1().UseAbility(
                DataKeys.AbilityKey.EnemyBossHandSmash,
                new IntPoint2D(0, 0),
                Dice.Outcome.None
            );
            GetPiece(TestTag.Tag.Enemy2).AssertHasHealth(HAND_MAX_HP);
            GetPiece(TestTag.Tag.Player1).AssertIsAlive();
            GetPiece(TestTag.Tag.Player1).AssertHasHealth(10 - 9);
        }

        // Two heroes stand one tile either side of the hand at (8,10): Player1 at 10 HP and
        // Player2 at 5. The tie goes to the lower HP, so Player2 takes the 9 damage and dies (5 -
        // 9 is below zero), while Player1 keeps 10.
        void RunTest_EnemyBossHandSmash_IfTwoPlayersWithDifferentHPAtEqualDistanceFromTheTargetTile_DealsDamageToThePlayerWithTheLowestHP()
        {
            const int PLAYER_2_HP = 5;
            NewTestCase($"{nameof(EnemyBossHandSmash)}_IfTwoPlayersWithDifferentHPAtEqualDistanceFromTheTargetTile_DealsDamageToThePlayerWithTheLowestHP", 1)
                .CreatePiece(handWithOwner, TestTag.Tag.Enemy1)
                .CreatePiece(DataKeys.BoardPieceId.HeroHunter, TestTag.Tag.Player2)
                .DisableEnemyAI()
                .SetRndAlwaysReturnValue(0f)
                .SetCharacterClass(DataKeys.CharacterClass.Bard);
            GetPiece(TestTag.Tag.Enemy1)
                .Init()
                .SetPosition(new IntPoint2D(8, 10));
            GetPiece(TestTag.Tag.Player1)
                .Init()
                .SetPosition(new IntPoint2D(7, 10));
            GetPiece(TestTag.Tag.Player1).AssertHasHealth(10);
            GetPiece(TestTag.Tag.Player2)
                .Init()
                .SetPosition(new IntPoint2D(9, 10))
                .SetHealth(PLAYER_2_HP);
            GetPiece(TestTag.Tag.Player2).AssertHasHealth(PLAYER_2_HP);
            EndTurnsUntil(TestTag.Tag.Enemy1);
            CurrentPiece().Action1().UseAbility(
                DataKeys.AbilityKey.EnemyBossHandSmash,
                new IntPoint2D(0, 0),
                Dice.Outcome.None
            );
            GetPiece(TestTag.Tag.Player1).AssertIsAlive();
            GetPiece(TestTag.Tag.Player1).AssertHasHealth(10);
            GetPiece(TestTag.Tag.Player2).AssertIsDead();
        }

        // Player1 at (7,10) is one tile from the hand and Player2 at (10,10) is two tiles away.
        // The nearer Player1 must drop to 1 while Player2 keeps 10, so distance is checked before
        // HP.
        void RunTest_EnemyBossHandSmash_IfTwoPlayersAtDifferentDistanceFromTheTargetTile_DealsDamageToTheClosestPlayer()
        {
            NewTestCase($"{nameof(EnemyBossHandSmash)}_IfTwoPlayersAtDifferentDistanceFromTheTargetTile_DealsDamageToTheClosestPlayer", 1)
                .CreatePiece(handWithOwner, TestTag.Tag.Enemy1)
                .CreatePiece(DataKeys.BoardPieceId.HeroHunter, TestTag.Tag.Player2)
                .DisableEnemyAI()
                .SetRndAlwaysReturnValue(0f)
                .SetCharacterClass(DataKeys.CharacterClass.Bard);
            GetPiece(TestTag.Tag.Enemy1)
                .Init()
                .SetPosition(new IntPoint2D(8, 10));
            GetPiece(TestTag.Tag.Player1)
                .Init()
                .SetPosition(new IntPoint2D(7, 10));
            GetPiece(TestTag.Tag.Player1).AssertHasHealth(10);
            GetPiece(TestTag.Tag.Player2)
                .Init()
                .SetPosition(new IntPoint2D(10, 10));
            GetPiece(TestTag.Tag.Player2).AssertHasHealth(10);
            EndTurnsUntil(TestTag.Tag.Enemy1);
            CurrentPiece().Action1().UseAbility(
                DataKeys.AbilityKey.EnemyBossHandSmash,
                new IntPoint2D(0, 0),
                Dice.Outcome.None
            );
            GetPiece(TestTag.Tag.Player1).AssertHasHealth(10 - 9);
            GetPiece(TestTag.Tag.Player2).AssertHasHealth(10);
        }
        
        // Both heroes are one tile from the hand, but Player2 carries Downed. The smash must pass
        // over the downed hero and hit Player1 for 9 instead.
        void RunTest_EnemyBossHandSmash_IfTwoPlayersAtEqualDistanceDistanceFromTheTargetTileButOneIsDowned_DealsDamageToTheAlivePlayer()
        {
            NewTestCase($"{nameof(EnemyBossHandSmash)}_IfTwoPlayersAtEqualDistanceDistanceFromTheTargetTileButOneIsDowned_DealsDamageToTheAlivePlayer", 1)
                .CreatePiece(handWithOwner, TestTag.Tag.Enemy1)
                .CreatePiece(DataKeys.BoardPieceId.HeroHunter, TestTag.Tag.Player2)
                .DisableEnemyAI()
                .SetRndAlwaysReturnValue(0f)
                .SetCharacterClass(DataKeys.CharacterClass.Bard);
            GetPiece(TestTag.Tag.Enemy1)
                .Init()
                .SetPosition(new IntPoint2D(8, 10));
            GetPiece(TestTag.Tag.Player1)
                .Init()
                .SetPosition(new IntPoint2D(7, 10));
            GetPiece(TestTag.Tag.Player1).AssertHasHealth(10);
            GetPiece(TestTag.Tag.Player2)
                .Init()
                .SetPosition(new IntPoint2D(9, 10))
                .SetStatusEffect(DataKeys.EffectStateType.Downed, -1);
            EndTurnsUntil(TestTag.Tag.Enemy1);
            CurrentPiece().Action1().UseAbility(
                DataKeys.AbilityKey.EnemyBossHandSmash,
                new IntPoint2D(0, 0),
                Dice.Outcome.None
            );
            GetPiece(TestTag.Tag.Player1).AssertHasHealth(10 - 9);
            GetPiece(TestTag.Tag.Player2).AssertHasHealth(10);
        }
        
        // Player1 and Enemy2 are both one tile from the hand. The player must take the 9 damage
        // and the enemy must stay at 100, so at equal distance a player is preferred.
        void RunTest_EnemyBossHandSmash_IfPlayerAndEnemyAtEqualDistanceFromTheTargetTile_DealsDamageToThePlayer()
        {
            NewTestCase($"{nameof(EnemyBossHandSmash)}_IfPlayerAndEnemyAtEqualDistanceFromTheTargetTile_DealsDamageToThePlayer", 1)
                .CreatePiece(handWithOwner, TestTag.Tag.Enemy1)
                .CreatePiece(enemy, TestTag.Tag.Enemy2)
                .DisableEnemyAI()
                .SetRndAlwaysReturnValue(0f)
                .SetCharacterClass(DataKeys.CharacterClass.Bard);
            GetPiece(TestTag.Tag.Enemy1)
                .Init()
                .SetPosition(new IntPoint2D(8, 10));
            GetPiece(TestTag.Tag.Player1)
                .Init()
                .SetPosition(new IntPoint2D(7, 10));
            GetPiece(TestTag.Tag.Player1).AssertHasHealth(10);
            GetPiece(TestTag.Tag.Enemy2)
                .Init()
                .SetPosition(new IntPoint2D(9, 10));
            EndTurnsUntil(TestTag.Tag.Enemy1);
            CurrentPiece().Action1().UseAbility(
                DataKeys.AbilityKey.EnemyBossHandSmash,
                new IntPoint2D(0, 0),
                Dice.Outcome.None
            );
            GetPiece(TestTag.Tag.Player1).AssertHasHealth(10 - 9);
            GetPiece(TestTag.Tag.Enemy2).AssertHasHealth(HAND_MAX_HP);
        }

        // The only piece next to the hand is Enemy2. The player is far away at (0,0). The enemy
        // must drop from 100 to 95, so a non-player target takes 5, not the 9 a player takes.
        void RunTest_EnemyBossHandSmash_IfOnlyEnemyNearTheTargetTile_Deals5HPDamageToTheEnemy()
        {
            NewTestCase($"{nameof(EnemyBossHandSmash)}_IfOnlyEnemyNearTheTargetTile_Deals5HPDamageToTheEnemy", 1)
                .CreatePiece(handWithOwner, TestTag.Tag.Enemy1)
                .CreatePiece(enemy, TestTag.Tag.Enemy2)
                .DisableEnemyAI()
                .SetRndAlwaysReturnValue(0f)
                .SetCharacterClass(DataKeys.CharacterClass.Bard);
            GetPiece(TestTag.Tag.Enemy1)
                .Init()
                .SetPosition(new IntPoint2D(8, 10));
            GetPiece(TestTag.Tag.Player1)
                .Init()
                .SetPosition(new IntPoint2D(0, 0));
            GetPiece(TestTag.Tag.Enemy2)
                .Init()
                .SetPosition(new IntPoint2D(9, 10));
            EndTurnsUntil(TestTag.Tag.Enemy1);
            CurrentPiece().Action1().UseAbility(
                DataKeys.AbilityKey.EnemyBossHandSmash,
                new IntPoint2D(0, 0),
                Dice.Outcome.None
            );
            GetPiece(TestTag.Tag.Player1).AssertHasHealth(10);
            GetPiece(TestTag.Tag.Enemy2).AssertHasHealth(HAND_MAX_HP - 5);
        }

        // The hand starts in smash state. After the smash, BossHandIdleState must be its only
        // boss-hand state.
        void RunTest_EnemyBossHandSmash_WhenUsed_AddsBossHandIdleStateAndRemovesSmashState()
        {
            NewTestCase($"{nameof(EnemyBossHandSmash)}_WhenUsed_AddsBossHandIdleStateAndRemovesSmashState", 1)
                .CreatePiece(handWithOwner, TestTag.Tag.Enemy1)
                .DisableEnemyAI()
                .SetRndAlwaysReturnValue(0f)
                .SetCharacterClass(DataKeys.CharacterClass.Bard);
            GetPiece(TestTag.Tag.Enemy1)
                .Init()
                .SetPosition(new IntPoint2D(8, 10))
                .SetStatusEffect(DataKeys.EffectStateType.BossHandSmashState, -1);
            GetPiece(TestTag.Tag.Player1)
                .Init()
                .SetPosition(new IntPoint2D(0, 0));
            EndTurnsUntil(TestTag.Tag.Enemy1);
            CurrentPiece().Action1().UseAbility(
                DataKeys.AbilityKey.EnemyBossHandSmash,
                new IntPoint2D(0, 0),
                Dice.Outcome.None
            );
            CustomFunc((context) =>
            {
                var piece = GetPieceFromTag(TestTag.Tag.Enemy1);
                AssertHasOnlyOneBossHandState(context, piece, DataKeys.EffectStateType.BossHandIdleState);
            });
        }

        // Every boss-hand state is switched on first, so this case checks both sides: the
        // telegraphed smash must add BossHandSmashState and remove every other boss-hand state.
        void RunTest_EnemyTelegraphBossHandSmash_WhenUsed_AddsBossHandSmashStateAndRemovesAllOtherBossHandStates()
        {
            NewTestCase($"{nameof(EnemyTelegraphBossHandSmash)}_WhenUsed_AddsBossHandSmashStateAndRemovesAllOtherBossHandStates", 1)
                .CreatePiece(handWithOwner, TestTag.Tag.Enemy1)
                .DisableEnemyAI()
                .SetCharacterClass(DataKeys.CharacterClass.Bard);
            GetPiece(TestTag.Tag.Enemy1)
                .Init()
                .SetPosition(new IntPoint2D(0, 10));
            CustomFunc((context) =>
            {
                var piece = GetPieceFromTag(TestTag.Tag.Enemy1);
                piece.EnableEffectStates(EnemyBossHandSwitchStateHelper.bossHandStates);
            });
            EndTurnsUntil(TestTag.Tag.Enemy1);
            CurrentPiece().Action1().UseAbility(
                DataKeys.AbilityKey.EnemyTelegraphBossHandSmash,
                E,
                Dice.Outcome.None
            );
            CustomFunc((context) =>
            {
                var piece = GetPieceFromTag(TestTag.Tag.Enemy1);
                AssertHasOnlyOneBossHandState(context, piece, DataKeys.EffectStateType.BossHandSmashState);
            });
        }
        // The hand starts at (0,10). After telegraphing a smash, it must end on (1,10).
        void RunTest_EnemyTelegraphBossHandSmash_WhenUsed_MovesToTargetTile()
        {
            NewTestCase($"{nameof(EnemyTelegraphBossHandSmash)}_WhenUsed_MovesToTargetTile", 1)
                .CreatePiece(handWithOwner, TestTag.Tag.Enemy1)
                .DisableEnemyAI()
                .SetCharacterClass(DataKeys.CharacterClass.Bard);
            GetPiece(TestTag.Tag.Enemy1)
                .Init()
                .SetPosition(new IntPoint2D(0, 10));
            EndTurnsUntil(TestTag.Tag.Enemy1);
            CurrentPiece().Action1().UseAbility(
                DataKeys.AbilityKey.EnemyTelegraphBossHandSmash,
                E,
                Dice.Outcome.None
            );
            GetPiece(TestTag.Tag.Enemy1).AssertPosition(1, 10);
        }

        // Charge counterpart of the telegraphed smash case. With all boss-hand states enabled
        // beforehand, BossHandChargeState must be the only one left.
        void RunTest_EnemyTelegraphBossHandCharge_WhenUsed_AddsBossHandChargeStateAndRemovesAllOtherBossHandStates()
        {
            NewTestCase($"{nameof(EnemyTelegraphBossHandCharge)}_WhenUsed_AddsBossHandChargeStateAndRemovesAllOtherBossHandStates", 1)
                .CreatePiece(handWithOwner, TestTag.Tag.Enemy1)
                .DisableEnemyAI()
                .SetCharacterClass(DataKeys.CharacterClass.Bard);
            GetPiece(TestTag.Tag.Enemy1)
                .Init()
                .SetPosition(new IntPoint2D(0, 10));
            CustomFunc((context) =>
            {
                var piece = GetPieceFromTag(TestTag.Tag.Enemy1);
                piece.EnableEffectStates(EnemyBossHandSwitchStateHelper.bossHandStates);
            });
            EndTurnsUntil(TestTag.Tag.Enemy1);
            CurrentPiece().Action1().UseAbility(
                DataKeys.AbilityKey.EnemyTelegraphBossHandCharge,
                E,
                Dice.Outcome.None
            );
            CustomFunc((context) =>
            {
                var piece = GetPieceFromTag(TestTag.Tag.Enemy1);
                AssertHasOnlyOneBossHandState(context, piece, DataKeys.EffectStateType.BossHandChargeState);
            });
        }

        // As with the telegraphed smash, the hand starting at (0,10) must end on (1,10) after
        // telegraphing a charge.
        void RunTest_EnemyTelegraphBossHandCharge_WhenUsed_MovesToTargetTile()
        {
            NewTestCase($"{nameof(EnemyTelegraphBossHandCharge)}_WhenUsed_MovesToTargetTile", 1)
                .CreatePiece(handWithOwner, TestTag.Tag.Enemy1)
                .DisableEnemyAI()
                .SetCharacterClass(DataKeys.CharacterClass.Bard);
            GetPiece(TestTag.Tag.Enemy1)
                .Init()
                .SetPosition(new IntPoint2D(0, 10));
            EndTurnsUntil(TestTag.Tag.Enemy1);
            CurrentPiece().Action1().UseAbility(
                DataKeys.AbilityKey.EnemyTelegraphBossHandCharge,
                E,
                Dice.Outcome.None
            );
            GetPiece(TestTag.Tag.Enemy1).AssertPosition(1, 10);
        }

        // Used with the hand itself as target, raise-hands resets only the caster to idle. Enemy2,
        // a second hand at (1,10), must not gain BossHandIdleState.
        void RunTest_EnemyRaiseBossHands_WhenUsedOnHand_AddsBossHandIdleStateAndRemovesAllOtherBossHandStatesToHand()
        {
            NewTestCase($"{nameof(EnemyRaiseBossHands)}_WhenUsedOnHand_AddsBossHandIdleStateAndRemovesAllOtherBossHandStatesToHand", 1)
                .CreatePiece(handWithOwner, TestTag.Tag.Enemy1)
                .CreatePiece(handWithOwner, TestTag.Tag.Enemy2)
                .DisableEnemyAI()
                .SetCharacterClass(DataKeys.CharacterClass.Bard);
            GetPiece(TestTag.Tag.Enemy1)
                .Init()
                .SetPosition(new IntPoint2D(0, 10));
            GetPiece(TestTag.Tag.Enemy2)
                .Init()
                .SetPosition(new IntPoint2D(1, 10));
            CustomFunc((context) =>
            {
                var piece = GetPieceFromTag(TestTag.Tag.Enemy1);
                piece.EnableEffectStates(EnemyBossHandSwitchStateHelper.bossHandStates);
            });
            EndTurnsUntil(TestTag.Tag.Enemy1);
            CurrentPiece().Action1().UseAbility(
                DataKeys.AbilityKey.EnemyRaiseBossHands,
                SELF,
                Dice.Outcome.None
            );
            CustomFunc((context) =>
            {
                var piece = GetPieceFromTag(TestTag.Tag.Enemy1);
                AssertHasOnlyOneBossHandState(context, piece, DataKeys.EffectStateType.BossHandIdleState);
                var piece2 = GetPieceFromTag(TestTag.Tag.Enemy2);
                context.AssertFalse(piece2.HasEffectState(DataKeys.EffectStateType.BossHandIdleState), "");
            });
        }

        // Enemy3, the only non-hand piece, sits at (8,10), and the raise is aimed at it. Both
        // hands had every boss-hand state enabled, and both must end with only BossHandIdleState.
        // Enemy3 must not gain it.
        void RunTest_EnemyRaiseBossHands_WhenUsedOnPieceThatIsNotAHand_AddsBossHandIdleStateAndRemovesAllOtherBossHandStatesToAllHandsOnTheBoard()
        {
            NewTestCase($"{nameof(EnemyRaiseBossHands)}_WhenUsedOnPieceThatIsNotAHand_AddsBossHandIdleStateAndRemovesAllOtherBossHandStatesToAllHandsOnTheBoard", 1)
                .CreatePiece(handWithOwner, TestTag.Tag.Enemy1)
                .CreatePiece(handWithOwner, TestTag.Tag.Enemy2)
                .CreatePiece(enemy, TestTag.Tag.Enemy3)
                .DisableEnemyAI()
                .SetCharacterClass(DataKeys.CharacterClass.Bard);
            GetPiece(TestTag.Tag.Enemy1)
                .Init()
                .SetPosition(new IntPoint2D(0, 10));
            GetPiece(TestTag.Tag.Enemy2)
                .Init()
                .SetPosition(new IntPoint2D(1, 10));
            GetPiece(TestTag.Tag.Enemy3)
                .Init()
                .SetPosition(new IntPoint2D(8, 10));
            CustomFunc((context) =>
            {
                var piece1 = GetPieceFromTag(TestTag.Tag.Enemy1);
                piece1.EnableEffectStates(EnemyBossHandSwitchStateHelper.bossHandStates);
                var piece2 = GetPieceFromTag(TestTag.Tag.Enemy2);
                piece2.EnableEffectStates(EnemyBossHandSwitchStateHelper.bossHandStates);
            });
            EndTurnsUntil(TestTag.Tag.Enemy1);
            CurrentPiece().Action1().UseAbility(
                DataKeys.AbilityKey.EnemyRaiseBossHands,
                E * 8,
                Dice.Outcome.None
            );
            CustomFunc((context) =>
            {
                var piece1 = GetPieceFromTag(TestTag.Tag.Enemy1);
                AssertHasOnlyOneBossHandState(context, piece1, DataKeys.EffectStateType.BossHandIdleState);
                var piece2 = GetPieceFromTag(TestTag.Tag.Enemy2);
                AssertHasOnlyOneBossHandState(context, piece2, DataKeys.EffectStateType.BossHandIdleState);
                var piece3 = GetPieceFromTag(TestTag.Tag.Enemy3);
                context.AssertFalse(piece3.HasEffectState(DataKeys.EffectStateType.BossHandIdleState), "");
            });
        }

        // The call order here sets the order in which the cases are declared. Every local function
        // above is reached only through these calls.
        RunTest();
        RunTest_IfHasNoBossHandState_DoesNothing();
        RunTest_IfIdleAndAllSmashPositionsOccupiedAndTargetNotInChargeTrajectory_EndsTurn();
        RunTest_IfFirstActionAndNotAtMaxHealth_UsesEnemyBossHandHealSelfAbility();
        RunTest_IfFirstActionAndAtMaxHealth_DoesNotUseEnemyBossHandHealSelfAbility();
        RunTest_IfFirstActionAndOnGroundAndAtMaxHealth_EndsTurn();
        RunTest_IfFirstActionAndOnGroundAndNotAtMaxHealth_UsesEnemyBossHandHealSelfAbilityAndEndsTurn();
        RunTest_IfIdleAndAllChargePositionsOccupied_UsesEnemyTelegraphBossHandSmashAbilityWithClosestSmashPositionAndEndsTurn();
        RunTest_IfIdleAndAllChargePositionsOccupied_UpdatesPatrolTargetAndGuardPostWithClosestSmashPosition();
        RunTest_IfIdleAndAllSmashPositionsOccupiedAndOpponentIsInChargeTrajectory_UsesEnemyTelegraphBossHandChargeAbilityAndEndsTurn();
        RunTest_IfIdleAndAllSmashPositionsOccupiedAndOpponentIsInChargeTrajectory_UpdatesPatrolTargetAndGuardPost();
        RunTest_IfIdleAndAllSmashPositionsOccupiedAndOpponentIsNotInChargeTrajectory_DoesNothing();
        RunTest_IfFirstActionAndIsCharging_UsesEnemyBossHandChargeAbilityAndClearsPatrolTarget();
        RunTest_IfFirstActionAndIsCharging_DoesNotEndTurn();
        RunTest_IfFirstActionAndIsSmashing_UsesEnemyBossHandSmashAbilityAndClearsPatrolTarget();
        RunTest_IfFirstActionAndIsSmashing_DoesNotEndTurn();
        RunTest_IfIdleAndOwnerIsBerserkedAndSpawnablePiecesExistAndSmashAndChargeNotAvailable_UsesEnemyBossHandSpawnPieceAbilityAndDoesNotEndTurn();
        RunTest_IfIdleAndOwnerIsBerserkedAndSpawnablePiecesExistAndSmashAndChargeNotAvailableAndSpawnCounterIsTooHigh_EndsTurn();
        RunTest_IfHealingAndHasNoOwner_EndsTurn();
        RunTest_IfHealingAndOwnerHasLessThan50PercentHP_UsesEnemyBossHandHealAbilityAndEndsTurn();
        RunTest_IfHealingAndOwnerHas50PercentHP_EndsTurn();
        RunTest_EnemyBossHandCharge_WhenHittingTeamlessOrSameTeamPieces_Deals3HPDamage();
        RunTest_EnemyBossHandCharge_WhenHittingOpponentTeamPieces_Deals7HPDamage();
        RunTest_EnemyBossHandCharge_WhenUsed_Hits3TilesWide();
        RunTest_EnemyBossHandCharge_WhenUsed_HitsPiecesNextToTheAttacker();
        RunTest_EnemyBossHandCharge_WhenUsed_DoesNotHitSelfOrOtherMadElvenKingHands();
        RunTest_EnemyBossHandCharge_WhenUsed_AddsBossHandIdleStateAndRemovesOtherBossHandStates();
        RunTest_EnemyBossHandHeal_WhenUsedOnAlly_Heals1HP();
        RunTest_EnemyBossHandHeal_WhenUsedOnOpponentTeam_DoesNotHeal();
        RunTest_EnemyBossHandHealSelf_WhenUsedOnSelf_Heals3HP();
        RunTest_EnemyBossHandSpawnPiece_IfPlayerHasMovableTiles_SpawnsPieceCloseToPlayer();
        RunTest_EnemyBossHandSpawnPiece_IfPlayerHasMovableTiles_RemovesAllExpectedStatusEffectsFromSpawnedPiece();
        RunTest_EnemyBossHandSpawnPiece_IfPlayerHasNoMovableTiles_DoesNotSpawnPiece();
        RunTest_EnemyBossHandSmash_IfPlayerAndPlayerAllyCloseBy_Deals9HPDamageToPlayer();
        RunTest_EnemyBossHandSmash_IfTwoPlayersWithDifferentHPAtEqualDistanceFromTheTargetTile_DealsDamageToThePlayerWithTheLowestHP();
        RunTest_EnemyBossHandSmash_IfTwoPlayersWithDifferentHPAtEqualDistanceFromTheTargetTile_DealsDamageToThePlayerWithTheLowestHP();
        RunTest_EnemyBossHandSmash_IfTwoPlayersAtDifferentDistanceFromTheTargetTile_DealsDamageToTheClosestPlayer();
        RunTest_EnemyBossHandSmash_IfTwoPlayersAtEqualDistanceDistanceFromTheTargetTileButOneIsDowned_DealsDamageToTheAlivePlayer();
        RunTest_EnemyBossHandSmash_IfPlayerAndEnemyAtEqualDistanceFromTheTargetTile_DealsDamageToThePlayer();
        RunTest_EnemyBossHandSmash_IfOnlyEnemyNearTheTargetTile_Deals5HPDamageToTheEnemy();
        RunTest_EnemyBossHandSmash_WhenUsed_AddsBossHandIdleStateAndRemovesSmashState();
        RunTest_EnemyTelegraphBossHandSmash_WhenUsed_AddsBossHandSmashStateAndRemovesAllOtherBossHandStates();
        RunTest_EnemyTelegraphBossHandSmash_WhenUsed_MovesToTargetTile();
        RunTest_EnemyTelegraphBossHandCharge_WhenUsed_AddsBossHandChargeStateAndRemovesAllOtherBossHandStates();
        RunTest_EnemyTelegraphBossHandCharge_WhenUsed_MovesToTargetTile();
        RunTest_EnemyRaiseBossHands_WhenUsedOnHand_AddsBossHandIdleStateAndRemovesAllOtherBossHandStatesToHand();
        RunTest_EnemyRaiseBossHands_WhenUsedOnPieceThatIsNotAHand_AddsBossHandIdleStateAndRemovesAllOtherBossHandStatesToAllHandsOnTheBoard();
    }

    /// <summary>
    /// Walks the full list of boss-hand states. It asserts the expected state is present and every
    /// other state in the list is absent. If the expected state is not in the list, only absence
    /// checks run, so every listed state must be off for the check to pass.
    /// </summary>
    private void AssertHasOnlyOneBossHandState(
        TestContext context,
        Piece piece,
        DataKeys.EffectStateType expectedBossHandState
    )
    {
        foreach (var bossHandState in EnemyBossHandSwitchStateHelper.bossHandStates)
        {
            // Each state gets its own assertion and message, so a failure names the exact state
            // that was wrongly present or missing.
            if (bossHandState == expectedBossHandState)
            {
                context.AssertTrue(
                    piece.HasEffectState(bossHandState),
                    $"Has boss hand state {expectedBossHandState}"
                );
            }
            else
            {
                context.AssertFalse(
                    piece.HasEffectState(bossHandState),
                    $"Doesn't have boss hand state {bossHandState}"
                );
            }
        }
    }
}
