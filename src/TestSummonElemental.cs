/*
 * Registers three BrainTest cases in Awake for the SummonElemental ability. First, one summon must
 * add exactly one non-player piece to the turn queue, and it must be a fire or ice elemental.
 * Second, summoned elementals must stay on Team.One and leave the player at 10 health. Third, an
 * elemental must gain SelfDestruct once its remaining duration drops below 3. That case ends turns
 * in pairs and checks the elemental's Duration stat after each pair.
 */
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.Effects;
using Boardgame.Testing;
using Boardgame.Testing.Impl;
using System;
using System.Linq;
using UnityEngine;
using Utils;
using static Boardgame.Testing.BrainTest;
using static TestTag.Tag;

public class TestSummonElemental : MonoBehaviour
{
    void Awake()
    {
        BrainTest.NewTestCase("TestSummonElemental - Summons elementals.");
        BrainTest.AddPause(2);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.SummonElemental, N * 3);
        BrainTest.CustomFunc((context) =>
        {
            // Only non-player pieces in the TurnQueue count, so the assertion expects the summon
            // to be the only non-player piece taking turns.
            var enemyPieces = BrainTest.gameContext.pieceAndTurnController.GetPieces(PieceAndTurnController.SearchPiece.TurnQueue, (p => !p.IsPlayer()));
            context.AssertEQ(enemyPieces.Length, 1, $"Number of enemies == 1, was: " + string.Join(", ", enemyPieces.ToList()));
            // Starts true, and any piece whose boardPieceId is neither FireElemental nor
            // IceElemental clears it.
            bool onlyElementals = true;
            foreach (var p in enemyPieces)
            {
                switch (p.boardPieceId)
                {
                    case DataKeys.BoardPieceId.FireElemental:
                    case DataKeys.BoardPieceId.IceElemental:
                        break;
                    default:
                        onlyElementals = false;
                        break;
                }
            }
            context.AssertTrue(onlyElementals, "Spawned enemies are Fire or Frost Elemental");
        });
        BrainTest.AddPause(2);


        BrainTest.NewTestCase("TestSummonElemental - Summoned elementals are friendly and wont hurt the player.");
        BrainTest.AddPause(2);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.SummonElemental, N * 3);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.SummonElemental, N * 4);

        BrainTest.CustomFunc((context) =>
        {
            foreach (var p in BrainTest.gameContext.pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.TurnQueue))
            {
                if(!p.IsPlayer())
                {
                    // Both the current Team and UncharmedBaseTeam must be Team.One, so a piece
                    // that is friendly only through a charm still fails.
                    if (p.UncharmedBaseTeam != Team.One || p.Team != Team.One)
                        context.Fail($"Spawned enemies are Permafriendly: {p}");
                }
            }
        });
        BrainTest.AddPause(2);
        // The player is expected still to have 10 health after the pause, so damage from either
        // summoned elemental fails the case.
        BrainTest.GetPiece(Player1).AssertHasHealth(10);

        BrainTest.NewTestCase("TestElementalGetsStatusEffectBeforeDying").DisableEnemyAI();
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.SummonElemental, N * 2);

        // Eight rounds of two EndTurn calls each give the elemental time to count its duration
        // down, with a check after every round.
        for (int i = 0; i < 8; i++)
        {
            BrainTest.CurrentPiece().EndTurn();
            BrainTest.CurrentPiece().EndTurn();
            BrainTest.CustomFunc((context) =>
            {
                var piece = BrainTest.gameContext.pieceAndTurnController.FindFirstPiece(
                    piece => piece.boardPieceId == DataKeys.BoardPieceId.FireElemental ||
                             piece.boardPieceId == DataKeys.BoardPieceId.IceElemental,
                    PieceAndTurnController.SearchPiece.All);
                // For example, a duration of 2 must come with SelfDestruct showing 2 turns left,
                // while a duration of 3 or more must have no SelfDestruct yet.
                piece.effectSink.TryGetStat(Stats.Type.Duration, out int duration);
                if (duration < 3)
                {
                    context.AssertTrue(piece.HasEffectState(DataKeys.EffectStateType.SelfDestruct));
                    int expectedDuration = piece.effectSink.GetEffectStateDurationTurnsLeft(DataKeys.EffectStateType.SelfDestruct);
                    context.AssertEQ(expectedDuration, duration);
                    BrainTest.AddPause(1);
                }
                else
                {
                    context.AssertFalse(piece.HasEffectState(DataKeys.EffectStateType.SelfDestruct));
                }


            });
        }
        // The pause and the two further EndTurn calls give the self-destruct time to resolve after
        // the last check.
        BrainTest.AddPause(4); // Make sure it has died
        BrainTest.CurrentPiece().EndTurn();
        BrainTest.CurrentPiece().EndTurn();

    }
}
