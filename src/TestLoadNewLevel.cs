/*
 * Declares one two-player test in Awake: Player1 moves one tile north and ends its turn, then
 * Player2 makes two moves, and AssertIsPiece checks whose piece is current before each.
 */
using UnityEngine;
using Boardgame.Data;
using Boardgame.Testing;
using Fidelity.Localization;

public class TestLoadNewLevel : MonoBehaviour
{
    void Awake()
    {
        {
            BrainTest.NewTestCase("LoadNewLevel2p", 2)
            .OnSetup(() =>
            {
            });
            BrainTest.CurrentPiece().AssertIsPiece(TestTag.Tag.Player1).Action1().MoveRel(BrainTest.N).EndTurn();
            BrainTest.CurrentPiece().AssertIsPiece(TestTag.Tag.Player2).Action1().MoveRel(BrainTest.N * 2).Action2().MoveRel(BrainTest.E);
        }        
    }
}
