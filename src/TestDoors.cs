/*
 * Builds three scripted board tests when the component wakes. The first asserts that a door at
 * (9,4) shows its interacted flag after a goblin fighter's turn, and the second asserts that it
 * does not after a rat's turn. The third checks which tiles around eight doors a player's move
 * query marks as interact actions and which as plain moves. Each test is assembled through
 * BrainTest calls, with lambdas wrapped in PieceTestCommand doing the board lookups and
 * assertions. For the tile check, each door gets a TestDoorTiles value filled with rectangles of
 * expected tiles, and AssertDoorTiles compares it against the player's MoveSet and appends any
 * mismatch text to one shared string that fails the test if it ends up non-empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Boardgame;
using Boardgame.Data;
using Boardgame.Testing;
using Boardgame.Testing.Impl;
using Boardgame.BoardEntities;
using Boardgame.Board;
using BoardPiece = Boardgame.BoardPiece;
using DataKeys;

public class TestDoors : MonoBehaviour
{
    /// <summary>
    /// All test cases and their steps are declared here in sequence, so the order of calls below is
    /// the order in which the steps are listed for each case.
    /// </summary>
    void Awake()
    {
        BrainTest.NewTestCase("TestEnemiesOpensDoors", 1)
            .CreatePiece(BoardPieceId.GoblinFighter, TestTag.Tag.Enemy5);
        // Captured by the lambdas below: the first lookup lambda of each case stores the door's
        // network id here, and the later check lambda reads it back, so the lookup step must run
        // before the check step. The second case overwrites the value from the first.
        int doorPieceId = -1;
        BrainTest.CustomFunc(new PieceTestCommand((context) =>
        {
            var doorForeground = BrainTest.gameContext.pieceAndTurnController.FindPieceWithPosition(new IntPoint2D(9, 4),
                PieceAndTurnController.SearchPiece.NonTurnQueue);
            context.AssertNotNull(doorForeground, "should be a door at pos 9,4");
            // The network id is kept instead of the piece reference so the later step can fetch
            // the door again with TryGetPiece, independent of its position.
            doorPieceId = doorForeground.networkID;
            // Wakes the tagged enemy and turns on its bloodhound memory so that it acts on its
            // turn rather than staying idle.
            BrainTest.GetPieceFromTag(TestTag.Tag.Enemy5).pieceAI.memory.EnableBloodhoundAndWakeUp();
        }));

        BrainTest.CurrentPiece().EndTurn();
        // After the turn ends, the goblin fighter is expected to stand at (10,6).
        BrainTest.GetPiece(TestTag.Tag.Enemy5).AssertPosition(10, 6);
        BrainTest.AddPause(1.0f);
        //There should be an entity with the Door tag in position 9,4
        BrainTest.CustomFunc(new PieceTestCommand((context) =>
        {
            BrainTest.gameContext.pieceAndTurnController.TryGetPiece(doorPieceId, out var doorForeground,
                PieceAndTurnController.SearchPiece.NonTurnQueue);
            // The door counts as opened only if its visual state has the InteractableInteracted
            // flag set; HasFlag tests that bit alone, ignoring any other flags.
            var interacted =
                doorForeground.PieceVisualState.HasFlag(BoardPiece.PieceVisualStateFlag.InteractableInteracted);
            context.AssertTrue(interacted, "Door is interacted!");
        }));

        BrainTest.AddPause(1.0f);

        // Same door and the same wake-up steps as the first case, but with a rat, and the final
        // check is inverted to AssertFalse.
        BrainTest.NewTestCase("TestEnemiesCannotOpenDoors", 1)
            //Notice that the piece in the test is not from the same faction as the door 
            .CreatePiece(BoardPieceId.Rat, TestTag.Tag.Enemy5);
        BrainTest.CustomFunc(new PieceTestCommand((context) =>
        {
            var doorForeground = BrainTest.gameContext.pieceAndTurnController.FindPieceWithPosition(new IntPoint2D(9, 4),
                PieceAndTurnController.SearchPiece.NonTurnQueue);
            context.AssertNotNull(doorForeground, "should be a door at pos 9,4");
            // Reassigns the shared id for this case's check step.
            doorPieceId = doorForeground.networkID;
            BrainTest.GetPieceFromTag(TestTag.Tag.Enemy5).pieceAI.memory.EnableBloodhoundAndWakeUp();
        }));

        BrainTest.CurrentPiece().EndTurn();
        BrainTest.AddPause(1.0f);
        //There should be an entity with the Door tag in position 9,4
        BrainTest.CustomFunc(new PieceTestCommand((context) =>
        {
            BrainTest.gameContext.pieceAndTurnController.TryGetPiece(doorPieceId, out var doorForeground,
                PieceAndTurnController.SearchPiece.NonTurnQueue);
            var interacted =
                doorForeground.PieceVisualState.HasFlag(BoardPiece.PieceVisualStateFlag.InteractableInteracted);
            // Passes only while the interacted flag is still clear after the rat's turn.
            context.AssertFalse(interacted, "Door is interacted!");
        }));

        BrainTest.AddPause(1.0f);

        BrainTest.NewTestCase("TestDoorRotations", 1)
            //Make sure enemies do not move during this test
            .DisableEnemyAI();

        //Position the player near the test doors and give it enough move range to reach all of them
        BrainTest.GetPiece(TestTag.Tag.Player1)
            .Init()
            .SetPosition(3, 16)
            .SetStat(Stats.Type.MoveRange, 20);

        BrainTest.CustomFunc(new PieceTestCommand((context) =>
        {
            //Force an update of the move/interactable tiles
            BrainTest.gameContext.boardModel.UpdateFogOfWar(false);
            
            Piece player = BrainTest.GetPieceFromTag(TestTag.Tag.Player1);
            // Builds a move query for the player piece. Its validMoves set is the only input that
            // AssertDoorTiles inspects for every door below.
            BoardQuery localQuery = BrainTest.gameContext.boardModel.CreateBoardQuery(player.networkID,
                BrainTest.gameContext.pieceAndTurnController,
                BrainTest.gameContext.boardModel,
                Utils.Rnd.NetworkUnsafeRandom());
            BrainTest.gameContext.pieceAndTurnController.FindPieceWithPosition(new IntPoint2D(8,22),
                PieceAndTurnController.SearchPiece.All);

            //Each door definition includes a margin of movable tiles around the door
            TestDoorTiles testDoorDef = new TestDoorTiles("Door #1 (1x3)");
            // Door #1 expects the three tiles (1,18), (1,19) and (1,20) to be interact actions.
            // The two side columns add five movable tiles each, and the two single tiles close the
            // ends, giving 12 movable tiles in all.
            testDoorDef.TestInteractableTiles(new IntPoint2D(1, 18), new IntPoint2D(1, 20));
            testDoorDef.TestMovableTiles(new IntPoint2D(0, 17), new IntPoint2D(0, 21));
            testDoorDef.TestMovableTiles(new IntPoint2D(2, 17), new IntPoint2D(2, 21));
            testDoorDef.TestMovableTile(new IntPoint2D(1,17));
            testDoorDef.TestMovableTile(new IntPoint2D(1,21));
            
            TestDoorTiles testDoorDef2 = new TestDoorTiles("Door #2 (1x3)");
            testDoorDef2.TestInteractableTiles(new IntPoint2D(4, 18), new IntPoint2D(4, 20));
            testDoorDef2.TestMovableTiles(new IntPoint2D(3, 17), new IntPoint2D(3, 21));
            testDoorDef2.TestMovableTiles(new IntPoint2D(5, 17), new IntPoint2D(5, 21));
            testDoorDef2.TestMovableTile(new IntPoint2D(4,21));
            testDoorDef2.TestMovableTile(new IntPoint2D(4,17));
            
            TestDoorTiles testDoorDef3 = new TestDoorTiles("Door #3 (1x3)");
            // Doors #3 and #4 run along x instead of y, so the interactable range is a row (7..9)
            // and the margin rectangles are the rows directly above and below it.
            testDoorDef3.TestInteractableTiles(new IntPoint2D(7, 20), new IntPoint2D(9, 20));
            testDoorDef3.TestMovableTiles(new IntPoint2D(6, 21), new IntPoint2D(10, 21));
            testDoorDef3.TestMovableTiles(new IntPoint2D(6, 19), new IntPoint2D(10, 19));
            testDoorDef3.TestMovableTile(new IntPoint2D(6,20));
            testDoorDef3.TestMovableTile(new IntPoint2D(10,20));
            
            TestDoorTiles testDoorDef4 = new TestDoorTiles("Door #4 (1x3)");
            testDoorDef4.TestInteractableTiles(new IntPoint2D(7, 17), new IntPoint2D(9, 17));
            testDoorDef4.TestMovableTiles(new IntPoint2D(6, 18), new IntPoint2D(10, 18));
            testDoorDef4.TestMovableTiles(new IntPoint2D(6, 16), new IntPoint2D(10, 16));
            testDoorDef4.TestMovableTile(new IntPoint2D(6,17));
            testDoorDef4.TestMovableTile(new IntPoint2D(10,17));
            
            TestDoorTiles testDoorDef5 = new TestDoorTiles("Door #5 (1x2)");
            // A 1x2 door: two interactable tiles, with four-tile margin rows because the margins
            // span x from 12 to 15.
            testDoorDef5.TestInteractableTiles(new IntPoint2D(13, 22), new IntPoint2D(14, 22));
            testDoorDef5.TestMovableTiles(new IntPoint2D(12, 23), new IntPoint2D(15, 23));
            testDoorDef5.TestMovableTiles(new IntPoint2D(12, 21), new IntPoint2D(15, 21));
            testDoorDef5.TestMovableTile(new IntPoint2D(12, 22));
            testDoorDef5.TestMovableTile(new IntPoint2D(15, 22));
            
            TestDoorTiles testDoorDef6 = new TestDoorTiles("Door #6 (1x2)");
            testDoorDef6.TestInteractableTiles(new IntPoint2D(13, 19), new IntPoint2D(14, 19));
            testDoorDef6.TestMovableTiles(new IntPoint2D(12, 20), new IntPoint2D(15, 20));
            testDoorDef6.TestMovableTiles(new IntPoint2D(12, 18), new IntPoint2D(15, 18));
            testDoorDef6.TestMovableTile(new IntPoint2D(12, 19));
            testDoorDef6.TestMovableTile(new IntPoint2D(15, 19));
            
            TestDoorTiles testDoorDef7 = new TestDoorTiles("Door #7 (1x2)");
            testDoorDef7.TestInteractableTiles(new IntPoint2D(17, 20), new IntPoint2D(17, 21));
            // The column x=18 from y=18 to 23 is listed as movable for both Door #7 and Door #8,
            // so a failure there is reported under both doors.
            testDoorDef7.TestMovableTiles(new IntPoint2D(16, 18), new IntPoint2D(16, 23));
            testDoorDef7.TestMovableTiles(new IntPoint2D(18, 18), new IntPoint2D(18, 23));
            testDoorDef7.TestMovableTile(new IntPoint2D(17, 23));
            testDoorDef7.TestMovableTile(new IntPoint2D(17, 18));
            
            TestDoorTiles testDoorDef8 = new TestDoorTiles("Door #8 (1x2)");
            testDoorDef8.TestInteractableTiles(new IntPoint2D(19, 20), new IntPoint2D(19, 21));
            testDoorDef8.TestMovableTiles(new IntPoint2D(18, 18), new IntPoint2D(18, 23));
            testDoorDef8.TestMovableTiles(new IntPoint2D(20, 18), new IntPoint2D(20, 23));
            testDoorDef8.TestMovableTile(new IntPoint2D(19, 23));
            testDoorDef8.TestMovableTile(new IntPoint2D(19, 18));
            
            
            

            //This is where we start applying the tests that we have defined, any deviation from these definitions is collected into the error output
            string errorOutput = "";
            // Every definition is checked against the same move set, and each one appends its own
            // block to errorOutput. The ref on the struct lets AssertDoorTiles set the caller's
            // success flag rather than a copy.
            AssertDoorTiles(ref testDoorDef, localQuery.validMoves, ref errorOutput);
            AssertDoorTiles(ref testDoorDef2, localQuery.validMoves, ref errorOutput);
            AssertDoorTiles(ref testDoorDef3, localQuery.validMoves, ref errorOutput);
            AssertDoorTiles(ref testDoorDef4, localQuery.validMoves, ref errorOutput);
            AssertDoorTiles(ref testDoorDef5, localQuery.validMoves, ref errorOutput);
            AssertDoorTiles(ref testDoorDef6, localQuery.validMoves, ref errorOutput);
            AssertDoorTiles(ref testDoorDef7, localQuery.validMoves, ref errorOutput);
            AssertDoorTiles(ref testDoorDef8, localQuery.validMoves, ref errorOutput);
            //If there were errors, fail the test
            if (errorOutput.Length > 0)
            {
                // One failure carries the messages of all failing doors at once, instead of
                // stopping at the first.
                context.Fail(errorOutput);
            }
                
        }));
    }

    /// <summary>
    /// A tile listed as interactable passes only if the move set holds an action there whose type
    /// is Interact. A tile listed as non-interactable passes if the move set allows a plain move
    /// there. Failures are appended to the definition's failed lists, which are never cleared, so
    /// each definition is meant to be checked once.
    /// </summary>
    private void AssertDoorTiles(ref TestDoorTiles doorDef, MoveSet moveSet, ref string errorString)
    {
        //start with true, if any deviations are detected mark it as failed
        doorDef.success = true;
        for (int i = 0; i < doorDef.interactableTiles.Count; i++)
        {
            var tile = doorDef.interactableTiles[i];
            // IsAction is tested first so that GetAction is only reached for tiles that have an
            // action.
            if (!moveSet.IsAction(tile) ||
                moveSet.GetAction(tile).actionType != ActionType.Interact)
            {
                doorDef.failedInteractables.Add(tile);
                doorDef.success = false;
            }
        }
        for (int i = 0; i < doorDef.nonInteractableTiles.Count; i++)
        {
            var tile = doorDef.nonInteractableTiles[i];
            // These tiles are checked only for being a move target; whether an action also exists
            // on them is not inspected.
            if (!moveSet.IsMove(tile))
            {
                doorDef.failedNonInteractables.Add(tile);
                doorDef.success = false;
            }

        }
        //If there are errors, then format and add them to the output string
        if (!doorDef.success)
        {
            errorString += doorDef.GetFormattedError();
        }
    }
    
    /// <summary>
    /// Expected and failed tiles for one door. It is a struct, so it must be passed by ref wherever
    /// its success field is updated.
    /// </summary>
    struct TestDoorTiles
    {
        //the name of the door definition, used for debugging as to what door is failing the definition test
        public string doorName;
        //interactable tiles are tiles in which when the player stands in them corresponding to the door model, the door should rotate towards that tile as if a player has interacted with it.
        public List<IntPoint2D> interactableTiles;
        //non interactable Tiles are tiles in which a player can reach with their move range, but do not affect the rotation of the door in any way
        public List<IntPoint2D> nonInteractableTiles;
        //false if the test has found deviations from the expected result or true if the test was succesful
        public bool success;
        //if there are deviations from expected interactable tiles, log them here
        public List<IntPoint2D> failedInteractables;
        /// <summary>
        /// Tiles expected to be plain moves that the move set did not allow.
        /// </summary>
        public List<IntPoint2D> failedNonInteractables;

        /// <summary>
        /// All four lists are created here because a struct's constructor must assign every field.
        /// The success field starts false until AssertDoorTiles runs.
        /// </summary>
        public TestDoorTiles(string name)
        {
            doorName = name;
            success = false;
            interactableTiles = new List<IntPoint2D>();
            nonInteractableTiles = new List<IntPoint2D>();
            failedInteractables = new List<IntPoint2D>();
            failedNonInteractables = new List<IntPoint2D>();
        }

        public void TestInteractableTiles(IntPoint2D from, IntPoint2D to)
        {
            AddTestTiles(from, to, true);
        }

        public void TestMovableTiles(IntPoint2D from, IntPoint2D to)
        {
            AddTestTiles(from, to, false);
        }

        public void TestMovableTile(IntPoint2D tile)
        {
            nonInteractableTiles.Add(tile);
        }

        /// <summary>
        /// Adds every tile of the inclusive rectangle between the two corners. For example, (6,21)
        /// to (10,21) adds five tiles. If a from coordinate is larger than its to coordinate, that
        /// loop adds nothing.
        /// </summary>
        private void AddTestTiles(IntPoint2D from, IntPoint2D to, bool interactable)
        {
            int xFrom = from.x, xTo = to.x;
            int yFrom = from.y, yTo = to.y;
            var targetTiles = interactable ? interactableTiles : nonInteractableTiles;
            // Rows are filled outer, columns inner, so tiles are stored row by row and reported in
            // that order.
            for (int y = yFrom; y <= yTo; y++)
            {
                for (int x = xFrom; x <= xTo; x++)
                {
                    targetTiles.Add(new IntPoint2D(x, y));
                }
            }
        }

        /// <summary>
        /// Builds one line per non-empty failure list, each tile written as "&lt;x,y&gt; ". For
        /// example, a lone failed interactable at (1,18) on Door #1 gives "Door: Door #1 (1x3)
        /// expected the following tiles to BE interactable but were not: &lt;1,18&gt; \n" followed
        /// by the trailing newline added at the end.
        /// </summary>
        public string GetFormattedError()
        {
            string errorString = "";
            if (failedInteractables.Count > 0)
            {
                errorString +=
                    "Door: " + doorName + " expected the following tiles to BE interactable but were not: ";
                foreach (var tile in failedInteractables)
                {
                    errorString += String.Format("<{0},{1}> ", tile.x, tile.y);
                }
                errorString += "\n";
            }
            if (failedNonInteractables.Count > 0)
            {
                errorString +=
                    "Door: " + doorName + " expected the following tiles to NOT be interactable: ";
                foreach (var tile in failedNonInteractables)
                {
                    errorString += String.Format("<{0},{1}> ", tile.x, tile.y);
                }
            }

        

            // Any non-empty result ends with an extra newline, which separates this door's block
            // from the next one in the combined output.
            if (errorString.Length > 0)
            {
                errorString += "\n";
            }
            return errorString;
        } 
    }
}
