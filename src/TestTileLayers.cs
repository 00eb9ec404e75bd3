/*
 * Builds a list of board-game test cases for tile effects (web and poison gas) when the component
 * wakes, using the statically imported BrainTest builder methods. Each NewTestCase starts a case,
 * and the calls after it, up to the next NewTestCase, describe that case in order: place pieces,
 * set health, act, end turns, and assert piece states or tile effects. Assertions only hold at the
 * point where they stand, so their order relative to EndTurn and MoveRel calls matters.
 */
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;
using Boardgame.Testing;
using Boardgame.Data;
using DataKeys;
using Boardgame.Board;
using Boardgame.Testing.Impl;
using static Boardgame.Testing.BrainTest;

public class TestTileLayers : MonoBehaviour
{
    private void Awake() {
        // The enemy piece configuration is built once and reused by the two gas cases that need an
        // opposing piece.
        var setupSecondPlayerKnightAsEnemy = ConfigurePieceConfigDTO().SetupEnemy();
        NewTestCase("TestPlayerDiesInGas_NOT_instaDie_and_no_immediate_poison_damage", 1).DisableEnemyAI()
            .CreatePiece(BoardPieceId.HeroHunter, TestTag.Tag.Player2);
        GetPiece(TestTag.Tag.Player2).Init().SetHealth(1);
        // Player2 starts at 1 health, so poison damage would be fatal. After one EndTurn the
        // health is still 1, which shows the gas did neither kill outright nor damage at once. The
        // Downed state is only asserted after the second EndTurn.
        CurrentPiece().Action1().UseAbility(AbilityKey.PoisonBomb, N, Dice.Outcome.None);
        GetPiece(TestTag.Tag.Player1).AssertHasHealth(10);
        CurrentPiece().EndTurn();
        GetPiece(TestTag.Tag.Player2).AssertHasHealth(1);
        CurrentPiece().EndTurn();
        GetPiece(TestTag.Tag.Player2).AssertHasEffectState(EffectStateType.Downed, -1);
        AddPause(2f);
        NewTestCase("TestPlayerStepsInWeb", 1).DisableEnemyAI();
        AddPause(2f);
        TileLayer().AddTileEffect(TileEffect.Web, new TileRect(7, 7, 1));
        AddPause(2f);
        // With the web at (7,7) and the asserted end position of (7,8) after N*3 in a later case,
        // N*2 lands exactly on the web tile. The piece is then held there with Tangled 1 and a
        // move range of 1, and the web is gone.
        CurrentPiece().Action1().MoveRel(N * 2);
        AddPause(2f);
        GetPiece(TestTag.Tag.Player1).AssertHasEffectState(EffectStateType.Tangled, 1);
        CustomFunc(c => {
            c.AssertTrue(GetPieceFromTag(TestTag.Tag.Player1).IsTangled());
            c.AssertEQ(GetPieceFromTag(TestTag.Tag.Player1).GetMoveRange(), 1);
        });
        TileLayer().DontHaveTileEffect(TileEffect.Web, new IntPoint2D(7, 7));

        NewTestCase("TestEnemyStepsInWeb_tangled2turns", 1).DisableEnemyAI().CreatePiece(BoardPieceId.GoblinFighter, TestTag.Tag.Enemy2);
        TileLayer().AddTileEffect(TileEffect.Web, new TileRect(13, 10, 1));
        CurrentPiece().EndTurn();
        CurrentPiece().Action1().MoveRel(N * 2);
        // An enemy caught in the web gets TangledEnemy for 2, where a player got Tangled for 1.
        GetPiece(TestTag.Tag.Enemy2).AssertHasEffectState(EffectStateType.TangledEnemy, 2);
        CustomFunc(c => {
            c.AssertTrue(GetPieceFromTag(TestTag.Tag.Enemy2).IsTangled());
            c.AssertEQ(GetPieceFromTag(TestTag.Tag.Enemy2).GetMoveRange(), 1);
        });
        TileLayer().DontHaveTileEffect(TileEffect.Web, new IntPoint2D(13, 10));
        AddPause(1f);
        
        NewTestCase("TestSpiderStepsInWeb", 1).DisableEnemyAI().CreatePiece(BoardPieceId.Spider, TestTag.Tag.Enemy2);
        TileLayer().AddTileEffect(TileEffect.Web, new TileRect(13, 10, 1));
        CurrentPiece().EndTurn();
        CurrentPiece().Action1().MoveRel(N * 2);
        // A spider is expected to walk through the web with neither tangle state and its normal
        // move range, and the web stays on (13,10).
        GetPiece(TestTag.Tag.Enemy2).AssertDontHaveEffectState(EffectStateType.Tangled);
        GetPiece(TestTag.Tag.Enemy2).AssertDontHaveEffectState(EffectStateType.TangledEnemy);
        CustomFunc(c => {
            c.AssertFalse(GetPieceFromTag(TestTag.Tag.Enemy2).IsTangled());
            c.AssertNE(GetPieceFromTag(TestTag.Tag.Enemy2).GetMoveRange(), 1);
        });
        TileLayer().HasTileEffect(TileEffect.Web, new IntPoint2D(13, 10));
        AddPause(1f);
        
        NewTestCase("TestGasGrowsAndDissapear", 1).SetCharacterClass(CharacterClass.Sorcerer).DisableEnemyAI();
        CurrentPiece().Init().SetHealth(3);
        AddPause(5f); 
        // A bomb thrown N*4 lands on (7,9). The checks below expect the gas to reach one more row
        // south after the first, second, third and fourth EndTurn: (7,8), then (7,7), (7,6) and
        // (7,5).
        CurrentPiece().Action1().UseAbility(AbilityKey.PoisonBomb, N * 4, Dice.Outcome.None);
        TileLayer().HasTileEffect(TileEffect.Gas, new IntPoint2D(7, 8));
        TileLayer().DontHaveTileEffect(TileEffect.Gas, new IntPoint2D(7, 7));
        TileLayer().DontHaveTileEffect(TileEffect.Gas, new IntPoint2D(7, 6));
        TileLayer().DontHaveTileEffect(TileEffect.Gas, new IntPoint2D(7, 5));
        AddPause(5f);
        CurrentPiece().EndTurn();
        TileLayer().HasTileEffect(TileEffect.Gas, new IntPoint2D(7, 8));
        TileLayer().DontHaveTileEffect(TileEffect.Gas, new IntPoint2D(7, 7));
        TileLayer().DontHaveTileEffect(TileEffect.Gas, new IntPoint2D(7, 6));
        TileLayer().DontHaveTileEffect(TileEffect.Gas, new IntPoint2D(7, 5));
        AddPause(1f);
        CurrentPiece().EndTurn();
        TileLayer().HasTileEffect(TileEffect.Gas, new IntPoint2D(7, 8));
        TileLayer().HasTileEffect(TileEffect.Gas, new IntPoint2D(7, 7));
        TileLayer().DontHaveTileEffect(TileEffect.Gas, new IntPoint2D(7, 6));
        TileLayer().DontHaveTileEffect(TileEffect.Gas, new IntPoint2D(7, 5));
        AddPause(1f);
        CurrentPiece().EndTurn();
        TileLayer().HasTileEffect(TileEffect.Gas, new IntPoint2D(7, 8));
        TileLayer().HasTileEffect(TileEffect.Gas, new IntPoint2D(7, 7));
        TileLayer().HasTileEffect(TileEffect.Gas, new IntPoint2D(7, 6));
        TileLayer().DontHaveTileEffect(TileEffect.Gas, new IntPoint2D(7, 5));
        AddPause(1f);
        CurrentPiece().EndTurn();
        AddPause(1f);
        TileLayer().HasTileEffect(TileEffect.Gas, new IntPoint2D(7, 8));
        TileLayer().HasTileEffect(TileEffect.Gas, new IntPoint2D(7, 7));
        TileLayer().HasTileEffect(TileEffect.Gas, new IntPoint2D(7, 6));
        TileLayer().HasTileEffect(TileEffect.Gas, new IntPoint2D(7, 5));
        CurrentPiece().EndTurn();
        // By the fifth EndTurn the gas has reached (7,5), and health has dropped from 3 to 2.
        // After that all four tiles are expected to be clear of gas.
        CurrentPiece().Check().AssertHasHealth(2);
        AddPause(2f);
        TileLayer().DontHaveTileEffect(TileEffect.Gas, new IntPoint2D(7, 8));
        TileLayer().DontHaveTileEffect(TileEffect.Gas, new IntPoint2D(7, 7));
        TileLayer().DontHaveTileEffect(TileEffect.Gas, new IntPoint2D(7, 6));
        TileLayer().DontHaveTileEffect(TileEffect.Gas, new IntPoint2D(7, 5));

        NewTestCase("TestGasGivesDamageAfterEachAction", 1).SetCharacterClass(CharacterClass.Sorcerer).DisableEnemyAI();
        CurrentPiece().Init().SetHealth(3);
        CurrentPiece().Action1().UseAbility(AbilityKey.PoisonBomb, N * 4, Dice.Outcome.None);
        CurrentPiece().EndTurn();
        CurrentPiece().EndTurn();
        TileLayer().HasTileEffect(TileEffect.Gas, new IntPoint2D(7, 8));
        TileLayer().HasTileEffect(TileEffect.Gas, new IntPoint2D(8, 8));
        // After two EndTurn calls the gas covers (7,8) and (8,8). Moving N*3 ends inside it and
        // costs 1 health (3 to 2). The second action, a step east to (8,8), costs another (2 to
        // 1), so damage is applied per action, not per turn.
        CurrentPiece().Action1().MoveRel(N * 3);
        CurrentPiece().Check().AssertPosition(7, 8);
        CurrentPiece().Check().AssertHasHealth(2);
        CurrentPiece().Action2().MoveRel(E);
        CurrentPiece().Check().AssertHasHealth(1);


        NewTestCase("TestGasGrowsAndInfectsPieces", 1).SetCharacterClass(CharacterClass.Sorcerer).DisableEnemyAI()
            .CreatePiece(setupSecondPlayerKnightAsEnemy,
                TestTag.Tag.Enemy1);
        GetPiece(TestTag.Tag.Player1).Init().SetHealth(4);
        GetPiece(TestTag.Tag.Enemy1).Init().SetHealth(4);
        AddPause(5f);
        CurrentPiece().Action1().UseAbility(AbilityKey.PoisonBomb, N * 4, Dice.Outcome.None);
        CurrentPiece().EndTurn();
        CurrentPiece().EndTurn();
        CurrentPiece().Action1().MoveRel(N * 2);
        CurrentPiece().EndTurn();
        CurrentPiece().Action1().MoveRel(E * 3);
        CurrentPiece().EndTurn();
        // Neither piece has lost health after two turns, even though both have moved. The player
        // then loses 1 at the next EndTurn and the enemy 1 at the one after, so each piece's
        // damage shows on its own turn boundary.
        GetPiece(TestTag.Tag.Player1).AssertHasHealth(4);
        GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(4);
        CurrentPiece().EndTurn();
        GetPiece(TestTag.Tag.Player1).AssertHasHealth(3);
        CurrentPiece().EndTurn();
        GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(3);
        
        NewTestCase("TestBlowUpCombinedGasSources", 1).DisableEnemyAI()
            .CreatePiece(setupSecondPlayerKnightAsEnemy,
                TestTag.Tag.Enemy2);
        GetPiece(TestTag.Tag.Enemy2).Init().SetHealth(6);
        GetPiece(TestTag.Tag.Enemy2).AssertHasHealth(6);
        // With the caster in column 7, the two bombs land at (4,9) and (9,9). (7,9) lies between
        // them and has no gas at first. After three EndTurn calls the clouds have spread over it.
        CurrentPiece().Action1().UseAbility(AbilityKey.PoisonBomb, N * 4 + W * 3, Dice.Outcome.None);
        CurrentPiece().Action2().UseAbility(AbilityKey.PoisonBomb, N * 4 + E * 2, Dice.Outcome.None);
        TileLayer().DontHaveTileEffect(TileEffect.Gas, new IntPoint2D(7, 9));
        CurrentPiece().EndTurn();
        CurrentPiece().EndTurn();
        CurrentPiece().EndTurn();
        TileLayer().HasTileEffect(TileEffect.Gas, new IntPoint2D(7, 9));
        // The fireball hits the western bomb's tile (4,9). The gas at (9,9), the eastern bomb's
        // tile, is expected to disappear as well, so igniting one part of the joined gas clears
        // the whole of it.
        CurrentPiece().Action1().UseAbility(AbilityKey.Fireball, N * 4 + W * 3, Dice.Outcome.None);
        TileLayer().DontHaveTileEffect(TileEffect.Gas, new IntPoint2D(9, 9));
        
        // Unlike the other cases, this one does not call DisableEnemyAI. Both abilities target the
        // same tile, (7,9), and the enemy fireball is expected to remove the gas there.
        NewTestCase("TestEnemyFireballIgnitesGas", 1);
        CurrentPiece().Action1().UseAbility(AbilityKey.PoisonBomb, N * 4, Dice.Outcome.None);
        TileLayer().HasTileEffect(TileEffect.Gas, new IntPoint2D(7, 9));
        CurrentPiece().Action2().UseAbility(AbilityKey.EnemyFireball, N * 4, Dice.Outcome.None);
        TileLayer().DontHaveTileEffect(TileEffect.Gas, new IntPoint2D(7, 9));
    }
}
