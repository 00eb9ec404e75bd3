/*
 * Sets up two scripted tests on Awake that check two Slimeling enemies end up as a single piece
 * named GiantSlime after the player's turn ends. Each test places both slimes, ends the current
 * piece's turn, waits, then checks the first piece of team Two. The second test first gives one
 * slime the Key effect and expects the resulting piece to hold it.
 */
using Boardgame.BoardEntities;
using Boardgame.Testing;
using Boardgame.Testing.Impl;
using DataKeys;
using UnityEngine;

public class TestAcidSlime : MonoBehaviour
{
    public void Awake()
    {
        // Pinning random rolls at 0 makes the enemies' turn repeatable.
        BrainTest.NewTestCase("TestSlimeFusion")
            .SetCharacterClass(CharacterClass.Sorcerer)
            .SetRndAlwaysReturnValue(0f)
            .CreatePiece(BoardPieceId.Slimeling, TestTag.Tag.Enemy1)
            .CreatePiece(BoardPieceId.Slimeling, TestTag.Tag.Enemy2);
        BrainTest.AddPause(1);
        // Ending the turn lets the enemies act; the short pauses give their turn time to finish
        // before the check runs.
        BrainTest.CurrentPiece().EndTurn();
        BrainTest.AddPause(0.1f);
        BrainTest.AddPause(0.1f);
        BrainTest.AddPause(0.1f);
        BrainTest.CustomFunc(context =>
        {
            BrainTest.gameContext.boardModel.UpdateFogOfWar(false);
            var enemyTeam = BrainTest.gameContext.pieceAndTurnController.GetTeamPieces(Team.Two);
            context.AssertTrue(enemyTeam.Count >= 1, "Number of enemies");
            // The count check allows extra pieces, but only the first one's name is tested.
            var pieceName = enemyTeam[0].GameObject.name;
            context.AssertTrue(pieceName.StartsWith("GiantSlime"), "starts with GiantSlime enemy");
            // Neither slime had a Key, so the result must not have one.
            context.AssertTrue(!enemyTeam[0].HasEffectState(EffectStateType.Key), "");
        });
        BrainTest.AddPause(0.5f);
        
        BrainTest.NewTestCase("TestSlimeFusionKeyTransfer")
            .SetCharacterClass(CharacterClass.Sorcerer)
            .SetRndAlwaysReturnValue(0f)
            .CreatePiece(BoardPieceId.Slimeling, TestTag.Tag.Enemy1)
            .CreatePiece(BoardPieceId.Slimeling, TestTag.Tag.Enemy2);
        // Only Enemy1 gets the Key, so finding it on the result shows the Key was carried over in
        // the merge.
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetStatusEffect(EffectStateType.Key);
        BrainTest.AddPause(1);
        BrainTest.CurrentPiece().EndTurn();
        BrainTest.AddPause(0.1f);
        BrainTest.AddPause(0.1f);
        BrainTest.AddPause(0.1f);
        BrainTest.CustomFunc(context =>
        {
            BrainTest.gameContext.boardModel.UpdateFogOfWar(false);
            var enemyTeam = BrainTest.gameContext.pieceAndTurnController.GetTeamPieces(Team.Two);
            context.AssertTrue(enemyTeam.Count >= 1, "Number of enemies");
            var pieceName = enemyTeam[0].GameObject.name;
            context.AssertTrue(pieceName.StartsWith("GiantSlime"), "starts with GiantSlime enemy");
            context.AssertTrue(enemyTeam[0].HasEffectState(EffectStateType.Key), "");
        });
        BrainTest.AddPause(0.5f);
    }
}
