/*
 * Registers a single test case from Awake: three enemy pieces with AI off, then the current piece
 * casts Fireball four steps north.
 */
using UnityEngine;
using Boardgame.Testing;

public class TestEndSequecne : MonoBehaviour
{
    void Awake()
    {
        Boardgame.Testing.BrainTest.NewTestCase("TestEndSequence", 1)
            .DisableEnemyAI()
            .CreatePiece(DataKeys.BoardPieceId.OilLamp, TestTag.Tag.Enemy1)
            .CreatePiece(DataKeys.BoardPieceId.CavetrollBoss, TestTag.Tag.Enemy2)
            .CreatePiece(DataKeys.BoardPieceId.Rat, TestTag.Tag.Enemy3);
        // The cave troll boss gets 1 health and the KeyEndChest status.
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetHealth(1).SetStatusEffect(DataKeys.EffectStateType.KeyEndChest, -1);

        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Fireball, BrainTest.N * 4, Dice.Outcome.None);
    }
}
