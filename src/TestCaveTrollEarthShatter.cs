/*
 * Sets up one case in which the random source always returns 0, creates three enemies, ends the
 * current piece's turn and checks where each enemy ends up.
 */
using Boardgame.BoardEntities;
using Boardgame.Testing;
using NUnit.Framework;
using UnityEngine;
using B = Boardgame.Testing.BrainTest;

public class TestCaveTrollEarthShatter : MonoBehaviour
{
    void Awake()
    {
        var config = B.ConfigurePieceConfigDTO().SetupEnemy();

        // Fixing the random value at 0 makes the asserted positions repeatable.
        B.NewTestCase("TrollEarthShatter")
             .SetRndAlwaysReturnValue(0)
             .CreatePiece(config, TestTag.Tag.Enemy2)
             .CreatePiece(config, TestTag.Tag.Enemy3)
             .CreatePiece(config, TestTag.Tag.Enemy4);

        B.AddPause(2);

        B.CurrentPiece().EndTurn();
        B.GetPiece(TestTag.Tag.Enemy2).AssertPosition(14, 9);
        B.GetPiece(TestTag.Tag.Enemy3).AssertPosition(12, 4);
        B.GetPiece(TestTag.Tag.Enemy4).AssertPosition(7, 3);
        B.AddPause(2);
    }
}
