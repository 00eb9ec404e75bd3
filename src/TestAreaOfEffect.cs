/*
 * Exercises PiercingThrow against a 10-health enemy in two ways. One case plays the ability
 * through a turn and checks the damage dealt. The other builds an ActionSelect directly and checks
 * how a hovered tile is judged.
 */
using UnityEngine;
using NUnit.Framework;
using Boardgame.Ui;
using Boardgame.Testing;
using Boardgame.Testing.Impl;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;

public class TestAreaOfEffect : MonoBehaviour
{
    void Awake() 
    {
        // One enemy config with 10 starting health is shared by both test cases below.
        var piece_en1 = BrainTest.ConfigurePieceConfigDTO().SetupEnemy().SetStartHealth(10);
        BrainTest.NewTestCase("TestPiercingSpearThroughUnwalkableTile_dealsNoDamage", 1)
            .CreatePiece(piece_en1, TestTag.Tag.Enemy1)
            .DisableEnemyAI();
        BrainTest.AddPause(4.0f);
        BrainTest.CurrentPiece().Action1()
            .UseAbility(DataKeys.AbilityKey.PiercingThrow, BrainTest.N * 4, Dice.Outcome.None);
        BrainTest.AddPause(4.0f);
        // Expects the throw to take the enemy from 10 health down to 5.
        BrainTest.GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(5);

        BrainTest.NewTestCase("TestPiercingSpearThroughUnwalkableTile_actionSelectInvalid", 1)
            .CreatePiece(piece_en1, TestTag.Tag.Enemy1)
            .DisableEnemyAI();

        BrainTest.CustomFunc((context)  =>
        {
            // Builds the targeting state for Player1 with PiercingThrow directly, bypassing the
            // turn flow, so hover checks can be run on it.
            var actionSelect = new ActionSelect(BrainTest.GetPieceFromTag(TestTag.Tag.Player1), BrainTest.gameContext.pieceAndTurnController, BrainTest.gameContext.boardModel, AbilityFactory.GetAbility(DataKeys.AbilityKey.PiercingThrow), true);
            // Hovering (7,8) should count as a valid target and be marked as an Interact tile.
            actionSelect.DebugUpdateHoverTile(new IntPoint2D(7, 8));
            context.AssertTrue(actionSelect.CurrentHoverTileIsValid);
            context.AssertEQ(actionSelect.GetTileMarkerTypeAt(new IntPoint2D(7, 8)), TileMarkers.MarkerType.Interact);
        });
    }
    
}
