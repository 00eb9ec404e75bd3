/*
 * Registers four BrainTest cases in Unity's Awake that check how knockback interacts with other
 * pieces and tile effects. In them a lure is not moved, a pushed player removes a gold pile, a
 * pushed player sets off a placed mine, and a pushback arrow stops at a web. Each case starts with
 * NewTestCase, which sets up pieces, class and enemy AI. The calls after it add steps to that case
 * in order: abilities used by the piece whose turn it is, EndTurn to pass the turn, pauses to let
 * effects resolve, and CustomFunc checks that read BrainTest.gameContext.
 */
using Boardgame;
using Boardgame.Board;
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.Effects;
using Boardgame.Testing;
using Boardgame.Testing.Impl;
using System.Linq;
using UnityEngine;
using Utils;
using DataKeys;
using static Boardgame.Testing.BrainTest;
using static TestTag.Tag;

public class TestPushStuffAround : MonoBehaviour
{
    void Awake()
    {
        // static func colliding bait and pushback
        BrainTest.NewTestCase("PushMonsterbaitIntoPileOfCoins")
            .CreatePiece(BoardPieceId.ElvenSkirmisher, Enemy1)
            .CreatePiece(BoardPieceId.GoldPile, Enemy2)
            .DisableEnemyAI();
        // The player places the lure at offset N * 4 + E. After EndTurn, CurrentPiece is the next
        // piece in turn order, and its enemy knockback at E is what could move the lure.
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Lure, N * 4 + E);
        BrainTest.CurrentPiece().EndTurn();
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.EnemyKnockbackMelee, E);
        BrainTest.AddPause(2);
        BrainTest.CustomFunc((TestContext context) =>
        {
            // Scans all pieces rather than looking up one tile, so every Lure found must sit at
            // (8,9). If no Lure is found, the loop makes no assertion.
            foreach (var p in BrainTest.gameContext.pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All))
            {
                if (p.boardPieceId == BoardPieceId.Lure)
                {
                    context.AssertEQ(p.gridPos.min, new IntPoint2D(8, 9), "monster baits should not be pushed around!");
                }
            }
        });

        // repeat this non-static
        BrainTest.NewTestCase("PushPlayerIntoPileOfCoins")
            .CreatePiece(BoardPieceId.ElvenSkirmisher, Enemy1)
            .CreatePiece(BoardPieceId.GoldPile, Enemy2)
            .DisableEnemyAI();
        // Puts the player on (8,9), the same tile both later lookups query, before passing the
        // turn.
        BrainTest.CurrentPiece().Init().SetPosition(8, 9);
        BrainTest.CurrentPiece().EndTurn();
        BrainTest.CustomFunc((context) =>
        {
            // Gold pile exists!
            context.AssertFalse(BrainTest.gameContext.pieceAndTurnController.FindPieceWithPosition(new IntPoint2D(8, 9), PieceAndTurnController.SearchPiece.All) == null, "gold coins present");
        });
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.EnemyKnockbackMelee, E); // skirmisher knocks us back 1 step
        BrainTest.AddPause(2);
        BrainTest.CurrentPiece().Action2().UseAbility(DataKeys.AbilityKey.EnemyKnockbackMelee, E * 2); // skirmisher knocks us into pile of coins
        BrainTest.AddPause(2);
        // The same (8,9) lookup was asserted non-null before the pushes, so passing needs nothing
        // left on that tile once both knockbacks have resolved.
        BrainTest.CustomFunc((context) =>
        {
            // Gold pile is gone - eaten
            context.AssertTrue(BrainTest.gameContext.pieceAndTurnController.FindPieceWithPosition(new IntPoint2D(8, 9), PieceAndTurnController.SearchPiece.All) == null, "gold coins are gone");
        });

        BrainTest.NewTestCase("PushbackPlayerTriggersProximityMine")
            .SetCharacterClass(CharacterClass.Hunter)
            .CreatePiece(BoardPieceId.ElvenSkirmisher, Enemy1)
            .DisableEnemyAI();
        // Health 10 makes the mine damage exact: 10 - 9 leaves the 1 asserted at the end. Starting
        // at (7,8), the mine is expected on (7,6), where the later check looks.
        BrainTest.GetPiece(Player1).Init().SetHealth(10).SetPosition(7, 8);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.BoobyTrap, S * 2); // place a mine 2 tiles ahead
        BrainTest.CurrentPiece().EndTurn();
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.EnemyKnockbackMelee, S); // push us back - onto the mine tile
        BrainTest.AddPause(1);
        BrainTest.CustomFunc((context) =>
        {
            // Mine is gone
            context.AssertTrue(BrainTest.gameContext.pieceAndTurnController.FindPieceWithPosition(new IntPoint2D(7, 6), PieceAndTurnController.SearchPiece.All) == null, "proximity mine is gone");
        });
        // This step runs after the CustomFunc check, so it sees health after the mine has fired.
        BrainTest.GetPiece(Player1).AssertHasHealth(1); // -9dmg from mine

        BrainTest.NewTestCase("RangedAttackWithPushbackIntoWeb")
            .SetCharacterClass(CharacterClass.Hunter)
            .CreatePiece(BoardPieceId.ElvenArcher, Enemy1)
            .DisableEnemyAI();
        BrainTest.GetPiece(Player1).Init().SetHealth(10);
        // TileRect(7, 4, 1) covers the single tile (7,4), the same tile the player must end on, so
        // the final assertion proves the push halted on the web and left the player Tangled.
        BrainTest.TileLayer().AddTileEffect(TileEffect.Web, new TileRect(7, 4, 1)); // put a web in the push path
        BrainTest.CurrentPiece().EndTurn();
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.EnemyArrowSnipe, S * 4); // pushback arrow 4 tiles south
        BrainTest.AddPause(1);
        BrainTest.GetPiece(Player1).AssertHasEffectState(DataKeys.EffectStateType.Tangled).AssertPosition(7, 4);
    }
}
