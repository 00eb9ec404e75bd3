/*
 * Registers MagicBarrier tests with the BrainTest builder when the component wakes. Each
 * NewTestCase call starts a case, and the calls after it add moves, casts, turn ends, pauses and
 * checks to that case in order, so statements must stay under the case they belong to. The cases
 * cast the barrier at an offset from the acting piece, then check whether a tile blocks view,
 * where an awake enemy ends up, the player's health and the enemy's world position.
 */
using Boardgame.Data;
using Boardgame.Testing;
using DataKeys;
using static TestTag;
using UnityEngine;

public class TestMagicWall : MonoBehaviour
{

	void Awake()
	{
        // The enemy hound's AI is disabled, so the enemy takes no actions and the only actions are
        // the current piece's scripted ones.
        BrainTest.NewTestCase("Regression_TilesBlockedByPieceDoesNotGetBlocked", 1)
                .CreatePiece(BoardPieceId.ElvenHound, Tag.Enemy1)
                .DisableEnemyAI();

        BrainTest.CurrentPiece().Action1().MoveRel(BrainTest.E);
        // After stepping east, the barrier is cast three tiles north, and the check then reads the
        // tile under Enemy1 and requires that it does not block view.
        BrainTest.CurrentPiece().Action2().UseAbility(AbilityKey.MagicBarrier, BrainTest.N * 3);
        BrainTest.AddPause(1);

        BrainTest.CustomFunc((context) => {
            var tile = BrainTest.gameContext.boardModel.GetTile(BrainTest.GetPieceTileCoordinates(Tag.Enemy1));
            context.AssertFalse(tile.BlocksView(), "Tile should not be blocking view");
        });

        BrainTest.NewTestCase("Regression_TestProperVisionAfterMagicWallDissapears", 1)
            .CreatePiece(BoardPieceId.ElvenHound, Tag.Enemy1)
            .DisableEnemyAI();

        BrainTest.CurrentPiece().Action1().MoveRel(BrainTest.E);
        BrainTest.CurrentPiece().Action2().UseAbility(AbilityKey.MagicBarrier, BrainTest.N * 2);
        // Six EndTurn calls pass turns between the cast and the check, so changing this count
        // changes how many turns pass before the tile is tested.
        BrainTest.CurrentPiece().EndTurn();
        BrainTest.CurrentPiece().EndTurn();
        BrainTest.CurrentPiece().EndTurn();
        BrainTest.CurrentPiece().EndTurn();
        BrainTest.CurrentPiece().EndTurn();
        BrainTest.CurrentPiece().EndTurn();

        BrainTest.AddPause(1);

        BrainTest.CustomFunc((context) => {
            // The checked tile is a fixed coordinate, so it is tied to the current piece's start
            // position and the E then N*2 offsets used above.
            var tile = BrainTest.gameContext.boardModel.GetTile(new IntPoint2D(7, 7));
            context.AssertFalse(tile.BlocksView(), "Tile should not be blocking view");
        });

        BrainTest.NewTestCase("TestMagicWallHorisontalAdjacantToWallRight", 1)
            .SetCharacterClass(CharacterClass.Sorcerer)
            .CreatePiece(BoardPieceId.GoblinFighter, Tag.Enemy1)
            .SetRndAlwaysReturnValue(0.0f);

        BrainTest.GetPiece(Tag.Player1).Init()
            .SetPosition(13, 10)
            .SetHealth(5);

        BrainTest.GetPiece(Tag.Enemy1).Init()
            .SetPosition(11, 14)
            .WakeUp();

        BrainTest.CurrentPiece().Action1().UseAbility(AbilityKey.MagicBarrier, BrainTest.N);
        BrainTest.CurrentPiece().EndTurn();

        BrainTest.CustomFunc((context) => {
            // OnRevealed is called on the enemy's fog-of-war object before the pause, so its
            // reveal handling has run before the position check.
            BrainTest.GetPieceFromTag(Tag.Enemy1).GetPieceFogOfWar().OnRevealed();
        });

        BrainTest.AddPause(1);

        // Health set to 5 and still 5 means the goblin did no damage; it must end at (15, 11)
        // instead.
        BrainTest.GetPiece(Tag.Player1).AssertHasHealth(5);
        BrainTest.GetPiece(Tag.Enemy1).AssertPosition(15, 11);

        BrainTest.NewTestCase("TestMagicWallHorisontalAdjacantToWallLeft", 1)
            .SetCharacterClass(CharacterClass.Sorcerer)
            .CreatePiece(BoardPieceId.GoblinFighter, Tag.Enemy1)
            .SetRndAlwaysReturnValue(0.0f);

        BrainTest.GetPiece(Tag.Player1).Init()
            .SetPosition(7, 10)
            .SetHealth(5);

        BrainTest.GetPiece(Tag.Enemy1).Init()
            .SetPosition(9, 14)
            .WakeUp();

        BrainTest.CurrentPiece().Action1().UseAbility(AbilityKey.MagicBarrier, BrainTest.N);
        BrainTest.CurrentPiece().EndTurn();

        BrainTest.CustomFunc((context) => {
            BrainTest.GetPieceFromTag(Tag.Enemy1).GetPieceFogOfWar().OnRevealed();
        });

        BrainTest.AddPause(1);

        BrainTest.GetPiece(Tag.Player1).AssertHasHealth(5);
        // This mirrors the right-hand case: the player is at (7, 10) and the goblin must end at
        // (5, 11).
        BrainTest.GetPiece(Tag.Enemy1).AssertPosition(5, 11);

        BrainTest.CustomFunc((context) => {
            var position = BrainTest.GetPieceFromTag(Tag.Enemy1).GameObject.transform.position;
            // The GameObject's world position must lie within 0.1 of a fixed vector, so the visual
            // placement is checked as well as the board position.
            context.AssertTrue(Vector3.Distance(new Vector3(-6.5f, 0f, -0.5f), position) < 0.1, "Frog is placed at wrong position");
        });

        BrainTest.NewTestCase("TestMagicWallDiagonalToWallRight", 1)
            .SetCharacterClass(CharacterClass.Sorcerer)
            .CreatePiece(BoardPieceId.GoblinFighter, Tag.Enemy1)
            .SetRndAlwaysReturnValue(0.0f);

        BrainTest.GetPiece(Tag.Player1).Init()
            .SetPosition(12, 9)
            .SetHealth(5);

        BrainTest.GetPiece(Tag.Enemy1).Init()
            .SetPosition(13, 12)
            .WakeUp();

        // The barrier is cast diagonally with the N + E offset, and the goblin is expected at (14,
        // 8).
        BrainTest.CurrentPiece().Action1().UseAbility(AbilityKey.MagicBarrier, BrainTest.N + BrainTest.E);
        BrainTest.CurrentPiece().EndTurn();

        BrainTest.CustomFunc((context) => {
            BrainTest.GetPieceFromTag(Tag.Enemy1).GetPieceFogOfWar().OnRevealed();
        });

        BrainTest.AddPause(1);

        BrainTest.GetPiece(Tag.Player1).AssertHasHealth(5);
        BrainTest.GetPiece(Tag.Enemy1).AssertPosition(14, 8);
    }


}
