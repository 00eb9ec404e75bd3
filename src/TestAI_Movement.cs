/*
 * Tests the enemy pathing queries directly rather than through full enemy turns. Each scenario is
 * registered with enemy AI disabled. CustomFunc callbacks are queued right after the scenario
 * whose board they inspect. Inside each callback a TestAI.BehaviourSpy and SetupTestFixture wrap a
 * tagged enemy. SpyMoveTowardsTile or SpyMoveTowardsAdjacantTile is then called with a start rect,
 * a target rect and a move range, and the returned MoveResult and end tile are compared with fixed
 * expectations. The expected tiles depend on each piece's starting position, and several callbacks
 * assert that position first.
 */
using UnityEngine;
using Boardgame.BoardEntities;
using static Boardgame.BoardEntities.AI.Behaviour;
using Boardgame.Cards;
using Boardgame.Effects;
using Boardgame.Ui;
using static Dice;
using NUnit.Framework;
using Boardgame.Board;
using Boardgame.Data;
using DG.Tweening;
using Boardgame.Testing;
using Boardgame.Testing.Impl;
using TestContext = Boardgame.Testing.Impl.TestContext;

public class TestAI_Movement : MonoBehaviour
{
    public void Awake()
    {
        BrainTest
            .NewTestCase("TestFindClosestPointForAttack", 1)
            .DisableEnemyAI()
            ;
        BrainTest
            .NewTestCase("TestFindClosestPointForSurroundedPlayer", 1)
            .DisableEnemyAI()
            ;
        // Queued after the surrounded-player scenario and relies on that board containing Enemy1
        // through Enemy9 and Player1.
        BrainTest.CustomFunc(TestFindClosestNonOccupiedDestinationWithSurroundedPlayer);
        
        BrainTest
            .NewTestCase("TestGetSafePath", 1)
            .SetCharacterClass(DataKeys.CharacterClass.Sorcerer) // Sorcerer has no attack so we can safely pass enemy turns
            .SetRndAlwaysReturnValue(0f) // returning 1 means max damage which kills player1
            .DisableEnemyAI()
            ;
        // These three callbacks run against the TestGetSafePath board. Each one reads a different
        // enemy's start tile from it.
        BrainTest.CustomFunc(TestGetSafePath_Enemy7);
        BrainTest.CustomFunc(TestGetSafePath_Enemy8);
        BrainTest.CustomFunc(TestGetSafePath_diagonal_Enemy9);

        BrainTest
            .NewTestCase("TestMoveResultSuccessfulWhenAlreadyAtTarget", 1)
            .DisableEnemyAI()
            ;
        // Enemy1 is placed at (7,6) before the callback below runs. The callback hardcodes that
        // tile as startPos.
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetPosition(7, 6);
        BrainTest.CustomFunc((context) =>
        {
            var startPos = new TileRect(7, 6, 1);
            var attackPos = new TileRect(7, 5, 1);
            var testFixture = new TestAI.BehaviourSpy();
            var fixture = TestAI.SetupTestFixture(TestTag.Tag.Enemy1, testFixture);
            // Target equals start, so the range of 10 never matters: the expected result is
            // Success with resultPos unchanged.
            var moveResult = testFixture.SpyMoveTowardsTile(fixture.boardQuery, startPos, startPos, 10, out var resultPos, BrainTest.gameContext.boardModel);
            context.AssertEQ(moveResult, MoveResult.Success);
            context.AssertEQ(resultPos, startPos);
            // (7,5) differs from (7,6) by one in y, so the piece is already next to the target. It
            // should report Success without moving.
            moveResult = testFixture.SpyMoveTowardsAdjacantTile(fixture.boardQuery, startPos, attackPos, 10, out resultPos, BrainTest.gameContext.boardModel);
            context.AssertEQ(moveResult, MoveResult.Success);
            context.AssertEQ(resultPos, startPos);
        });


    }

    private void TestFindClosestNonOccupiedDestinationWithSurroundedPlayer(TestContext context)
    {
        // Move all enemies into a specific spot
        var tags = new[] { 
            TestTag.Tag.Enemy2, TestTag.Tag.Enemy3, TestTag.Tag.Enemy4, TestTag.Tag.Enemy5, 
            TestTag.Tag.Enemy6, TestTag.Tag.Enemy7, TestTag.Tag.Enemy8, TestTag.Tag.Enemy9 };
        // Flat (x,y) pairs, one pair per tag. Enemy2 gets (6,6), Enemy3 (7,6), Enemy4 (8,6),
        // Enemy5 (6,5), Enemy6 (8,5), Enemy7 (6,4), Enemy8 (7,4) and Enemy9 (8,4). Together these
        // are all eight tiles around (7,5).
        var tagLocations = new[] { 6, 6, 7, 6, 8, 6, 6, 5, 8, 5, 6, 4, 7, 4, 8, 4 };
        for (var i = 0; i < tags.Length; i++)
        {
            var piece = BrainTest.GetPieceFromTag(tags[i]);
            // Pair i sits at indices 2i and 2i+1. For example, i = 3 reads entries 6 and 7, giving
            // Enemy5 the tile (6,5).
            var newPos = new IntPoint2D(tagLocations[i * 2], tagLocations[(i * 2) + 1]);
            // Both the GameObject's rendered position and the position held by
            // pieceAndTurnController are set, so the view and the board state agree.
            piece.GameObject.transform.position = BrainTest.gameContext.boardModel.GetLocalPosForTile(newPos);
            BrainTest.gameContext.pieceAndTurnController.SetPiecePosition(piece.networkID, newPos);
        }
        
        
        var piece_en1 = BrainTest.GetPieceFromTag(TestTag.Tag.Enemy1);
        var testFixture = new TestAI.BehaviourSpy();
        var fixture = TestAI.SetupTestFixture(TestTag.Tag.Enemy1, testFixture);
        var fromPos = piece_en1.gridPos;
        var pl1pos = BrainTest.GetPieceFromTag(TestTag.Tag.Player1).gridPos;
        // Moving toward the player's own tile with range 4 is only required not to be Invalid. The
        // exact outcome is left open.
        var moveResult = testFixture.SpyMoveTowardsTile(fixture.boardQuery, fromPos, pl1pos, 4, out var resultPos, BrainTest.gameContext.boardModel);

        context.AssertNE(moveResult, MoveResult.Invalid, "We cannot move up to this spot, every tile around it is occupied");
        
        // The adjacent-tile query uses the piece's real move range. With every neighbour of the
        // player filled, it is expected to fail.
        moveResult = testFixture.SpyMoveTowardsAdjacantTile(fixture.boardQuery, fromPos, pl1pos, piece_en1.GetMoveRange(), out resultPos, BrainTest.gameContext.boardModel);
        context.AssertEQ(moveResult, MoveResult.Invalid, "");
        // On Invalid the reported position is the start tile, so comparing min is enough to show
        // no movement.
        context.AssertEQ(resultPos.min, piece_en1.gridPos.min, "I did not move"); // I didn't move at all
    }


    private void TestGetSafePath_Enemy7(TestContext context)
    {
        // Fog-of-war is updated with false before any path query on this board.
        BrainTest.gameContext.boardModel.UpdateFogOfWar(false);
        var testFixture = new TestAI.BehaviourSpy();
        var fixture = TestAI.SetupTestFixture(TestTag.Tag.Enemy7, testFixture);
        var moveable = fixture.boardQuery;
        var fromPos = new TileRect(6, 14, 1);
        // Guards the setup: every expected tile below assumes Enemy7 starts at (6,14).
        context.AssertEQ(fixture.PiecePos, fromPos, "");

        // Partial here means the piece stops short of the target: the target is (3,14) but it ends
        // at (3,12) within range 4.
        var moveResult = testFixture.SpyMoveTowardsTile(moveable, fromPos, new TileRect(3, 14, 1), 4, out var resultPos, BrainTest.gameContext.boardModel);
        context.AssertEQ(moveResult, MoveResult.Partial, "en7 move W success");
        context.AssertEQ(resultPos.min, new IntPoint2D(3, 12), "en7 move W ended up at tile");
        
        moveResult = testFixture.SpyMoveTowardsTile(moveable, fromPos, new TileRect(3, 17, 1), 4, out resultPos, BrainTest.gameContext.boardModel);
        context.AssertEQ(moveResult, MoveResult.Partial, "en7 move NW success");
        context.AssertEQ(resultPos.min, new IntPoint2D(4, 18), "en7 move NW move ended up at tile");

        moveResult = testFixture.SpyMoveTowardsTile(moveable, fromPos, new TileRect(9, 17, 1), 4, out resultPos, BrainTest.gameContext.boardModel);
        context.AssertEQ(moveResult, MoveResult.Partial, "en7 move NE success");
        context.AssertEQ(resultPos.min, new IntPoint2D(8, 18), "en7 move NW ended up at tile");

        moveResult = testFixture.SpyMoveTowardsTile(moveable, fromPos, new TileRect(10, 10, 1), 4, out resultPos, BrainTest.gameContext.boardModel);
        context.AssertEQ(moveResult, MoveResult.Partial, "en7 move SE success");
        context.AssertEQ(resultPos.min, new IntPoint2D(9, 10), "en7 move SE ended up at tile");

        // The remaining Enemy7 checks use a range of 3 instead of 4.
        moveResult = testFixture.SpyMoveTowardsTile(moveable, fromPos, new TileRect(3, 11, 1), 3, out resultPos, BrainTest.gameContext.boardModel);
        context.AssertEQ(moveResult, MoveResult.Partial, "en7 move SW success");
        context.AssertEQ(resultPos.min, new IntPoint2D(4, 11), "en7 move SW ended up at tile");

        // The eastward target (9,14) leads to (8,11), three rows below the start row. The path to
        // it is not a straight line.
        moveResult = testFixture.SpyMoveTowardsTile(moveable, fromPos, new TileRect(9, 14, 1), 3, out resultPos, BrainTest.gameContext.boardModel);
        context.AssertEQ(moveResult, MoveResult.Partial, "en7 move E success");
        context.AssertEQ(resultPos.min, new IntPoint2D(8, 11), "en7 move E ended up at tile");

        // Targets (8,16) and (4,12) are both expected to return Invalid with the position left at
        // the start tile.
        moveResult = testFixture.SpyMoveTowardsTile(moveable, fromPos, new TileRect(8, 16, 1), 3, out resultPos, BrainTest.gameContext.boardModel);
        context.AssertEQ(moveResult, MoveResult.Invalid, "en7 move NE into wall success");
        context.AssertEQ(resultPos.min, fromPos.min, "en7 move into wall NE ended up at tile");
        moveResult = testFixture.SpyMoveTowardsTile(moveable, fromPos, new TileRect(4, 12, 1), 3, out resultPos, BrainTest.gameContext.boardModel);
        context.AssertEQ(moveResult, MoveResult.Invalid, "en7 move SW into wall success");
        context.AssertEQ(resultPos.min, fromPos.min, "en7 move SW into wall ended up at tile");
    } 

    private void TestGetSafePath_Enemy8(TestContext context)
    {
        BrainTest.gameContext.boardModel.UpdateFogOfWar(false);
        var testFixture = new TestAI.BehaviourSpy();
        var fixture = TestAI.SetupTestFixture(TestTag.Tag.Enemy8, testFixture);
        var moveable = fixture.boardQuery;
        // Guards the setup: Enemy8 must start at (15,14) for the expected tiles below to hold.
        var fromPos = new TileRect(15, 14, 1);
        context.AssertEQ(fixture.PiecePos, fromPos, "");

        var moveResult = testFixture.SpyMoveTowardsTile(moveable, fromPos, new TileRect(12, 17, 1), 4, out var resultPos, BrainTest.gameContext.boardModel);
        context.AssertEQ(moveResult, MoveResult.Partial, "en8 move NW success");
        context.AssertEQ(resultPos.min, new IntPoint2D(11, 16), "en8 move NW move ended up at tile");

        moveResult = testFixture.SpyMoveTowardsTile(moveable, fromPos, new TileRect(18, 17, 1), 4, out resultPos, BrainTest.gameContext.boardModel);
        context.AssertEQ(moveResult, MoveResult.Partial, "en8 move NE success");
        context.AssertEQ(resultPos.min, new IntPoint2D(19, 16), "en8 move NE move ended up at tile");

        // The S target (16,12) and the SE target (17,12) both end at (19,13). Two different goals
        // can share one partial stopping tile.
        moveResult = testFixture.SpyMoveTowardsTile(moveable, fromPos, new TileRect(16, 12, 1), 4, out resultPos, BrainTest.gameContext.boardModel);
        context.AssertEQ(moveResult, MoveResult.Partial, "en8 move S success");
        context.AssertEQ(resultPos.min, new IntPoint2D(19, 13), "en8 straight S move ended up at tile");

        moveResult = testFixture.SpyMoveTowardsTile(moveable, fromPos, new TileRect(17, 12, 1), 4, out resultPos, BrainTest.gameContext.boardModel);
        context.AssertEQ(moveResult, MoveResult.Partial, "en8 move SE success");
        context.AssertEQ(resultPos.min, new IntPoint2D(19, 13), "en8. move SE  ended up at tile");

        moveResult = testFixture.SpyMoveTowardsTile(moveable, fromPos, new TileRect(13, 12, 1), 4, out resultPos, BrainTest.gameContext.boardModel);
        context.AssertEQ(moveResult, MoveResult.Partial, "en8 move SW success");
        context.AssertEQ(resultPos.min, new IntPoint2D(11, 13), "en8 move SW move ended up at tile");

        // Here the whole TileRect is compared, not just min. An Invalid result must return fromPos
        // exactly.
        moveResult = testFixture.SpyMoveTowardsTile(moveable, fromPos, new TileRect(15, 16, 1), 4, out resultPos, BrainTest.gameContext.boardModel);
        context.AssertEQ(moveResult, MoveResult.Invalid, "en8 move N straight into wall success");
        context.AssertEQ(resultPos, fromPos, "en8 move N straight into wall ended up at tile");
        // The tile directly below the start, (15,13), is also expected to be unreachable.
        moveResult = testFixture.SpyMoveTowardsTile(moveable, fromPos, new TileRect(15, 13, 1), 4, out resultPos, BrainTest.gameContext.boardModel);
        context.AssertEQ(moveResult, MoveResult.Invalid, "en8 move N straight into wall success");
        context.AssertEQ(resultPos, fromPos, "en8 move N straight into wall ended up at tile");
    } 

    private void TestGetSafePath_diagonal_Enemy9(TestContext context)
    {
        // Unlike the Enemy7 and Enemy8 callbacks, no fog-of-war update is made before these
        // queries.
        var testFixture = new TestAI.BehaviourSpy();
        var fixture = TestAI.SetupTestFixture(TestTag.Tag.Enemy9, testFixture);
        var moveable = fixture.boardQuery;
        var fromPos = new TileRect(14, 20, 1);
        context.AssertEQ(fixture.PiecePos, fromPos, "");

        // With range 3, the four diagonal targets end at mirrored tiles. x goes to 14∓3 (11 or 17)
        // and y to 20±1 (21 or 19). For example, NW (12,22) leads to (11,21).
        var moveResult = testFixture.SpyMoveTowardsTile(moveable, fromPos, new TileRect(12, 22, 1), 3, out var resultPos, BrainTest.gameContext.boardModel);
        context.AssertEQ(moveResult, MoveResult.Partial, "en9 move NW success");
        context.AssertEQ(resultPos.min, new IntPoint2D(11, 21), "en9 move NW ended up at tile");

        moveResult = testFixture.SpyMoveTowardsTile(moveable, fromPos, new TileRect(16, 22, 1), 3, out resultPos, BrainTest.gameContext.boardModel);
        context.AssertEQ(moveResult, MoveResult.Partial, "en9 move NE success");
        context.AssertEQ(resultPos.min, new IntPoint2D(17, 21), "en9 move NE ended up at tile");

        moveResult = testFixture.SpyMoveTowardsTile(moveable, fromPos, new TileRect(12, 18, 1), 3, out resultPos, BrainTest.gameContext.boardModel);
        context.AssertEQ(moveResult, MoveResult.Partial, "en9 move SW success");
        context.AssertEQ(resultPos.min, new IntPoint2D(11, 19), "en9 move SW ended up at tile");

        moveResult = testFixture.SpyMoveTowardsTile(moveable, fromPos, new TileRect(16, 18, 1), 3, out resultPos, BrainTest.gameContext.boardModel);
        context.AssertEQ(moveResult, MoveResult.Partial, "en9 move SE success");
        context.AssertEQ(resultPos.min, new IntPoint2D(17, 19), "en9 move SE ended up at tile");
    }
}
