/*
 * Defines a fixed set of board-game test cases in Unity's Awake hook by chaining calls on the
 * static BrainTest helper. Each case starts with NewTestCase, and the calls after it, up to the
 * next NewTestCase, are the setup, moves and checks written for that case. Init() chains set a
 * piece's state and Check() chains or direct Assert calls verify it. Pieces are reached by tag
 * (Player1, Enemy2 and so on) or as the piece whose turn it is. CustomFunc callbacks hold checks
 * and actions that need the game context directly.
 */
using System;
using System.Linq;
using Boardgame.BoardEntities;
using Boardgame.Testing;
using Boardgame.Testing.Impl;
using DG.Tweening;
using Newtonsoft.Json;
using Photon.Pun;
using UnityEngine;
using static Boardgame.Testing.BrainTest;

/// <summary>
/// Only Awake is declared here, so every case is registered when Unity wakes this component.
/// </summary>
public class TestTheTest: MonoBehaviour
{
    public void Awake() {

        
        // Creates a second hero under the Player2 tag, then moves it and checks that the move
        // stuck.
        BrainTest.NewTestCase("TestSpawnPlayerOnPlayerTag", 1).DisableEnemyAI()
            .CreatePiece(DataKeys.BoardPieceId.HeroGuardian, TestTag.Tag.Player2);
        
        GetPiece(TestTag.Tag.Player2).Init().SetPosition(2, 2);
        GetPiece(TestTag.Tag.Player2).AssertPosition(2, 2);
        
        // Only Player2 is created here, yet Player1 is used below, so the Player1 tag must already
        // resolve to a piece without a CreatePiece call.
        BrainTest.NewTestCase("TestSpawnPlayerOnPlayerTag_Player1Accessible", 1).DisableEnemyAI()
            .CreatePiece(DataKeys.BoardPieceId.HeroGuardian, TestTag.Tag.Player2);
        
        // Moves both players to different cells and checks Player1's position, so a move made
        // through one tag is not seen through the other.
        GetPiece(TestTag.Tag.Player1).Init().SetPosition(3, 3);
        GetPiece(TestTag.Tag.Player2).Init().SetPosition(4, 4);
        GetPiece(TestTag.Tag.Player1).AssertPosition(3, 3);
        // The AssertNE fails if both tags give the same piece id, which would mean Player2 had
        // taken over Player1's piece.
        BrainTest.CustomFunc((context)=>{
            context.AssertNE(GetPieceIdFromTag(TestTag.Tag.Player1), GetPieceIdFromTag(TestTag.Tag.Player2),"");
        });
        
        
        // The guardian is created under an enemy tag, so it should act in the enemy turn that
        // comes after the first EndTurn.
        BrainTest.NewTestCase("TestMoveWithCreatedPieceAndAssertPosition",1).DisableEnemyAI().CreatePiece(DataKeys.BoardPieceId.HeroGuardian, TestTag.Tag.Enemy2);
        
        // After the turn passes, the acting piece must be the one created under Enemy2.
        BrainTest.CurrentPiece().EndTurn();
        BrainTest.CurrentPiece().AssertIsPiece(TestTag.Tag.Enemy2);
        // Moving N adds one to the second coordinate: (9,8) becomes (9,9), which the next assert
        // checks.
        BrainTest.CurrentPiece().Check().AssertPosition(9,8);
        BrainTest.CurrentPiece().Action1().MoveRel(BrainTest.N);
        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertPosition(9,9);

        
        // No extra pieces are made here, so this case checks the default start: Player1 at (7,5),
        // Enemy1 at (7,8), and Player1 acting first.
        BrainTest.NewTestCase("TestCorrectInitializations").DisableEnemyAI().SetCharacterClass(DataKeys.CharacterClass.Assassin);
        BrainTest.CurrentPiece().AssertIsPiece(TestTag.Tag.Player1);
        BrainTest.CurrentPiece().Check().AssertPosition(7,5);
        BrainTest.GetPiece(TestTag.Tag.Enemy1).AssertPosition(7,8);
        
        // Setting health twice and checking after each set shows that a later SetHealth replaces
        // the value and does not add to it.
        BrainTest.CurrentPiece().Init().SetHealth(2);
        BrainTest.CurrentPiece().Check().AssertHasHealth(2);
        BrainTest.CurrentPiece().Init().SetHealth(4);
        BrainTest.CurrentPiece().Check().AssertHasHealth(4);
        
        BrainTest.CurrentPiece().AssertIsPiece(TestTag.Tag.Player1);
        
        // The effect is set through CurrentPiece but checked through the Player1 tag, so both must
        // point to the same piece.
        BrainTest.CurrentPiece().Init().SetStatusEffect(DataKeys.EffectStateType.Diseased, 5);
        GetPiece(TestTag.Tag.Player1).AssertHasEffectState(DataKeys.EffectStateType.Diseased, 5);
        
        // Enemy1 becomes the current piece after Player1 ends its turn, even with enemy AI turned
        // off.
        BrainTest.CurrentPiece().EndTurn();
        BrainTest.CurrentPiece().AssertIsPiece(TestTag.Tag.Enemy1);
        
        
        // The DTO configurer is built before its test case and passed to CreatePiece below in
        // place of a plain piece id.
        BrainTest.PieceConfigDTOConfigurer pieceConfigDTOConfig_BurningGoblin = ConfigurePieceConfigDTO().SetupEnemy();

        BrainTest.NewTestCase("TestCreatePiece").DisableEnemyAI()
            .CreatePiece(DataKeys.BoardPieceId.Slimeling, TestTag.Tag.Enemy2)
            .CreatePiece(pieceConfigDTOConfig_BurningGoblin, TestTag.Tag.Enemy3);
        // Two pieces are created on Team.Two, so an expected count of 3 means one Team.Two piece
        // is already on the board before they are added.
        BrainTest.CustomFunc((context) =>
            {
                context.AssertEQ(gameContext.pieceAndTurnController.GetTeamPieces(Boardgame.BoardEntities.Team.Two).Count, 3, "Number of spawned pieces");
            });
        
        // SetRndAlwaysReturnValue(0) pins the random result, so the move range of 2 checked below
        // does not depend on a roll.
        BrainTest.NewTestCase("TestPieceSetup1").DisableEnemyAI().CreatePiece(DataKeys.BoardPieceId.GoblinFighter, TestTag.Tag.Enemy2).SetRndAlwaysReturnValue(0);
        BrainTest.CustomFunc((context)=>{
                // The three asserts read move range from the piece, from its stat lookup, and from
                // its config, and all three must give 2.
                context.AssertEQ(GetPieceFromTag(TestTag.Tag.Enemy2).GetMoveRange(), 2, "piece.moverange");
                context.AssertEQ(GetPieceFromTag(TestTag.Tag.Enemy2).GetStat(Stats.Type.MoveRange, -1), 2, "effectSink.stat.moverange");
                context.AssertEQ(GetPieceFromTag(TestTag.Tag.Enemy2).GetPieceConfig().MoveRange, 2, "pieceConfig.moverange");
            });
        
        // This case and the ones after it, up to TestPieceSetup8, repeat the same setup and the
        // same three move-range checks.
        BrainTest.NewTestCase("TestPieceSetup2").DisableEnemyAI().CreatePiece(DataKeys.BoardPieceId.GoblinFighter, TestTag.Tag.Enemy2).SetRndAlwaysReturnValue(0);
        BrainTest.CustomFunc((context)=>{
                context.AssertEQ(GetPieceFromTag(TestTag.Tag.Enemy2).GetMoveRange(), 2, "piece.moverange");
                context.AssertEQ(GetPieceFromTag(TestTag.Tag.Enemy2).GetStat(Stats.Type.MoveRange, -1), 2, "effectSink.stat.moverange");
                context.AssertEQ(GetPieceFromTag(TestTag.Tag.Enemy2).GetPieceConfig().MoveRange, 2, "pieceConfig.moverange");
            });
        
        BrainTest.NewTestCase("TestPieceSetup3").DisableEnemyAI().CreatePiece(DataKeys.BoardPieceId.GoblinFighter, TestTag.Tag.Enemy2).SetRndAlwaysReturnValue(0);
        BrainTest.CustomFunc((context)=>{
                context.AssertEQ(GetPieceFromTag(TestTag.Tag.Enemy2).GetMoveRange(), 2, "piece.moverange");
                context.AssertEQ(GetPieceFromTag(TestTag.Tag.Enemy2).GetStat(Stats.Type.MoveRange, -1), 2, "effectSink.stat.moverange");
                context.AssertEQ(GetPieceFromTag(TestTag.Tag.Enemy2).GetPieceConfig().MoveRange, 2, "pieceConfig.moverange");
            });
        
        BrainTest.NewTestCase("TestPieceSetup4").DisableEnemyAI().CreatePiece(DataKeys.BoardPieceId.GoblinFighter, TestTag.Tag.Enemy2).SetRndAlwaysReturnValue(0);
        BrainTest.CustomFunc((context)=>{
                context.AssertEQ(GetPieceFromTag(TestTag.Tag.Enemy2).GetMoveRange(), 2, "piece.moverange");
                context.AssertEQ(GetPieceFromTag(TestTag.Tag.Enemy2).GetStat(Stats.Type.MoveRange, -1), 2, "effectSink.stat.moverange");
                context.AssertEQ(GetPieceFromTag(TestTag.Tag.Enemy2).GetPieceConfig().MoveRange, 2, "pieceConfig.moverange");
            });
        
        BrainTest.NewTestCase("TestPieceSetup5").DisableEnemyAI().CreatePiece(DataKeys.BoardPieceId.GoblinFighter, TestTag.Tag.Enemy2).SetRndAlwaysReturnValue(0);
        BrainTest.CustomFunc((context)=>{
                context.AssertEQ(GetPieceFromTag(TestTag.Tag.Enemy2).GetMoveRange(), 2, "piece.moverange");
                context.AssertEQ(GetPieceFromTag(TestTag.Tag.Enemy2).GetStat(Stats.Type.MoveRange, -1), 2, "effectSink.stat.moverange");
                context.AssertEQ(GetPieceFromTag(TestTag.Tag.Enemy2).GetPieceConfig().MoveRange, 2, "pieceConfig.moverange");
            });
        
        BrainTest.NewTestCase("TestPieceSetup6").DisableEnemyAI().CreatePiece(DataKeys.BoardPieceId.GoblinFighter, TestTag.Tag.Enemy2).SetRndAlwaysReturnValue(0);
        BrainTest.CustomFunc((context)=>{
                context.AssertEQ(GetPieceFromTag(TestTag.Tag.Enemy2).GetMoveRange(), 2, "piece.moverange");
                context.AssertEQ(GetPieceFromTag(TestTag.Tag.Enemy2).GetStat(Stats.Type.MoveRange, -1), 2, "effectSink.stat.moverange");
                context.AssertEQ(GetPieceFromTag(TestTag.Tag.Enemy2).GetPieceConfig().MoveRange, 2, "pieceConfig.moverange");
            });
        
        BrainTest.NewTestCase("TestPieceSetup7").DisableEnemyAI().CreatePiece(DataKeys.BoardPieceId.GoblinFighter, TestTag.Tag.Enemy2).SetRndAlwaysReturnValue(0);
        BrainTest.CustomFunc((context)=>{
                context.AssertEQ(GetPieceFromTag(TestTag.Tag.Enemy2).GetMoveRange(), 2, "piece.moverange");
                context.AssertEQ(GetPieceFromTag(TestTag.Tag.Enemy2).GetStat(Stats.Type.MoveRange, -1), 2, "effectSink.stat.moverange");
                context.AssertEQ(GetPieceFromTag(TestTag.Tag.Enemy2).GetPieceConfig().MoveRange, 2, "pieceConfig.moverange");
            });
        
        BrainTest.NewTestCase("TestPieceSetup8").DisableEnemyAI().CreatePiece(DataKeys.BoardPieceId.GoblinFighter, TestTag.Tag.Enemy2).SetRndAlwaysReturnValue(0);
        BrainTest.CustomFunc((context)=>{
                
                context.AssertEQ(GetPieceFromTag(TestTag.Tag.Enemy2).GetMoveRange(), 2, "piece.moverange");
                context.AssertEQ(GetPieceFromTag(TestTag.Tag.Enemy2).GetStat(Stats.Type.MoveRange, -1), 2, "effectSink.stat.moverange");
                context.AssertEQ(GetPieceFromTag(TestTag.Tag.Enemy2).GetPieceConfig().MoveRange, 2, "pieceConfig.moverange");
            });
        
        // Enemy AI stays on here, and a second hero is added so the turn order can be changed
        // between the two players.
        BrainTest.NewTestCase("TestPlayerTagsConsistentWhenTurnQueueChanges", 1).CreatePiece(DataKeys.BoardPieceId.HeroGuardian, TestTag.Tag.Player2);
        GetPiece(TestTag.Tag.Player1).AssertPosition(7,5);
        GetPiece(TestTag.Tag.Player2).AssertPosition(9,5);
        // The ids are looked up inside the callback, so they come from whatever the tags point to
        // at that moment; Player2 is placed first in the new order.
        BrainTest.CustomFunc((context) =>
        {
            var playerId1 = GetPieceIdFromTag(TestTag.Tag.Player1);
            var playerId2 = GetPieceIdFromTag(TestTag.Tag.Player2);
            gameContext.pieceAndTurnController.RearrangePlayerPieceTurnOrder(new int[] {playerId2, playerId1}, playerId2);
        });
        // The same positions as before the reorder show that each tag still points to the same
        // piece after the turn queue changes.
        GetPiece(TestTag.Tag.Player1).AssertPosition(7,5);
        GetPiece(TestTag.Tag.Player2).AssertPosition(9,5);
        
        // A bare case with no added pieces and the AI left on; one move N takes Player1 from (7,5)
        // to (7,6).
        BrainTest.NewTestCase("TestMoveAndAssertPositionWorks");
        GetPiece(TestTag.Tag.Player1).AssertPosition(7,5);
        CurrentPiece().Action1().MoveRel(BrainTest.N);
        GetPiece(TestTag.Tag.Player1).AssertPosition(7,6);
     
    }
}
