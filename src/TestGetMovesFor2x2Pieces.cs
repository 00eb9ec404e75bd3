/*
 * Registers two test cases that each place one 2x2-tile enemy piece, a Sorcerer player and
 * disabled enemy AI, and queues a check function after each NewTestCase call. Each check looks up
 * its tagged piece, grows its tile rect by a margin, asks pieceAndTurnController which pieces
 * intersect that grown rect, and asserts the board layout it relies on: a 2x2 size, unwalkable
 * tiles and exactly one other nearby 1x1 piece. TestBlockedMovement then calls
 * boardModel.GetMovesInRange and checks the returned move set. Assert calls check these
 * preconditions, while Expect calls check the results under test.
 */
using Utils;
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.Testing.Impl;
using DataKeys;

/// <summary>
/// Test for the boardModel.GetMovesInRange, with 2x2 characters (that use more than 1 tile)
/// </summary>
public class TestGetMovesFor2x2Pieces : UnityEngine.MonoBehaviour
{
    public void Awake()
    {
        // A single 2x2 enemy config is shared by both test cases, so every piece these tests
        // create covers four tiles.
        var pConfig = Boardgame.Testing.BrainTest.ConfigurePieceConfigDTO()
            .SetupEnemy()
            .SetTileSize(2, 2);


        // The second argument is passed as 1 to every NewTestCase call in these tests.
        Boardgame.Testing.BrainTest.NewTestCase("TestBlockedMovement", 1)
            .SetCharacterClasses(new CharacterClass[] { CharacterClass.Sorcerer })
            .DisableEnemyAI()
            .CreatePiece(pConfig, TestTag.Tag.Enemy1);

        Boardgame.Testing.BrainTest.CustomFunc(
            new PieceTestCommand(TestBlockedMovement)
        );

        Boardgame.Testing.BrainTest.NewTestCase("TestMoveThroughFriendly", 1)
            .SetCharacterClasses(new CharacterClass[] { CharacterClass.Sorcerer })
            .DisableEnemyAI()
            .CreatePiece(pConfig, TestTag.Tag.Enemy3);

        Boardgame.Testing.BrainTest.CustomFunc(
            new PieceTestCommand(TestMoveThroughFriendly)
        );
    }

    void TestBlockedMovement(TestContext context)
    {
        context.SetTestDescription("TestBlockedMovement");

        var n = new IntPoint2D(1, 1);
        var piece = Boardgame.Testing.BrainTest.GetPieceFromTag(TestTag.Tag.Enemy1);
        var tileRect = piece.gridPos;
        // This grows the rect by one tile on every side. A 2x2 rect whose min is (x,y) becomes a
        // 4x4 rect with min (x-1,y-1), so any piece touching the enemy is found.
        var tileRectToCheck = new TileRect(tileRect.min - n, tileRect.Size + (n * 2));
        var piecesInRange = Boardgame.Testing.BrainTest.gameContext.pieceAndTurnController.GetPiecesIntersectingRect(tileRectToCheck);

        context.AssertEQ(piece.gridPos.Size.x, 2, "piece.gridPos.Size.x");
        context.AssertEQ(piece.gridPos.Size.y, 2, "piece.gridPos.Size.y");


        var tile = Boardgame.Testing.BrainTest.gameContext.boardModel.GetTile(new IntPoint2D(6, 10));
        context.AssertFalse(tile.IsWalkable(), "tile <6,10> is not walkable");
        // Two pieces means the enemy itself plus exactly one neighbour. The next two lines use
        // this to tell the two apart.
        context.AssertEQ(piecesInRange.Length, 2, "piecesInRange.Length");

        // Array.Find returns the first match or null, so this fails if the piece is missing from
        // its own query result.
        context.AssertEQ(System.Array.Find(piecesInRange, p => p == piece), piece, "we are in our own moverange");
        context.AssertEQ(System.Array.Find(piecesInRange, p => p != piece).gridPos, new TileRect(new IntPoint2D(9, 8), new IntPoint2D(1, 1)), "enemy2 is in move range");

       // The range is n.x, which is 1, so only moves reachable within a single step of the 2x2
       // footprint are expected.
       var moves =  Boardgame.Testing.BrainTest.gameContext.boardModel.GetMovesInRange(piece.gridPos, n.x, piece);

        // With range 1, seven destinations are expected and no actions. The tagged neighbour at
        // (9,8) therefore yields no attack entry.
        context.ExpectEQ(moves.Count, 7, "moves.Count");
        context.ExpectEQ(moves.MoveCount, 7, "moves.MoveCount");
        context.ExpectEQ(moves.ActionCount, 0, "");

        // Moves are keyed by the min corner of the footprint, so the piece's current min counts as
        // a valid move. The unwalkable tile (6,10) is not among the expected destinations.
        context.ExpectTrue(moves.IsMove(piece.gridPos.min), "can move to gridpos.min (" + piece.gridPos.min.ToString() + ")");
        context.ExpectTrue(moves.IsMove(new IntPoint2D(7, 7)), "can move to 7,7");
        context.ExpectTrue(moves.IsMove(new IntPoint2D(7, 8)), "can move to 7,8");
        context.ExpectTrue(moves.IsMove(new IntPoint2D(7, 9)), "can move to 7,9");
        context.ExpectTrue(moves.IsMove(new IntPoint2D(6, 9)), "can move to 6,9");
        context.ExpectTrue(moves.IsMove(new IntPoint2D(6, 8)), "can move to 6,8");
        context.ExpectTrue(moves.IsMove(new IntPoint2D(6, 7)), "can move to 6,7");
        context.ExpectTrue(moves.IsMove(new IntPoint2D(8, 9)), "can move to 8,9");
    }

    void TestMoveThroughFriendly(TestContext context)
    {
        context.SetTestDescription("TestMoveThroughFriendly");

        // A margin of 3 is used on each side when searching for nearby pieces.
        var n = new IntPoint2D(3, 3);
        var piece = Boardgame.Testing.BrainTest.GetPieceFromTag(TestTag.Tag.Enemy3);
        var tileRect = piece.gridPos;
        var tileRectToCheck = new TileRect(tileRect.min - n, tileRect.max + n);
        var piecesInRange = Boardgame.Testing.BrainTest.gameContext.pieceAndTurnController.GetPiecesIntersectingRect(tileRectToCheck);

        context.AssertEQ(piece.gridPos.Size.x, 2, "piece.gridPos.Size.x");
        context.AssertEQ(piece.gridPos.Size.y, 2, "piece.gridPos.Size.y");
        // The piece covers x 15..16 and y 7..8. The coordinates below are relative to that
        // footprint.
        context.AssertEQ(piece.gridPos.min, new IntPoint2D(15, 7), "piece.gridPos");

        // Flat x,y pairs read two at a time. They form a wall at x=14 and x=17 for y 6..9, and a
        // floor at y=6 for x 14..17, boxing the piece in on three sides.
        int[] blocked = {
            14, 9,
            14, 8,
            14, 7,
            14, 6,
            15, 6,
            16, 6,
            17, 6,
            17, 7,
            17, 8,
            17, 9
        };

        for (int i = 0; i < blocked.Length; i += 2)
        {
            int x = blocked[i];
            int y = blocked[i + 1];
            var tile = Boardgame.Testing.BrainTest.gameContext.boardModel.GetTile(new IntPoint2D(x, y));
            context.AssertFalse(tile.IsWalkable(), $"tile <{x},{y}> not walkable");
        }

        context.AssertEQ(piecesInRange.Length, 2, "piecesInRange.Length");
        
        context.AssertEQ(System.Array.Find(piecesInRange, p => p == piece), piece, "myself in range");
        // The only other piece is the 1x1 at (15,9), directly above the footprint on the one side
        // the blocked list leaves open.
        context.AssertEQ(System.Array.Find(piecesInRange, p => p != piece).gridPos, new TileRect(new IntPoint2D(15, 9), new IntPoint2D(1, 1)), "enemy4");
    }
    
    void TestAttackMax(TestContext context)
    {
        context.SetTestDescription("TestAttackMax");

        var n = new IntPoint2D(3, 3);
        var tileRect = new TileRect(new IntPoint2D(8, 9), new IntPoint2D(2, 2));
        Piece piece = Boardgame.Testing.BrainTest.gameContext.pieceAndTurnController.FindPieceWithPosition(tileRect.min);
        // With n = 3 the search rect has min (5,6) and size 8x8. That rect reaches the player at
        // (8,6).
        var tileRectToCheck = new TileRect(tileRect.min - n, tileRect.Size + (n * 2));
        var piecesInRange = Boardgame.Testing.BrainTest.gameContext.pieceAndTurnController.GetPiecesIntersectingRect(tileRectToCheck);

        // Array.Find returns the first player piece or null, and later lines read its gridPos.
        Piece playerInRange = System.Array.Find(piecesInRange, p => p.IsPlayer());

        context.AssertEQ(piece.gridPos.Size.x, 2);
        context.AssertEQ(piece.gridPos.Size.y, 2);
        context.AssertEQ(piece.gridPos, tileRect);

        var tile = Boardgame.Testing.BrainTest.gameContext.boardModel.GetTile(new IntPoint2D(7, 11));
        context.AssertFalse(tile.IsWalkable());
        context.AssertEQ(piecesInRange.Length, 3);

        context.AssertEQ(System.Array.Find(piecesInRange, p => p == piece), piece);
        context.AssertEQ(playerInRange.gridPos, new TileRect(new IntPoint2D(8, 6), new IntPoint2D(1, 1)));

        var newTileRect = new TileRect(playerInRange.gridPos.min, tileRect.Size);

        var moves =  Boardgame.Testing.BrainTest.gameContext.boardModel.GetMovesInRange(piece.gridPos, n.x, piece);

        // A range of 3 must reach the player, yielding exactly one action, keyed by the player's
        // min tile.
        context.ExpectEQ(moves.ActionCount, 1);
        context.ExpectTrue(moves.IsAction(playerInRange.gridPos.min));

        var adjacent = new System.Collections.Generic.Dictionary<IntPoint2D, Move>();

        // The callback returns true to keep the enumeration going. Dictionary.Add throws if the
        // same tile is reported twice.
        moves.FindAdjacentMoves(playerInRange.gridPos.min, (tile, move) =>
        {
            adjacent.Add(tile, move);
            return true; // continue
        });

        context.ExpectEQ(adjacent.Count, 4);
        // Four adjacent tiles are expected, each with a specific Move value. (9,6) carries a
        // different value from the three tiles in row 7.
        context.ExpectEQ(adjacent[new IntPoint2D(7, 7)], new Move(2));
        context.ExpectEQ(adjacent[new IntPoint2D(8, 7)], new Move(2));
        context.ExpectEQ(adjacent[new IntPoint2D(9, 7)], new Move(2));
        context.ExpectEQ(adjacent[new IntPoint2D(9, 6)], new Move(3));        
    }

    void TestAttackMin(TestContext context)
    {
        var n = new IntPoint2D(2, 2);
        var tileRect = new TileRect(new IntPoint2D(8, 3), new IntPoint2D(2, 2));
        Piece piece = Boardgame.Testing.BrainTest.gameContext.pieceAndTurnController.FindPieceWithPosition(tileRect.min);
        // With n = 2 the search rect has min (6,1) and size 6x6, which still reaches the player at
        // (8,6).
        var tileRectToCheck = new TileRect(tileRect.min - n, tileRect.Size + (n * 2));
        var piecesInRange = Boardgame.Testing.BrainTest.gameContext.pieceAndTurnController.GetPiecesIntersectingRect(tileRectToCheck);

        System.Predicate<Piece> pred = p => p.IsPlayer();

        Piece playerInRange = System.Array.Find(piecesInRange, pred);

        context.AssertEQ(piece.gridPos.Size.x, 2);
        context.AssertEQ(piece.gridPos.Size.y, 2);
        context.AssertEQ(piece.gridPos, tileRect);

        var tile = Boardgame.Testing.BrainTest.gameContext.boardModel.GetTile(new IntPoint2D(7, 11));
        context.AssertFalse(tile.IsWalkable());
        context.AssertEQ(piecesInRange.Length, 2);

        context.AssertEQ(System.Array.Find(piecesInRange, p => p == piece), piece);
        context.AssertEQ(playerInRange.gridPos, new TileRect(new IntPoint2D(8, 6), new IntPoint2D(1, 1)));

        var newTileRect = tileRect.GetMoveTo(new IntPoint2D(8,5)); 

        var moves =  Boardgame.Testing.BrainTest.gameContext.boardModel.GetMovesInRange(piece.gridPos, n.x, piece);

        context.ExpectEQ(moves.ActionCount, 1);
        context.ExpectTrue(moves.IsAction(playerInRange.gridPos.min));

        var adjacent = new System.Collections.Generic.Dictionary<IntPoint2D, Move>();

        moves.FindAdjacentMoves(playerInRange.gridPos.min, (tile, move) =>
        {
            adjacent.Add(tile, move);
            return true; // continue
        });

        // Five adjacent tiles are expected: three in row 4 with Move(1), and (6,4) and (9,5) with
        // Move(2).
        context.ExpectEQ(adjacent.Count, 5);
        context.ExpectEQ(adjacent[new IntPoint2D(6, 4)], new Move(2));
        context.ExpectEQ(adjacent[new IntPoint2D(7, 4)], new Move(1));
        context.ExpectEQ(adjacent[new IntPoint2D(8, 4)], new Move(1));
        context.ExpectEQ(adjacent[new IntPoint2D(9, 4)], new Move(1));
        context.ExpectEQ(adjacent[new IntPoint2D(9, 5)], new Move(2));        
    }
}
