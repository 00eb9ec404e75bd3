/*
 * Registers line-of-sight test cases with BrainTest during Awake. Each case places pieces, may
 * cast MagicBarrier, moves the current piece, and then asserts which tiles are visible inside a
 * CustomFunc callback. Most cases read the board model's fog of war, but the first builds its own
 * VisibilityCalculator from the board's tile set and vision-blocking pieces. The later PVP cases
 * repeat earlier setups after PVPTestHelper sets global PVP values, and several of them expect the
 * enemy or tile to be visible where the non-PVP twin expects it hidden. The reset of those values
 * happens only in the final case, so case order matters.
 */
using UnityEngine;
using Boardgame.Data;
using Boardgame.Testing;
using Fidelity.Localization;
using Boardgame.Testing.Impl;

public class TestLineOfSight : MonoBehaviour
{
    /// <summary>
    /// The nested braces only scope the source and hold no state; the cases are told apart by their
    /// NewTestCase calls.
    /// </summary>
    void Awake()
    {
        //Diagonal gap tests
        {
            {
                // Enemy1 is the piece whose tile is tested at the end of this case, and its AI is
                // disabled.
                BrainTest.NewTestCase("TestCannotSeeThroughDiagonalGaps", 1)
                .SetCharacterClass(DataKeys.CharacterClass.Sorcerer)
                .CreatePiece(DataKeys.BoardPieceId.GoblinFighter, TestTag.Tag.Enemy1).DisableEnemyAI();

                // Enemy1 gets no SetPosition here, so its tile comes from CreatePiece's placement
                // and is read back below with GetPieceTileCoordinates.
                BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetPosition(9, 7);

                // The barrier target is the diagonal offset N + W from the player at (9,7).
                BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.MagicBarrier, BrainTest.N + BrainTest.W);
                // One step west leaves the viewer at (8,7), which is the tile the calculator below
                // uses as its origin.
                BrainTest.CurrentPiece().Action2().MoveRel(BrainTest.W);
                BrainTest.AddPause(1f); // animation
                BrainTest.CustomFunc(context =>
                {
                    // Computes visibility separately from the board's fog of war, from a
                    // single-tile rect and the pieces controller's vision blockers. A view
                    // distance of 100 takes range out of the result, so only blocking can hide the
                    // enemy, and uphill sight is switched off.
                    var visCalc = new VisibilityCalculator();
                    visCalc.SetupAndCalculate(
                        BrainTest.gameContext.boardModel.tileSet,
                        new TileRect(new IntPoint2D(8, 7)),
                        BrainTest.gameContext.pieceAndTurnController.GetVisionBlockingPieces(),
                        maxViewDistance: 100,
                        canSeeUphill: false
                    );
                    // Passes only if the enemy's tile is not visible from (8,7).
                    context.AssertFalse(visCalc.IsVisible(BrainTest.GetPieceTileCoordinates(TestTag.Tag.Enemy1)), "");
                });
            }

            {
                BrainTest.NewTestCase("TestCANSeeAlongSideOfMagicWall", 1); //can see because you see back to the column piece is in, covers side of box
                BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetPosition( 9, 7);

                // The opening is the same as the previous case but has no enemy. The two moves
                // below add up to a net offset of N*2 + W, the same offset that the next cases
                // take in a single Action2 move.
                BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.MagicBarrier, BrainTest.N + BrainTest.W);
                BrainTest.CurrentPiece().Action1().MoveRel(BrainTest.N * 2 + BrainTest.E);
                BrainTest.CustomFunc(context =>
                {
                });
                BrainTest.CurrentPiece().Action1().MoveRel(BrainTest.W * 2);

                BrainTest.CustomFunc(context =>
                {
                });
            }

            {
                // The enemy is placed three rows from the player in the same column: (12,12)
                // against (12,9).
                BrainTest.NewTestCase("TestCannotSeeDiagonalGapsWhenAgainstBlockingWall", 1)
                .CreatePiece(DataKeys.BoardPieceId.GoblinFighter, TestTag.Tag.Enemy1).DisableEnemyAI();

                BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetPosition( 12, 12);
                BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetPosition(12, 9);
            
                // The barrier goes diagonally E + N of the player before the player moves N*2 + W.
                BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.MagicBarrier, BrainTest.E + BrainTest.N);
                BrainTest.CurrentPiece().Action2().MoveRel(BrainTest.N * 2 + BrainTest.W);
                BrainTest.CustomFunc(context =>
                {
                    // Unlike the first case, this reads the board's own fog-of-war state for the
                    // enemy's tile.
                    context.AssertFalse(BrainTest.gameContext.boardModel.IsVisibleInFogOfWar(BrainTest.GetPieceTileCoordinates(TestTag.Tag.Enemy1)), "");
                });
            }

            {
                BrainTest.NewTestCase("TestCannotSeeThroughStairs", 1);
                // The player starts at (4,13) and steps north, and then tile (4,16) must be
                // hidden. The pause sits before the check so the move has finished first.
                BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetPosition(4, 13);

                BrainTest.CurrentPiece().Action1().MoveRel(BrainTest.N);
                BrainTest.AddPause(1f); // annimation
                BrainTest.CustomFunc(context =>
                {
                    context.AssertFalse(BrainTest.gameContext.boardModel.IsVisibleInFogOfWar(new IntPoint2D(4, 16)), "");
                });
            }

            {
                // This is the blocking-wall layout moved five columns east, to (17,12) and (17,9),
                // with the same barrier and move offsets, so only the tiles around it differ.
                BrainTest.NewTestCase("TestCannotSeeDiagonalGapsWhenAgainstYellowTile", 1)
                .CreatePiece(DataKeys.BoardPieceId.GoblinFighter, TestTag.Tag.Enemy1).DisableEnemyAI();

                BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetPosition(17, 12);
                BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetPosition(17, 9);
            
                BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.MagicBarrier, BrainTest.E + BrainTest.N);
                BrainTest.CurrentPiece().Action2().MoveRel(BrainTest.N * 2 + BrainTest.W);
                BrainTest.CustomFunc(context =>
                {
                    context.AssertFalse(BrainTest.gameContext.boardModel.IsVisibleInFogOfWar(BrainTest.GetPieceTileCoordinates(TestTag.Tag.Enemy1)), "");
                });   
            }
            {
                BrainTest.NewTestCase("CanSeeUpStarirs_ButNotToOtherStairOnSameHeight", 1);
                // The piece is placed through CurrentPiece instead of GetPiece(Player1).
                BrainTest.CurrentPiece().Init().SetPosition(1, 15);

                BrainTest.CurrentPiece().Action1().MoveRel(BrainTest.E);
                // After one step east from (1,15), columns 3 to 5 of row 15 must be visible and
                // columns 6 and 7 hidden, so the edge of sight falls between x=5 and x=6.
                BrainTest.CustomFunc(context =>
                {
                    context.AssertTrue( BrainTest.gameContext.boardModel.IsVisibleInFogOfWar(new IntPoint2D(3, 15)), "");
                    context.AssertTrue( BrainTest.gameContext.boardModel.IsVisibleInFogOfWar(new IntPoint2D(4, 15)), "");
                    context.AssertTrue( BrainTest.gameContext.boardModel.IsVisibleInFogOfWar(new IntPoint2D(5, 15)), "");
                    context.AssertFalse(BrainTest.gameContext.boardModel.IsVisibleInFogOfWar(new IntPoint2D(6, 15)), "");
                    context.AssertFalse(BrainTest.gameContext.boardModel.IsVisibleInFogOfWar(new IntPoint2D(7, 15)), "");
                });  
            
            }

            {
                BrainTest.NewTestCase("CanSeeUpStarirs_ButNotToOtherStairOnSameHeight_WhenNoGround", 1);
                BrainTest.CurrentPiece().Init().SetPosition(1, 18);

                BrainTest.CurrentPiece().Action1().MoveRel(BrainTest.E);
                BrainTest.AddPause(1f); // annimation

                // The same pattern runs on row 18: (3,18) and (4,18) must be visible and (8,18)
                // hidden, while columns 5 to 7 are not checked.
                BrainTest.CustomFunc(context =>
                {
                    context.AssertTrue(BrainTest.gameContext.boardModel.IsVisibleInFogOfWar(new IntPoint2D(3, 18)), "");
                    context.AssertTrue(BrainTest.gameContext.boardModel.IsVisibleInFogOfWar(new IntPoint2D(4, 18)), "");
                    context.AssertFalse(BrainTest.gameContext.boardModel.IsVisibleInFogOfWar(new IntPoint2D(8, 18)), "");
                });  
            }

            {
                // Sets the global PVP values before the PVP cases. They stay set until the reset
                // in the last block, so any case added between here and there also runs with them.
                BrainTest.CustomFunc(context => {
                    PVPTestHelper.SetGlobalPVPValuesForTesting();
                    });
            
                // This mirrors the earlier row-18 case, but (8,18) is expected to be visible with
                // PVP values set.
                BrainTest.NewTestCase("PVPCanSeeUpStarirs_ButNotToOtherStairOnSameHeight_WhenNoGround", 1);
                BrainTest.CurrentPiece().Init().SetPosition(1, 18);

                BrainTest.CurrentPiece().Action1().MoveRel(BrainTest.E);
                BrainTest.AddPause(1f); // annimation

                BrainTest.CustomFunc(context =>
                {
                    context.AssertTrue(BrainTest.gameContext.boardModel.IsVisibleInFogOfWar(new IntPoint2D(3, 18)), "");
                    context.AssertTrue(BrainTest.gameContext.boardModel.IsVisibleInFogOfWar(new IntPoint2D(4, 18)), "");
                    context.AssertTrue(BrainTest.gameContext.boardModel.IsVisibleInFogOfWar(new IntPoint2D(8, 18)), "");
                });  
            }
            {
                BrainTest.NewTestCase("PVPCanSeeUpStarirs_ButNotToOtherStairOnSameHeight", 1);
                BrainTest.CurrentPiece().Init().SetPosition(10, 15);

                BrainTest.CurrentPiece().Action1().MoveRel(BrainTest.W);
                // This mirrors the row-15 case from the east. Starting at (10,15) and stepping
                // west, x=8 down to x=6 must be visible and x=5 and x=4 hidden, the same split as
                // the non-PVP case, seen from the other side.
                BrainTest.CustomFunc(context =>
                {
                    context.AssertTrue( BrainTest.gameContext.boardModel.IsVisibleInFogOfWar(new IntPoint2D(8, 15)), "");
                    context.AssertTrue( BrainTest.gameContext.boardModel.IsVisibleInFogOfWar(new IntPoint2D(7, 15)), "");
                    context.AssertTrue( BrainTest.gameContext.boardModel.IsVisibleInFogOfWar(new IntPoint2D(6, 15)), "");
                    context.AssertFalse(BrainTest.gameContext.boardModel.IsVisibleInFogOfWar(new IntPoint2D(5, 15)), "");
                    context.AssertFalse(BrainTest.gameContext.boardModel.IsVisibleInFogOfWar(new IntPoint2D(4, 15)), "");
                });  
            
            }

            {
                // The setup is the same as the non-PVP yellow-tile case, but here the enemy's tile
                // is expected to be visible.
                BrainTest.NewTestCase("PVPTestCannotSeeDiagonalGapsWhenAgainstYellowTile", 1)
                .CreatePiece(DataKeys.BoardPieceId.GoblinFighter, TestTag.Tag.Enemy1).DisableEnemyAI();

                BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetPosition(17, 12);
                BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetPosition(17, 9);
            
                BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.MagicBarrier, BrainTest.E + BrainTest.N);
                BrainTest.CurrentPiece().Action2().MoveRel(BrainTest.N * 2 + BrainTest.W);
                BrainTest.CustomFunc(context =>
                {
                    context.AssertTrue(BrainTest.gameContext.boardModel.IsVisibleInFogOfWar(BrainTest.GetPieceTileCoordinates(TestTag.Tag.Enemy1)), "");
                });   
            }

            {
                // The setup is the same as the non-PVP stairs case, but here (4,16) is expected to
                // be visible.
                BrainTest.NewTestCase("PVPTestCannotSeeThroughStairs", 1);
                BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetPosition(4, 13);

                BrainTest.CurrentPiece().Action1().MoveRel(BrainTest.N);
                BrainTest.AddPause(1f); // annimation
                BrainTest.CustomFunc(context =>
                {
                    context.AssertTrue(BrainTest.gameContext.boardModel.IsVisibleInFogOfWar(new IntPoint2D(4, 16)), "");
                });
            }

            {
                // The setup is the same as the non-PVP blocking-wall case, but here the enemy's
                // tile is expected to be visible.
                BrainTest.NewTestCase("PVPTestCannotSeeDiagonalGapsWhenAgainstBlockingWall", 1)
                .CreatePiece(DataKeys.BoardPieceId.GoblinFighter, TestTag.Tag.Enemy1).DisableEnemyAI();

                BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetPosition(12, 12);
                BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetPosition(12, 9);
            
                BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.MagicBarrier, BrainTest.E + BrainTest.N);
                BrainTest.CurrentPiece().Action2().MoveRel(BrainTest.N * 2 + BrainTest.W);
                BrainTest.CustomFunc(context =>
                {
                    context.AssertTrue(BrainTest.gameContext.boardModel.IsVisibleInFogOfWar(BrainTest.GetPieceTileCoordinates(TestTag.Tag.Enemy1)), "");
                });
            }
            {
                // This repeats the along-the-side case with PVP values still set.
                BrainTest.NewTestCase("PVPTestCANSeeAlongSideOfMagicWall", 1); //can see because you see back to the column piece is in, covers side of box
                BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetPosition( 9, 7);

                BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.MagicBarrier, BrainTest.N + BrainTest.W);
                BrainTest.CurrentPiece().Action1().MoveRel(BrainTest.N * 2 + BrainTest.E);
                BrainTest.CustomFunc(context =>
                {
                });
                BrainTest.CurrentPiece().Action1().MoveRel(BrainTest.W * 2);

                BrainTest.CustomFunc(context =>
                {
                });
                // Clears the global PVP values as the last step, so cases declared after this
                // point run without them.
                BrainTest.CustomFunc(context => {
                    PVPTestHelper.ResetGlobalPVPValuesForTesting();
                    });
            }
        }
    }
}
