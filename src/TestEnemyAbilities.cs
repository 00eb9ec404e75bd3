/*
 * Registers a long series of scripted board-game cases that exercise enemy abilities: the area
 * pushes of Shockwave, Tsunami and the implosion/explosion rain, then theft, teleporting, charges,
 * draining and status effects. Awake first builds reusable piece configurations through
 * BrainTest.ConfigurePieceConfigDTO. Then, for each case, it opens the case with NewTestCase,
 * creates and places pieces, drives turns and actions, and checks positions, health, effect
 * states, tile effects or inventories. The locals playerPos and acidReferencePos are shared by
 * several cases and captured by their callbacks. Repeatable randomness comes either from
 * SetRndAlwaysReturnValue on the case or from swapping the Rnd factory inside a CustomFunc.
 */
using System.Collections.Generic;

using UnityEngine;

using Boardgame;
using Boardgame.Board;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.AI;
using Boardgame.Data;
using Boardgame.Effects;
using Boardgame.Testing;
using Boardgame.Testing.Impl;
using static Boardgame.Testing.TestingComponent;

using Utils;


/// <summary>
/// A MonoBehaviour with no fields whose one job is to declare the enemy-ability cases when Unity
/// runs its Awake. Every case draws on the configurations and points defined as locals at the top
/// of Awake.
/// </summary>
public class TestEnemyAbilities : MonoBehaviour
{
    /// <summary>
    /// All cases are written in this one method, in order. Each NewTestCase call opens a case, and
    /// the BrainTest calls that follow it, up to the next NewTestCase, are its steps. The
    /// configurations are plain locals shared by many cases, so changing one, for example its
    /// attack damage, shifts the expected numbers of every case that creates a piece from it.
    /// </summary>
    void Awake()
    {
        // Prefabs
        var enemyPrefab = BrainTest.ConfigurePieceConfigDTO().SetupEnemy();
        // Spawns through the SpawnPiece behaviour. TestRaiseCultists expects Team.Two to hold 4
        // pieces after one turn with this piece. TestRaiseNoCultistsOutOfSight moves the current
        // piece first and then expects only 2 pieces in the whole turn queue.
        var rootEnemy = BrainTest.ConfigurePieceConfigDTO().SetupEnemy()
            .AddAbility(DataKeys.AbilityKey.SpawnCultists)
            .SetBehaviours(DataKeys.Behaviour.SpawnPiece);
        // Attack damage 0 keeps the bite itself from changing health. In TestDiseasedBite, each
        // point the player loses (6 to 5 to 4) can then be matched to the Diseased count dropping
        // from 3 to 2 to 1.
        var diseasedBite = BrainTest.ConfigurePieceConfigDTO().SetupEnemy()
            .AddAbility(DataKeys.AbilityKey.DiseasedBite)
            .SetBehaviours(DataKeys.Behaviour.AttackPlayer)
            .SetAttackDamage(0);
        // Attack damage 4 is the figure TestLeech restates as e_attackDmg. With the player at 6
        // and the leech at 1, the expected results are 6 - 4 = 2 and 1 + 4 = 5. The start health
        // of 10 is overwritten by SetHealth before that turn.
        var leechEnemy = BrainTest.ConfigurePieceConfigDTO().SetupEnemy()
            .AddAbility(DataKeys.AbilityKey.LeechMelee)
            .SetBehaviours(DataKeys.Behaviour.LeechMelee)
            .SetAttackDamage(4)
            .SetStartHealth(10);
        // Used by the draining-kiss cases. Each expects a 2-point move of health from a target to
        // a beneficiary; in TestDrainingKiss, for example, Player1 goes from 4 to 2 while Enemy2
        // goes from 1 to 3.
        var drainingKissEnemy = BrainTest.ConfigurePieceConfigDTO().SetupEnemy()
            .AddAbility(DataKeys.AbilityKey.DrainingKiss)
            .SetBehaviours(DataKeys.Behaviour.AttackPlayer);
        // TestGrab expects this piece to pull Player1 to (7,10) when Grab is aimed at six times
        // BrainTest.S.
        var grabberEnemy = BrainTest.ConfigurePieceConfigDTO().SetupEnemy()
            .AddAbility(DataKeys.AbilityKey.Grab)
            .SetBehaviours(DataKeys.Behaviour.RangedSpellCaster);
        // Used only by the TestAcidSpit loop, which checks the acid it leaves tile by tile.
        var acidSpitterEnemy = BrainTest.ConfigurePieceConfigDTO().SetupEnemy()
            .AddAbility(DataKeys.AbilityKey.AcidSpit)
            .SetBehaviours(DataKeys.Behaviour.RangedSpellCaster);
        // Power index 10 is the same value strongerArrowEnemy carries. The whip, petrify, charm,
        // teleport and draining-kiss cases use this piece as the Whip or EnemyArrow user or as an
        // extra enemy.
        var arrowEnemy = BrainTest.ConfigurePieceConfigDTO().SetupEnemy().SetPowerIndex(10);
        // Attack damage 4 is why the charge cases expect Player1 to fall from 5 to 1 health. The
        // AbilityBuildUp behaviour splits the charge into a prepare turn, which is checked through
        // the AbilityBuildUp effect state, and a rush turn on the following end of turn.
        var goblinBrute = BrainTest.ConfigurePieceConfigDTO().SetupEnemy()
            .AddAbility(DataKeys.AbilityKey.GoblinBruteCharge)
            .SetBehaviours(DataKeys.Behaviour.AbilityBuildUp)
            .SetAttackDamage(4);
        // Start health 10 is the ceiling. TestEnemyHealSelf lowers the piece to 1, grants a
        // HealthPotion stat and expects 8 after a single end of turn.
        var healSelf = BrainTest.ConfigurePieceConfigDTO().SetupEnemy().SetStartHealth(10)
            .SetBehaviours(DataKeys.Behaviour.Heal)
            .AddAbility(DataKeys.AbilityKey.EnemyHeal);
        // Start health 10 gives TestWeaken its baseline: an ordinary hit takes the piece to 7, and
        // a hit made while the attacker carries Weaken1Turn only takes it to 6.
        var weakenEnemy = BrainTest.ConfigurePieceConfigDTO().SetupEnemy()
            .AddAbility(DataKeys.AbilityKey.Weaken)
            .SetBehaviours(DataKeys.Behaviour.RangedSpellCaster)
            .SetStartHealth(10);
        // A plain 10-health enemy with no added ability. It is used only as the enemy target that
        // the spider's web shot should tangle.
        var defaultWeakMeleeEnemy = BrainTest.ConfigurePieceConfigDTO().SetupEnemy().SetStartHealth(10);
        // In TestPetrify, this piece follows its Petrify cast with EnemyArrow and HealingPotion on
        // the same petrified player.
        var petrifyEnemy = BrainTest.ConfigurePieceConfigDTO().SetupEnemy()
            .AddAbility(DataKeys.AbilityKey.Petrify)
            .SetBehaviours(DataKeys.Behaviour.RangedSpellCaster);
        var teleportEnemy = BrainTest.ConfigurePieceConfigDTO().SetupEnemy().SetBehaviours(DataKeys.Behaviour.CastOnTeam)
            .AddAbility(DataKeys.AbilityKey.TeleportEnemy);
        var tornadoCharger = BrainTest.ConfigurePieceConfigDTO().SetupEnemy()
            .AddAbility(DataKeys.AbilityKey.TornadoCharge)
            .SetBehaviours(DataKeys.Behaviour.AttackRandomTile)
            .SetAttackDamage(4);

        // Combines ThornPowder with attack damage 1. TestThornPowder expects the Thorns state on
        // Player1 after the powder, and 6 health on Player1 once Player1 has made its own melee
        // hit.
        var thornEnemy = BrainTest.ConfigurePieceConfigDTO().SetupEnemy()
            .AddAbility(DataKeys.AbilityKey.ThornPowder)
            .SetBehaviours(DataKeys.Behaviour.RangedAttackHighPrio)
            .SetAttackDamage(1);
        // Carries two abilities and two behaviours. TestPikeEnemy only casts EnemyPikeMeleeAttack,
        // then expects Player1 at 8 health and moved from (7,5) to (7,2).
        var pikeEnemy = BrainTest.ConfigurePieceConfigDTO().SetupEnemy()
            .AddAbility(DataKeys.AbilityKey.EnemyPikeMeleeAttack)
            .AddAbility(DataKeys.AbilityKey.EnemyHeal)
            .SetBehaviours(DataKeys.Behaviour.PikeAttack, DataKeys.Behaviour.FleeAndHeal)
            .SetAttackDamage(2);
        // Caster for every Tsunami case and for the Shockwave cases about rows, walls and blocking
        // pieces.
        var tsunamiWizard = BrainTest.ConfigurePieceConfigDTO().SetupEnemy().AddAbility(DataKeys.AbilityKey.Tsunami);
        // These two get only a piece type and no SetupEnemy call. The push cases place them as
        // obstacles: pieces in front of them stop on the adjacent tile, while pieces beyond them
        // still move.
        var immovable = BrainTest.ConfigurePieceConfigDTO().AddPieceType(DataKeys.PieceType.Immovable);
        var prop = BrainTest.ConfigurePieceConfigDTO().AddPieceType(DataKeys.PieceType.Prop);
        var shockwaver = BrainTest.ConfigurePieceConfigDTO().SetupEnemy().AddAbility(DataKeys.AbilityKey.Shockwave);
        // Start health 100 lets the first rain case assert that the caster still has exactly 100
        // after its own cast, without any risk of the caster dying.
        var explosionImplosionRainer = BrainTest.ConfigurePieceConfigDTO()
            .SetupEnemy()
            .SetStartHealth(100)
            .AddAbility(DataKeys.AbilityKey.ImplosionExplosionRain);

        // Immovable plus Creature gives a piece the rain can damage but not move, which is what
        // the immovable rain cases check.
        var immovableCreausre = BrainTest.ConfigurePieceConfigDTO()
            .AddPieceType(DataKeys.PieceType.Immovable)
            .AddPieceType(DataKeys.PieceType.Creature);

        // NonAttackable plus Creature gives a piece the rain cases expect to keep both its tile
        // and its 10 health.
        var nonAttackableCreature = BrainTest.ConfigurePieceConfigDTO()
            .AddPieceType(DataKeys.PieceType.NonAttackable)
            .AddPieceType(DataKeys.PieceType.Creature);

        // Shared by the ranged-attack, rat-retreat and acid cases further down. It is a fixed
        // point, so the distance checks that capture it measure against (7,5), not against
        // wherever Player1 happens to stand at that moment.
        IntPoint2D playerPos = new IntPoint2D(7, 5);
        // Anchor for the two acid tiles that TestStepInAcidGeneratesDamage lays at one and two
        // BrainTest.E steps from it, which the second mover walks through.
        IntPoint2D acidReferencePos = new IntPoint2D(7, 8);

        // Power index is the only difference between these two, 2 against 10.
        // TeleportEnemy_GivenTwoEnemies expects the index-10 piece to be moved and the index-2
        // piece to stay on (7,11).
        var weakerArrowEnemy = BrainTest.ConfigurePieceConfigDTO().SetupEnemy().SetPowerIndex(2);
        var strongerArrowEnemy = BrainTest.ConfigurePieceConfigDTO().SetupEnemy().SetPowerIndex(10);

        // TEST CASES
        BrainTest.NewTestCase("TestImplosionExplosionRain_AttackerDoesNotGetPushedOrDamagedByDrop", 1)
        .CreatePiece(explosionImplosionRainer, TestTag.Tag.Enemy1).DisableEnemyAI();
        // The caster sits at (10,10) and aims a single BrainTest.N away, close to itself. The
        // checks that follow expect neither damage nor movement on it.
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetPosition(10, 10);
        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.ImplosionExplosionRain, BrainTest.N, Dice.Outcome.None);
        BrainTest.GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(100);
        BrainTest.GetPiece(TestTag.Tag.Enemy1).AssertPosition(10, 10);

        // Every case named for the explosion uses SetRndAlwaysReturnValue(1), and every case named
        // for the implosion uses 0, so this value is what selects the variant. Here only Player1
        // is on the board with the caster.
        BrainTest.NewTestCase("TestImplosionExplosionRain_FirstDropHitsSelectedTarget", 1)
        .CreatePiece(explosionImplosionRainer, TestTag.Tag.Enemy1).SetCharacterClass(DataKeys.CharacterClass.Sorcerer).DisableEnemyAI().SetRndAlwaysReturnValue(1);
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetPosition(10, 16);
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetPosition(10, 10);
        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
        // Player1 stands on (10,16), six rows from the caster in y, and the aim is six times
        // BrainTest.N. The expected fall to 7 health shows that the first drop lands on the
        // selected tile.
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.ImplosionExplosionRain, BrainTest.N * 6, Dice.Outcome.None);
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasHealth(7);


        // Same aim as the case above, with three enemyPrefab pieces packed around Player1 so that
        // one cast can show both the push and the damage on neighbours.
        BrainTest.NewTestCase("TestImplosionExplosionRain_ExplosionPushesAndDamagesPlayersAndEnemies", 1)
        .SetCharacterClass(DataKeys.CharacterClass.Sorcerer)
        .CreatePiece(explosionImplosionRainer, TestTag.Tag.Enemy1)
        .CreatePiece(enemyPrefab, TestTag.Tag.Enemy2)
        .CreatePiece(enemyPrefab, TestTag.Tag.Enemy3)
        .CreatePiece(enemyPrefab, TestTag.Tag.Enemy4).DisableEnemyAI().SetRndAlwaysReturnValue(1);

        // set positions
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetPosition(10, 16);
        // Enemy2, Enemy3 and Enemy4 sit on the two sides of (10,16) and one row beyond it, so each
        // has one clear direction away from the centre.
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetPosition(9, 16);
        BrainTest.GetPiece(TestTag.Tag.Enemy3).Init().SetPosition(11, 16);
        BrainTest.GetPiece(TestTag.Tag.Enemy4).Init().SetPosition(10, 17);
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetPosition(10, 10);
        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.ImplosionExplosionRain, BrainTest.N * 6, Dice.Outcome.None);

        // Each neighbour is expected one tile further from (10,16): (9,16) to (8,16), (11,16) to
        // (12,16) and (10,17) to (10,18). Player1 on the centre tile ends on (10,14).
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertPosition(10, 14);
        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertPosition(8, 16);
        BrainTest.GetPiece(TestTag.Tag.Enemy3).AssertPosition(12, 16);
        BrainTest.GetPiece(TestTag.Tag.Enemy4).AssertPosition(10, 18);
        // Player1, on the tile the drop selected, ends at 7 health against 8 for each neighbour.
        // This is the same centre-to-neighbour split the immovable case expects.
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasHealth(7);
        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertHasHealth(8);
        BrainTest.GetPiece(TestTag.Tag.Enemy3).AssertHasHealth(8);
        BrainTest.GetPiece(TestTag.Tag.Enemy4).AssertHasHealth(8);

        // Same layout as the movable explosion case, but with immovableCreausre pieces and Enemy2
        // on the centre tile (10,16) in place of Player1.
        BrainTest.NewTestCase("TestImplosionExplosionRain_ExplosionDoesNotPushImmovableTargetsButDamagesThem", 1)
        .SetCharacterClass(DataKeys.CharacterClass.Sorcerer)
        .CreatePiece(explosionImplosionRainer, TestTag.Tag.Enemy1)
        .CreatePiece(immovableCreausre, TestTag.Tag.Enemy2)
        .CreatePiece(immovableCreausre, TestTag.Tag.Enemy3)
        .CreatePiece(immovableCreausre, TestTag.Tag.Enemy4).DisableEnemyAI().SetRndAlwaysReturnValue(1);

        // set positions
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetPosition(10, 16);
        BrainTest.GetPiece(TestTag.Tag.Enemy3).Init().SetPosition(9, 16);
        BrainTest.GetPiece(TestTag.Tag.Enemy4).Init().SetPosition(11, 16);
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetPosition(10, 10);
        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.ImplosionExplosionRain, BrainTest.N * 6, Dice.Outcome.None);

        // None of the three moves. Damage still lands: 7 for the centre piece and 8 for the two
        // beside it, one point apart as in the movable case.
        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertPosition(10, 16);
        BrainTest.GetPiece(TestTag.Tag.Enemy3).AssertPosition(9, 16);
        BrainTest.GetPiece(TestTag.Tag.Enemy4).AssertPosition(11, 16);
        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertHasHealth(7);
        BrainTest.GetPiece(TestTag.Tag.Enemy3).AssertHasHealth(8);
        BrainTest.GetPiece(TestTag.Tag.Enemy4).AssertHasHealth(8);

        // A single nonAttackableCreature is placed on the selected tile (10,16) to check that the
        // explosion skips pieces of that type.
        BrainTest.NewTestCase("TestImplosionExplosionRain_ExplosionDoesNotHitNonAttackablePieces", 1)
        .SetCharacterClass(DataKeys.CharacterClass.Sorcerer)
        .CreatePiece(explosionImplosionRainer, TestTag.Tag.Enemy1)
        .CreatePiece(nonAttackableCreature, TestTag.Tag.Enemy2).DisableEnemyAI().SetRndAlwaysReturnValue(1);

        // set positions
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetPosition(10, 16);
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetPosition(10, 10);
        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.ImplosionExplosionRain, BrainTest.N * 6, Dice.Outcome.None);

        // Both the tile and the 10 health must be unchanged.
        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertPosition(10, 16);
        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertHasHealth(10);


        // Random value 0 selects the implosion. The NonAttackable piece is placed at (9,16),
        // beside the centre, where an implosion would otherwise act on it.
        BrainTest.NewTestCase("TestImplosionExplosionRain_ImplosionDoesNotHitNonAttackablePieces", 1)
        .SetCharacterClass(DataKeys.CharacterClass.Sorcerer)
        .CreatePiece(explosionImplosionRainer, TestTag.Tag.Enemy1)
        .CreatePiece(nonAttackableCreature, TestTag.Tag.Enemy2).DisableEnemyAI().SetRndAlwaysReturnValue(0);

        // set positions
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetPosition(9, 16);
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetPosition(10, 10);
        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.ImplosionExplosionRain, BrainTest.N * 6, Dice.Outcome.None);

        // The piece is expected to keep (9,16) and all 10 health.
        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertPosition(9, 16);
        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertHasHealth(10);

        // Mirror of the explosion push case. The enemies start two tiles from (10,16) instead of
        // one, so that a one-tile pull inward is visible.
        BrainTest.NewTestCase("TestImplosionExplosionRain_ImplosionPushesAndDamagesPlayersAndEnemies", 1)
        .SetCharacterClass(DataKeys.CharacterClass.Sorcerer)
        .CreatePiece(explosionImplosionRainer, TestTag.Tag.Enemy1)
        .CreatePiece(enemyPrefab, TestTag.Tag.Enemy2)
        .CreatePiece(enemyPrefab, TestTag.Tag.Enemy3)
        .CreatePiece(enemyPrefab, TestTag.Tag.Enemy4).DisableEnemyAI().SetRndAlwaysReturnValue(0);

        // set positions
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetPosition(10, 16);
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetPosition(8, 16);
        BrainTest.GetPiece(TestTag.Tag.Enemy3).Init().SetPosition(12, 16);
        BrainTest.GetPiece(TestTag.Tag.Enemy4).Init().SetPosition(10, 18);
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetPosition(10, 10);
        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.ImplosionExplosionRain, BrainTest.N * 6, Dice.Outcome.None);

        // The pause comes before the checks. Each enemy is expected one tile nearer the centre:
        // (8,16) to (9,16), (12,16) to (11,16) and (10,18) to (10,17). Player1 keeps (10,16).
        BrainTest.AddPause(5);
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertPosition(10, 16);
        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertPosition(9, 16);
        BrainTest.GetPiece(TestTag.Tag.Enemy3).AssertPosition(11, 16);
        BrainTest.GetPiece(TestTag.Tag.Enemy4).AssertPosition(10, 17);
        // Damage matches the explosion: 7 on the centre piece and 8 on each of the three pulled
        // pieces.
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasHealth(7);
        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertHasHealth(8);
        BrainTest.GetPiece(TestTag.Tag.Enemy3).AssertHasHealth(8);
        BrainTest.GetPiece(TestTag.Tag.Enemy4).AssertHasHealth(8);

        // Immovable pieces at the same two-tile distances as the implosion push case, with no
        // Player1 placed on the centre.
        BrainTest.NewTestCase("TestImplosionExplosionRain_ImplosionDoesNotPushImmovableTargetsButDamagesThem", 1)
        .SetCharacterClass(DataKeys.CharacterClass.Sorcerer)
        .CreatePiece(explosionImplosionRainer, TestTag.Tag.Enemy1)
        .CreatePiece(immovableCreausre, TestTag.Tag.Enemy2)
        .CreatePiece(immovableCreausre, TestTag.Tag.Enemy3)
        .CreatePiece(immovableCreausre, TestTag.Tag.Enemy4).DisableEnemyAI().SetRndAlwaysReturnValue(0);

        // set positions
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetPosition(8, 16);
        BrainTest.GetPiece(TestTag.Tag.Enemy3).Init().SetPosition(12, 16);
        BrainTest.GetPiece(TestTag.Tag.Enemy4).Init().SetPosition(10, 18);
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetPosition(10, 10);
        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.ImplosionExplosionRain, BrainTest.N * 6, Dice.Outcome.None);

        // All three keep their starting tiles, yet each drops to 8, so the implosion still damages
        // pieces it may not move.
        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertPosition(8, 16);
        BrainTest.GetPiece(TestTag.Tag.Enemy3).AssertPosition(12, 16);
        BrainTest.GetPiece(TestTag.Tag.Enemy4).AssertPosition(10, 18);
        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertHasHealth(8);
        BrainTest.GetPiece(TestTag.Tag.Enemy3).AssertHasHealth(8);
        BrainTest.GetPiece(TestTag.Tag.Enemy4).AssertHasHealth(8);

        // The caster stands at (6,2) and aims five times BrainTest.N. Enemy2 sits at (4,7), off
        // that line, and Player1 is moved far away to (17,2).
        BrainTest.NewTestCase("TestImplosionExplosionRain_DropsDoNotHitThroughWalls", 1)
        .SetCharacterClass(DataKeys.CharacterClass.Sorcerer)
        .CreatePiece(explosionImplosionRainer, TestTag.Tag.Enemy1)
        .CreatePiece(enemyPrefab, TestTag.Tag.Enemy2).DisableEnemyAI().SetRndAlwaysReturnValue(0);

        // set positions
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetPosition(17, 2);
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetPosition(4, 7);
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetPosition(6, 2);
        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.ImplosionExplosionRain, BrainTest.N * 5, Dice.Outcome.None);

        // Enemy2 is expected to keep both (4,7) and its 10 health.
        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertPosition(4, 7);
        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertHasHealth(10);

        // The caster is at (10,10). Player1 at (11,11) has a larger x than the caster, and Enemy2
        // at (8,12) a smaller one.
        BrainTest.NewTestCase("TestShockwave_PushesSideTargetsLeftAndRight", 1)
        .CreatePiece(shockwaver, TestTag.Tag.Enemy1)
        .CreatePiece(enemyPrefab, TestTag.Tag.Enemy2).DisableEnemyAI();

        // set positions
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetPosition(11, 11);
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetPosition(new IntPoint2D(10, 10));
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetPosition(new IntPoint2D(8, 12));

        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Shockwave, BrainTest.N, Dice.Outcome.None);

        // Each target moves away from the caster's x of 10 and keeps its y: Player1 goes from 11
        // to 14 and Enemy2 from 8 to 6.
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertPosition(14, 11);
        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertPosition(6, 12);

        // Both targets share the caster's x of 10, so neither side is nearer. With the random
        // value at 0.0, both are expected at x 14: four tiles, keeping y 11 and 13.
        BrainTest.NewTestCase("TestShockwave_PushesMiddleTargetsRightIfRandomIs0", 1)
        .CreatePiece(shockwaver, TestTag.Tag.Enemy1)
        .CreatePiece(enemyPrefab, TestTag.Tag.Enemy2).DisableEnemyAI().SetRndAlwaysReturnValue(0.0f);

        // set positions
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetPosition(10, 11);
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetPosition(new IntPoint2D(10, 10));
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetPosition(new IntPoint2D(10, 13));

        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Shockwave, BrainTest.N, Dice.Outcome.None);

        BrainTest.GetPiece(TestTag.Tag.Player1).AssertPosition(14, 11);
        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertPosition(14, 13);

        // Same layout as above with the random value at 1.0. Both targets now go four tiles the
        // other way, to x 6.
        BrainTest.NewTestCase("TestShockwave_PushesMiddleTargetsLeftIfRandomIs1", 1)
        .CreatePiece(shockwaver, TestTag.Tag.Enemy1)
        .CreatePiece(enemyPrefab, TestTag.Tag.Enemy2).DisableEnemyAI().SetRndAlwaysReturnValue(1.0f);

        // set positions
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetPosition(10, 11);
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetPosition(new IntPoint2D(10, 10));
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetPosition(new IntPoint2D(10, 13));

        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Shockwave, BrainTest.N, Dice.Outcome.None);

        BrainTest.GetPiece(TestTag.Tag.Player1).AssertPosition(6, 11);
        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertPosition(6, 13);

        // The caster is made from tsunamiWizard but casts Shockwave. Player1 and Enemy2 share row
        // 11; Enemy3 and the goblin brute share row 12, two tiles apart.
        BrainTest.NewTestCase("TestShockwave_PushesAllTargetsInSameHorizontalRowToExpectedPositions", 1)
        .CreatePiece(tsunamiWizard, TestTag.Tag.Enemy1)
        .CreatePiece(enemyPrefab, TestTag.Tag.Enemy2)
        .CreatePiece(enemyPrefab, TestTag.Tag.Enemy3)
        .CreatePiece(goblinBrute, TestTag.Tag.Enemy4).DisableEnemyAI().SetRndAlwaysReturnValue(1.0f);

        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetPosition(new IntPoint2D(10, 10));
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetPosition(10, 11);
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetPosition(new IntPoint2D(9, 11));
        BrainTest.GetPiece(TestTag.Tag.Enemy3).Init().SetPosition(new IntPoint2D(11, 12));
        BrainTest.GetPiece(TestTag.Tag.Enemy4).Init().SetPosition(new IntPoint2D(13, 12));
        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Shockwave, BrainTest.N, Dice.Outcome.None);

        // On row 11, both pieces move three down in x together: (10,11) to (7,11) and (9,11) to
        // (6,11). On row 12, the brute goes from 13 to 14 and Enemy3 from 11 to 13, right behind
        // it.
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertPosition(7, 11);
        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertPosition(6, 11);
        BrainTest.GetPiece(TestTag.Tag.Enemy3).AssertPosition(13, 12);
        BrainTest.GetPiece(TestTag.Tag.Enemy4).AssertPosition(14, 12);

        // The caster is at (8,5) and Enemy2 at (7,6). Enemy2 is expected to move only one tile, to
        // (6,6), before something in the level stops it.
        BrainTest.NewTestCase("TestShockwave_DoesNotPushPiecesThroughWalls", 1)
        .CreatePiece(tsunamiWizard, TestTag.Tag.Enemy1)
        .CreatePiece(enemyPrefab, TestTag.Tag.Enemy2).DisableEnemyAI();

        // set positions
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetPosition(new IntPoint2D(8, 5));
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetPosition(new IntPoint2D(7, 6));

        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Shockwave, BrainTest.N, Dice.Outcome.None);

        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertPosition(6, 6);

        // Enemy3, an immovable piece, is placed directly beside Enemy2 on row 11, so Enemy2 has no
        // free tile to move to.
        BrainTest.NewTestCase("TestShockwave_DoesNotPushPiecesThroughNonTargetPieces", 1)
        .CreatePiece(tsunamiWizard, TestTag.Tag.Enemy1)
        .CreatePiece(enemyPrefab, TestTag.Tag.Enemy2)
        .CreatePiece(immovable, TestTag.Tag.Enemy3).DisableEnemyAI();

        // set positions
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetPosition(new IntPoint2D(10, 10));
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetPosition(new IntPoint2D(11, 11));
        BrainTest.GetPiece(TestTag.Tag.Enemy3).Init().SetPosition(new IntPoint2D(12, 11));

        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Shockwave, BrainTest.N, Dice.Outcome.None);

        // Enemy2 must stay on (11,11).
        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertPosition(11, 11);

        // The aim here is the explicit offset (1,3) rather than a multiple of a direction
        // constant. Both pieces still move only in x: Enemy2 from (12,12) to (15,12) and Enemy3
        // from (9,12) to (7,12).
        BrainTest.NewTestCase("TestShockwave_PushesPiecesDiagonally", 1)
        .CreatePiece(shockwaver, TestTag.Tag.Enemy1)
        .CreatePiece(enemyPrefab, TestTag.Tag.Enemy2)
        .CreatePiece(enemyPrefab, TestTag.Tag.Enemy3).DisableEnemyAI();

        // set positions
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetPosition(new IntPoint2D(10, 10));
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetPosition(new IntPoint2D(12, 12));
        BrainTest.GetPiece(TestTag.Tag.Enemy3).Init().SetPosition(new IntPoint2D(9, 12));
        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Shockwave, new IntPoint2D(1, 3), Dice.Outcome.None);

        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertPosition(15, 12);
        BrainTest.GetPiece(TestTag.Tag.Enemy3).AssertPosition(7, 12);

        // The caster is at (4,11). Enemy2 at (1,14) is expected to advance one tile to (1,15), and
        // Enemy3 at (2,16) to stay put.
        BrainTest.NewTestCase("TestShockwave_StopsAtThinWall", 1)
       .CreatePiece(shockwaver, TestTag.Tag.Enemy1)
        .CreatePiece(enemyPrefab, TestTag.Tag.Enemy2)
        .CreatePiece(enemyPrefab, TestTag.Tag.Enemy3).DisableEnemyAI();

        // set positions
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetPosition(new IntPoint2D(4, 11));
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetPosition(new IntPoint2D(1, 14));
        BrainTest.GetPiece(TestTag.Tag.Enemy3).Init().SetPosition(new IntPoint2D(2, 16));
        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Shockwave, BrainTest.W, Dice.Outcome.None);

        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertPosition(1, 15);
        BrainTest.GetPiece(TestTag.Tag.Enemy3).AssertPosition(2, 16);

        // Obstacles sit in the pushed area: the immovable piece at (7,2) and the prop at (8,1).
        // Player1 at (7,4), Enemy3 at (8,3) and Enemy2 at (7,1) are placed around them.
        BrainTest.NewTestCase("TestShockwave_ContinuesAfterImmovableAndProps", 1)
        .CreatePiece(shockwaver, TestTag.Tag.Enemy1)
        .CreatePiece(enemyPrefab, TestTag.Tag.Enemy2)
        .CreatePiece(enemyPrefab, TestTag.Tag.Enemy3)
        .CreatePiece(immovable, TestTag.Tag.Enemy4)
        .CreatePiece(prop, TestTag.Tag.Enemy5).DisableEnemyAI().SetRndAlwaysReturnValue(1);

        // set positions
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetPosition(new IntPoint2D(10, 4));
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetPosition(new IntPoint2D(7, 4));
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetPosition(new IntPoint2D(7, 1));
        BrainTest.GetPiece(TestTag.Tag.Enemy3).Init().SetPosition(new IntPoint2D(8, 3));
        BrainTest.GetPiece(TestTag.Tag.Enemy4).Init().SetPosition(new IntPoint2D(7, 2));
        BrainTest.GetPiece(TestTag.Tag.Enemy5).Init().SetPosition(new IntPoint2D(8, 1));

        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Shockwave, BrainTest.W, Dice.Outcome.None);
        // Player1 stops at (7,3), next to the immovable piece, and Enemy3 stops at (8,2), next to
        // the prop. Enemy2, beyond the immovable piece, still moves from (7,1) to (7,0).
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertPosition(7, 3);
        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertPosition(7, 0);
        BrainTest.GetPiece(TestTag.Tag.Enemy3).AssertPosition(8, 2);

        // The aim (-2,0) from (6,7) points straight at Enemy2 on (4,7), which is expected to stay
        // put.
        BrainTest.NewTestCase("TestShockwave_StopsAtWall", 1)
        .CreatePiece(shockwaver, TestTag.Tag.Enemy1)
        .CreatePiece(enemyPrefab, TestTag.Tag.Enemy2).DisableEnemyAI();

        // set positions
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetPosition(new IntPoint2D(6, 7));
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetPosition(new IntPoint2D(4, 7));

        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Shockwave, new IntPoint2D(-2, 0), Dice.Outcome.None);

        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertPosition(4, 7);

        // Same geometry one row down, (6,8) to (4,8). Enemy2 is again expected not to move.
        BrainTest.NewTestCase("TestShockwave_StopsAtNonWalkableTileMarkedWithThinWalls", 1)
        .CreatePiece(shockwaver, TestTag.Tag.Enemy1)
        .CreatePiece(enemyPrefab, TestTag.Tag.Enemy2).DisableEnemyAI();

        // set positions
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetPosition(new IntPoint2D(6, 8));
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetPosition(new IntPoint2D(4, 8));

        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Shockwave, new IntPoint2D(-2, 0), Dice.Outcome.None);

        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertPosition(4, 8);

        // The caster is at (19,16) and aims (1,0). Enemy2 at (22,16) is set to 10 health and is
        // expected to stay on its tile.
        BrainTest.NewTestCase("TestShockwave_StopsAtDoor", 1)
        .CreatePiece(shockwaver, TestTag.Tag.Enemy1)
        .CreatePiece(enemyPrefab, TestTag.Tag.Enemy2).DisableEnemyAI();

        // set positions
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetPosition(new IntPoint2D(19, 16));
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetPosition(new IntPoint2D(22, 16)).SetHealth(10);

        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Shockwave, new IntPoint2D(1, 0), Dice.Outcome.None);

        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertPosition(22, 16);

        // The caster moves to (20,16) and aims (0,1), across the row rather than along it. Enemy2
        // at (22,16) must still not move.
        BrainTest.NewTestCase("TestShockwave_SideWaveIsNotCreatedIfDoorInTheWay", 1)
        .CreatePiece(shockwaver, TestTag.Tag.Enemy1)
        .CreatePiece(enemyPrefab, TestTag.Tag.Enemy2).DisableEnemyAI();

        // set positions
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetPosition(new IntPoint2D(20, 16));
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetPosition(new IntPoint2D(22, 16)).SetHealth(10);

        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Shockwave, new IntPoint2D(0, 1), Dice.Outcome.None);

        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertPosition(22, 16);

        // Same cross-row aim (0,1) from (6,6). Enemy2 on (4,6), two tiles aside, is expected to
        // stay.
        BrainTest.NewTestCase("TestShockwave_SideWaveIsNotCreatedIfWallInTheWay", 1)
        .CreatePiece(shockwaver, TestTag.Tag.Enemy1)
        .CreatePiece(enemyPrefab, TestTag.Tag.Enemy2).DisableEnemyAI();

        // set positions
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetPosition(new IntPoint2D(6, 6));
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetPosition(new IntPoint2D(4, 6)).SetHealth(10);

        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Shockwave, new IntPoint2D(0, 1), Dice.Outcome.None);

        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertPosition(4, 6);

        // The thin-wall version of the cross-row check, from (6,8) with Enemy2 on (4,8).
        BrainTest.NewTestCase("TestShockwave_SideWaveIsNotCreatedIfThinWallInTheWay", 1)
        .CreatePiece(shockwaver, TestTag.Tag.Enemy1)
        .CreatePiece(enemyPrefab, TestTag.Tag.Enemy2).DisableEnemyAI();

        // set positions
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetPosition(new IntPoint2D(6, 8));
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetPosition(new IntPoint2D(4, 8)).SetHealth(10);

        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Shockwave, new IntPoint2D(0, 1), Dice.Outcome.None);

        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertPosition(4, 8);

        BrainTest.NewTestCase("Test_Splitting_arrow", 1)
        .Ignore("TODO Rename Barrage and fix test!")
        .CreatePiece(DataKeys.BoardPieceId.ReptileArcher, TestTag.Tag.Enemy1)
        .SetCharacterClass(DataKeys.CharacterClass.Assassin)
        .CreatePiece(DataKeys.BoardPieceId.HeroHunter, TestTag.Tag.Player2).DisableEnemyAI();
        BrainTest.CurrentPiece().EndTurn();
        BrainTest.CurrentPiece().Action1().MoveRel(BrainTest.N * 2 + BrainTest.E);
        BrainTest.CurrentPiece().EndTurn();
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.SplittingArrow, BrainTest.S * 3, Dice.Outcome.None);

        BrainTest.GetPiece(TestTag.Tag.Player1).AssertPosition(7, 5);
        BrainTest.GetPiece(TestTag.Tag.Player2).AssertPosition(9, 5);


        // Sorcerer class, random value 0, pieces left at their default tiles. After the whip aimed
        // at three times BrainTest.S, Player1 is expected on (10,3).
        BrainTest.NewTestCase("TestWhip", 1).CreatePiece(arrowEnemy, TestTag.Tag.Enemy1)
        .SetCharacterClass(DataKeys.CharacterClass.Sorcerer).DisableEnemyAI().SetRndAlwaysReturnValue(0);
        BrainTest.CurrentPiece().EndTurn();
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Whip, BrainTest.S * 3, Dice.Outcome.None);
        BrainTest.AddPause(1f); // Lets the animation finish

        BrainTest.GetPiece(TestTag.Tag.Player1).AssertPosition(10, 3);

        // Two more arrow enemies are placed at (8,4) and (9,4). The expected landing tile is still
        // (10,3), so the pieces in between do not change where Player1 lands.
        BrainTest.NewTestCase("TestWhip_throwOverEnemy", 1).CreatePiece(arrowEnemy, TestTag.Tag.Enemy1)
        .CreatePiece(arrowEnemy, TestTag.Tag.Enemy2)
        .CreatePiece(arrowEnemy, TestTag.Tag.Enemy3)
        .SetCharacterClass(DataKeys.CharacterClass.Sorcerer).DisableEnemyAI().SetRndAlwaysReturnValue(0);
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetPosition(8, 4);
        BrainTest.GetPiece(TestTag.Tag.Enemy3).Init().SetPosition(9, 4);
        BrainTest.CurrentPiece().EndTurn();
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Whip, BrainTest.S * 3, Dice.Outcome.None);
        BrainTest.AddPause(1f); // Lets the animation finish

        BrainTest.GetPiece(TestTag.Tag.Player1).AssertPosition(10, 3);

        BrainTest.NewTestCase("TestWhip_wallInTheWay", 1).Ignore("Need to change which tile we land on depending on if we allow whipping over walls or not")
        .CreatePiece(arrowEnemy, TestTag.Tag.Enemy1)
        .SetCharacterClass(DataKeys.CharacterClass.Sorcerer).DisableEnemyAI().SetRndAlwaysReturnValue(0);
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetPosition(13, 9);
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetPosition(13, 12);
        BrainTest.CurrentPiece().EndTurn();
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Whip, BrainTest.S * 3, Dice.Outcome.None);
        BrainTest.AddPause(1f); // Lets the animation finish

        BrainTest.GetPiece(TestTag.Tag.Player1).AssertPosition(8, 4);

        // Player1 is moved to the corner tile (23,0) with the enemy at (21,2). The whip aims back
        // at it, and Player1 is expected to stay on (23,0).
        BrainTest.NewTestCase("TestWhip_handleOutOfLevelBounds", 1).CreatePiece(arrowEnemy, TestTag.Tag.Enemy1)
        .SetCharacterClass(DataKeys.CharacterClass.Sorcerer).DisableEnemyAI().SetRndAlwaysReturnValue(0);
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetPosition(23, 0);
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetPosition(21, 2);
        BrainTest.CurrentPiece().EndTurn();
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Whip, BrainTest.S * 2 + BrainTest.E * 2, Dice.Outcome.None);
        BrainTest.AddPause(1f); // Lets the animation finish

        BrainTest.GetPiece(TestTag.Tag.Player1).AssertPosition(23, 0);


        // Enemy2 occupies (10,3), the landing tile of the plain whip case, and Player1 is expected
        // one tile short of it, on (10,4).
        BrainTest.NewTestCase("TestWhip_enemyOnLandingSpot", 1).CreatePiece(arrowEnemy, TestTag.Tag.Enemy1)
        .CreatePiece(arrowEnemy, TestTag.Tag.Enemy2)
        .SetCharacterClass(DataKeys.CharacterClass.Sorcerer).DisableEnemyAI().SetRndAlwaysReturnValue(0);
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetPosition(10, 3);
        BrainTest.CurrentPiece().EndTurn();
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Whip, BrainTest.S * 3, Dice.Outcome.None);
        BrainTest.AddPause(1f); // Lets the animation finish

        BrainTest.GetPiece(TestTag.Tag.Player1).AssertPosition(10, 4);

        // The caster is at (9,7) and aims (-7,0) along row 7. Enemy2 starts at (7,7) and is
        // expected to move only one tile, to (6,7).
        BrainTest.NewTestCase("TestTsunami_PushbackTerrain", 1).CreatePiece(tsunamiWizard, TestTag.Tag.Enemy1).CreatePiece(enemyPrefab, TestTag.Tag.Enemy2).DisableEnemyAI();

        // set positions
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetPosition(new IntPoint2D(9, 7));
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetPosition(new IntPoint2D(7, 7));
        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Tsunami, new IntPoint2D(-7, 0), Dice.Outcome.None);

        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertPosition(6, 7);

        // Aim (0,-5) from the caster's default tile. Enemy2 and Enemy3 flank Player1 on (6,5) and
        // (8,5).
        BrainTest.NewTestCase("TestTsunami_Pushback", 1).CreatePiece(tsunamiWizard, TestTag.Tag.Enemy1)
        .CreatePiece(enemyPrefab, TestTag.Tag.Enemy2)
        .CreatePiece(enemyPrefab, TestTag.Tag.Enemy3)
        .DisableEnemyAI();

        // set positions
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetPosition(new IntPoint2D(6, 5));
        BrainTest.GetPiece(TestTag.Tag.Enemy3).Init().SetPosition(new IntPoint2D(8, 5));

        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Tsunami, new IntPoint2D(0, -5), Dice.Outcome.None);

        // All three end on y 0 in their own columns, 6, 7 and 8.
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertPosition(7, 0);
        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertPosition(6, 0);
        BrainTest.GetPiece(TestTag.Tag.Enemy3).AssertPosition(8, 0);


        // Enemy2 is placed at (7,6), in the same column as Player1 and behind it relative to the
        // push.
        BrainTest.NewTestCase("TestTsunami_PushbackInARow", 1).CreatePiece(tsunamiWizard, TestTag.Tag.Enemy1)
        .CreatePiece(enemyPrefab, TestTag.Tag.Enemy2)
        .DisableEnemyAI();

        // set positions
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetPosition(new IntPoint2D(7, 6));

        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Tsunami, new IntPoint2D(0, -5), Dice.Outcome.None);

        // Player1 reaches (7,0) and Enemy2 stops on (7,1), directly against it, so pieces in one
        // column stack rather than overlap.
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertPosition(7, 0);
        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertPosition(7, 1);


        // Enemy2 and Enemy3 already sit at (7,1) and (7,2), between Player1 and the edge.
        BrainTest.NewTestCase("TestTsunami_PushbackInARowOverlapping", 1).CreatePiece(tsunamiWizard, TestTag.Tag.Enemy1)
        .CreatePiece(enemyPrefab, TestTag.Tag.Enemy2)
        .CreatePiece(enemyPrefab, TestTag.Tag.Enemy3)
        .DisableEnemyAI();

        // set positions
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetPosition(new IntPoint2D(7, 1));
        BrainTest.GetPiece(TestTag.Tag.Enemy3).Init().SetPosition(new IntPoint2D(7, 2));

        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Tsunami, new IntPoint2D(0, -5), Dice.Outcome.None);

        // The two enemies are packed into (7,0) and (7,1), and Player1 stops on (7,2) behind them.
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertPosition(7, 2);
        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertPosition(7, 0);
        BrainTest.GetPiece(TestTag.Tag.Enemy3).AssertPosition(7, 1);

        // Diagonal aim (-2,-5). Enemy2 at (7,6) and Enemy3 at (7,7) are in Player1's column.
        BrainTest.NewTestCase("TestTsunami_PushbackDiagonal", 1).CreatePiece(tsunamiWizard, TestTag.Tag.Enemy1)
        .CreatePiece(enemyPrefab, TestTag.Tag.Enemy2)
        .CreatePiece(enemyPrefab, TestTag.Tag.Enemy3)
        .DisableEnemyAI();

        // set positions
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetPosition(new IntPoint2D(7, 6));
        BrainTest.GetPiece(TestTag.Tag.Enemy3).Init().SetPosition(new IntPoint2D(7, 7));

        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Tsunami, new IntPoint2D(-2, -5), Dice.Outcome.None);

        // Each piece ends shifted in both x and y: Player1 on (5,0), Enemy2 on (5,1) next to it,
        // and Enemy3 on (4,0).
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertPosition(5, 0);
        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertPosition(5, 1);
        BrainTest.GetPiece(TestTag.Tag.Enemy3).AssertPosition(4, 0);

        BrainTest.NewTestCase("TestTsunami_PushbackImmovableThings", 1).CreatePiece(tsunamiWizard, TestTag.Tag.Enemy1)
        .CreatePiece(immovable, TestTag.Tag.Enemy2)
        .DisableEnemyAI();

        // An immovable piece at (6,5), in the path of the (0,-5) push.
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetPosition(new IntPoint2D(6, 5));

        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Tsunami, new IntPoint2D(0, -5), Dice.Outcome.None);

        // Player1 is still pushed to (7,0), while the immovable piece keeps (6,5).
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertPosition(7, 0);
        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertPosition(6, 5);


        // The caster is at (2,11) and aims (0,1). The expected result matches the Shockwave
        // thin-wall case: Enemy2 from (1,14) to (1,15), and Enemy3 staying on (2,16).
        BrainTest.NewTestCase("TestTsunami_StopsAtThinWall", 1).CreatePiece(tsunamiWizard, TestTag.Tag.Enemy1)
       .CreatePiece(enemyPrefab, TestTag.Tag.Enemy2)
        .CreatePiece(enemyPrefab, TestTag.Tag.Enemy3).DisableEnemyAI();

        // set positions
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetPosition(new IntPoint2D(2, 11));
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetPosition(new IntPoint2D(1, 14));
        BrainTest.GetPiece(TestTag.Tag.Enemy3).Init().SetPosition(new IntPoint2D(2, 16));
        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Tsunami, new IntPoint2D(0, 1), Dice.Outcome.None);

        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertPosition(1, 15);
        BrainTest.GetPiece(TestTag.Tag.Enemy3).AssertPosition(2, 16);

        // Obstacles: the immovable piece on (7,3) and the prop on (8,3). Player1 at (7,5) and
        // Enemy3 at (8,5) are on one side of them, Enemy2 at (7,1) on the other.
        BrainTest.NewTestCase("TestTsunami_ContinueAfterImmovableAndProps", 1)
        .CreatePiece(tsunamiWizard, TestTag.Tag.Enemy1)
        .CreatePiece(enemyPrefab, TestTag.Tag.Enemy2)
        .CreatePiece(enemyPrefab, TestTag.Tag.Enemy3)
        .CreatePiece(immovable, TestTag.Tag.Enemy4)
        .CreatePiece(prop, TestTag.Tag.Enemy5).DisableEnemyAI();

        // set positions
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetPosition(new IntPoint2D(7, 1));
        BrainTest.GetPiece(TestTag.Tag.Enemy3).Init().SetPosition(new IntPoint2D(8, 5));
        BrainTest.GetPiece(TestTag.Tag.Enemy4).Init().SetPosition(new IntPoint2D(7, 3));
        BrainTest.GetPiece(TestTag.Tag.Enemy5).Init().SetPosition(new IntPoint2D(8, 3));
        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Tsunami, new IntPoint2D(0, -5), Dice.Outcome.None);

        // Player1 and Enemy3 each stop one row short of the obstacle in their column, on (7,4) and
        // (8,4). Enemy2, beyond the immovable piece, still reaches (7,0).
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertPosition(7, 4);
        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertPosition(7, 0);
        BrainTest.GetPiece(TestTag.Tag.Enemy3).AssertPosition(8, 4);

        // Same wall geometry as the Shockwave wall case: aim (-2,0) from (6,7) onto Enemy2 at
        // (4,7), which is expected to stay.
        BrainTest.NewTestCase("TestTsunami_StopsAtWall", 1)
        .CreatePiece(tsunamiWizard, TestTag.Tag.Enemy1)
        .CreatePiece(enemyPrefab, TestTag.Tag.Enemy2).DisableEnemyAI();

        // set positions
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetPosition(new IntPoint2D(6, 7));
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetPosition(new IntPoint2D(4, 7)).SetHealth(10);

        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Tsunami, new IntPoint2D(-2, 0), Dice.Outcome.None);

        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertPosition(4, 7);

        // The thin-wall row: from (6,8) onto Enemy2 at (4,8), which is expected to stay.
        BrainTest.NewTestCase("TestTsunami_StopsAtNonWalkableTileMarkedWithThinWalls", 1)
        .CreatePiece(tsunamiWizard, TestTag.Tag.Enemy1)
        .CreatePiece(enemyPrefab, TestTag.Tag.Enemy2).DisableEnemyAI();

        // set positions
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetPosition(new IntPoint2D(6, 8));
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetPosition(new IntPoint2D(4, 8)).SetHealth(10);

        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Tsunami, new IntPoint2D(-2, 0), Dice.Outcome.None);

        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertPosition(4, 8);

        // Door row 16 with the caster at (19,16) aiming (1,0). Enemy2 at (22,16) is expected not
        // to move.
        BrainTest.NewTestCase("TestTsunami_StopsAtDoor", 1)
        .CreatePiece(tsunamiWizard, TestTag.Tag.Enemy1)
        .CreatePiece(enemyPrefab, TestTag.Tag.Enemy2).DisableEnemyAI();

        // set positions
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetPosition(new IntPoint2D(19, 16));
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetPosition(new IntPoint2D(22, 16)).SetHealth(10);

        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Tsunami, new IntPoint2D(1, 0), Dice.Outcome.None);

        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertPosition(22, 16);

        // Cross-row aim (0,1) from (20,16). Enemy2 on (22,16) must still not move.
        BrainTest.NewTestCase("TestTsunami_SideWaveIsNotCreatedIfDoorInTheWay", 1)
        .CreatePiece(tsunamiWizard, TestTag.Tag.Enemy1)
        .CreatePiece(enemyPrefab, TestTag.Tag.Enemy2).DisableEnemyAI();

        // set positions
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetPosition(new IntPoint2D(20, 16));
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetPosition(new IntPoint2D(22, 16)).SetHealth(10);

        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Tsunami, new IntPoint2D(0, 1), Dice.Outcome.None);

        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertPosition(22, 16);

        // Cross-row aim (0,1) from (6,6). Enemy2 on (4,6) is expected to stay.
        BrainTest.NewTestCase("TestTsunami_SideWaveIsNotCreatedIfWallInTheWay", 1)
        .CreatePiece(tsunamiWizard, TestTag.Tag.Enemy1)
        .CreatePiece(enemyPrefab, TestTag.Tag.Enemy2).DisableEnemyAI();

        // set positions
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetPosition(new IntPoint2D(6, 6));
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetPosition(new IntPoint2D(4, 6)).SetHealth(10);

        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Tsunami, new IntPoint2D(0, 1), Dice.Outcome.None);

        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertPosition(4, 6);

        // Cross-row aim (0,1) from (6,8). Enemy2 on (4,8) is expected to stay.
        BrainTest.NewTestCase("TestTsunami_SideWaveIsNotCreatedIfThinWallInTheWay", 1)
        .CreatePiece(tsunamiWizard, TestTag.Tag.Enemy1)
        .CreatePiece(enemyPrefab, TestTag.Tag.Enemy2).DisableEnemyAI();

        // set positions
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetPosition(new IntPoint2D(6, 8));
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetPosition(new IntPoint2D(4, 8)).SetHealth(10);

        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Tsunami, new IntPoint2D(0, 1), Dice.Outcome.None);

        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertPosition(4, 8);
        // Assassin class and a single pike enemy with AI disabled. Player1's turn is ended so that
        // the pike piece holds the turn for the ability.
        BrainTest.NewTestCase("TestPikeEnemy", 1).CreatePiece(pikeEnemy, TestTag.Tag.Enemy1).SetCharacterClass(DataKeys.CharacterClass.Assassin).DisableEnemyAI();
        BrainTest.CurrentPiece().EndTurn();
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.EnemyPikeMeleeAttack, BrainTest.S * 3, Dice.Outcome.None); // Hit
        BrainTest.CurrentPiece().EndTurn();
        // Both checks follow the end of the pike piece's turn. Player1 is expected at 8 health and
        // at (7,2), three tiles from the (7,5) start.
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasHealth(8);
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertPosition(7, 2);
        BrainTest.AddPause(0.5f); // Lets the animation finish

        // The powder is cast on Player1. The following step expects the Thorns state with duration
        // -1, the same value the other persistent-state checks here pass.
        BrainTest.NewTestCase("TestThornPowder", 1).CreatePiece(thornEnemy, TestTag.Tag.Enemy1).SetCharacterClass(DataKeys.CharacterClass.Assassin).DisableEnemyAI();

        BrainTest.CurrentPiece().EndTurn();
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.ThornPowder, BrainTest.S * 3, Dice.Outcome.None); // Hit
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasEffectState(DataKeys.EffectStateType.Thorns, -1);

        // Player1 spends both actions: first a move of twice BrainTest.S, then a Hit attack one
        // BrainTest.S away. The attack is what the health check after it measures.
        BrainTest.CurrentPiece()
        .Action2()
        .MoveRel(BrainTest.S * 2)
        .Action2()
        .Attack(BrainTest.S, Dice.Outcome.Hit);

        BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasHealth(6);

        BrainTest.AddPause(1f); // Lets the animation finish

        // Four plain enemies, two of them placed at (8,8) and (6,8). No assertion follows the
        // RootWall cast; the case only runs the ability and pauses.
        BrainTest.NewTestCase("TestRootWall", 1).CreatePiece(enemyPrefab, TestTag.Tag.Enemy1).CreatePiece(enemyPrefab, TestTag.Tag.Enemy2)
       .CreatePiece(enemyPrefab, TestTag.Tag.Enemy3).CreatePiece(enemyPrefab, TestTag.Tag.Enemy4).DisableEnemyAI();

        // set positions
        BrainTest.GetPiece(TestTag.Tag.Enemy3).Init().SetPosition(8, 8);
        BrainTest.GetPiece(TestTag.Tag.Enemy4).Init().SetPosition(6, 8);
        BrainTest.AddPause(6);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.RootWall, BrainTest.N * 3, Dice.Outcome.None);
        BrainTest.AddPause(3f); // Lets the animation finish


        // Two gold piles stand in the area RootWall is aimed at. Like the case above, this one
        // casts and pauses without an assertion.
        BrainTest.NewTestCase("TestRootWallOnGold", 1).CreatePiece(DataKeys.BoardPieceId.GoldPile, TestTag.Tag.Enemy1)
        .CreatePiece(DataKeys.BoardPieceId.GoldPile, TestTag.Tag.Enemy2).DisableEnemyAI();

        BrainTest.AddPause(1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.RootWall, BrainTest.N * 3, Dice.Outcome.None);
        BrainTest.AddPause(3f); // Lets the animation finish


        // Sorcerer class, with the grabber placed under Enemy3's tag. Player1's turn is ended so
        // the grabber can act.
        BrainTest.NewTestCase("TestGrab", 1).SetCharacterClass(DataKeys.CharacterClass.Sorcerer)
        .CreatePiece(grabberEnemy, TestTag.Tag.Enemy3).DisableEnemyAI();

        BrainTest.CurrentPiece().EndTurn();

        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Grab, BrainTest.S * 6, Dice.Outcome.None);
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertPosition(7, 10);


        // Random value 50 and AI disabled. Player1 has 5 health and the bandit 2, so that a single
        // crit later in the case kills the bandit.
        BrainTest.NewTestCase("TestStealGold", 1).CreatePiece(DataKeys.BoardPieceId.Bandit, TestTag.Tag.Enemy1).SetRndAlwaysReturnValue(50f).DisableEnemyAI();
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetHealth(5);
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetHealth(2);
        // Gives Player1 exactly 50 gold before any move, so the later checks can follow the whole
        // 50 from the player to the bandit and back.
        BrainTest.CustomFunc(context =>
        {
            var player = BrainTest.GetPieceFromTag(TestTag.Tag.Player1);
            player.inventory.AddGold(50);
        });

        BrainTest.CurrentPiece().EndTurn();
        BrainTest.CurrentPiece().Action1().MoveRel(BrainTest.S * 2);
        // The bandit moves twice BrainTest.S and then steals with a forced Hit. The check after
        // the pause expects the StolenGold state on the bandit.
        BrainTest.CurrentPiece().Action2().UseAbility(DataKeys.AbilityKey.EnemyStealGold, BrainTest.S, Dice.Outcome.Hit);
        BrainTest.AddPause(1); // Lets the animation finish
        BrainTest.GetPiece(TestTag.Tag.Enemy1).AssertHasEffectState(DataKeys.EffectStateType.StolenGold, -1);
        BrainTest.CustomFunc(context =>
        {
            var player = BrainTest.GetPieceFromTag(TestTag.Tag.Player1);
            var enemy = BrainTest.GetPieceFromTag(TestTag.Tag.Enemy1);

            // All 50 is expected to change hands: 0 left on the player and 50 on the bandit.
            context.AssertEQ(player.inventory.GoldAmount, 0, "");
            context.AssertEQ(enemy.inventory.GoldAmount, 50, "");
        });
        BrainTest.EndTurnsUntil(TestTag.Tag.Player1);
        // Player1 strikes the 2-health bandit with a Crit, and the bandit is expected to be dead.
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.PlayerMelee, BrainTest.N, Dice.Outcome.Crit);
        BrainTest.GetPiece(TestTag.Tag.Enemy1).AssertIsDead();
        BrainTest.AddPause(1);
        BrainTest.CustomFunc(context =>
        {
            var player = BrainTest.GetPieceFromTag(TestTag.Tag.Player1);

            // Killing the bandit is expected to return the full 50 to Player1.
            context.AssertEQ(player.inventory.GoldAmount, 50, "");
        });
        // Hunter class against a Thug. The player gets 10 health and the thug 2, so one crit later
        // is enough to kill it.
        BrainTest.NewTestCase("TestStealCard", 1).SetCharacterClass(DataKeys.CharacterClass.Hunter).CreatePiece(DataKeys.BoardPieceId.Thug, TestTag.Tag.Enemy1).DisableEnemyAI();
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetHealth(10);
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetHealth(2);
        BrainTest.CustomFunc(context =>
        {

            // CardPowder is set to 0 before the Bone card is added. The two asserts right after
            // confirm the starting point: exactly one item on the player and none on the thug.
            BrainTest.gameContext.pieceAndTurnController.CardPowder.SetSyncedValue(0);
            var player = BrainTest.GetPieceFromTag(TestTag.Tag.Player1);
            player.TryAddAbilityToInventory(DataKeys.AbilityKey.Bone, false, false, MotherTracker.Context.None);
            context.AssertEQ(player.inventory.Items.Count, 1, "");

            var enemy = BrainTest.GetPieceFromTag(TestTag.Tag.Enemy1);
            context.AssertEQ(enemy.inventory.Items.Count, 0, "");
        });
        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
        BrainTest.CurrentPiece().Action1().MoveRel(BrainTest.S * 2);
        // The thug steals with a forced Hit. The StolenCard state is checked on the thug straight
        // after, before the pause.
        BrainTest.CurrentPiece().Action2().UseAbility(DataKeys.AbilityKey.EnemyStealCard, BrainTest.S, Dice.Outcome.Hit);
        BrainTest.GetPiece(TestTag.Tag.Enemy1).AssertHasEffectState(DataKeys.EffectStateType.StolenCard, -1);
        BrainTest.AddPause(1); // Lets the animation finish
        BrainTest.CustomFunc(context =>
        {
            var player = BrainTest.GetPieceFromTag(TestTag.Tag.Player1);
            var enemy = BrainTest.GetPieceFromTag(TestTag.Tag.Enemy1);

            // The single card is expected to have moved: 0 items on the player and 1 on the thug.
            context.AssertEQ(player.inventory.Items.Count, 0, "");
            context.AssertEQ(enemy.inventory.Items.Count, 1, "");
        });
        BrainTest.EndTurnsUntil(TestTag.Tag.Player1);
        // Killing the thug with a Crit is expected to put the card back, leaving the player with 1
        // item again.
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.PlayerMelee, BrainTest.N, Dice.Outcome.Crit);
        BrainTest.GetPiece(TestTag.Tag.Enemy1).AssertIsDead();
        BrainTest.AddPause(1);
        BrainTest.CustomFunc(context =>
        {
            var player = BrainTest.GetPieceFromTag(TestTag.Tag.Player1);

            context.AssertEQ(player.inventory.Items.Count, 1, "");
        });

        // HeroBard is created as Player1, with an ElvenMystic caster and an ElvenCultist under
        // Enemy5 as the piece to be moved.
        BrainTest.NewTestCase("TeleportEnemy_EnemyIsVisibleToPlayer_MovesEnemyCloseToPlayer", 1)
        .CreatePiece(DataKeys.BoardPieceId.HeroBard, TestTag.Tag.Player1)
        .CreatePiece(DataKeys.BoardPieceId.ElvenMystic, TestTag.Tag.Enemy1)
        .CreatePiece(DataKeys.BoardPieceId.ElvenCultist, TestTag.Tag.Enemy5)
        .SetRndAlwaysReturnValue(0).DisableEnemyAI();
        BrainTest.AddPause(5);
        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.TeleportEnemy, BrainTest.S * 3, Dice.Outcome.None);
        BrainTest.CustomFunc(context =>
        {
            // gridPos.min serves as each piece's tile. The check only requires the cultist to be
            // adjacent to the player, not on a particular tile.
            var playerPos = BrainTest.GetPieceFromTag(TestTag.Tag.Player1).gridPos.min;
            var teleportedPos = BrainTest.GetPieceFromTag(TestTag.Tag.Enemy5).gridPos.min;
            context.AssertTrue(IntPoint2D.AreAdjacent(playerPos, teleportedPos), "");
        });

        // Unlike most cases, enemy AI stays enabled here. The mystic starts at (14,3), and the
        // only check, after several moves and pauses, expects Enemy7 to end adjacent to Player1.
        BrainTest.NewTestCase("TeleportEnemy_TargetEnemyInFOW_MovesEnemyOutOfFOW", 1)
       .CreatePiece(DataKeys.BoardPieceId.ElvenMystic, TestTag.Tag.Enemy4)
        .CreatePiece(arrowEnemy, TestTag.Tag.Enemy7)
        .SetRndAlwaysReturnValue(0);
        BrainTest.GetPiece(TestTag.Tag.Enemy4).Init().SetPosition(14, 3);
        BrainTest.AddPause(2);
        BrainTest.CurrentPiece().Action1().MoveRel(BrainTest.N);
        BrainTest.CurrentPiece().Action2().MoveRel(BrainTest.S);
        BrainTest.CurrentPiece().EndTurn();
        BrainTest.AddPause(2);
        BrainTest.CurrentPiece().Action1().MoveRel(BrainTest.S);
        BrainTest.AddPause(2);
        BrainTest.CustomFunc((context =>
        {
            var playerPos = BrainTest.GetPieceFromTag(TestTag.Tag.Player1).gridPos.min;
            var enemyPos = BrainTest.GetPieceFromTag(TestTag.Tag.Enemy7).gridPos.min;
            context.AssertTrue(IntPoint2D.AreAdjacent(playerPos, enemyPos), "");
        }));

        // The random value is set before any piece is created. Two arrow enemies differ only in
        // power index: Enemy3 has 2 and Enemy5 has 10.
        BrainTest.NewTestCase("TeleportEnemy_GivenTwoEnemies_TeleportTheStrongerOne", 1)
        .SetRndAlwaysReturnValue(0)
        .CreatePiece(DataKeys.BoardPieceId.ElvenMystic, TestTag.Tag.Enemy1)
        .CreatePiece(weakerArrowEnemy, TestTag.Tag.Enemy3)
        .CreatePiece(strongerArrowEnemy, TestTag.Tag.Enemy5).DisableEnemyAI();
        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.TeleportEnemy, BrainTest.S * 3, Dice.Outcome.None);
        // The weaker Enemy3 is expected to stay on (7,11), while Enemy5 must have left (11,13).
        BrainTest.GetPiece(TestTag.Tag.Enemy3).AssertPosition(7, 11);
        BrainTest.GetPiece(TestTag.Tag.Enemy5).AssertNotAtPosition(11, 13);

        // The mystic under Enemy4 casts Banish one BrainTest.E away. The CustomFunc then expects
        // Enemy4's own fog-of-war view to be not visible.
        BrainTest.NewTestCase("Banish_MovesEnemyIntoFOW", 1).CreatePiece(DataKeys.BoardPieceId.ElvenMystic, TestTag.Tag.Enemy4).SetRndAlwaysReturnValue(0).DisableEnemyAI();
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Banish, BrainTest.E, Dice.Outcome.None);
        BrainTest.CustomFunc((context =>
        {
            context.AssertFalse(BrainTest.GetPieceFromTag(TestTag.Tag.Enemy4).GetPieceFogOfWar().IsVisible, "");
        }));
        // Enemy4 must have left (8,7) and still have 6 health.
        BrainTest.GetPiece(TestTag.Tag.Enemy4).AssertNotAtPosition(8, 7).AssertHasHealth(6);

        // Four heroes are created. Player3 is moved to (11,10), while Player4 keeps its tile
        // (20,4), which the checks expect to be unchanged after the cast.
        BrainTest.NewTestCase("Shuffle_SomePlayersVisible_VisiblePlayersSwitchLocation", 1).SetRndAlwaysReturnValue(0)
        .CreatePiece(DataKeys.BoardPieceId.ServantOfAlfaragh, TestTag.Tag.Enemy1)
        .CreatePiece(DataKeys.BoardPieceId.HeroGuardian, TestTag.Tag.Player1)
        .CreatePiece(DataKeys.BoardPieceId.HeroSorcerer, TestTag.Tag.Player2)
        .CreatePiece(DataKeys.BoardPieceId.HeroHunter, TestTag.Tag.Player3)
        .CreatePiece(DataKeys.BoardPieceId.HeroRogue, TestTag.Tag.Player4).DisableEnemyAI();
        BrainTest.GetPiece(TestTag.Tag.Player3).Init().SetPosition(11, 10);
        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Shuffle, BrainTest.SELF, Dice.Outcome.None);
        // Each of the first three players must leave its own tile: (7,5), (7,3) and (11,10).
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertNotAtPosition(7, 5);
        BrainTest.GetPiece(TestTag.Tag.Player2).AssertNotAtPosition(7, 3);
        BrainTest.GetPiece(TestTag.Tag.Player3).AssertNotAtPosition(11, 10);
        BrainTest.GetPiece(TestTag.Tag.Player4).AssertPosition(20, 4);

        // Each of the three moved players must also land on one of those same three tiles.
        // Combined with the checks above, this means the players trade tiles among themselves
        // rather than go elsewhere.
        BrainTest.CustomFunc(context =>
        {
            var p1 = new IntPoint2D(7, 5);
            var p2 = new IntPoint2D(7, 3);
            var p3 = new IntPoint2D(11, 10);
            var newPositions = new List<IntPoint2D> { p1, p2, p3 };

            context.AssertTrue(newPositions.Contains(BrainTest.GetPieceFromTag(TestTag.Tag.Player1).gridPos.min), "");
            context.AssertTrue(newPositions.Contains(BrainTest.GetPieceFromTag(TestTag.Tag.Player2).gridPos.min), "");
            context.AssertTrue(newPositions.Contains(BrainTest.GetPieceFromTag(TestTag.Tag.Player3).gridPos.min), "");
        });

        // The rogue is Player1 here and is given Stealthed with duration -1. Player3 and Player4
        // are placed at (11,10) and (3,10).
        BrainTest.NewTestCase("Shuffle_AllPlayersInLOSButRogueIsStealthed_OnlyShuffleNonStealthedPieces", 1).SetRndAlwaysReturnValue(0)
        .CreatePiece(DataKeys.BoardPieceId.ServantOfAlfaragh, TestTag.Tag.Enemy1)
        .CreatePiece(DataKeys.BoardPieceId.HeroRogue, TestTag.Tag.Player1)
        .CreatePiece(DataKeys.BoardPieceId.HeroSorcerer, TestTag.Tag.Player2)
        .CreatePiece(DataKeys.BoardPieceId.HeroHunter, TestTag.Tag.Player3)
        .CreatePiece(DataKeys.BoardPieceId.HeroGuardian, TestTag.Tag.Player4).DisableEnemyAI();
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetStatusEffect(DataKeys.EffectStateType.Stealthed, -1);
        BrainTest.GetPiece(TestTag.Tag.Player3).Init().SetPosition(11, 10);
        BrainTest.GetPiece(TestTag.Tag.Player4).Init().SetPosition(3, 10);
        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Shuffle, BrainTest.SELF, Dice.Outcome.None);
        // The stealthed rogue keeps (7,5), and the other three each leave their own tile.
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertPosition(7, 5);
        BrainTest.GetPiece(TestTag.Tag.Player2).AssertNotAtPosition(7, 3);
        BrainTest.GetPiece(TestTag.Tag.Player3).AssertNotAtPosition(11, 10);
        BrainTest.GetPiece(TestTag.Tag.Player4).AssertNotAtPosition(20, 4);

        // The three non-stealthed players must land somewhere among their own three starting
        // tiles, (7,3), (11,10) and (3,10).
        BrainTest.CustomFunc(context =>
        {
            var p1 = new IntPoint2D(7, 3);
            var p2 = new IntPoint2D(11, 10);
            var p3 = new IntPoint2D(3, 10);
            var newPositions = new List<IntPoint2D> { p1, p2, p3 };

            context.AssertTrue(newPositions.Contains(BrainTest.GetPieceFromTag(TestTag.Tag.Player2).gridPos.min), "");
            context.AssertTrue(newPositions.Contains(BrainTest.GetPieceFromTag(TestTag.Tag.Player3).gridPos.min), "");
            context.AssertTrue(newPositions.Contains(BrainTest.GetPieceFromTag(TestTag.Tag.Player4).gridPos.min), "");
        });
        // With a single hero on the board, Shuffle has no second player to trade with. The check
        // expects that player to leave (7,5) and drop to 9 health.
        BrainTest.NewTestCase("Shuffle_OnlyOneVisiblePlayer_PlayerIsBanished", 1).SetRndAlwaysReturnValue(0)
        .CreatePiece(DataKeys.BoardPieceId.ServantOfAlfaragh, TestTag.Tag.Enemy1)
        .CreatePiece(DataKeys.BoardPieceId.HeroSorcerer, TestTag.Tag.Player1).DisableEnemyAI();
        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Shuffle, BrainTest.SELF, Dice.Outcome.None);
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertNotAtPosition(7, 5).AssertHasHealth(9);

        // A gas lamp is created under Enemy2, with a Hunter hero as Player1.
        BrainTest.NewTestCase("TeleportLamps_MovesLampCloseToPlayerAndPopsIt", 1)
        .SetRndAlwaysReturnValue(0)
        .CreatePiece(DataKeys.BoardPieceId.ServantOfAlfaragh, TestTag.Tag.Enemy1)
        .CreatePiece(DataKeys.BoardPieceId.GasLamp, TestTag.Tag.Enemy2)
        .CreatePiece(DataKeys.BoardPieceId.HeroHunter, TestTag.Tag.Player1).DisableEnemyAI();
        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.TeleportLamp, BrainTest.S * 3, Dice.Outcome.None);
        // The lamp is expected to be dead, and Player1 to carry the Diseased state.
        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertIsDead();
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasEffectState(DataKeys.EffectStateType.Diseased, -1);

        // Random value 1. The hound under Enemy2 and the two cultists under Enemy3 and Enemy5 are
        // the candidates for Telekinesis.
        BrainTest.NewTestCase("Telekinesis_TwoEnemiesFarFromPlayerOneEnemyCloseToPlayer_MovesEnemiesThatAreFarAwayEnoughCloseToPlayer", 1)
        .SetRndAlwaysReturnValue(1)
        .CreatePiece(DataKeys.BoardPieceId.ServantOfAlfaragh, TestTag.Tag.Enemy1)
        .CreatePiece(DataKeys.BoardPieceId.ElvenHound, TestTag.Tag.Enemy2)
        .CreatePiece(DataKeys.BoardPieceId.ElvenCultist, TestTag.Tag.Enemy3)
        .CreatePiece(DataKeys.BoardPieceId.ElvenCultist, TestTag.Tag.Enemy5)
        .CreatePiece(DataKeys.BoardPieceId.HeroGuardian, TestTag.Tag.Player1).DisableEnemyAI();
        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Telekinesis, BrainTest.S * 3, Dice.Outcome.None);
        // The hound is expected to stay at (9,8), while both cultists must leave their tiles,
        // (12,5) and (11,13).
        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertPosition(9, 8);
        BrainTest.GetPiece(TestTag.Tag.Enemy3).AssertNotAtPosition(12, 5);
        BrainTest.GetPiece(TestTag.Tag.Enemy5).AssertNotAtPosition(11, 13);
        // Both moved cultists must end adjacent to Player1's tile.
        BrainTest.CustomFunc(context =>
        {
            var playerPos = BrainTest.GetPieceFromTag(TestTag.Tag.Player1).gridPos.min;
            context.AssertTrue(IntPoint2D.AreAdjacent(playerPos, BrainTest.GetPieceFromTag(TestTag.Tag.Enemy3).gridPos.min), "");
            context.AssertTrue(IntPoint2D.AreAdjacent(playerPos, BrainTest.GetPieceFromTag(TestTag.Tag.Enemy5).gridPos.min), "");
        });

        // Enemy AI stays on, and the goblin ranger is the only enemy. After three plain ends of
        // turn and a pause, Player3 is expected to drop from 5 to 4 health and the ranger to have
        // left (17,8).
        BrainTest.NewTestCase("TestRegressionEnemyShootThroughWall_Res-43135_", 1)
        .CreatePiece(DataKeys.BoardPieceId.HeroRogue, TestTag.Tag.Player3)
        .CreatePiece(DataKeys.BoardPieceId.HeroGuardian, TestTag.Tag.Player4)
        .CreatePiece(DataKeys.BoardPieceId.GoblinRanger, TestTag.Tag.Enemy7).SetRndAlwaysReturnValue(0);
        BrainTest.GetPiece(TestTag.Tag.Player3).Init().SetHealth(5);
        BrainTest.CurrentPiece().EndTurn();
        BrainTest.CurrentPiece().EndTurn();
        BrainTest.CurrentPiece().EndTurn();
        BrainTest.AddPause(2);
        BrainTest.GetPiece(TestTag.Tag.Player3).AssertHasHealth(4);
        BrainTest.GetPiece(TestTag.Tag.Enemy7).AssertNotAtPosition(17, 8);

        // Assassin class, random value 0, one petrify caster. After Petrify, Player1 is expected
        // to be Petrified with 1 health.
        BrainTest.NewTestCase("TestPetrify", 1).SetCharacterClass(DataKeys.CharacterClass.Assassin).SetRndAlwaysReturnValue(0)
        .CreatePiece(petrifyEnemy, TestTag.Tag.Enemy1).DisableEnemyAI();
        BrainTest.AddPause(1);
        BrainTest.CurrentPiece().EndTurn();
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Petrify, BrainTest.S * 3, Dice.Outcome.None); // Hit
        BrainTest.AddPause(1); // Lets the animation finish
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasEffectState(DataKeys.EffectStateType.Petrified, -1).AssertHasHealth(1);
        BrainTest.CurrentPiece().EndTurn();
        // Confirms that the turn passed back to the caster before the arrow is fired.
        BrainTest.CurrentPiece().AssertIsPiece(TestTag.Tag.Enemy1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.EnemyArrow, BrainTest.S * 3, Dice.Outcome.None); // Hit
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasHealth(1); // Dealt 2 damage to Petrified player with 1hp, should not do over kill damage
        BrainTest.CurrentPiece().Action2().UseAbility(DataKeys.AbilityKey.HealingPotion, BrainTest.S * 3, Dice.Outcome.None); // Hit
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasHealth(1); // Petrified players should not be able to use potions
        BrainTest.AddPause(2);

        // The same acid-spit case is registered twice, as TestAcidSpit_0 and TestAcidSpit_1. Each
        // copy installs its own random factory at the start.
        for (int i = 0; i < 2; ++i)
        {
            BrainTest.NewTestCase("TestAcidSpit_" + i, 1).CreatePiece(acidSpitterEnemy, TestTag.Tag.Enemy1)
                .SetCharacterClass(DataKeys.CharacterClass.Hunter);
            BrainTest.CustomFunc((context =>
            {
                // The factory ignores the seed it is given and always builds
                // RandomWithControlledSeed(5), so the acid layout checked below repeats on every
                // run.
                Rnd.SetFactory(seed => new RandomWithControlledSeed(5));
            }));

            BrainTest.CurrentPiece().EndTurn();
            BrainTest.AddPause(1);
            // The expected pattern is uneven: acid on (6,4), (7,6), (6,6) and (8,5); none on
            // (7,4), (8,4), (8,6) or (6,5).
            BrainTest.TileLayer().HasTileEffect(TileEffect.Acid, new IntPoint2D(6, 4));
            BrainTest.TileLayer().DontHaveTileEffect(TileEffect.Acid, new IntPoint2D(7, 4));
            BrainTest.TileLayer().DontHaveTileEffect(TileEffect.Acid, new IntPoint2D(8, 4));
            BrainTest.TileLayer().HasTileEffect(TileEffect.Acid, new IntPoint2D(7, 6));
            BrainTest.TileLayer().HasTileEffect(TileEffect.Acid, new IntPoint2D(6, 6));
            BrainTest.TileLayer().DontHaveTileEffect(TileEffect.Acid, new IntPoint2D(8, 6));
            BrainTest.TileLayer().DontHaveTileEffect(TileEffect.Acid, new IntPoint2D(6, 5));
            BrainTest.TileLayer().HasTileEffect(TileEffect.Acid, new IntPoint2D(8, 5));
            // Player1 is expected at 7 after the spitter's turn and 6 after the next end of turn,
            // so one more point is lost between the two checks.
            BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasHealth(7);
            BrainTest.CurrentPiece().EndTurn();
            BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasHealth(6);
        }


        // A rat king with 10 health and a rat, with a Hunter hero attacking.
        BrainTest.NewTestCase("TestSoulAbsorb", 1).CreatePiece(DataKeys.BoardPieceId.RatKing, TestTag.Tag.Enemy3)
        .CreatePiece(DataKeys.BoardPieceId.Rat, TestTag.Tag.Enemy4)
        .SetCharacterClass(DataKeys.CharacterClass.Hunter).DisableEnemyAI();
        BrainTest.GetPiece(TestTag.Tag.Enemy3).Init().SetHealth(10);
        // A Hit on the rat is expected to raise the rat king from 10 to 12 health.
        BrainTest.CurrentPiece().Action1().Attack(BrainTest.E, Dice.Outcome.Hit);
        BrainTest.GetPiece(TestTag.Tag.Enemy3).AssertHasHealth(12);


        // Player1 is moved to (17,5) and the rat king to (16,8) with 1 health. The rat sits under
        // Enemy7.
        BrainTest.NewTestCase("TestSoulAbsorb_whenRatKingOutOfSight", 1).CreatePiece(DataKeys.BoardPieceId.RatKing, TestTag.Tag.Enemy1)
        .CreatePiece(DataKeys.BoardPieceId.Rat, TestTag.Tag.Enemy7)
        .SetCharacterClass(DataKeys.CharacterClass.Guardian).DisableEnemyAI();
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetPosition(17, 5);
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetPosition(16, 8).SetHealth(1);
        BrainTest.AddPause(1);
        BrainTest.CurrentPiece().Action1().MoveRel(BrainTest.N + BrainTest.E);
        // After a move and a Hit on the rat, the king is expected at 3 health, the same gain of 2
        // as in the case above.
        BrainTest.CurrentPiece().Action2().Attack(BrainTest.N, Dice.Outcome.Hit);
        BrainTest.AddPause(2);
        BrainTest.GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(3);


        // One rat king, a nest, three Rat pieces and one ScabRat. The random factory is fixed as
        // in the acid cases.
        BrainTest.NewTestCase("TestVerminFrenzy", 1).CreatePiece(DataKeys.BoardPieceId.RatKing, TestTag.Tag.Enemy1)
        .CreatePiece(DataKeys.BoardPieceId.RatNest, TestTag.Tag.Enemy2)
        .CreatePiece(DataKeys.BoardPieceId.Rat, TestTag.Tag.Enemy3)
        .CreatePiece(DataKeys.BoardPieceId.Rat, TestTag.Tag.Enemy4)
        .CreatePiece(DataKeys.BoardPieceId.ScabRat, TestTag.Tag.Enemy5)
        .CreatePiece(DataKeys.BoardPieceId.Rat, TestTag.Tag.Enemy6).DisableEnemyAI();
        BrainTest.CustomFunc((context =>
        {
            Rnd.SetFactory(seed => new RandomWithControlledSeed(5));
        }));
        BrainTest.AddPause(1);
        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.VerminFrenzy, BrainTest.S * 3, Dice.Outcome.None);
        // The expected results: Player1 becomes FrenzyTarget for 3 turns, the nest gets no state,
        // and Enemy3, Enemy4 and Enemy5 get Frenzy for 3. Enemy6, also a Rat, is expected to get
        // none.
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasEffectState(DataKeys.EffectStateType.FrenzyTarget, 3);
        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertDontHaveEffectState(DataKeys.EffectStateType.FrenzyTarget);
        BrainTest.GetPiece(TestTag.Tag.Enemy3).AssertHasEffectState(DataKeys.EffectStateType.Frenzy, 3);
        BrainTest.GetPiece(TestTag.Tag.Enemy4).AssertHasEffectState(DataKeys.EffectStateType.Frenzy, 3);
        BrainTest.GetPiece(TestTag.Tag.Enemy5).AssertHasEffectState(DataKeys.EffectStateType.Frenzy, 3);
        BrainTest.GetPiece(TestTag.Tag.Enemy6).AssertDontHaveEffectState(DataKeys.EffectStateType.Frenzy);
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasEffectState(DataKeys.EffectStateType.FrenzyTarget, 3);
        BrainTest.AddPause(1);

        // A rat king alone. Even with no rats to frenzy, Player1 is expected to receive
        // FrenzyTarget for 3.
        BrainTest.NewTestCase("TestVerminFrenzy_withTooFewRatsInSight", 1).CreatePiece(DataKeys.BoardPieceId.RatKing, TestTag.Tag.Enemy1).DisableEnemyAI();
        BrainTest.CustomFunc((context =>
        {
            Rnd.SetFactory(seed => new RandomWithControlledSeed(5));
        }));
        BrainTest.AddPause(5);
        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.VerminFrenzy, BrainTest.S * 3, Dice.Outcome.None);
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasEffectState(DataKeys.EffectStateType.FrenzyTarget, 3);
        BrainTest.AddPause(3);

        // Hunter class, with Player1 set to 8 health before the bomb.
        BrainTest.NewTestCase("TestRatBomb", 1).CreatePiece(DataKeys.BoardPieceId.RatKing, TestTag.Tag.Enemy3).SetCharacterClass(DataKeys.CharacterClass.Hunter).DisableEnemyAI();
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetHealth(8);
        BrainTest.CurrentPiece().EndTurn();
        BrainTest.CustomFunc((context =>
        {
            Rnd.SetFactory(seed => new RandomWithControlledSeed(5));

        }));
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.RatBomb, BrainTest.S * 6, Dice.Outcome.None);
        // The bomb is expected to take Player1 from 8 to 5.
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasHealth(5);
        BrainTest.CustomFunc((context =>
        {
            // Counts only pieces in the turn queue that have the Rat piece type. The expected
            // total of 5 covers the pieces created by the bomb, as no rats are created by the
            // setup.
            Piece[] p = BrainTest.gameContext.pieceAndTurnController.GetPieces(PieceAndTurnController.SearchPiece.TurnQueue, piece => piece.HasPieceType(DataKeys.PieceType.Rat));
            context.AssertEQ(p.Length, 5, "");
        }));

        // Frostball with a forced Miss. No assertion follows; the case only runs the cast and
        // pauses.
        BrainTest.NewTestCase("TestIceElementalMisses", 1).CreatePiece(DataKeys.BoardPieceId.IceElemental, TestTag.Tag.Enemy1).DisableEnemyAI();
        BrainTest.CurrentPiece().EndTurn();
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.EnemyFrostball, BrainTest.S * 3, Dice.Outcome.Miss);

        BrainTest.AddPause(2f);

        // AI stays on, and the turn change alone triggers the cultist spawn.
        BrainTest.NewTestCase("TestRaiseCultists", 1).CreatePiece(rootEnemy, TestTag.Tag.Enemy1).SetRndAlwaysReturnValue(0);
        BrainTest.CurrentPiece().EndTurn();

        BrainTest.CustomFunc((context =>
        {
            // 4 pieces are expected on Team.Two after one turn.
            context.AssertEQ(BrainTest.gameContext.pieceAndTurnController.GetTeamPieces(Team.Two).Count, 4, "");
        }));

        BrainTest.AddPause(1f);

        BrainTest.NewTestCase("TestEnemyHealSelf", 1).SetRndAlwaysReturnValue(0).CreatePiece(healSelf, TestTag.Tag.Enemy1);
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetHealth(1);
        BrainTest.CustomFunc((context =>
        {
            // Adds a HealthPotion stat straight through the piece's effectSink, since the enemy
            // has no other way to obtain one.
            BrainTest.GetPieceFromTag(TestTag.Tag.Enemy1).effectSink.AddStat(Stats.Type.HealthPotion, 1f, 0, 1f);
        }));

        BrainTest.CurrentPiece().EndTurn();
        // From 1 to 8 health after a single turn with the Heal behaviour.
        BrainTest.GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(8);

        // Assassin class with 5 health, against the brute with attack damage 4. AI stays on so
        // that ending turns drives the prepare and rush.
        BrainTest.NewTestCase("TestGoblinBrutCharge", 1).SetRndAlwaysReturnValue(0).SetCharacterClass(DataKeys.CharacterClass.Assassin).CreatePiece(goblinBrute, TestTag.Tag.Enemy1);
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetHealth(5);

        BrainTest.CurrentPiece().EndTurn(); // Goblin prepares
        BrainTest.GetPiece(TestTag.Tag.Enemy1).AssertHasEffectState(DataKeys.EffectStateType.AbilityBuildUp, -1);

        BrainTest.CurrentPiece().EndTurn(); // Goblin rushes
        BrainTest.AddPause(1f);
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertNotAtPosition(7, 5);
        // The brute ends on (7,4), Player1 must have left (7,5), and 5 - 4 leaves Player1 with 1
        // health.
        BrainTest.GetPiece(TestTag.Tag.Enemy1).AssertPosition(7, 4);
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasHealth(1);

        // The brute sits under Enemy3's tag, which starts it further away. The pauses are longer,
        // and the same damage outcome of 1 health is expected.
        BrainTest.NewTestCase("TestGoblinBrutChargeLongRange", 1).SetRndAlwaysReturnValue(0).SetCharacterClass(DataKeys.CharacterClass.Assassin).CreatePiece(goblinBrute, TestTag.Tag.Enemy3);
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetHealth(5);
        BrainTest.CurrentPiece().EndTurn(); // Goblin prepares
        BrainTest.AddPause(1f);
        BrainTest.GetPiece(TestTag.Tag.Enemy3).AssertHasEffectState(DataKeys.EffectStateType.AbilityBuildUp, -1);
        BrainTest.CurrentPiece().EndTurn(); // Goblin rushes
        BrainTest.AddPause(5f);
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertNotAtPosition(7, 5);
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasHealth(1);

        // The brute is moved to (7,20). After both turns, it is expected to keep that tile and
        // Player1 to keep (7,5) and 5 health.
        BrainTest.NewTestCase("TestGoblinBrutCharge_PlayerOutOfReach", 1).SetRndAlwaysReturnValue(0).SetCharacterClass(DataKeys.CharacterClass.Assassin).CreatePiece(goblinBrute, TestTag.Tag.Enemy1);
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetPosition(7, 20);
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetHealth(5);
        BrainTest.CurrentPiece().EndTurn(); // Goblin prepares
        BrainTest.AddPause(0.3f);
        BrainTest.CurrentPiece().EndTurn(); // Goblin rushes
        BrainTest.AddPause(1f);
        //Nothing should happen since player was out of reach for goblin prepare block
        BrainTest.GetPiece(TestTag.Tag.Enemy1).AssertPosition(7, 20);
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertPosition(7, 5).AssertHasHealth(5);

        BrainTest.NewTestCase("TestGoblinBrutCharge_AfterPlayerMovedOutOfSight", 1).SetRndAlwaysReturnValue(0).SetCharacterClass(DataKeys.CharacterClass.Assassin)
            .CreatePiece(goblinBrute, TestTag.Tag.Enemy1);
        // Player1 starts at (7,3) with 5 health, then moves away between the prepare turn and the
        // rush.
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetHealth(5).SetPosition(7, 3);
        BrainTest.CurrentPiece().EndTurn(); // Goblin prepares
        BrainTest.CurrentPiece().Action1().MoveRel(BrainTest.N + BrainTest.W * 3);// Player moves
        BrainTest.CurrentPiece().EndTurn();// Goblin rushes
        // The brute is expected to rush to (7,3), the player's tile at the time it prepared, not
        // the player's new tile.
        BrainTest.GetPiece(TestTag.Tag.Enemy1).AssertPosition(7, 3);
        BrainTest.AddPause(0.1f);
        // Checks that the brute stays visible after rushing: both its fog-of-war view and the
        // wobbleAnimator's GameObject must be active.
        BrainTest.CustomFunc(context =>
        {
            Piece p = BrainTest.GetPieceFromTag(TestTag.Tag.Enemy1);
            context.AssertTrue(p.GetPieceFogOfWar().IsVisible, "pieceFogOfWarVisible");
            context.AssertTrue(p.GetPieceInternalAssets().wobbleAnimator.gameObject.activeInHierarchy, "wobbleHolder visible");
        });
        BrainTest.AddPause(1f);

        BrainTest.NewTestCase("TestGoblinBrutCharge_PlayerMovesOutOfRange", 1).SetRndAlwaysReturnValue(0).SetCharacterClass(DataKeys.CharacterClass.Assassin)
            .CreatePiece(goblinBrute, TestTag.Tag.Enemy1);
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetHealth(5);
        // The brute starts at (7,11) and prepares. Player1 then moves three BrainTest.S steps, and
        // the brute is expected to end on (7,5).
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetPosition(7, 11);
        BrainTest.CurrentPiece().EndTurn(); // Goblin prepares
        BrainTest.GetPiece(TestTag.Tag.Enemy1).AssertHasEffectState(DataKeys.EffectStateType.AbilityBuildUp, -1);
        BrainTest.CurrentPiece().Action1().MoveRel(BrainTest.S * 3);// Player moves
        BrainTest.CurrentPiece().EndTurn();// Goblin rushes
        BrainTest.AddPause(1f);
        BrainTest.GetPiece(TestTag.Tag.Enemy1).AssertPosition(7, 5);

        // The brute has 6 health. Player1 places a BoobyTrap one BrainTest.S away before the brute
        // prepares, then moves aside.
        BrainTest.NewTestCase("TestGoblinBrutChargeIntoProximityMine", 1).SetRndAlwaysReturnValue(0).SetCharacterClass(DataKeys.CharacterClass.Assassin).CreatePiece(goblinBrute, TestTag.Tag.Enemy1);
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetHealth(6);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.BoobyTrap, BrainTest.S, Dice.Outcome.None);
        BrainTest.CurrentPiece().EndTurn(); // Goblin prepares
        BrainTest.CurrentPiece().Action1().MoveRel(BrainTest.S + BrainTest.W * 3);// Player moves
        BrainTest.CurrentPiece().EndTurn();// Goblin rushes
        BrainTest.AddPause(1f);
        // Rushing through the trap is expected to leave the brute at 1 health, 5 below its 6.
        BrainTest.GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(1);

        // Player1 moves three BrainTest.E steps after the brute prepares. The brute is expected to
        // end on (10,4).
        BrainTest.NewTestCase("TestGoblinBrutCharge_AfterPlayerMoved", 1).SetRndAlwaysReturnValue(0).SetCharacterClass(DataKeys.CharacterClass.Assassin).CreatePiece(goblinBrute, TestTag.Tag.Enemy1);
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetHealth(5);
        BrainTest.CurrentPiece().EndTurn(); // Goblin prepares
        BrainTest.CurrentPiece().Action1().MoveRel(BrainTest.E * 3);// Player moves
        BrainTest.CurrentPiece().EndTurn();// Goblin rushes
        BrainTest.AddPause(1f);
        BrainTest.GetPiece(TestTag.Tag.Enemy1).AssertPosition(10, 4);

        BrainTest.NewTestCase("TestGoblinBrutCharge_PlayerInUnpushableSpot", 1).SetRndAlwaysReturnValue(0).SetCharacterClass(DataKeys.CharacterClass.Assassin).CreatePiece(goblinBrute, TestTag.Tag.Enemy2);
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetHealth(5);
        // CurrentPiece() here is the piece holding the first turn. It is moved to (13,6), and the
        // check after the rush expects Enemy2 not to be on (13,6).
        BrainTest.CurrentPiece()
             .Init()
            .SetPosition(13, 6);

        BrainTest.CurrentPiece().EndTurn(); // Goblin prepares
        BrainTest.CurrentPiece().EndTurn(); // Goblin rushes
        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertNotAtPosition(13, 6);

        BrainTest.NewTestCase("TestGoblinBrutCharge_Regression_dontEndUpOnTopOfEachOther", 1).SetRndAlwaysReturnValue(0).SetCharacterClass(DataKeys.CharacterClass.Assassin).CreatePiece(goblinBrute, TestTag.Tag.Enemy1);
        // The brute is at (10,6) and Player1 at (6,7). The check after the rush only requires the
        // two to be on different tiles.
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetPosition(10, 6);
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetHealth(5).SetPosition(6, 7);
        BrainTest.CurrentPiece().EndTurn(); // Goblin prepares
        BrainTest.CurrentPiece().EndTurn(); // Goblin rushes
        BrainTest.CustomFunc((context =>
        {
            IntPoint2D playerPos = BrainTest.GetPieceTileCoordinates(TestTag.Tag.Player1);
            IntPoint2D goblinPos = BrainTest.GetPieceTileCoordinates(TestTag.Tag.Enemy1);
            context.AssertNE(playerPos, goblinPos, "");
        }
        ));
        BrainTest.AddPause(1f);

        // AI stays on. Enemy1 is Confused indefinitely and Enemy2 has 2 health.
        BrainTest.NewTestCase("AssertCharmedEnemiesDealDamage", 1).CreatePiece(DataKeys.BoardPieceId.GoblinFighter, TestTag.Tag.Enemy1)
        .CreatePiece(DataKeys.BoardPieceId.GoblinFighter, TestTag.Tag.Enemy2);
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetStatusEffect(DataKeys.EffectStateType.Confused, -1);
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetHealth(2);
        BrainTest.AddPause(1f); // Lets the animation finish
        BrainTest.CurrentPiece().EndTurn();
        BrainTest.EndTurnsUntil(TestTag.Tag.Player1);
        BrainTest.AddPause(1f); // Lets the animation finish
        // After the enemies have played, Enemy2 is expected to be dead, so the confused goblin's
        // attack lands on its own side.
        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertIsDead();
        BrainTest.AddPause(1f); // Lets the animation finish

        // Player1 and Enemy2 both start at 3 health, and the draining-kiss piece is Confused.
        BrainTest.NewTestCase("AssertCharmedDrainingKissGivesUsHP", 1).SetCharacterClass(DataKeys.CharacterClass.Assassin)
        .CreatePiece(drainingKissEnemy, TestTag.Tag.Enemy1)
        .CreatePiece(arrowEnemy, TestTag.Tag.Enemy2).SetRndAlwaysReturnValue(0);
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetHealth(3);
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetHealth(3);
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetStatusEffect(DataKeys.EffectStateType.Confused, -1); // Enemy1
        BrainTest.CurrentPiece().EndTurn();
        BrainTest.CurrentPiece().EndTurn();
        BrainTest.AddPause(1.5f); // Lets the animation finish
        // Player1 is expected to rise from 3 to 5, so while confused the drain pays the player the
        // same 2 points that TestDrainingKiss moves between pieces.
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasHealth(5);

        BrainTest.NewTestCase("AssertCharmedDrainingKiss_OutOfRange", 1).SetCharacterClass(DataKeys.CharacterClass.Assassin)
        .CreatePiece(drainingKissEnemy, TestTag.Tag.Enemy1)
        .CreatePiece(arrowEnemy, TestTag.Tag.Enemy2).SetRndAlwaysReturnValue(0);
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetHealth(3);
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetHealth(3);
        // The drainer is not Confused here. It has 3 health and is moved to (7,23).
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetHealth(3).SetPosition(7, 23); // Enemy1

        BrainTest.CustomFunc((context =>
         {
             // Bloodhound mode and WakeUp are set so that the drainer acts even from its distant
             // tile.
             BrainTest.GetPieceFromTag(TestTag.Tag.Enemy1).pieceAI.memory.EnableBloodhound();
             BrainTest.GetPieceFromTag(TestTag.Tag.Enemy1).pieceAI.memory.WakeUp();
         }));
        BrainTest.CurrentPiece().EndTurn(); // drain kiss time
        BrainTest.CurrentPiece().EndTurn(); // arrow time
        BrainTest.AddPause(1.5f); // Lets the animation finish
        // Both Player1 and the drainer keep 3, so no drain happens out of range.
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasHealth(3);
        BrainTest.GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(3);

        // The arrow enemy, a possible beneficiary, is moved to (7,23). The drainer, Player1 and
        // the arrow enemy all start at 3.
        BrainTest.NewTestCase("AssertCharmedDrainingKiss_BeneficiaryOutOfRange", 1)
        .CreatePiece(drainingKissEnemy, TestTag.Tag.Enemy1)
        .CreatePiece(arrowEnemy, TestTag.Tag.Enemy2).SetCharacterClass(DataKeys.CharacterClass.Assassin).SetRndAlwaysReturnValue(0);
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetHealth(3);
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetHealth(3);
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetHealth(3).SetPosition(7, 23);

        BrainTest.CustomFunc((context =>
        {
            BrainTest.GetPieceFromTag(TestTag.Tag.Enemy1).pieceAI.memory.EnableBloodhound();
            BrainTest.GetPieceFromTag(TestTag.Tag.Enemy1).pieceAI.memory.WakeUp();
        }));
        BrainTest.CurrentPiece().EndTurn();
        BrainTest.AddPause(1.5f); // Lets the animation finish
        // The drainer takes the 2 points itself, going from 3 to 5. The distant arrow enemy keeps
        // 3, and Player1 drops from 3 to 1.
        BrainTest.GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(5);
        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertHasHealth(3);
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasHealth(1);

        // AI stays on. After one end of turn, Player1 is expected to drop from 4 to 3 and the
        // ranger to be on (7,11).
        BrainTest.NewTestCase("TestRangedAttack_attackPlayer", 1).SetCharacterClass(DataKeys.CharacterClass.Assassin).CreatePiece(DataKeys.BoardPieceId.GoblinRanger, TestTag.Tag.Enemy3);
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetHealth(4);
        BrainTest.CurrentPiece().EndTurn();
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasHealth(3);
        BrainTest.GetPiece(TestTag.Tag.Enemy3).AssertPosition(7, 11);
        BrainTest.AddPause(1); // Lets the animation finish

        // The ranger is under Enemy4's tag. Health is set through SetStat here rather than
        // SetHealth.
        BrainTest.NewTestCase("TestRangedAttack_attackPlayerTooClose", 1).SetCharacterClass(DataKeys.CharacterClass.Assassin).CreatePiece(DataKeys.BoardPieceId.GoblinRanger, TestTag.Tag.Enemy4);
        BrainTest.AddPause(5);
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetStat(Stats.Type.Health, 4);
        BrainTest.CurrentPiece().EndTurn();
        BrainTest.AddPause(1);
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasHealth(3);
        // GetPosition passes the ranger's current tile to the callback. The line length from the
        // fixed playerPos (7,5), as returned by Bresenhams, must be above 1, otherwise the case
        // throws a BrainTestException carrying the measured value.
        BrainTest.GetPiece(TestTag.Tag.Enemy4).GetPosition((pos, success) =>
        {
            var dist = IntPoint2D.Bresenhams(playerPos, pos).Length;
            if (dist <= 1)
            {
                throw new BrainTestException("Enemy needs to move away before attacking", "dist > 1", dist.ToString());
            }
        });
        BrainTest.AddPause(1); // Lets the animation finish

        BrainTest.NewTestCase("TestRangedAttack_asSecondAction", 1).SetCharacterClass(DataKeys.CharacterClass.Assassin).CreatePiece(DataKeys.BoardPieceId.GoblinRanger, TestTag.Tag.Enemy6);
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetStat(Stats.Type.Health, 4);
        // Wakes the ranger under Enemy6 before the level heat maps are rebuilt for this case.
        BrainTest.CustomFunc(context =>
        {
            BrainTest.GetPieceFromTag(TestTag.Tag.Enemy6).pieceAI.memory.WakeUp();
        });
        // Recomputes the entry and exit heat maps from the board's tileSet, using TileRect(5,1)
        // and TileRect(21,20) as the two areas.
        BrainTest.CustomFunc((c) => BrainTest.gameContext.boardModel.levelHeatMaps.UpdateEntryExitHeatmaps(BrainTest.gameContext.boardModel.tileSet, new TileRect(5, 1), new TileRect(21, 20)));
        BrainTest.CustomFunc((context =>
        {
            // Here the factory returns StubbedRandom(5) and ignores the seed. The check then
            // expects Player1 to drop from 4 to 3.
            Rnd.SetFactory(seed => new StubbedRandom(5));
        }));
        BrainTest.CurrentPiece().EndTurn();
        BrainTest.AddPause(1);
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasHealth(3);

        BrainTest.NewTestCase("TestRangedAttack_respectPlayerOutOfRange_whenBloodhound", 1).SetCharacterClass(DataKeys.CharacterClass.Assassin).CreatePiece(DataKeys.BoardPieceId.GoblinRanger, TestTag.Tag.Enemy3);
        // Player1 is at (6,0) and the ranger at (15,23), far apart. Even with Bloodhound and
        // WakeUp, Player1 is expected to keep 4 health.
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetHealth(4).SetPosition(6, 0);
        BrainTest.GetPiece(TestTag.Tag.Enemy3).Init().SetPosition(15, 23);
        BrainTest.CustomFunc(context =>
        {
            PieceMemory memory = BrainTest.GetPieceFromTag(TestTag.Tag.Enemy3).pieceAI.memory;
            memory.EnableBloodhound();
            memory.WakeUp();
        });
        BrainTest.CurrentPiece().EndTurn();
        BrainTest.AddPause(1);
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasHealth(4);
        BrainTest.AddPause(1); // Lets the animation finish

        // Random value 0 and a single Rat. After one end of turn, Player1 is expected to drop from
        // 5 to 4.
        BrainTest.NewTestCase("TestRatAttackAndRetreat", 1).SetCharacterClass(DataKeys.CharacterClass.Assassin).CreatePiece(DataKeys.BoardPieceId.Rat, TestTag.Tag.Enemy2).SetRndAlwaysReturnValue(0);
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetHealth(5);
        BrainTest.CurrentPiece().EndTurn();
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasHealth(4);
        // The rat's distance from the fixed (7,5) must exceed 1, so it has not stayed on an
        // adjacent tile.
        BrainTest.CustomFunc(context =>
        {
            float dist = IntPoint2D.Distance(BrainTest.GetPieceTileCoordinates(TestTag.Tag.Enemy2), playerPos);
            context.AssertTrue(dist > 1, $"Dist>1 (but was {dist}");
        });
        BrainTest.AddPause(1);

        BrainTest.NewTestCase("TestStepInAcidGeneratesDamage", 1).DisableEnemyAI().SetCharacterClass(DataKeys.CharacterClass.Assassin).CreatePiece(enemyPrefab, TestTag.Tag.Enemy1);
        // Three acid tiles are placed before the pause: one beside playerPos and two next to
        // acidReferencePos.
        BrainTest.TileLayer().AddTileEffect(TileEffect.Acid, new TileRect(playerPos + BrainTest.E));
        BrainTest.TileLayer().AddTileEffect(TileEffect.Acid, new TileRect(acidReferencePos + BrainTest.E));
        BrainTest.TileLayer().AddTileEffect(TileEffect.Acid, new TileRect(acidReferencePos + BrainTest.E * 2));
        BrainTest.AddPause(1);
        BrainTest.TileLayer().HasTileEffect(TileEffect.Acid, playerPos + BrainTest.E);
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetHealth(4);
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetHealth(4);
        // Player1, at 4 health, steps onto the acid beside it. It is expected to lose 1 point and
        // the acid on that tile to be gone.
        BrainTest.CurrentPiece().Action1().MoveRel(BrainTest.E);

        BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasHealth(3);

        BrainTest.TileLayer().DontHaveTileEffect(TileEffect.Acid, playerPos + BrainTest.E);
        // Ending the turn must not cost Player1 another point.
        BrainTest.CurrentPiece().EndTurn();
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasHealth(3);
        BrainTest.TileLayer().HasTileEffect(TileEffect.Acid, acidReferencePos + BrainTest.E);
        // The next two moves are made by whichever piece then holds the turn; the checks expect
        // that piece to be Enemy1. Each acid tile costs it 1 point (4 to 3 to 2) and disappears
        // after being entered.
        BrainTest.CurrentPiece().Action1().MoveRel(BrainTest.E);
        BrainTest.AddPause(2);
        BrainTest.TileLayer().DontHaveTileEffect(TileEffect.Acid, acidReferencePos + BrainTest.E);
        BrainTest.GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(3);
        BrainTest.CurrentPiece().Action1().MoveRel(BrainTest.E);
        BrainTest.GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(2);
        BrainTest.TileLayer().DontHaveTileEffect(TileEffect.Acid, acidReferencePos + BrainTest.E * 2);
        BrainTest.AddPause(1);


        // A second player built from the default player configuration, added as Player2 in the
        // next case.
        var playerPrefab = BrainTest.ConfigurePieceConfigDTO().SetupPlayer();
        BrainTest.NewTestCase("TestPoisonedResultsInDowned", 1).DisableEnemyAI().SetCharacterClass(DataKeys.CharacterClass.Assassin)
        .CreatePiece(playerPrefab, TestTag.Tag.Player2);
        // Player1 at 1 health and Diseased for 1 turn. After one end of turn, it is expected to be
        // in the Downed state.
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetHealth(1);
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetStatusEffect(DataKeys.EffectStateType.Diseased, 1);

        BrainTest.AddPause(1);
        BrainTest.CurrentPiece().EndTurn();
        BrainTest.AddPause(1);
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasEffectState(DataKeys.EffectStateType.Downed, -1);
        BrainTest.AddPause(1);

        // After the current piece moves three BrainTest.W steps and ends its turn, the whole turn
        // queue must hold exactly 2 pieces, so no cultist has been added.
        BrainTest.NewTestCase("TestRaiseNoCultistsOutOfSight", 1).CreatePiece(rootEnemy, TestTag.Tag.Enemy1).SetRndAlwaysReturnValue(0);
        BrainTest.CurrentPiece().Action1().MoveRel(BrainTest.W * 3);
        BrainTest.CurrentPiece().EndTurn();

        BrainTest.CustomFunc((context =>
        {
            Piece[] p = BrainTest.gameContext.pieceAndTurnController.GetPieces(PieceAndTurnController.SearchPiece.TurnQueue, piece => true);
            context.AssertEQ(p.Length, 2, "");
        }));
        // Moves back by the same number of steps as before.
        BrainTest.CurrentPiece().Action1().MoveRel(BrainTest.E * 3);

        BrainTest.AddPause(1);

        // Player1 is set to 6 health, and the bite uses the zero-damage configuration.
        BrainTest.NewTestCase("TestDiseasedBite", 1).SetCharacterClass(DataKeys.CharacterClass.Assassin).CreatePiece(diseasedBite, TestTag.Tag.Enemy4).SetRndAlwaysReturnValue(0);
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetStat(Stats.Type.Health, 6);
        BrainTest.CurrentPiece().EndTurn();
        BrainTest.AddPause(1);
        // The biter's health is set to 0 after its turn, so from here on only the disease acts on
        // Player1.
        BrainTest.GetPiece(TestTag.Tag.Enemy4).Init().SetStat(Stats.Type.Health, 0);
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasEffectState(DataKeys.EffectStateType.Diseased, 3);
        BrainTest.CurrentPiece().EndTurn();
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasEffectState(DataKeys.EffectStateType.Diseased, 2);
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasHealth(5);
        BrainTest.CurrentPiece().EndTurn();
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasEffectState(DataKeys.EffectStateType.Diseased, 1);
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasHealth(4);
        BrainTest.CurrentPiece().EndTurn();
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertDontHaveEffectState(DataKeys.EffectStateType.Diseased);
        BrainTest.AddPause(1);



        // A Hunter with a normal Hit against the 10-health weakenEnemy is expected to take it to
        // 7.
        BrainTest.NewTestCase("TestWeaken", 1).SetRndAlwaysReturnValue(0).SetCharacterClass(DataKeys.CharacterClass.Hunter).CreatePiece(weakenEnemy, TestTag.Tag.Enemy1);
        BrainTest.GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(10);
        BrainTest.CurrentPiece().Action1().Attack(BrainTest.N * 3, Dice.Outcome.Hit);
        BrainTest.AddPause(1);
        BrainTest.GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(7);
        BrainTest.CurrentPiece().EndTurn();
        // Check() on the current piece expects Weaken1Turn. The next Hit only takes the enemy from
        // 7 to 6, a single point instead of 3.
        BrainTest.CurrentPiece().Check().AssertHasEffectState(DataKeys.EffectStateType.Weaken1Turn, -1);
        BrainTest.CurrentPiece().Action1().Attack(BrainTest.N * 3, Dice.Outcome.Hit);
        BrainTest.GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(6);
        BrainTest.AddPause(1);

        BrainTest.NewTestCase("TestLeech", 1).SetCharacterClass(DataKeys.CharacterClass.Assassin).CreatePiece(leechEnemy, TestTag.Tag.Enemy4).SetRndAlwaysReturnValue(0);
        // These four ints state the leech arithmetic in one place: the player loses exactly the
        // damage the leech gains.
        int p_hp_initial = 6;
        int e_hp_initial = 1;
        int e_attackDmg = 4;
        int p_hp_afterAttack = p_hp_initial - e_attackDmg;
        int e_hp_afterAttack = e_hp_initial + e_attackDmg;
        BrainTest.AddPause(2f);
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetHealth(p_hp_initial);
        BrainTest.GetPiece(TestTag.Tag.Enemy4).Init().SetHealth(e_hp_initial);
        // The comment on this line says Goblin, but the piece ending its turn here is Player1,
        // which hands the turn to the leech.
        BrainTest.CurrentPiece().EndTurn(); // Goblin prepares
        BrainTest.AddPause(8f); // Lets the animation finish
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasHealth(p_hp_afterAttack);
        BrainTest.GetPiece(TestTag.Tag.Enemy4).AssertHasHealth(e_hp_afterAttack);
        BrainTest.AddPause(1);

        // The drainer attacks Player1 at 4 health, and Enemy2 at 1 health is the beneficiary.
        BrainTest.NewTestCase("TestDrainingKiss", 1).SetCharacterClass(DataKeys.CharacterClass.Assassin).CreatePiece(drainingKissEnemy, TestTag.Tag.Enemy1).CreatePiece(enemyPrefab, TestTag.Tag.Enemy2).SetRndAlwaysReturnValue(0);
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetHealth(1);
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetHealth(4);
        BrainTest.CurrentPiece().EndTurn(); // Goblin prepares
        // Enemy2 goes from 1 to 3, and Player1 from 4 to 2.
        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertHasHealth(3);
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasHealth(2);

        // The arrow enemy sits under Enemy6's tag, which places it where the drainer is not meant
        // to reach it. It must keep its 1 health.
        BrainTest.NewTestCase("TestDrainingKiss_dontDrainToPiecesOutOfSight", 1).CreatePiece(arrowEnemy, TestTag.Tag.Enemy6).CreatePiece(drainingKissEnemy, TestTag.Tag.Enemy1).SetRndAlwaysReturnValue(0);
        BrainTest.GetPiece(TestTag.Tag.Enemy6).Init().SetHealth(1);
        BrainTest.CurrentPiece().EndTurn();
        BrainTest.GetPiece(TestTag.Tag.Enemy6).AssertHasHealth(1);

        // A GiantSlime with AI on. After one end of turn, Team.Two must hold 2 pieces.
        BrainTest.NewTestCase("TestSpawnSlimeOnTick", 1).SetRndAlwaysReturnValue(0).CreatePiece(DataKeys.BoardPieceId.GiantSlime, TestTag.Tag.Enemy1);
        BrainTest.CurrentPiece().EndTurn();
        BrainTest.CustomFunc((context =>
        {
            Piece slime = BrainTest.GetPieceFromTag(TestTag.Tag.Enemy1);

            List<Piece> team2 = BrainTest.gameContext.pieceAndTurnController.GetTeamPieces(Team.Two);
            context.AssertEQ(team2.Count, 2, "");

            // team2[1] is read as the newly added piece, and its GameObject name must contain
            // Slime.
            AssertPieceNameContains(context, team2[1], "Slime");
        }));
        BrainTest.AddPause(0.5f);

        BrainTest.NewTestCase("TestSpawnRatOnAttack", 1).Ignore("Broken").SetRndAlwaysReturnValue(0).CreatePiece(DataKeys.BoardPieceId.RatNest, TestTag.Tag.Enemy1);
        BrainTest.AddPause(2);
        BrainTest.CurrentPiece().Action1().Attack(BrainTest.N * 3, Dice.Outcome.Hit);
        BrainTest.CustomFunc((context =>
        {
            List<Piece> team2 = BrainTest.gameContext.pieceAndTurnController.GetTeamPieces(Team.Two);
            context.AssertEQ(team2.Count, 2, "");

            AssertPieceNameContains(context, team2[1], "Rat");
        }));
        BrainTest.AddPause(1); // Lets the animation finish

        BrainTest.NewTestCase("TestSpawnSlimeOnAttack", 1).Ignore("Broken").CreatePiece(DataKeys.BoardPieceId.GiantSlime, TestTag.Tag.Enemy1).SetRndAlwaysReturnValue(0.1f);
        BrainTest.AddPause(2);
        BrainTest.CurrentPiece().Action1().Attack(BrainTest.N * 3, Dice.Outcome.Hit);
        BrainTest.AddPause(1); // Lets the animation finish
        BrainTest.CustomFunc((context =>
        {
            List<Piece> team2 = BrainTest.gameContext.pieceAndTurnController.GetTeamPieces(Team.Two);
            context.AssertEQ(team2.Count, 2, "");

            AssertPieceNameContains(context, team2[1], "Slime");
        }));
        BrainTest.AddPause(1); // Lets the animation finish

        BrainTest.NewTestCase("TestAttackGiantSlimeSpawnsSuckling", 1).Ignore("broken").CreatePiece(DataKeys.BoardPieceId.GiantSlime, TestTag.Tag.Enemy1)
            .SetRndAlwaysReturnValue(0.879f);
        BrainTest.CurrentPiece().Action1().Attack(BrainTest.N * 3, Dice.Outcome.Hit);

        BrainTest.CustomFunc((context =>
        {
            List<Piece> team2 = BrainTest.gameContext.pieceAndTurnController.GetTeamPieces(Team.Two);
            context.AssertEQ(team2.Count, 2, "");

            AssertPieceNameContains(context, team2[1], "Slime");
        }));
        BrainTest.AddPause(1); // Lets the animation finish
        // A Hunter hero, a spider at (7,8) and a 10-health enemy four BrainTest.E steps away at
        // (11,8).
        BrainTest.NewTestCase("TestSpiderWebshot_AddsTangledEnemyEffectToTarget_IfTargetIsEnemy", 1)
        .SetCharacterClass(DataKeys.CharacterClass.Hunter)
        .CreatePiece(DataKeys.BoardPieceId.GiantSpider, TestTag.Tag.Enemy1)
        .CreatePiece(defaultWeakMeleeEnemy, TestTag.Tag.Enemy2)
        .DisableEnemyAI();
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetPosition(new IntPoint2D(7, 8));
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetPosition(new IntPoint2D(11, 8));
        BrainTest.AddPause(1);
        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.SpiderWebshot, BrainTest.E * 4, Dice.Outcome.None);
        // An enemy hit by the web gets TangledEnemy.
        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertHasEffectState(DataKeys.EffectStateType.TangledEnemy, -1);
        BrainTest.AddPause(1);

        BrainTest.NewTestCase("TestSpiderWebshot_AddsTangledEffectToTarget_IfTargetIsPlayer", 1)
        .SetCharacterClass(DataKeys.CharacterClass.Hunter)
        .CreatePiece(DataKeys.BoardPieceId.GiantSpider, TestTag.Tag.Enemy1)
        .DisableEnemyAI();
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetPosition(new IntPoint2D(7, 8));
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetPosition(new IntPoint2D(11, 8));
        BrainTest.AddPause(1);
        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.SpiderWebshot, BrainTest.E * 4, Dice.Outcome.None);
        // A player hit by the same web gets Tangled instead of TangledEnemy.
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasEffectState(DataKeys.EffectStateType.Tangled, -1);
        BrainTest.AddPause(1);
    }
    /// <summary>
    /// Reports a failure through context.CriticalError instead of throwing, and returns after the
    /// first problem it finds.
    /// </summary>
    private void AssertPieceNameContains(TestContext context, Piece p, string partOfName)
    {
        GameObject pieceObject = p.GameObject;
        // A piece without a GameObject has no name to compare, so the check stops here with its
        // own error.
        if (pieceObject == null)
        {
            context.CriticalError("Piece has not gameObject!");
            return;
        }
        // string.Contains is an ordinal, case-sensitive match, so "Slime" does not match a name
        // that only contains "slime".
        if (pieceObject.name.Contains(partOfName))
        {
            return;
        }
        // The message includes the actual GameObject name, so a failed spawn check shows which
        // piece appeared instead.
        context.CriticalError("Piece name should contain " + partOfName + ", but did not. Name was " + pieceObject.name);
    }
}
