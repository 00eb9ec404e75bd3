/*
 * Registers a suite of scripted board tests for enemy AI behaviours, built when the component's
 * Awake runs. Each NewTestCase call opens a case, and the builder, GetPiece, CurrentPiece,
 * EndTurn, AddPause and CustomFunc calls that follow, up to the next NewTestCase, add that case's
 * setup, player actions and checks. Most checks build a TestAI fixture around one tagged piece and
 * one behaviour object. They then call WakeUpPiece, PlanNextAction and CreatePlan in that order,
 * reading CurrentScore after planning and the planned events after CreatePlan. A score of -1 is
 * what the cases assert whenever a behaviour should not act.
 */
using System;
using System.Linq;
using Utils;
using UnityEngine;
using Boardgame;
using Boardgame.Data;
using Boardgame.BoardEntities;
using Boardgame.SerializableEvents;
using Boardgame.BoardEntities.Abilities;
using Boardgame.BoardEntities.AI;
using Boardgame.Testing;
using Board = Boardgame.Board;
using Boardgame.Testing.Impl;
using static Boardgame.Testing.BrainTest;

/// <summary>
/// Holds no state of its own. Every case is declared in Awake, and the piece configurers made there
/// are shared by every case that names them.
/// </summary>
public class TestAI_EnemyBehaviours : MonoBehaviour
{
	/// <summary>
	/// Builds all cases in one pass. The configurers are created once at the top and handed to many
	/// cases, so one configurer can back several enemies across different cases.
	/// </summary>
	public void Awake() {
		// Each configurer starts from ConfigurePieceConfigDTO and SetupEnemy or SetupPlayer. The
		// AddAbility, AddBehaviour and SetPowerIndex variants differ from standardEnemy by that
		// single call, so a behaviour's choice can be tied to that one key.
		PieceConfigDTOConfigurer standardEnemy = ConfigurePieceConfigDTO().SetupEnemy();
		PieceConfigDTOConfigurer enemyTornadoCharge = ConfigurePieceConfigDTO().SetupEnemy().AddAbility(DataKeys.AbilityKey.TornadoCharge);
		PieceConfigDTOConfigurer enemyMeleeAttack = ConfigurePieceConfigDTO().SetupEnemy().AddAbility(DataKeys.AbilityKey.EnemyMelee);
		PieceConfigDTOConfigurer enemyArrowAttack = ConfigurePieceConfigDTO().SetupEnemy().AddAbility(DataKeys.AbilityKey.EnemyArrow);
		PieceConfigDTOConfigurer playerWithoutAnyAbilities = ConfigurePieceConfigDTO().SetupPlayer();
		PieceConfigDTOConfigurer hostileTowardsEntangledEnemy = ConfigurePieceConfigDTO().SetupEnemy().AddBehaviour(DataKeys.Behaviour.HostileTowardsEntangled);
		ConfigurePieceConfigDTO().SetupEnemy();
		PieceConfigDTOConfigurer teleportEnemyConfig = ConfigurePieceConfigDTO().SetupEnemy().AddAbility(DataKeys.AbilityKey.TeleportEnemy);
		// Two enemies that differ only in power index, 2 and 10. The keyholder teleport cases
		// place them beside the teleporting mystic.
		PieceConfigDTOConfigurer priestPriority2 = ConfigurePieceConfigDTO().SetupEnemy().SetPowerIndex(2);
		PieceConfigDTOConfigurer priestPriority3 = ConfigurePieceConfigDTO().SetupEnemy().SetPowerIndex(10);
		
		// The enemy is at (22, 1) with Player1 right beside it at (21, 1). The assert below
		// therefore holds only if something other than distance, per the name a height difference,
		// rules the burst out.
		NewTestCase("ElvenSummonerBehaviour_TargetIsInRangeForTelekineticBurstWithButHeightDifferenceIsTooExtreme_TelekineticBurstIsNotUsed")
			.SetCharacterClass(DataKeys.CharacterClass.Sorcerer)
			.CreatePiece(standardEnemy, TestTag.Tag.Enemy1)
			.CreatePiece(DataKeys.BoardPieceId.HeroBard, TestTag.Tag.Player2)
			.SetRndAlwaysReturnValue(0)
			.DisableEnemyAI();
		
		GetPiece(TestTag.Tag.Enemy1).Init()
			.SetPosition(22, 1);
		GetPiece(TestTag.Tag.Player1)
			.Init().SetPosition(21, 1);
		// Turns are passed until Enemy1 is current. The next line confirms this before any
		// planning happens.
		EndTurnsUntil(TestTag.Tag.Enemy1);
		CurrentPiece().AssertIsPiece(TestTag.Tag.Enemy1);
		
		CustomFunc(context => {
			TestAI.BehaviourTestFixture fix = TestAI.SetupTestFixture(TestTag.Tag.Enemy1, new ElvenSummonerBehaviour());
			fix.WakeUpPiece();
			fix.PlanNextAction();
			fix.CreatePlan();

			// The check passes when there is no ability event, or when the ability event names
			// anything other than TelekineticBurst. Only a planned burst fails it.
			context.AssertFalse(fix.HasUseAbilityEvent() && fix.GetUseAbilityEvent().abilityKey == DataKeys.AbilityKey.TelekineticBurst);
		});
		
		
		// The enemy is at (3, 15), with Player2 adjacent at (2, 15) and Player1 two tiles along y
		// at (3, 17). Per the case name, a wall separates the enemy from Player1.
		NewTestCase("ElvenSummonerBehaviour_TwoTargetsAreInRangeForTelekineticBurstWithButWallIsInTheWayForOneOfThem_TelekineticBurstIsWillOnlyHitTheVisibleTarget")
			.SetCharacterClass(DataKeys.CharacterClass.Sorcerer)
			.CreatePiece(standardEnemy, TestTag.Tag.Enemy1)
			.CreatePiece(DataKeys.BoardPieceId.HeroBard, TestTag.Tag.Player2)
			.SetRndAlwaysReturnValue(0)
			.DisableEnemyAI();
		
		GetPiece(TestTag.Tag.Enemy1).Init()
			.SetPosition(3, 15);
		GetPiece(TestTag.Tag.Player1)
			.Init().SetPosition(3, 17);
		GetPiece(TestTag.Tag.Player2)
			.Init().SetPosition(2, 15);
		
		EndTurnsUntil(TestTag.Tag.Enemy1);
		CurrentPiece().AssertIsPiece(TestTag.Tag.Enemy1);
		
		CustomFunc(context => {
			TestAI.BehaviourTestFixture fix = TestAI.SetupTestFixture(TestTag.Tag.Enemy1, new ElvenSummonerBehaviour());
			fix.WakeUpPiece();
			fix.PlanNextAction();
			fix.CreatePlan();

			context.AssertTrue(fix.HasUseAbilityEvent());
			context.AssertEQ(fix.GetUseAbilityEvent().abilityKey, DataKeys.AbilityKey.TelekineticBurst);
			// The burst is aimed at the caster's own tile (3, 15), not at either player. Which
			// pieces it reaches therefore depends on the ability's area and on line of sight.
			context.AssertEQ(fix.GetUseAbilityEvent().targetTile, new IntPoint2D( 3, 15));
		});
		
		
		
		
		// The burst is then actually cast on SELF with no dice outcome. Player1, behind the wall,
		// must stay at (3, 17), while Player2 must have been pushed off (2, 15).
		CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.TelekineticBurst, SELF, Dice.Outcome.None);
		
		GetPiece(TestTag.Tag.Player1).AssertPosition(3, 17);
		GetPiece(TestTag.Tag.Player2).AssertNotAtPosition(2, 15);
		
		
		
		// This is the baseline for the next case: the same setup without AbilityBlocked, so
		// TeleportEnemy must be chosen here. Together the pair shows that the block is what stops
		// the ability.
		NewTestCase("TestAbilityBlockedStatusEffect_Unit_Without_Effect_Can_Use_Ability_Missing_UsableWhenAbilityBlocked_Attribute")
			.SetCharacterClass(DataKeys.CharacterClass.Sorcerer)
			.CreatePiece(teleportEnemyConfig, TestTag.Tag.Enemy1)
			.CreatePiece(standardEnemy, TestTag.Tag.Enemy2)
			.SetRndAlwaysReturnValue(0)
			.DisableEnemyAI();
		
		GetPiece(TestTag.Tag.Enemy1).Init()
			.SetPosition(11, 10);
			
		GetPiece(TestTag.Tag.Enemy2)
			.Init().SetPosition(9, 10);
		
		EndTurnsUntil(TestTag.Tag.Enemy1);
		CurrentPiece().AssertIsPiece(TestTag.Tag.Enemy1);
		AddPause(1.0f);
		
		CustomFunc(context => {
			Ability ability = AbilityFactory.GetAbility(DataKeys.AbilityKey.TeleportEnemy);
			// Precondition: TeleportEnemy lacks the usable-when-blocked flag. Without that, the
			// blocked case below would prove nothing.
			context.AssertFalse(ability.IsUsableWhenAbilityBlocked());
			
			TestAI.BehaviourTestFixture fix = TestAI.SetupTestFixture(TestTag.Tag.Enemy1, new ConfusedTeleportEnemyBehaviour());
			fix.WakeUpPiece();
			fix.PlanNextAction();
			fix.CreatePlan();
			
			context.AssertTrue(fix.HasUseAbilityEvent());
			context.AssertEQ(fix.GetUseAbilityEvent().abilityKey, DataKeys.AbilityKey.TeleportEnemy);
		});
		
		
		NewTestCase("TestAbilityBlockedStatusEffect_Unit_With_Effect_Cannot_Use_Ability_Missing_UsableWhenAbilityBlocked_Attribute")
			.SetCharacterClass(DataKeys.CharacterClass.Sorcerer)
			.CreatePiece(teleportEnemyConfig, TestTag.Tag.Enemy1)
			.CreatePiece(standardEnemy, TestTag.Tag.Enemy2)
			.SetRndAlwaysReturnValue(0)
			.DisableEnemyAI();
		
		GetPiece(TestTag.Tag.Enemy1).Init()
			.SetPosition(11, 10)
			.SetStatusEffect(DataKeys.EffectStateType.AbilityBlocked, -1);
		GetPiece(TestTag.Tag.Enemy2)
			.Init().SetPosition(9, 10);
		
		EndTurnsUntil(TestTag.Tag.Enemy1);
		CurrentPiece().AssertIsPiece(TestTag.Tag.Enemy1);
		AddPause(1.0f);
		
		CustomFunc(context => {
			Ability ability = AbilityFactory.GetAbility(DataKeys.AbilityKey.TeleportEnemy);
			context.AssertFalse(ability.IsUsableWhenAbilityBlocked());
			
			TestAI.BehaviourTestFixture fix = TestAI.SetupTestFixture(TestTag.Tag.Enemy1, new ConfusedTeleportEnemyBehaviour());
			fix.WakeUpPiece();
			fix.PlanNextAction();
			fix.CreatePlan();
			
			// With AbilityBlocked on the caster, no ability event may be planned at all.
			context.AssertFalse(fix.HasUseAbilityEvent());
		});
		
		
		// This is the counterpart case. EnemyMelee carries the usable-when-blocked flag, so a
		// blocked enemy at (11, 10) next to Player1 at (10, 10) must still plan its attack.
		NewTestCase("TestAbilityBlockedStatusEffect_Unit_With_Effect_Can_Use_Ability_With_UsableWhenAbilityBlocked_Attribute")
			.SetCharacterClass(DataKeys.CharacterClass.Sorcerer)
			.CreatePiece(enemyMeleeAttack, TestTag.Tag.Enemy1)
			.SetRndAlwaysReturnValue(0)
			.DisableEnemyAI();
		
		GetPiece(TestTag.Tag.Enemy1).Init()
			.SetPosition(11, 10)
			.SetStatusEffect(DataKeys.EffectStateType.AbilityBlocked, -1);
		GetPiece(TestTag.Tag.Player1)
			.Init().SetPosition(10, 10);
		
		EndTurnsUntil(TestTag.Tag.Enemy1);
		CurrentPiece().AssertIsPiece(TestTag.Tag.Enemy1);
		AddPause(1.0f);
		
		CustomFunc(context => {
			Ability ability = AbilityFactory.GetAbility(DataKeys.AbilityKey.EnemyMelee);
			context.AssertTrue(ability.IsUsableWhenAbilityBlocked());
			
			TestAI.BehaviourTestFixture fix = TestAI.SetupTestFixture(TestTag.Tag.Enemy1, new MeleeAttackBehaviour());
			fix.WakeUpPiece();
			fix.PlanNextAction();
			fix.CreatePlan();
			
			context.AssertTrue(fix.HasUseAbilityEvent());
		});
		
		
		
		
		// The standard enemy has no melee ability, so the behaviour must plan nothing at all. That
		// is why the whole events array must be empty, with no end-turn event either.
		NewTestCase("TestAttackRandomTileBehaviour_AbortsIfPieceDoesNotHaveMeleeAttackAbilityAttribute")
			.DisableEnemyAI()
			.CreatePiece(standardEnemy, TestTag.Tag.Enemy1);
		
		AddPause(2.0f);
		CustomFunc(context => {
			TestAI.BehaviourTestFixture fix = TestAI.SetupTestFixture(TestTag.Tag.Enemy1, new AttackRandomTileBehaviour());
			fix.WakeUpPiece();
			fix.PlanNextAction();
			fix.CreatePlan();
			
			context.AssertTrue(fix.events.Length == 0);
		});
		
		
		// The random value is pinned to 4 for tile choice. EnemyMelee cannot target an empty tile,
		// and the expected outcome with the enemy at (10, 9) is an empty plan.
		NewTestCase("TestAttackRandomTileBehaviour_AbortsIfAbilityCannotTargetEmptyTilesAndTargetIsEmpty")
			.SetRndAlwaysReturnValue(4)
			.DisableEnemyAI()
			.CreatePiece(enemyMeleeAttack, TestTag.Tag.Enemy1);
		
		GetPiece(TestTag.Tag.Enemy1).Init()
			.SetPosition(10, 9);
		
		AddPause(2.0f);
		CustomFunc(context => {
			TestAI.BehaviourTestFixture fix = TestAI.SetupTestFixture(TestTag.Tag.Enemy1, new AttackRandomTileBehaviour());
			fix.WakeUpPiece();
			fix.PlanNextAction();
			fix.CreatePlan();
			
			context.AssertEQ(fix.events.Length, 0);
		});
		
		
		
		NewTestCase("TestAttackRandomTileBehaviour_TargetsRandomTileAtAbilityMaxRange")
			.SetRndAlwaysReturnValue(4)
			.DisableEnemyAI()
			.CreatePiece(enemyTornadoCharge, TestTag.Tag.Enemy1);
		
		GetPiece(TestTag.Tag.Enemy1).Init()
			.SetPosition(10, 9);
		
		AddPause(2.0f);
		CustomFunc(context => {
			Ability ability = AbilityFactory.GetAbility(DataKeys.AbilityKey.TornadoCharge);
			// The expected tile lies maxRange tiles along x from the enemy's (10, 9). With a
			// maxRange of 3, for example, it would be (13, 9).
			var expectedTargetTile = new IntPoint2D(10 + ability.maxRange, 9);
			
			TestAI.BehaviourTestFixture fix = TestAI.SetupTestFixture(TestTag.Tag.Enemy1, new AttackRandomTileBehaviour());
			fix.WakeUpPiece();
			fix.PlanNextAction();
			fix.CreatePlan();
			
			context.AssertTrue(fix.HasUseAbilityEvent());
			context.AssertEQ(fix.GetUseAbilityEvent().targetTile, expectedTargetTile);
		});
		
		
		NewTestCase("TestAttackRandomTileBehaviour_TargetsTileNextToWallIfWallIsHit")
			.SetRndAlwaysReturnValue(4)
			.DisableEnemyAI()
			.CreatePiece(enemyTornadoCharge, TestTag.Tag.Enemy1);
		
		GetPiece(TestTag.Tag.Enemy1).Init()
			.SetPosition(10, 7);
		
		AddPause(2.0f);
		CustomFunc(context => {
			Ability ability = AbilityFactory.GetAbility(DataKeys.AbilityKey.TornadoCharge);
			context.AssertTrue(ability.maxRange > 1);
			// From (10, 7) the charge is expected to stop at (12, 7), two tiles along x. The
			// maxRange check above makes sure a two-tile target is reachable at all.
			var expectedTargetTile = new IntPoint2D(12, 7);
			
			TestAI.BehaviourTestFixture fix = TestAI.SetupTestFixture(TestTag.Tag.Enemy1, new AttackRandomTileBehaviour());
			fix.WakeUpPiece();
			fix.PlanNextAction();
			fix.CreatePlan();
			
			context.AssertTrue(fix.HasUseAbilityEvent());
			context.AssertEQ(fix.GetUseAbilityEvent().targetTile, expectedTargetTile);
		});
		
		
		
		NewTestCase("TestFleeToFOWBehaviour_Attack_And_StatusEffect")
		.SetRndAlwaysReturnValue(0).DisableEnemyAI()
		.CreatePiece(standardEnemy, TestTag.Tag.Enemy1);
		
		CustomFunc(context => {
			var fix = TestAI.SetupTestFixture(TestTag.Tag.Enemy1, new FleeToFOWBehaviour());
			fix.PlanNextAction();
			// The first plan runs before any attacks or effects, so the flee score must be -1.
			context.AssertEQ(fix.CurrentScore, -1, "No StatusEffect yet");

			// Two attacks are recorded in the piece's AI memory and StolenGold is enabled. Both
			// must be in place before the second PlanNextAction, which re-scores the behaviour to
			// 18.
			fix.piece.pieceAI.memory.IncrementTimesAttacked();
			fix.piece.pieceAI.memory.IncrementTimesAttacked();
			fix.piece.EnableEffectState(DataKeys.EffectStateType.StolenGold, -1);

			fix.PlanNextAction();
			context.AssertEQ(fix.CurrentScore, 18, "Has effect and Fleeing to FOW.");
		});

		NewTestCase("TestFleeToFOWBehaviour_Low_Health")
		.SetRndAlwaysReturnValue(0).DisableEnemyAI()
		.CreatePiece(standardEnemy, TestTag.Tag.Enemy1);
		
		CustomFunc(context => {
			var fix = TestAI.SetupTestFixture(TestTag.Tag.Enemy1, new FleeToFOWBehaviour());
			fix.PlanNextAction();
			context.AssertEQ(fix.CurrentScore, -1, "Health is good");

			// Base health 5 and current health 1 leave the piece at 20% of its base. That alone
			// must raise the flee score from -1 to 18.
			fix.piece.SetStatBaseValue(Stats.Type.Health, 5);
			fix.piece.SetStatAbsoluteValue(Stats.Type.Health, 1);

			fix.PlanNextAction();
			context.AssertEQ(fix.CurrentScore, 18, "Low Health - Running away");
		});

		// Uses a Bandit created by id instead of a configurer. The same 5 and 1 health values must
		// give HealFromFOW a score of 15.
		NewTestCase("TestHealFromFOWBehaviour_Low_Health")
		.SetRndAlwaysReturnValue(0).DisableEnemyAI()
		.CreatePiece(DataKeys.BoardPieceId.Bandit, TestTag.Tag.Enemy8);
		AddPause(1.0f);

		CustomFunc(context => {
			var fix = TestAI.SetupTestFixture(TestTag.Tag.Enemy8, new HealFromFOWBehaviour());
			fix.PlanNextAction();
			context.AssertEQ(fix.CurrentScore, -1, "Health is good");

			fix.piece.SetStatBaseValue(Stats.Type.Health, 5);
			fix.piece.SetStatAbsoluteValue(Stats.Type.Health, 1);
			fix.PlanNextAction();
			context.AssertEQ(fix.CurrentScore, 15, "Healing from FOW");
		});
		AddPause(1.0f);
		
		

		// Checks the data the Petrify cases rely on: Petrify requires the player to be in sight at
		// turn start, and Petrified is configured to last 2 turns.
		NewTestCase("TestValidatePetrifyForTests");
		CustomFunc(context => {
			Ability ability = AbilityFactory.GetAbility(DataKeys.AbilityKey.Petrify);
			context.AssertTrue(ability.onlyIfCanSeePlayerAtStartOfTurn);
			Types.StatusEffectData statusEffectData = StatusEffectsConfig.GetConfigFor(DataKeys.EffectStateType.Petrified);
			context.AssertEQ(statusEffectData.durationTurns, 2);
		});

		NewTestCase("TestPetrifyWhenPlayerVisibleAtStartOfTurn")
			.SetRndAlwaysReturnValue(0)
			.SetCharacterClass(DataKeys.CharacterClass.Guardian)
			.CreatePiece(DataKeys.BoardPieceId.Gorgon, TestTag.Tag.Enemy6)
			.CreatePiece(DataKeys.BoardPieceId.HeroGuardian, TestTag.Tag.Player2);
		
		AddPause(1.0f);
		
		// The player steps north, then the player's turn and the gorgon's turn end. After the
		// gorgon's turn, Player1 must be Petrified.
		CurrentPiece().Action1().MoveRel(N);
		CurrentPiece().EndTurn();	//player
		CurrentPiece().EndTurn(); //gorgon
		AddPause(1.0f);
		
		GetPiece(TestTag.Tag.Player1).AssertHasEffectState(DataKeys.EffectStateType.Petrified, -1);

		NewTestCase("TestPetrifyWhenPlayer_NOT_VisibleAtStartOfTurn")
			.SetRndAlwaysReturnValue(0)
			.SetCharacterClass(DataKeys.CharacterClass.Guardian)
			.CreatePiece(DataKeys.BoardPieceId.Gorgon, TestTag.Tag.Enemy6)
			.CreatePiece(DataKeys.BoardPieceId.HeroGuardian, TestTag.Tag.Player2);
		
		// Player1 is placed at (16, 15) before any turn, out of the gorgon's sight per the case
		// name, so no Petrified effect is expected.
		GetPiece(TestTag.Tag.Player1).Init().SetPosition(16, 15);
		CurrentPiece().EndTurn();
		CurrentPiece().EndTurn(); // gorgon
		
		AddPause(1.0f);
		
		GetPiece(TestTag.Tag.Player1).AssertDontHaveEffectState(DataKeys.EffectStateType.Petrified);

		// A Confused gorgon with no other setup. The ElvenMarauder Enemy7 on its own side must end
		// up Petrified.
		NewTestCase("TestPetrifyWhenConfused")
			.SetRndAlwaysReturnValue(0)
			.CreatePiece(DataKeys.BoardPieceId.Gorgon, TestTag.Tag.Enemy6)
			.CreatePiece(DataKeys.BoardPieceId.ElvenMarauder, TestTag.Tag.Enemy7);
		
		
		GetPiece(TestTag.Tag.Enemy6).Init().SetStatusEffect(DataKeys.EffectStateType.Confused, -1);
		CurrentPiece().EndTurn(); // gorgon
		
		AddPause(1.0f);
		
		GetPiece(TestTag.Tag.Enemy7).AssertHasEffectState(DataKeys.EffectStateType.Petrified, -1);

		
		
		
		// Same as above, but Enemy7 stands at (16, 15), the tile used for the out-of-sight player
		// earlier. The assert still expects Petrified.
		NewTestCase("TestPetrifyWhenConfused_TargetOutOfSight")
			.SetRndAlwaysReturnValue(0)
			.CreatePiece(DataKeys.BoardPieceId.Gorgon, TestTag.Tag.Enemy6)
			.CreatePiece(DataKeys.BoardPieceId.ElvenMarauder, TestTag.Tag.Enemy7);
		
		
		GetPiece(TestTag.Tag.Enemy6).Init().SetStatusEffect(DataKeys.EffectStateType.Confused, -1);
		GetPiece(TestTag.Tag.Enemy7).Init().SetPosition(16, 15);
		
		CurrentPiece().EndTurn(); // gorgon
		
		AddPause(1.0f);
		
		GetPiece(TestTag.Tag.Enemy7).AssertHasEffectState(DataKeys.EffectStateType.Petrified, -1);
		
		
		
		// Enemy AI stays on here, so ending the player's turn lets the ElvenMystic act. Enemy6
		// holds a Key and must still be at (10, 15) afterwards, meaning it was not teleported.
		NewTestCase("TestDontTeleportKeyholderEnemy-MultipleEnemies")
			.SetRndAlwaysReturnValue(0)
			.CreatePiece(DataKeys.BoardPieceId.ElvenMystic, TestTag.Tag.Enemy5) // no config!
			.CreatePiece(priestPriority2, TestTag.Tag.Enemy1)
			.CreatePiece(priestPriority3, TestTag.Tag.Enemy6);
		
		
		GetPiece(TestTag.Tag.Enemy6).Init().SetStatusEffect(DataKeys.EffectStateType.Key, -1);
		
		AddPause(1.0f);
		CurrentPiece().EndTurn();
		GetPiece(TestTag.Tag.Enemy6).AssertPosition(10, 15);

		// Single-enemy variant: besides the mystic, Enemy6 is the only enemy, so there is no other
		// enemy to pick instead.
		NewTestCase("TestDontTeleportKeyholderEnemy-SingleEnemy")
			.SetRndAlwaysReturnValue(0)
			.CreatePiece(DataKeys.BoardPieceId.ElvenMystic, TestTag.Tag.Enemy5) // no config!
			.CreatePiece(priestPriority3, TestTag.Tag.Enemy6);
		
		
		GetPiece(TestTag.Tag.Enemy6).Init().SetStatusEffect(DataKeys.EffectStateType.Key, -1);
		
		AddPause(1.0f);
		CurrentPiece().EndTurn();
		GetPiece(TestTag.Tag.Enemy6).AssertPosition(10, 15);

		
		// The same pair of checks, with the KeyEndChest effect in place of Key.
		NewTestCase("TestDontTeleportKeyEndChestHolder-MultipleEnemies")
			.SetRndAlwaysReturnValue(0)
			.CreatePiece(DataKeys.BoardPieceId.ElvenMystic, TestTag.Tag.Enemy5) // no config!
			.CreatePiece(priestPriority2, TestTag.Tag.Enemy1)
			.CreatePiece(priestPriority3, TestTag.Tag.Enemy6);
		
		
		GetPiece(TestTag.Tag.Enemy6).Init().SetStatusEffect(DataKeys.EffectStateType.KeyEndChest, -1);
		
		AddPause(1.0f);
		CurrentPiece().EndTurn();
		GetPiece(TestTag.Tag.Enemy6).AssertPosition(10, 15);

		
		NewTestCase("TestDontTeleportKeyEndChestHolder-SingleEnemy")
			.SetRndAlwaysReturnValue(0)
			.CreatePiece(DataKeys.BoardPieceId.ElvenMystic, TestTag.Tag.Enemy5) // no config!
			.CreatePiece(priestPriority3, TestTag.Tag.Enemy6);
		
		
		GetPiece(TestTag.Tag.Enemy6).Init().SetStatusEffect(DataKeys.EffectStateType.KeyEndChest, -1);
		
		AddPause(1.0f);
		CurrentPiece().EndTurn();
		GetPiece(TestTag.Tag.Enemy6).AssertPosition(10, 15);
		
		

		// Here the protected piece is a RatNest with no status effect set. It too must still be at
		// (10, 15) after the mystic's turn.
		NewTestCase("TestDontTeleportRatsNest-MultipleEnemies")
			.SetRndAlwaysReturnValue(0)
			.CreatePiece(DataKeys.BoardPieceId.ElvenMystic, TestTag.Tag.Enemy5) // no config!
			.CreatePiece(DataKeys.BoardPieceId.Rat, TestTag.Tag.Enemy1)
			.CreatePiece(DataKeys.BoardPieceId.RatNest, TestTag.Tag.Enemy6);
		
		AddPause(1.0f);
		CurrentPiece().EndTurn();
		GetPiece(TestTag.Tag.Enemy6).AssertPosition(10, 15);

		NewTestCase("TestDontTeleportRatsNest-SingleEnemy")
			.SetRndAlwaysReturnValue(0)
			.CreatePiece(DataKeys.BoardPieceId.ElvenMystic, TestTag.Tag.Enemy5) // no config!
			.CreatePiece(DataKeys.BoardPieceId.RatNest, TestTag.Tag.Enemy6);
		
		AddPause(1.0f);
		CurrentPiece().EndTurn();
		GetPiece(TestTag.Tag.Enemy6).AssertPosition(10, 15);

		
		
		// Two-stage check on one fixture. The first plan must score above -1 and emit an
		// AbilityBuildUp event.
		NewTestCase("TestGoblinBruteChargeBuildup")
			.SetRndAlwaysReturnValue(0)
			.DisableEnemyAI()
			.CreatePiece(DataKeys.BoardPieceId.GoblinMadUn, TestTag.Tag.Enemy1);
		
		CustomFunc(context => {
			var fix = TestAI.SetupTestFixture(TestTag.Tag.Enemy1, new AbilityBuildUp());
			fix.WakeUpPiece();
			fix.PlanNextAction();
			fix.CreatePlan();
			
			context.AssertTrue(fix.CurrentScore > -1, "score > -1");
			context.AssertTrue(fix.GetHasEventType(SerializableEvent.Type.AbilityBuildUp));
			
			
			// The build-up effect is set directly on the piece between the two plans. The second
			// PlanNextAction and CreatePlan must then use GoblinBruteCharge.
			BrainTest.GetPieceFromTag(TestTag.Tag.Enemy1).EnableEffectState(DataKeys.EffectStateType.AbilityBuildUp, -1);
			
			fix.PlanNextAction();
			fix.CreatePlan();
			
			context.AssertEQ(fix.GetUseAbilityEvent().abilityKey, DataKeys.AbilityKey.GoblinBruteCharge);
		});
		
		NewTestCase("TestGoblinBruteChargeBuildup_ChargeToLastKnownPos")
			.SetRndAlwaysReturnValue(0)
			.DisableEnemyAI()
			.CreatePiece(DataKeys.BoardPieceId.GoblinMadUn, TestTag.Tag.Enemy1);
		
		// One behaviour instance is shared by both CustomFunc steps of this case, so whatever it
		// keeps from the first plan is still there for the second. The second fixture does not
		// call WakeUpPiece again.
		var bruteBehaviour = new AbilityBuildUp();
		
		CustomFunc(context => {
			var fix = TestAI.SetupTestFixture(TestTag.Tag.Enemy1, bruteBehaviour);
			fix.WakeUpPiece();
			fix.PlanNextAction();
			fix.CreatePlan();
		});
		
		// Between the steps, the player moves three tiles east and the goblin gets AbilityBuildUp.
		// The charge is still expected at (10, 10), not the player's new tile, matching the case
		// name's last known position.
		CurrentPiece().Action1().MoveRel(E * 3);
		GetPiece(TestTag.Tag.Enemy1).Init().SetStatusEffect(DataKeys.EffectStateType.AbilityBuildUp, -1);
		
		CustomFunc(context => {
			var fix = TestAI.SetupTestFixture(TestTag.Tag.Enemy1, bruteBehaviour);
			fix.PlanNextAction();
			fix.CreatePlan();
			
			context.AssertTrue(fix.CurrentScore > -1, "score > -1");
			context.AssertEQ(fix.GetUseAbilityEvent().targetTile, new IntPoint2D(10, 10));
		});

		NewTestCase("TestGoblinBruteCharge_DontChargeThroughMagicWall")
			.SetRndAlwaysReturnValue(0)
			.DisableEnemyAI()
			.CreatePiece(DataKeys.BoardPieceId.GoblinMadUn, TestTag.Tag.Enemy1);
		
		// As in the previous case, one behaviour instance carries over from the first planning
		// step to the second.
		var wallBruteBehaviour = new AbilityBuildUp();
		
		CustomFunc(context => {
			var fix = TestAI.SetupTestFixture(TestTag.Tag.Enemy1, wallBruteBehaviour);
			fix.WakeUpPiece();
			fix.PlanNextAction();
			fix.CreatePlan();
		});
		
		// The player raises a MagicBarrier two tiles north, then steps two tiles south. With the
		// build-up effect set, the charge must be refused with a score of -1, since per the name
		// the barrier blocks it.
		CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.MagicBarrier, N*2);
		CurrentPiece().Action2().MoveRel(S*2);
		GetPiece(TestTag.Tag.Enemy1).Init().SetStatusEffect(DataKeys.EffectStateType.AbilityBuildUp, -1);
		
		CustomFunc(context => {
			var fix = TestAI.SetupTestFixture(TestTag.Tag.Enemy1, wallBruteBehaviour);
			fix.PlanNextAction();
			fix.CreatePlan();
			context.AssertEQ(fix.CurrentScore, -1, "score == -1");
		});

		// An ElvenMystic with a SpiderEgg and a Cavetroll on its side. Unconfused, TeleportEnemy
		// must target the player at (10, 10) rather than either ally.
		NewTestCase("TestTeleportEnemy")
		.SetRndAlwaysReturnValue(0)
		.DisableEnemyAI()
		.CreatePiece(DataKeys.BoardPieceId.ElvenMystic, TestTag.Tag.Enemy5)
		.CreatePiece(DataKeys.BoardPieceId.SpiderEgg, TestTag.Tag.Enemy1)
		.CreatePiece(DataKeys.BoardPieceId.Cavetroll, TestTag.Tag.Enemy6);
		
		CustomFunc(context => {
			var fix = TestAI.SetupTestFixture(TestTag.Tag.Enemy5, new ConfusedTeleportEnemyBehaviour());
			fix.WakeUpPiece();
			fix.PlanNextAction();
			fix.CreatePlan();
			
			context.AssertTrue(fix.events.Length > 0, "events > 0");
			context.AssertEQ(fix.GetUseAbilityEvent().abilityKey, DataKeys.AbilityKey.TeleportEnemy);
			context.AssertEQ(fix.GetUseAbilityEvent().targetTile, new IntPoint2D(10, 10), "Should target player!");
		});

		NewTestCase("TestTeleportEnemyConfused_useBanish")
			.SetRndAlwaysReturnValue(0)
			.DisableEnemyAI()
			.CreatePiece(DataKeys.BoardPieceId.ElvenMystic, TestTag.Tag.Enemy5)
			.CreatePiece(DataKeys.BoardPieceId.SpiderEgg, TestTag.Tag.Enemy1)
			.CreatePiece(DataKeys.BoardPieceId.Cavetroll, TestTag.Tag.Enemy7);
		// The same cast, but the mystic is Confused. It must switch to Banish and aim at the
		// Cavetroll's tile (11, 11).
		GetPiece(TestTag.Tag.Enemy5).Init().SetStatusEffect(DataKeys.EffectStateType.Confused, -1);
		
		AddPause(3f);
		
		CustomFunc(context => {
			var fix = TestAI.SetupTestFixture(TestTag.Tag.Enemy5, new ConfusedTeleportEnemyBehaviour());
			fix.WakeUpPiece();
			fix.PlanNextAction();
			fix.CreatePlan();
			
			context.AssertTrue(fix.events.Length > 0, "events > 0");
			context.AssertEQ(fix.GetUseAbilityEvent().abilityKey, DataKeys.AbilityKey.Banish, "");
			context.AssertEQ(fix.GetUseAbilityEvent().targetTile, new IntPoint2D(11, 11), "Should target cave troll!");
		});

		NewTestCase("TestBanishPlayerConfused_banishesEnemy")
		.SetRndAlwaysReturnValue(0)
		.DisableEnemyAI()
		.CreatePiece(DataKeys.BoardPieceId.TheUnspoken, TestTag.Tag.Enemy1)
		.CreatePiece(standardEnemy, TestTag.Tag.Enemy5);
		
		// TheUnspoken first plans a build-up. With AbilityBuildUp and Confused both enabled, the
		// next plan's ability must land on (7, 12), aimed at an enemy per the case name.
		CustomFunc(context => {
			var fix = TestAI.SetupTestFixture(TestTag.Tag.Enemy1, new AbilityBuildUp());
			fix.WakeUpPiece();
			fix.PlanNextAction();
			fix.CreatePlan();
			
			context.AssertTrue(fix.GetHasEventType(SerializableEvent.Type.AbilityBuildUp));
			fix.piece.EnableEffectState(DataKeys.EffectStateType.AbilityBuildUp, -1);
			fix.piece.EnableEffectState(DataKeys.EffectStateType.Confused, -1);
			
			
			fix.PlanNextAction();
			fix.CreatePlan();
			
			var useAbilityEvent = fix.GetUseAbilityEvent();
			context.AssertNotNull(useAbilityEvent);
			context.AssertEQ(useAbilityEvent.targetTile, new IntPoint2D(7, 12));
		});

		NewTestCase("TestInvulnerabilityOnEnemyConfused_targetsPlayer")
		.SetRndAlwaysReturnValue(0)
		.DisableEnemyAI()
		.CreatePiece(DataKeys.BoardPieceId.TheUnheard, TestTag.Tag.Enemy1)
		.CreatePiece(standardEnemy, TestTag.Tag.Enemy5);

		// A confused TheUnheard using CastOnTeamBehaviour must aim at the player's tile (10, 10)
		// instead of at its ally Enemy5.
		GetPiece(TestTag.Tag.Enemy1).Init().SetStatusEffect(DataKeys.EffectStateType.Confused, -1);
		
		CustomFunc(context => {
			var fix = TestAI.SetupTestFixture(TestTag.Tag.Enemy1, new CastOnTeamBehaviour());
			fix.WakeUpPiece();
			fix.PlanNextAction();
			fix.CreatePlan();

			var useAbilityEvent = fix.GetUseAbilityEvent();
			context.AssertNotNull(useAbilityEvent);
			context.AssertEQ(useAbilityEvent.targetTile, new IntPoint2D(10, 10));
		});

		
		NewTestCase("TestMeleeAttackBehaviour")
			.SetRndAlwaysReturnValue(0)
			.DisableEnemyAI()
			.CreatePiece(enemyMeleeAttack, TestTag.Tag.Enemy1);
		
		CustomFunc(context => {
			var fix = TestAI.SetupTestFixture(TestTag.Tag.Enemy1, new MeleeAttackBehaviour());

			// Guards the fixed start tile (10, 13) that every coordinate below depends on.
			context.AssertEQ(fix.PiecePos, new TileRect(new IntPoint2D(10, 13)), "enemy1 position");
			
			fix.PlanNextAction();
			// With the player at (10, 10), the melee behaviour scores 3. It must plan to strike
			// (10, 10) from the adjacent tile (10, 11) and then end the turn.
			context.ExpectEQ(fix.CurrentScore, 3, "behaviour score");
			
			fix.CreatePlan();
			
			context.AssertTrue(fix.GetHasEventType(SerializableEvent.Type.Ability), "has event with type useAbility");
			SerializableEventUseAbility useAbility = fix.GetUseAbilityEvent();
			context.AssertNE(useAbility, null, "useAbility event");
			context.ExpectEQ(useAbility.pieceId, fix.PiecePhotonId, "useAbility.pielceId");
			context.ExpectEQ(useAbility.abilityKey, DataKeys.AbilityKey.EnemyMelee, "useAbility.abilityKey");
			context.ExpectEQ(useAbility.coordToInteractFrom, new IntPoint2D(10, 11), "useAbility.coordToInteractFrom");
			context.ExpectEQ(useAbility.targetTile, new IntPoint2D(10, 10), "useAbility.targetTile");
			context.ExpectEQ(useAbility.type, SerializableEvent.Type.Ability, "");
		
			context.AssertTrue(fix.GetHasEventType(SerializableEvent.Type.EndTurn), "Has EndTurn");
		});
		
		
		NewTestCase("TestMeleeAttackBehaviourOutOfRange")
			.SetRndAlwaysReturnValue(0)
			.DisableEnemyAI()
			.CreatePiece(enemyMeleeAttack, TestTag.Tag.Enemy1);
		
		// At case start the current piece is the player. Moving it to (10, 7) puts it out of the
		// enemy's reach, so the score must stay -1.
		CurrentPiece().Init().SetPosition(10, 7);
		
		CustomFunc(context => {
			var fix = TestAI.SetupTestFixture(TestTag.Tag.Enemy1, new MeleeAttackBehaviour());
			context.AssertEQ(fix.PiecePos, new TileRect(new IntPoint2D(10, 13)), "initial pos");
			fix.PlanNextAction();
			context.ExpectEQ(fix.CurrentScore, -1, "behaviour.currentScore");
		});
		
		
		
		NewTestCase("TestPatrolBehaviourPlayerVisible")
		.SetRndAlwaysReturnValue(0).DisableEnemyAI()
		.CreatePiece(standardEnemy, TestTag.Tag.Enemy1);
		
		CustomFunc(context => {
			var fix = TestAI.SetupTestFixture(TestTag.Tag.Enemy1, new PatrolBehaviour());
			context.AssertEQ(fix.PiecePos, new TileRect(new IntPoint2D(10, 13)), "");
			fix.WakeUpPiece();
			fix.PlanNextAction();
			// With the player visible, the patrol scores 1 and plans exactly two events: a move to
			// (10, 11), then an end-action event.
			context.ExpectEQ(fix.CurrentScore, 1, "");
			fix.CreatePlan();
			
			context.AssertEQ(fix.NumSerializableEvents, 2, "");
			
			context.AssertTrue(fix.EventIsEndActionEvent(1));
			context.AssertEQ(fix.GetEventType(0), typeof(SerializableEventMove), "");
			var serializableEventMove = fix.GetEvent(0) as SerializableEventMove;
			context.AssertNE(serializableEventMove, null, "");
			context.ExpectEQ(serializableEventMove.pieceId, fix.PiecePhotonId, "");
			context.ExpectEQ(serializableEventMove.targetTile, new IntPoint2D(10, 11), "");
			context.ExpectEQ(serializableEventMove.type, SerializableEvent.Type.Move, "");
		});
		
		
		NewTestCase("TestPatrolBehaviourNoPlayerVisible")
		.SetRndAlwaysReturnValue(0).DisableEnemyAI()
		.CreatePiece(standardEnemy, TestTag.Tag.Enemy3);
		
		CustomFunc(context => {
			// Rnd's factory is replaced for this step with a StubbedRandom built from 3.0f. The
			// entry/exit heat maps are rebuilt from two single-tile rects, and the patrol target
			// must then be (3, 3).
			Rnd.SetFactory((int seed) => { return new StubbedRandom(3.0f); });
			var behaviour = new PatrolBehaviour();

			var fix = TestAI.SetupTestFixture(TestTag.Tag.Enemy3, behaviour);
			fix.piece.pieceAI.memory.WakeUp();
			BrainTest.gameContext.boardModel.levelHeatMaps.UpdateEntryExitHeatmaps(
					BrainTest.gameContext.boardModel.tileSet, 
					new TileRect(5, 1, 1), 
					new TileRect(21, 20, 1)
				);
			
			fix.PlanNextAction();
			context.ExpectEQ(fix.CurrentScore, 1, "behaviour.currentScore");
			
			context.ExpectEQ(fix.Memory.PatrolTargetTile, new IntPoint2D(3, 3));
			
			fix.CreatePlan();
			
			context.AssertEQ(fix.GetEventType(0), typeof(SerializableEventMove), "serializableEvents[0].GetType()");
			var serializableEventMove = fix.GetEvent(0) as SerializableEventMove;
			context.AssertNE(serializableEventMove, null, "serializableEventMove");
			context.ExpectEQ(serializableEventMove.pieceId, fix.PiecePhotonId, "photonViewId");
			context.ExpectEQ(serializableEventMove.type, SerializableEvent.Type.Move, "type==Move");
		});
		

		NewTestCase("TestPatrolAsleepAwake")
		.SetRndAlwaysReturnValue(3).DisableEnemyAI()
		.CreatePiece(standardEnemy, TestTag.Tag.Enemy2);
		
		CustomFunc(context => {
			// The random value is pinned to 3, and the heat maps are rebuilt before the fixture as
			// in the previous case. Asleep, the patrol must score -1; after WakeUp on the same
			// memory object, it must score 1.
			BrainTest.gameContext.boardModel.levelHeatMaps.UpdateEntryExitHeatmaps(
					BrainTest.gameContext.boardModel.tileSet, 
					new TileRect(5, 1, 1), 
					new TileRect(21, 20, 1)
				);
			var fix = TestAI.SetupTestFixture(TestTag.Tag.Enemy2, new PatrolBehaviour());
			PieceMemory memory = fix.piece.pieceAI.memory;
			
			context.AssertNotNull(memory, "memory");
			context.AssertFalse(memory.isAwake, "memory.isAwake");
			
			fix.PlanNextAction();
			context.AssertEQ(fix.CurrentScore, -1, "sleeping enemy don't patrol");
			memory.WakeUp();
			fix.PlanNextAction();
			context.AssertEQ(fix.CurrentScore, 1, "awake enemy DO patrol");
		});

		NewTestCase("TestEnemyWakesUpImmediatelyWhenDiscovered")
		.DisableEnemyAI()
		.CreatePiece(standardEnemy, TestTag.Tag.Enemy2);

		// No random pin in this case. Player1 starts at (21, 11) with the enemy asleep, then moves
		// two tiles north. After a one-second pause the enemy's memory must report awake.
		GetPiece(TestTag.Tag.Player1).Init().SetPosition(21, 11);
		
		CustomFunc(context => {
			context.AssertFalse(BrainTest.GetPieceFromTag(TestTag.Tag.Enemy2).pieceAI.memory.isAwake, "memory.isAwake");
		});
		
		CurrentPiece().Action1().MoveRel(N*2);
		
		AddPause(1.0f);
		
		CustomFunc(context => {
			context.AssertTrue(BrainTest.GetPieceFromTag(TestTag.Tag.Enemy2).pieceAI.memory.isAwake, "memory.isAwake");
		});
		
		
		
		NewTestCase("TestPanicBehaviour")
		.SetRndAlwaysReturnValue(0).DisableEnemyAI()
		.CreatePiece(standardEnemy, TestTag.Tag.Enemy1);
		
		CustomFunc(context => {
			var fix = TestAI.SetupTestFixture(TestTag.Tag.Enemy1, new FleeBehaviour());
			fix.PlanNextAction();
			// FleeBehaviour scores -1 until Panic is enabled, then 16, and it must plan exactly a
			// move followed by an end-action event.
			context.AssertEQ(fix.CurrentScore, -1, "panic score when not paniced");
			
			fix.piece.EnableEffectState(DataKeys.EffectStateType.Panic, -1);
			fix.PlanNextAction();
			context.AssertEQ(fix.CurrentScore, 16, "panic score when paniced");
			
			fix.CreatePlan();
			
			context.AssertEQ(fix.NumSerializableEvents, 2, "numEvents");
			context.AssertTrue(fix.EventIsEndActionEvent(1));
			context.AssertEQ(fix.GetEventType(0), typeof(SerializableEventMove), "");
			
			SerializableEventMove event1 = fix.GetEvent(0) as SerializableEventMove;
			
			IntPoint2D avatarPos = BrainTest.GetPieceTileCoordinates(TestTag.Tag.Player1);
			
			// gridPos.min is read as the start tile, relying on CreatePlan leaving the piece where
			// it is. The move target must be farther from Player1 than that start: for example, a
			// start 3 tiles away and a target 5 tiles away passes.
			float dist1 = IntPoint2D.Distance(avatarPos, fix.piece.gridPos.min);
			float dist2 = IntPoint2D.Distance(avatarPos, event1.targetTile);
			
			context.AssertTrue(dist2 > dist1, $"endDist ({dist2}) > startDist ({dist1})");
		});
		
		
		
		NewTestCase("TestPatrolBehavioursWithMonsterBait")
		.DisableEnemyAI()
		.SetRndAlwaysReturnValue(0)
		.CreatePiece(standardEnemy, TestTag.Tag.Enemy1);
		
		// The player's Lure, cast three tiles west, places monster bait. Patrol still scores 1 but
		// must move to (8, 11); the melee and ranged cases below aim at (7, 10).
		CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Lure, W*3);
		
		CustomFunc(context => {
			var fix = TestAI.SetupTestFixture(TestTag.Tag.Enemy1, new PatrolBehaviour());
			
			context.AssertTrue(fix.boardQuery.monsterBaitExists, "monsterBaitExists");
			
			fix.PlanNextAction();
			context.AssertEQ(fix.CurrentScore, 1, "");
			
			fix.CreatePlan();
			
			var event1 = fix.events[0] as SerializableEventMove;
			context.AssertEQ(event1.targetTile, new IntPoint2D(8, 11), "patrol targetTile");
		});


		NewTestCase("TestMeleeAttackBehavioursWithMonsterBait")
		.DisableEnemyAI()
		.SetRndAlwaysReturnValue(0)
		.CreatePiece(DataKeys.BoardPieceId.GoblinFighter, TestTag.Tag.Enemy1);
		
		// With bait present, a GoblinFighter's melee attack scores 3. It must target (7, 10) from
		// (8, 11), the same tile the patrol case moves to.
		CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Lure, W*3);
		
		CustomFunc(context => {
			var fix = TestAI.SetupTestFixture(TestTag.Tag.Enemy1, new MeleeAttackBehaviour());
			
			context.AssertTrue(fix.boardQuery.monsterBaitExists, "monsterBaitExists");
			
			fix.PlanNextAction();
			context.AssertEQ(fix.CurrentScore, 3, "behaviour.currentScore");
			
			fix.CreatePlan();
			
			var event1 = fix.GetUseAbilityEvent();
			context.AssertEQ(event1.coordToInteractFrom, new IntPoint2D(8, 11), "melee coordToInteractFrom");
			context.AssertEQ(event1.targetTile, new IntPoint2D(7, 10), "melee targetTile");
		});
		
		
		

		NewTestCase("TestRangedAttack_MoveToVisibleTileAndFire")
		.DisableEnemyAI()
		.SetRndAlwaysReturnValue(0)
		.CreatePiece(enemyArrowAttack, TestTag.Tag.Enemy4)
		.CreatePiece(playerWithoutAnyAbilities, TestTag.Tag.Player4);
		
		// Player4 comes from the configurer with no abilities. The first planned event must be a
		// move to (10, 3), per the name a tile from which a target is visible.
		AddPause(1);
		CustomFunc(context => {
			var fix = TestAI.SetupTestFixture(TestTag.Tag.Enemy4, new RangedAttackBehaviour());
			// Slot 0 of the piece config's Abilities is set to EnemyArrow before planning. Every
			// case built on enemyArrowAttack does the same.
			fix.piece.GetPieceConfig().Abilities[0] = DataKeys.AbilityKey.EnemyArrow;
			fix.PlanNextAction();
			fix.CreatePlan();
			
			var event1 = fix.events[0] as SerializableEventMove;
			context.AssertNotNull(event1, "first event should be a move event!");
			context.AssertEQ(event1.targetTile, new IntPoint2D(10, 3));

		});
		
		
		NewTestCase("TestRangedAttack_MoveToVisibleTile_RespectsInteractables")
		.DisableEnemyAI()
		.SetRndAlwaysReturnValue(0)
		.CreatePiece(enemyArrowAttack, TestTag.Tag.Enemy4)
		.CreatePiece(playerWithoutAnyAbilities, TestTag.Tag.Player4);

		CustomFunc(context => {
			// A TreasureChest is spawned on (10, 3), the tile the previous case moved to, with a
			// freshly allocated network id. The move must then go to (10, 4), and the plan must
			// hold only the move and the end-action event.
			gameContext.pieceAndTurnController.SpawnPiece(new PieceSpawnSettings(DataKeys.BoardPieceId.TreasureChest, Team.None)
				.SetSpawnTile(new IntPoint2D(10, 3))
				.SetNetworkId(gameContext.networkController.AllocateNetworkID()));
		});
		AddPause(1);
		CustomFunc(context => {
			var fix = TestAI.SetupTestFixture(TestTag.Tag.Enemy4, new RangedAttackBehaviour());
			fix.piece.GetPieceConfig().Abilities[0] = DataKeys.AbilityKey.EnemyArrow;
			fix.PlanNextAction();
			fix.CreatePlan();
			
			context.AssertEQ(fix.events.Length, 2, "Only a single event generated, no damn interact events!!!");
			context.AssertTrue(fix.EventIsEndActionEvent(1));
			var event1 = fix.events[0] as SerializableEventMove;
			context.AssertNotNull(event1, "first event should be a move event!");
			context.AssertEQ(event1.targetTile, new IntPoint2D(10, 4));

		});
		
		
		
		NewTestCase("TestRangedAttackBehaviour_ConsiderBarrelShots")
		.DisableEnemyAI()
		.SetRndAlwaysReturnValue(0)
		.CreatePiece(enemyArrowAttack, TestTag.Tag.Enemy6)
		.CreatePiece(DataKeys.BoardPieceId.OilLamp, TestTag.Tag.Enemy7);
		
		// With an OilLamp, Enemy7, in sight, the arrow must target the lamp's tile. The expected
		// tile is read back from its tag rather than hard-coded.
		CustomFunc(context => {
			var fix = TestAI.SetupTestFixture(TestTag.Tag.Enemy6, new RangedAttackBehaviour());
			fix.piece.GetPieceConfig().Abilities[0] = DataKeys.AbilityKey.EnemyArrow;
			fix.PlanNextAction();
			fix.CreatePlan();
			
			var event1 = fix.GetUseAbilityEvent();
			context.AssertEQ(event1.targetTile, BrainTest.GetPieceTileCoordinates(TestTag.Tag.Enemy7), "Should target lamp!");

		});
		
		NewTestCase("TestRangedAttackBehaviour_ConsiderBarrelShots_SkipIfNoTargets")
		.DisableEnemyAI()
		.SetRndAlwaysReturnValue(0)
		.CreatePiece(enemyArrowAttack, TestTag.Tag.Enemy7)
		.CreatePiece(DataKeys.BoardPieceId.Rat, TestTag.Tag.Enemy1)
		.CreatePiece(DataKeys.BoardPieceId.OilLamp, TestTag.Tag.Enemy6);

		// The player first walks three tiles east. Per the assert message, the lamp is then the
		// only visible piece with no targets near it, and the behaviour must score -1.
		CurrentPiece().Action1().MoveRel(E*3);
		CustomFunc(context => {
			var fix = TestAI.SetupTestFixture(TestTag.Tag.Enemy7, new RangedAttackBehaviour());
			fix.piece.GetPieceConfig().Abilities[0] = DataKeys.AbilityKey.EnemyArrow;
			fix.PlanNextAction();
			fix.CreatePlan();
			
			context.AssertEQ(fix.CurrentScore, -1, "Lamp with no targets only visible piece, should not consider it");

		});


		NewTestCase("TestRangedAttackBehaviour_ConsiderBarrelShots_SkipIfNoTargetsClose")
		.DisableEnemyAI()
		.SetRndAlwaysReturnValue(0)
		.CreatePiece(enemyArrowAttack, TestTag.Tag.Enemy7)
		.CreatePiece(DataKeys.BoardPieceId.Rat, TestTag.Tag.Enemy1)
		.CreatePiece(DataKeys.BoardPieceId.OilLamp, TestTag.Tag.Enemy6);

		// Here the player walks three tiles south instead. An attack is still planned, but its
		// target must not be the lamp's tile.
		CurrentPiece().Action1().MoveRel(S*3);
		CustomFunc(context => {
			var fix = TestAI.SetupTestFixture(TestTag.Tag.Enemy7, new RangedAttackBehaviour());
			fix.piece.GetPieceConfig().Abilities[0] = DataKeys.AbilityKey.EnemyArrow;
			fix.PlanNextAction();
			fix.CreatePlan();
			
			context.AssertNE(fix.GetUseAbilityEvent().targetTile, BrainTest.GetPieceTileCoordinates(TestTag.Tag.Enemy6), "Lamp with no targets only visible piece, should not consider it");

		});
		
		
		
		
		NewTestCase("TestRangedAttackBehavioursWithMonsterBait")
		.DisableEnemyAI()
		.SetRndAlwaysReturnValue(0)
		.CreatePiece(enemyArrowAttack, TestTag.Tag.Enemy1);
		
		CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Lure, W*3);
		CustomFunc(context => {
			var fix = TestAI.SetupTestFixture(TestTag.Tag.Enemy1, new RangedAttackBehaviour());
			fix.piece.GetPieceConfig().Abilities[0] = DataKeys.AbilityKey.EnemyArrow;
			
			context.AssertTrue(fix.boardQuery.monsterBaitExists, "monsterBaitExists");
			
			fix.PlanNextAction();
			// With bait out, the ranged attack scores 4. It fires at (7, 10) straight from the
			// enemy's own tile (10, 13), so the first event is already the ability use.
			context.AssertEQ(fix.CurrentScore, 4, "behaviourScore");
			
			fix.CreatePlan();
			
			var event1 = fix.events[0] as SerializableEventUseAbility;
			context.AssertNotNull(event1);
			context.AssertEQ(event1.targetTile, new IntPoint2D(7, 10), "rangedAtk.targetTile");
			context.AssertEQ(event1.coordToInteractFrom, new IntPoint2D(10, 13), "rangedAtk.coordToInteractFrom");
		});
		
		
		
		
		NewTestCase("TestRangedAttackNotValidIfNotInPlayerViewRange")
		.DisableEnemyAI()
		.SetRndAlwaysReturnValue(0)
		.CreatePiece(DataKeys.BoardPieceId.GoblinRanger, TestTag.Tag.Enemy9);
		
		CustomFunc(context => {
			// A GoblinRanger created by id is woken through its memory before the fixture is
			// built. With the player outside its view range per the name, the score must be -1.
			BrainTest.GetPieceFromTag(TestTag.Tag.Enemy9).pieceAI.memory.WakeUp();
			var fix = TestAI.SetupTestFixture(TestTag.Tag.Enemy9, new RangedAttackBehaviour());
			fix.PlanNextAction();
			context.AssertEQ(fix.CurrentScore, -1, "");
		});
		
		
		
		
		NewTestCase("TestEnemiesAlertAdjacantEnemiesOfYourLocation")
		.DisableEnemyAI()
		.SetRndAlwaysReturnValue(0)
		.CreatePiece(enemyMeleeAttack, TestTag.Tag.Enemy2)
		.CreatePiece(enemyMeleeAttack, TestTag.Tag.Enemy3)
		.CreatePiece(DataKeys.BoardPieceId.HeroGuardian, TestTag.Tag.Player3);
		
		// Order matters here. Enemy3 is planned first and cannot see the player; then Enemy2 plans
		// a melee at (20, 15). Planning Enemy3 again must then give score 3 and the same target, a
		// change that comes only from Enemy2's planning in between.
		CustomFunc(context => {
			var fix = TestAI.SetupTestFixture(TestTag.Tag.Enemy3, new MeleeAttackBehaviour());
			fix.PlanNextAction();
			fix.CreatePlan();
			context.AssertEQ(fix.CurrentScore, -1, "Enemy3 won't melee attack anyone: player out of sight");
			
			
			// fix is reassigned for each piece, because each fixture serves one piece and one
			// behaviour.
			fix = TestAI.SetupTestFixture(TestTag.Tag.Enemy2, new MeleeAttackBehaviour());
			fix.PlanNextAction();
			fix.CreatePlan();
			var event1 = fix.GetUseAbilityEvent();
			context.AssertNotNull(event1, "serializableEvent as UseAbility");
			context.AssertEQ(event1.targetTile, new IntPoint2D(20, 15));
			
			fix = TestAI.SetupTestFixture(TestTag.Tag.Enemy3, new MeleeAttackBehaviour());
			fix.PlanNextAction();
			fix.CreatePlan();
			context.AssertEQ(fix.CurrentScore, 3);
			var event2 = fix.GetUseAbilityEvent();
			context.AssertEQ(event2.targetTile, new IntPoint2D(20, 15));
		});
		
		
		
		NewTestCase("GuardPostBehaviour")
		.DisableEnemyAI()
		.SetRndAlwaysReturnValue(0)
		.CreatePiece(standardEnemy, TestTag.Tag.Enemy1);
		
		CustomFunc(context => {
			context.AssertFalse(BrainTest.GetPieceFromTag(TestTag.Tag.Enemy1).pieceAI.memory.HasGuardPost, "");
			var fix = TestAI.SetupTestFixture(TestTag.Tag.Enemy1, new GuardPostBehaviour());
			
			// The first plan records the piece's start tile as its guard post and scores -1.
			fix.PlanNextAction();
			
			context.AssertTrue(BrainTest.GetPieceFromTag(TestTag.Tag.Enemy1).pieceAI.memory.HasGuardPost, "");
			context.AssertEQ(fix.Memory.GuardPostTile, fix.PiecePos.min, "GetGuardPostTile.InitPos");
			context.AssertEQ(fix.CurrentScore, -1, "currentScore(1)==-1");
			
			// gridPos is set directly rather than through a board move, and a fresh fixture is
			// made for each position. At (10, 16) the piece still counts as inside its post, so
			// the counter must stay at -1.
			fix.piece.gridPos = fix.piece.gridPos.GetMoveTo(new IntPoint2D(10, 16));
			fix = TestAI.SetupTestFixture(TestTag.Tag.Enemy1, new GuardPostBehaviour());
			fix.PlanNextAction();
			context.AssertEQ(fix.Memory.GuardPostCounter, -1, "still within guardpost");
			context.AssertEQ(fix.CurrentScore, -1, "currentScore(2)==-1");
			
			// At (10, 19) the piece is outside its post. The counter must become 1 while the score
			// stays -1.
			fix.piece.gridPos = fix.piece.gridPos.GetMoveTo(new IntPoint2D(10, 19));
			fix = TestAI.SetupTestFixture(TestTag.Tag.Enemy1, new GuardPostBehaviour());
			fix.PlanNextAction();
			context.AssertEQ(fix.Memory.GuardPostCounter, 1, "outside guardpost starts ticking up!");
			context.AssertEQ(fix.CurrentScore, -1, "currentScore(3)==-1");
			
			// Five more plans at the same tile follow. Only after them must the score reach 6, the
			// go-back-to-post score per the message.
			fix.PlanNextAction();
			fix.PlanNextAction();
			fix.PlanNextAction();
			fix.PlanNextAction();
			fix.PlanNextAction();
			context.AssertEQ(fix.CurrentScore, 6, "currentScore==GoBackToGuardPost");
			
			// Back at (10, 14), a single plan must reset both the score and the counter to -1.
			fix.piece.gridPos = fix.piece.gridPos.GetMoveTo(new IntPoint2D(10, 14));
			fix.PlanNextAction();
			
			context.AssertEQ(fix.CurrentScore, -1, "CurrentScore back to -1 again!");
			context.AssertEQ(fix.Memory.GuardPostCounter, -1, "Number of turns outside guardpost back to 0");
		});

		
		NewTestCase("TestPatrolWithBloodhoundEnabled")
		.DisableEnemyAI()
		.SetRndAlwaysReturnValue(20)
		.CreatePiece(standardEnemy, TestTag.Tag.Enemy2)
		.CreatePiece(playerWithoutAnyAbilities, TestTag.Tag.Player2);
		
		
		// The random value is pinned to 20, and both players are placed away from the enemy, out
		// of its sight per the variable names.
		IntPoint2D p1OutOfSight = new IntPoint2D(15,15);
		IntPoint2D p2OutOfSight = new IntPoint2D(20,5);
		
		GetPiece(TestTag.Tag.Player1).Init().SetPosition(p1OutOfSight);
		GetPiece(TestTag.Tag.Player2).Init().SetPosition(p2OutOfSight);
		
		CustomFunc(context => {
			var fix = TestAI.SetupTestFixture(TestTag.Tag.Enemy2, new PatrolBehaviour());
			// Bloodhound alone leaves the enemy asleep, so the score must be -1.
			// EnableBloodhoundAndWakeUp then lets the patrol score 1 and move closer to Player1.
			fix.Memory.EnableBloodhound();

			fix.PlanNextAction();
			fix.CreatePlan();
			context.AssertEQ(fix.CurrentScore, -1, "enemy is sleeping");
			
			fix.Memory.EnableBloodhoundAndWakeUp();
			fix.PlanNextAction();
			fix.CreatePlan();

			context.AssertEQ(fix.CurrentScore, 1, "CurrentScore 1");
			context.AssertEQ(fix.NumSerializableEvents, 2, "NumEvents");
			context.AssertTrue(fix.EventIsEndActionEvent(1));

			float distStart = IntPoint2D.Distance(p1OutOfSight, BrainTest.GetPieceTileCoordinates(TestTag.Tag.Enemy2));
			float distEnd = IntPoint2D.Distance(p1OutOfSight, fix.GetEventMoveTo(0));
			context.AssertTrue(distEnd < distStart, $"enemy moves towards <4,17> from <19,13> to {fix.GetEventMoveTo(0)}");

			// Once Player1 is Stealthed, the board query is reset before replanning. The move must
			// now close in on Player2 at (20, 5) instead.
			BrainTest.GetPieceFromTag(TestTag.Tag.Player1).EnableEffectState(DataKeys.EffectStateType.Stealthed, -1);
			fix.ResetBoardQuery();
			fix.PlanNextAction();
			fix.CreatePlan();

			context.AssertEQ(fix.CurrentScore, 1,                         "CurrentScore 2");
			context.AssertEQ(fix.NumSerializableEvents, 2,                "NumEvents 2");
			context.AssertTrue(fix.EventIsEndActionEvent(1));

			distStart = IntPoint2D.Distance(p2OutOfSight, BrainTest.GetPieceTileCoordinates(TestTag.Tag.Enemy2));
			distEnd = IntPoint2D.Distance(p2OutOfSight, fix.GetEventMoveTo(0));
			context.AssertTrue(distEnd < distStart, $"enemy moves towards {p2OutOfSight} from <19,13> to {fix.GetEventMoveTo(0)}");
		});
		
		
		NewTestCase("TestSwarmWhenNotAwake")
		.DisableEnemyAI()
		.SetRndAlwaysReturnValue(0)
		.CreatePiece(standardEnemy, TestTag.Tag.Enemy1);

		// Player1 is moved to (6, 15). A SwarmBehaviour on a piece that was never woken must score
		// -1.
		GetPiece(TestTag.Tag.Player1).Init().SetPosition(6, 15);
		
		CustomFunc(context => {
			var fix = TestAI.SetupTestFixture(TestTag.Tag.Enemy1, new SwarmBehaviour());
			fix.PlanNextAction();
			context.AssertEQ(fix.CurrentScore, -1, "Asleep swarm score");
		});
		
		NewTestCase("TestHostileTowardsEntangledEnemy")
		.SetRndAlwaysReturnValue(0).DisableEnemyAI()
		.CreatePiece(hostileTowardsEntangledEnemy, TestTag.Tag.Enemy1)
		.CreatePiece(DataKeys.BoardPieceId.Rat, TestTag.Tag.Enemy7)
		.CreatePiece(DataKeys.BoardPieceId.HeroGuardian, TestTag.Tag.Player1);

		CustomFunc(context => {
			var fix = TestAI.SetupTestFixture(TestTag.Tag.Enemy1, new HostileTowardsEntangledBehaviour());
			fix.WakeUpPiece();
			
			// Tangled is given to the Rat Enemy7 after WakeUpPiece and before planning. The attack
			// target found afterwards must be the rat at (11, 11), within melee range.
			BrainTest.GetPieceFromTag(TestTag.Tag.Enemy7).EnableEffectState(DataKeys.EffectStateType.Tangled, -1);
			
			fix.PlanNextAction();
			Board.AttackTarget target = fix.boardQuery.FindAttackTarget();
			context.AssertTrue(target.piece.gridPos.min == new IntPoint2D(11, 11), "Should attack tangled enemy");
			context.AssertTrue(target.inMeleeAttackRange, "yes, it is in melee range!");
		});
		
		NewTestCase("TestHostileTowardsNoEntangledPieces")
		.SetRndAlwaysReturnValue(0).DisableEnemyAI()
		.CreatePiece(hostileTowardsEntangledEnemy, TestTag.Tag.Enemy1)
		.CreatePiece(DataKeys.BoardPieceId.HeroGuardian, TestTag.Tag.Player1)
		.CreatePiece(DataKeys.BoardPieceId.Rat, TestTag.Tag.Enemy7);

		CustomFunc(context => {
			var fix = TestAI.SetupTestFixture(TestTag.Tag.Enemy1, new HostileTowardsEntangledBehaviour());
			fix.WakeUpPiece();
			
			// The same pieces with no Tangled effect anywhere: the target must fall back to the
			// player at (10, 10).
			fix.PlanNextAction();
			context.AssertTrue(fix.boardQuery.FindAttackTarget().piece.gridPos.min == new IntPoint2D(10, 10), "Should attack player");

		});

		NewTestCase("TestHostileTowardsEntangledPlayer")
		.SetRndAlwaysReturnValue(0).DisableEnemyAI()
		.CreatePiece(hostileTowardsEntangledEnemy, TestTag.Tag.Enemy7)
		.CreatePiece(DataKeys.BoardPieceId.Rat, TestTag.Tag.Enemy1)
		.CreatePiece(DataKeys.BoardPieceId.HeroGuardian, TestTag.Tag.Player1)
		.CreatePiece(DataKeys.BoardPieceId.HeroGuardian, TestTag.Tag.Player4);

		// Player4 is Tangled and placed at (9, 10), with Init called again for each setting. The
		// target must be Player4, flagged as in melee range.
		GetPiece(TestTag.Tag.Player4).Init().SetStatusEffect(DataKeys.EffectStateType.Tangled, -1);
		GetPiece(TestTag.Tag.Player4).Init().SetPosition(9, 10);

		CustomFunc(context => {
			var fix = TestAI.SetupTestFixture(TestTag.Tag.Enemy7, new HostileTowardsEntangledBehaviour());
			AddPause(10f);
			fix.WakeUpPiece();
			
			fix.PlanNextAction();
			Board.AttackTarget target = fix.boardQuery.FindAttackTarget();
			context.AssertTrue(target.piece.gridPos.min == new IntPoint2D(9, 10), "Should attack tangled player");
			context.AssertTrue(target.inMeleeAttackRange, "yes, it is in melee range!");
		});

		NewTestCase("TestHostileTowardsEntangledPlayerEvenIfOtherPlayerIsCloser")
		.SetRndAlwaysReturnValue(0).DisableEnemyAI()
		.CreatePiece(hostileTowardsEntangledEnemy.SetMoveRange(4), TestTag.Tag.Enemy7)
		.CreatePiece(DataKeys.BoardPieceId.Rat, TestTag.Tag.Enemy1)
		.CreatePiece(DataKeys.BoardPieceId.HeroGuardian, TestTag.Tag.Player1)
		.CreatePiece(DataKeys.BoardPieceId.HeroGuardian, TestTag.Tag.Player4);

		GetPiece(TestTag.Tag.Player4).Init().SetStatusEffect(DataKeys.EffectStateType.Tangled, -1);
		GetPiece(TestTag.Tag.Player4).Init().SetPosition(9, 10);
		GetPiece(TestTag.Tag.Player1).Init().SetPosition(9, 12);
		GetPiece(TestTag.Tag.Enemy7).Init().SetPosition(9, 14);

		CustomFunc(context => {
			var fix = TestAI.SetupTestFixture(TestTag.Tag.Enemy7, new HostileTowardsEntangledBehaviour());
			AddPause(10f);
			fix.WakeUpPiece();
			
			fix.PlanNextAction();
			Board.AttackTarget target = fix.boardQuery.FindAttackTarget();
			context.AssertTrue(target.piece.gridPos.min == new IntPoint2D(9, 10), "Should attack tangled player");
			context.AssertTrue(target.inMeleeAttackRange, "yes, it is in melee range!");
		});

		NewTestCase("TestRevealTriggerBloodhound")
		.DisableEnemyAI()
		.CreatePiece(standardEnemy, TestTag.Tag.Enemy2);
		
		
		// Player1 starts at (21, 10) with the enemy's bloodhound flag off. Moving three tiles
		// north must turn it on.
		GetPiece(TestTag.Tag.Player1).Init().SetPosition(21, 10);
		CustomFunc(context => {
			Piece enemy2 = BrainTest.GetPieceFromTag(TestTag.Tag.Enemy2);
			context.AssertFalse(enemy2.pieceAI.memory.hasBloodhoundEnabled, "before");
		});
		
		CurrentPiece().Action1().MoveRel(N*3);
		
		CustomFunc(context => {
			Piece enemy2 = BrainTest.GetPieceFromTag(TestTag.Tag.Enemy2);
			context.AssertTrue(enemy2.pieceAI.memory.hasBloodhoundEnabled, "after");
		});
		
		
		NewTestCase("TestAbilityRevealPathDo_NOT_TriggerBloodhound")
		.DisableEnemyAI()
		.CreatePiece(standardEnemy, TestTag.Tag.Enemy2);
		GetPiece(TestTag.Tag.Enemy2).Init().SetStatusEffect(DataKeys.EffectStateType.Key, -1);
		
		// RevealPath cast east gives the Key-holding enemy the Revealed effect, but its bloodhound
		// flag must stay off.
		CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.RevealPath, E);
		AddPause(3f);
		
		GetPiece(TestTag.Tag.Enemy2).AssertHasEffectState(DataKeys.EffectStateType.Revealed, -1);
		CustomFunc(context => {
			PieceMemory memory = BrainTest.GetPieceFromTag(TestTag.Tag.Enemy2).pieceAI.memory;
			context.AssertFalse(memory.hasBloodhoundEnabled, "");
		});
		
		
		
		NewTestCase("TestRevealEnemiesWithEyeOfAvalon_DontTriggerBloodhound")
		.CreatePiece(standardEnemy, TestTag.Tag.Enemy2);
		
		// Enemy AI is not disabled here. DetectEnemies must make the enemy visible and awake
		// without bloodhound; walking E*12+N*3 and ending the turn must then turn bloodhound on.
		CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.DetectEnemies, E*12+N*4);
		
		CustomFunc(context => {
			context.AssertTrue(BrainTest.GetPieceFromTag(TestTag.Tag.Enemy2).GetPieceFogOfWar().IsVisible, "");
			context.AssertTrue(BrainTest.GetPieceFromTag(TestTag.Tag.Enemy2).pieceAI.memory.isAwake, "");
			context.AssertFalse(BrainTest.GetPieceFromTag(TestTag.Tag.Enemy2).pieceAI.memory.hasBloodhoundEnabled, "");
		});
		
		CurrentPiece().Action2().MoveRel(E*12+N*3);
		CurrentPiece().EndTurn();

		CustomFunc(context => {
			context.AssertTrue(BrainTest.GetPieceFromTag(TestTag.Tag.Enemy2).pieceAI.memory.hasBloodhoundEnabled, "");
		});
		
		
		NewTestCase("StealthedAssasinDontTriggerBloodhound")
		.CreatePiece(DataKeys.BoardPieceId.HeroRogue, TestTag.Tag.Player3)
		.CreatePiece(standardEnemy, TestTag.Tag.Enemy3);
		
		// The first player ends its turn so the rogue Player3 becomes current. After Sneak it is
		// Stealthed, then it steps one south and two west. The enemy must end up visible and
		// awake, yet with bloodhound still off.
		CurrentPiece().EndTurn();
		BrainTest.CurrentPiece().AssertIsPiece(TestTag.Tag.Player3);
		BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Sneak, new IntPoint2D(0, 0), Dice.Outcome.None);
		GetPiece(TestTag.Tag.Player3).AssertHasEffectState(DataKeys.EffectStateType.Stealthed, -1);
		CurrentPiece().Action2().MoveRel(S+W*2);
		
		CustomFunc(context => {
			context.AssertTrue(BrainTest.GetPieceFromTag(TestTag.Tag.Enemy3).GetPieceFogOfWar().IsVisible, "");
			context.AssertTrue(BrainTest.GetPieceFromTag(TestTag.Tag.Enemy3).pieceAI.memory.isAwake, "");
			context.AssertFalse(BrainTest.GetPieceFromTag(TestTag.Tag.Enemy3).pieceAI.memory.hasBloodhoundEnabled, "");
		});

	}
}
