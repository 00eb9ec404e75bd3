/*
 * Registers a test case that checks fire damage is halved on a wet target and that the hit removes
 * the wet state. Two enemies start with 100 health and enemy AI is turned off; only the second
 * enemy is wet. Each enemy takes 5 fire damage through DealDamage, followed by an assertion on its
 * health.
 */
using System.Linq;
using Boardgame.Testing;
using DataKeys;
using UnityEngine;
using Boardgame.BoardEntities;
using static TestTag;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Testing.Impl;
using static Boardgame.Testing.BrainTest;
using Boardgame.Data;
using Boardgame;
using static Boardgame.PieceAndTurnController;

public class TestWater : MonoBehaviour
{
    void Awake()
    {
        var pieceSpec = ConfigurePieceConfigDTO()
            .SetupEnemy()
            .SetStartHealth(100);

        var enemy1Pos = new IntPoint2D(7, 10);
        var enemy2Pos = new IntPoint2D(11, 5);

        NewTestCase("Fire deals half damage to wet targets")
            .CreatePiece(pieceSpec, Tag.Enemy1)
            .CreatePiece(pieceSpec, Tag.Enemy2)
            .DisableEnemyAI()
        ;

        GetPiece(TestTag.Tag.Enemy1)
            .Init()
            .SetPosition(enemy1Pos)
        ;

        GetPiece(TestTag.Tag.Enemy2)
            .Init()
            .SetPosition(enemy2Pos)
            .SetStatusEffect(EffectStateType.Wet)
        ;

        // Both hits use this same 5-point fire damage.
        var fireDamage = new Damage(5, DamageTag.Fire);

        CustomFunc(new PieceTestCommand(context =>
        {
            // The piece is looked up by its position when the command runs, not when the test is
            // declared.
            var posPiece = gameContext.pieceAndTurnController.FindPieceWithPosition(enemy1Pos, SearchPiece.All);
            Damage.DealDamage(posPiece, fireDamage, enemy1Pos, gameContext.pieceAndTurnController, gameContext.boardModel, gameContext.overkillController, null, false);
        }));

        // The dry target loses the full 5 points, so 100 - 5 = 95.
        GetPiece(TestTag.Tag.Enemy1)
            .AssertHasHealth(100 - 5)
        ;

        CustomFunc(new PieceTestCommand(context =>
        {
            var posPiece = gameContext.pieceAndTurnController.FindPieceWithPosition(enemy2Pos, SearchPiece.All);
            Damage.DealDamage(posPiece, fireDamage, enemy2Pos, gameContext.pieceAndTurnController, gameContext.boardModel, gameContext.overkillController, null, false);
        }));

        // The wet target is expected at 98, which means half of 5 counts as 2. The wet state must
        // also be gone after the hit.
        GetPiece(TestTag.Tag.Enemy2)
            .AssertHasHealth(100 - 2)
            .AssertDontHaveEffectState(EffectStateType.Wet)
        ;
    }
}
