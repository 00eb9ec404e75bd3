/*
 * Registers behaviour tests for the MotherCy boss. Four reusable piece configurations are built
 * first and handed to CreatePiece in later cases. The first two cases have MotherCy cast LetItRain
 * directly and check healing and water tile effects. The remaining cases place pieces, pause, and
 * then, inside CustomFunc, wrap Enemy1 in a TestAI fixture with a new MotherCyBossBehaviour and
 * call WakeUpPiece, PlanNextAction and CreatePlan in that order before reading the planned events.
 * A fixed random value and a set action point count pick which branch of the behaviour each case
 * reaches.
 */
using System;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.AI;
using Boardgame.Data;
using Boardgame.Testing;
using Boardgame.Testing.Impl;
using DataKeys;
using static TestTag;
using UnityEngine;

public class TestMotherCyBossFight : MonoBehaviour
{
	private const int MAX_DISTANCE_TO_PLAYER_FOR_TELEPORT = 5;
	private const int MAX_DISTANCE_TO_TARGET_FOR_MELEE_ATTACK = 2;

	void Awake()
	{
		// The rootling starts with 99 health, above the 50 set later, so the heal to 53 stays
		// below its configured start health.
		BrainTest.PieceConfigDTOConfigurer ROOTLING = BrainTest.ConfigurePieceConfigDTO()
			.SetupEnemy()
			.AddPieceType(PieceType.Rootling)
			.SetStartHealth(99);

		BrainTest.PieceConfigDTOConfigurer BOSS = BrainTest.ConfigurePieceConfigDTO()
			.SetupEnemy()
			.AddPieceType(PieceType.Boss)
			.SetStartHealth(10);

		// CREATURE gets no enemy or player setup, only the creature type, and later stands in as a
		// non-player piece tagged Player2.
		BrainTest.PieceConfigDTOConfigurer CREATURE = BrainTest.ConfigurePieceConfigDTO()
			.AddPieceType(PieceType.Creature)
			.SetStartHealth(10);

		BrainTest.PieceConfigDTOConfigurer PLAYER = BrainTest.ConfigurePieceConfigDTO()
			.SetupPlayer();

		BrainTest
			.NewTestCase("TestHealRootlingsWithRain", 1)
			.DisableEnemyAI()
			.SetRndAlwaysReturnValue(0f)
			.CreatePiece(BoardPieceId.MotherCy, Tag.Enemy1)
			.CreatePiece(ROOTLING, Tag.Enemy2);


		BrainTest.GetPiece(Tag.Enemy2)
			.Init()
			.SetHealth(50)
			.SetPosition(6, 6);

		// EndTurn passes control from the player to MotherCy, so the Action1 that follows is cast
		// by Enemy1; the next case asserts this handover explicitly.
		BrainTest.CurrentPiece().EndTurn();

		BrainTest.CurrentPiece().Action1()
			.UseAbility(AbilityKey.LetItRain, BrainTest.E * 2);

		// Health goes from 50 to 53, a heal of 3 with every random roll forced to 0.
		BrainTest.GetPiece(Tag.Enemy2)
			.AssertHasHealth(53);

		BrainTest
			.NewTestCase("TestMotherCyLetsItRain", 1)
			.DisableEnemyAI()
			.SetRndAlwaysReturnValue(0f)
			.CreatePiece(BoardPieceId.MotherCy, Tag.Enemy1)
			.CreatePiece(BoardPieceId.RootLord, Tag.Enemy2)
			.SetCharacterClass(CharacterClass.Sorcerer);

		BrainTest
			.CurrentPiece()
			.EndTurn();

		BrainTest
			.CurrentPiece()
			.AssertIsPiece(Tag.Enemy1);

		// Rain is aimed four tiles south and one east of MotherCy, and after a five second pause
		// water must be on both (6, 6) and (8, 5).
		BrainTest
			.CurrentPiece().Action1()
			.UseAbility(AbilityKey.LetItRain, BrainTest.S * 4 + BrainTest.E);

		BrainTest
			.AddPause(5f);

		BrainTest
			.TileLayer()
			.HasTileEffect(Boardgame.Board.TileEffect.Water, new IntPoint2D(6, 6));
		BrainTest
			.TileLayer()
			.HasTileEffect(Boardgame.Board.TileEffect.Water, new IntPoint2D(8, 5));

		//****************************************************
		//****** mother-cy boss behaviour ********************
		//****************************************************

		BrainTest
			.NewTestCase("TestMotherCyBossBehaviour_AsFirstAction_UsesLetItRainAbility", 1)
			.DisableEnemyAI()
			.CreatePiece(BOSS, Tag.Enemy1);

		// Two action points give the planner room for more than one action, and the first planned
		// ability must be LetItRain.
		BrainTest.GetPiece(Tag.Enemy1)
			.Init()
			.SetPosition(10, 9)
			.SetStat(Stats.Type.ActionPoints, 2);

		BrainTest.GetPiece(Tag.Player1)
			.Init()
			.SetPosition(
				12,
				9
			);

		BrainTest.AddPause(2);

		BrainTest.CustomFunc((context) => {
			// The fixture is built inside CustomFunc after the pause, so planning reads the board
			// as it stands once the pieces are placed.
			var fixture = TestAI.SetupTestFixture(Tag.Enemy1, new MotherCyBossBehaviour());

			// WakeUpPiece, PlanNextAction and CreatePlan run in this order in every case, and the
			// events are only read after CreatePlan.
			fixture.WakeUpPiece();
			fixture.PlanNextAction();
			fixture.CreatePlan();

			context.AssertTrue(fixture.HasUseAbilityEvent());
			context.AssertEQ(fixture.GetUseAbilityEvent().abilityKey, AbilityKey.LetItRain);
		});

		BrainTest
			.NewTestCase("TestMotherCyBossBehaviour_PrioritizesPlayerOverPlayerFaction", 1)

			.DisableEnemyAI()
			.CreatePiece(BOSS, Tag.Enemy1)
			.CreatePiece(CREATURE, Tag.Player2);

		BrainTest.GetPiece(Tag.Enemy1)
			.Init()
			.SetPosition(10, 9)
			.SetStat(Stats.Type.ActionPoints, 2);

		BrainTest.GetPiece(Tag.Player1)
			.Init()
			.SetPosition(
				12,
				9
			);

		// The creature at (11, 9) is nearer than the player at (12, 9), but the ability must still
		// target the player's tile.
		BrainTest.GetPiece(Tag.Player2)
			.Init()
			.SetPosition(
				11,
				9
			);

		BrainTest.AddPause(2);

		BrainTest.CustomFunc((context) => {
			var fixture = TestAI.SetupTestFixture(Tag.Enemy1, new MotherCyBossBehaviour());

			fixture.WakeUpPiece();
			fixture.PlanNextAction();
			fixture.CreatePlan();

			context.AssertTrue(fixture.HasUseAbilityEvent());
			context.AssertEQ(fixture.GetUseAbilityEvent().targetTile, new IntPoint2D(12, 9));
		});


		BrainTest
			.NewTestCase("TestMotherCyBossBehaviour_WhenLureExists_TargetsLure", 1)

			.DisableEnemyAI()
			.CreatePiece(BOSS, Tag.Enemy1)
			.CreatePiece(BoardPieceId.Lure, Tag.Player2);

		BrainTest.GetPiece(Tag.Enemy1)
			.Init()
			.SetPosition(10, 9)
			.SetStat(Stats.Type.ActionPoints, 2);

		BrainTest.GetPiece(Tag.Player1)
			.Init()
			.SetPosition(
				11,
				9
			);

		// The lure at (12, 9) is farther than the player at (11, 9), yet the ability must target
		// the lure.
		BrainTest.GetPiece(Tag.Player2)
			.Init()
			.SetPosition(
				12,
				9
			);

		BrainTest.AddPause(2);

		BrainTest.CustomFunc((context) => {
			var fixture = TestAI.SetupTestFixture(Tag.Enemy1, new MotherCyBossBehaviour());

			fixture.WakeUpPiece();
			fixture.PlanNextAction();
			fixture.CreatePlan();

			context.AssertTrue(fixture.HasUseAbilityEvent());
			context.AssertEQ(fixture.GetUseAbilityEvent().targetTile, new IntPoint2D(12, 9));
		});

		BrainTest
			.NewTestCase("TestMotherCyBossBehaviour_AsFirstActionWhenBerserkAndPlayerTargetIsClose_TeleportsMotherCy", 1)

			.DisableEnemyAI()
			.CreatePiece(BOSS, Tag.Enemy1);


		BrainTest.GetPiece(Tag.Enemy1)
			.Init()
			.SetPosition(10, 9)
			.SetStat(Stats.Type.ActionPoints, 2)
			.SetStatusEffect(EffectStateType.Berserk, -1);

		// The player is 5 tiles from the berserk boss at (10, 9); here teleportation is expected,
		// while the next case puts the player 6 tiles away and expects none.
		BrainTest.GetPiece(Tag.Player1)
			.Init()
			.SetPosition(15, 9);

		BrainTest.AddPause(2);

		BrainTest.CustomFunc((context) => {
			var fixture = TestAI.SetupTestFixture(Tag.Enemy1, new MotherCyBossBehaviour());

			fixture.WakeUpPiece();
			fixture.PlanNextAction();
			fixture.CreatePlan();

			context.AssertTrue(fixture.HasUseAbilityEventWithAbilityKey(AbilityKey.Teleportation));
		});


		BrainTest
			.NewTestCase("TestMotherCyBossBehaviour_AsFirstActionWhenBerserkAndPlayerTargetIsTooFarAway_DoesNotTeleportMotherCy", 1)

			.DisableEnemyAI()
			.CreatePiece(BOSS, Tag.Enemy1);

		BrainTest.GetPiece(Tag.Enemy1)
			.Init()
			.SetPosition(10, 9)
			.SetStat(Stats.Type.ActionPoints, 2)
			.SetStatusEffect(EffectStateType.Berserk, -1);

		// At (16, 9) the player is 6 tiles away, one tile beyond the previous case, so no
		// Teleportation event may appear.
		BrainTest.GetPiece(Tag.Player1)
			.Init()
			.SetPosition(16, 9);

		BrainTest.AddPause(2);

		BrainTest.CustomFunc((context) => {
			var fixture = TestAI.SetupTestFixture(Tag.Enemy1, new MotherCyBossBehaviour());

			fixture.WakeUpPiece();
			fixture.PlanNextAction();
			fixture.CreatePlan();

			context.AssertFalse(fixture.HasUseAbilityEventWithAbilityKey(AbilityKey.Teleportation));
		});


		BrainTest
			.NewTestCase("TestMotherCyBossBehaviour_AsFirstActionWhenBerserkAndTargetIsLure_DoesNotTeleportMotherCy", 1)

			.DisableEnemyAI()
			.CreatePiece(BOSS, Tag.Enemy1)
			.CreatePiece(BoardPieceId.Lure, Tag.Player2);

		BrainTest.GetPiece(Tag.Enemy1)
			.Init()
			.SetPosition(10, 9)
			.SetStat(Stats.Type.ActionPoints, 2)
			.SetStatusEffect(EffectStateType.Berserk, -1);

		BrainTest.GetPiece(Tag.Player1)
			.Init()
			.SetPosition(11, 9);

		// The lure is 5 tiles away, the distance that triggered teleportation for a player, but no
		// teleport is allowed when the target is a lure.
		BrainTest.GetPiece(Tag.Player2)
			.Init()
			.SetPosition(15, 9);

		BrainTest.AddPause(2);

		BrainTest.CustomFunc((context) => {
			var fixture = TestAI.SetupTestFixture(Tag.Enemy1, new MotherCyBossBehaviour());

			fixture.WakeUpPiece();
			fixture.PlanNextAction();
			fixture.CreatePlan();

			context.AssertFalse(fixture.HasUseAbilityEventWithAbilityKey(AbilityKey.Teleportation));
		});


		BrainTest
			.NewTestCase("TestMotherCyBossBehaviour_IfMoreThanOneWetTargetExist_UsesElectricity", 1)

			.DisableEnemyAI()
			.CreatePiece(BOSS, Tag.Enemy1)
			.CreatePiece(PLAYER, Tag.Player2);

		// With one action point and two wet players, at (12, 9) and (10, 7), the single planned
		// ability must be Electricity.
		BrainTest.GetPiece(Tag.Enemy1)
			.Init()
			.SetPosition(10, 9)
			.SetStat(Stats.Type.ActionPoints, 1);

		BrainTest.GetPiece(Tag.Player1)
			.Init()
			.SetPosition(12, 9)
			.SetStatusEffect(EffectStateType.Wet, -1);

		BrainTest.GetPiece(Tag.Player2)
			.Init()
			.SetPosition(10, 7)
			.SetStatusEffect(EffectStateType.Wet, -1);

		BrainTest.AddPause(2);

		BrainTest.CustomFunc((context) => {
			var fixture = TestAI.SetupTestFixture(Tag.Enemy1, new MotherCyBossBehaviour());

			fixture.WakeUpPiece();
			fixture.PlanNextAction();
			fixture.CreatePlan();

			context.AssertTrue(fixture.HasUseAbilityEventWithAbilityKey(AbilityKey.Electricity));
		});


		//****** UseElectricity ********************

		BrainTest
			.NewTestCase("TestMotherCyBossBehaviour_IfBerserkAndRandomValueLessThan0.7_UsesElectricity", 1)

			.DisableEnemyAI()
			.SetRndAlwaysReturnValue(0.7f)
			.CreatePiece(BOSS, Tag.Enemy1);


		// With Berserk and the random value fixed at 0.7, the plan must include Electricity.
		BrainTest.GetPiece(Tag.Enemy1)
			.Init()
			.SetPosition(10, 9)
			.SetStat(Stats.Type.ActionPoints, 1)
			.SetStatusEffect(EffectStateType.Berserk, -1);

		BrainTest.GetPiece(Tag.Player1)
			.Init()
			.SetPosition(12, 9);

		BrainTest.AddPause(2);

		BrainTest.CustomFunc((context) => {
			var fixture = TestAI.SetupTestFixture(Tag.Enemy1, new MotherCyBossBehaviour());

			fixture.WakeUpPiece();
			fixture.PlanNextAction();
			fixture.CreatePlan();

			context.AssertTrue(fixture.HasUseAbilityEventWithAbilityKey(AbilityKey.Electricity));
		});

		//****** Follow Root lord ********************

		BrainTest
			.NewTestCase("TestMotherCyBossBehaviour_IfRootLordHiddenAndRandomLessThan0.75_FollowsRootLord", 1)

			.DisableEnemyAI()
			.SetRndAlwaysReturnValue(0.74f)
			.CreatePiece(BOSS, Tag.Enemy1).CreatePiece(BoardPieceId.RootLord, Tag.Enemy2);

		// The boss at (5, 3) has one action point, the Root Lord is at (6, 1), and the random
		// value is 0.74.
		BrainTest.GetPiece(Tag.Enemy1)
			.Init()
			.SetPosition(5, 3)
			.SetStat(Stats.Type.ActionPoints, 1);

		BrainTest.GetPiece(Tag.Enemy2)
			.Init()
			.SetPosition(6, 1);

		BrainTest.AddPause(2);

		BrainTest.CustomFunc((context) => {
			var fixture = TestAI.SetupTestFixture(Tag.Enemy1, new MotherCyBossBehaviour());

			fixture.WakeUpPiece();
			fixture.PlanNextAction();
			fixture.CreatePlan();

			// Exactly two events are expected, a move followed by an end of action, and the move
			// must go to (5, 2).
			context.AssertEQ(fixture.NumSerializableEvents, 2);
			context.AssertEQ(fixture.GetEventType(0), typeof(Boardgame.SerializableEvents.SerializableEventMove));
			context.AssertEQ(fixture.GetEventType(1), typeof(Boardgame.SerializableEvents.SerializableEventEndAction));

			var firstEvent = fixture.GetEvent(0) as Boardgame.SerializableEvents.SerializableEventMove;
			context.AssertEQ(firstEvent.targetTile, new IntPoint2D(5, 2));
		});


		//****** Melee and Pushback ********************

		BrainTest
			.NewTestCase("TestMotherCyBossBehaviour_IfTargetIsCloseAndRandomLessThan0.5_UsesKnockbackMeleeAttack", 1)

			.DisableEnemyAI()
			.SetRndAlwaysReturnValue(0.49f)
			.CreatePiece(BOSS, Tag.Enemy1);


		// The player is 2 tiles away and the random value is 0.49; the plan must be
		// EnemyKnockbackMelee on the player's tile.
		BrainTest.GetPiece(Tag.Enemy1)
			.Init()
			.SetPosition(10, 9)
			.SetStat(Stats.Type.ActionPoints, 1);

		BrainTest.GetPiece(Tag.Player1)
			.Init()
			.SetPosition(12, 9);

		BrainTest.AddPause(2);

		BrainTest.CustomFunc((context) => {
			var fixture = TestAI.SetupTestFixture(Tag.Enemy1, new MotherCyBossBehaviour());

			fixture.WakeUpPiece();
			fixture.PlanNextAction();
			fixture.CreatePlan();
			context.AssertTrue(fixture.HasUseAbilityEvent());
			var abilityEvent = fixture.GetUseAbilityEvent();
			context.AssertEQ(abilityEvent.abilityKey, AbilityKey.EnemyKnockbackMelee);
			context.AssertEQ(abilityEvent.targetTile, new IntPoint2D(12, 9));
		});


		BrainTest
			.NewTestCase("TestMotherCyBossBehaviour_IfTargetIsCloseAndRandom0.5_UsesElectricity", 1)

			.DisableEnemyAI()
			.SetRndAlwaysReturnValue(0.5f)
			.CreatePiece(BOSS, Tag.Enemy1);

		// The layout matches the melee case, but with the random value at 0.5 the ability becomes
		// Electricity, so 0.5 falls on the Electricity side of the split.
		BrainTest.GetPiece(Tag.Enemy1)
			.Init()
			.SetPosition(10, 9)
			.SetStat(Stats.Type.ActionPoints, 1);

		BrainTest.GetPiece(Tag.Player1)
			.Init()
			.SetPosition(12, 9);

		BrainTest.AddPause(2);

		BrainTest.CustomFunc((context) => {
			var fixture = TestAI.SetupTestFixture(Tag.Enemy1, new MotherCyBossBehaviour());

			fixture.WakeUpPiece();
			fixture.PlanNextAction();
			fixture.CreatePlan();
			context.AssertTrue(fixture.HasUseAbilityEvent());
			var abilityEvent = fixture.GetUseAbilityEvent();
			context.AssertEQ(abilityEvent.abilityKey, AbilityKey.Electricity);
			context.AssertEQ(abilityEvent.targetTile, new IntPoint2D(12, 9));
		});


		BrainTest
			.NewTestCase("TestMotherCyBossBehaviour_IfTargetIsTooFarAwayAndRandomLessThan0.5_UsesElectricity", 1)

			.DisableEnemyAI()
			.SetRndAlwaysReturnValue(0.49f)
			.CreatePiece(BOSS, Tag.Enemy1);

		BrainTest.GetPiece(Tag.Enemy1)
			.Init()
			.SetPosition(10, 9)
			.SetStat(Stats.Type.ActionPoints, 1);

		// At (13, 9) the player is 3 tiles away, so even with 0.49 the boss uses Electricity on
		// (13, 9) and not the knockback melee.
		BrainTest.GetPiece(Tag.Player1)
			.Init()
			.SetPosition(13, 9);

		BrainTest.AddPause(2);

		BrainTest.CustomFunc((context) => {
			var fixture = TestAI.SetupTestFixture(Tag.Enemy1, new MotherCyBossBehaviour());

			fixture.WakeUpPiece();
			fixture.PlanNextAction();
			fixture.CreatePlan();
			context.AssertTrue(fixture.HasUseAbilityEvent());
			var abilityEvent = fixture.GetUseAbilityEvent();
			context.AssertEQ(abilityEvent.abilityKey, AbilityKey.Electricity);
			context.AssertEQ(abilityEvent.targetTile, new IntPoint2D(13, 9));
		});
	}
}
