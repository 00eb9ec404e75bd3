/*
 * Registers two BrainTest cases in Awake for the BottleOfLye ability. One checks that a non-slime
 * enemy loses one health and becomes Diseased; the other throws twice and expects Enemy2 and
 * Enemy3 to be dead.
 */
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.Testing;
using Boardgame.Testing.Impl;
using UnityEngine;
using Utils;
using static Boardgame.Testing.BrainTest;
using static TestTag.Tag;

public class TestSodiumHydroxide : MonoBehaviour
{
    void Awake()
    {
        BrainTest.NewTestCase("TestSodiumHydroxide - Deals 1 damage and poisons non-slime enemies.");
        // Health 5 makes the expected result 4 after the single point of damage.
        BrainTest.GetPiece(Enemy1).Init().SetHealth(5);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.BottleOfLye, N * 5);
        BrainTest.AddPause(2);
        BrainTest.GetPiece(Enemy1).AssertHasHealth(4);
        BrainTest.GetPiece(Enemy1).AssertHasEffectState(DataKeys.EffectStateType.Diseased);

        BrainTest.NewTestCase("TestSodiumHydroxide - Insta dissolves small and big slimes");
        BrainTest.AddPause(2);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.BottleOfLye, E * 4);
        BrainTest.AddPause(1);
        // Both throws are queued before either death is checked, so the two AssertIsDead steps
        // only see the board after both have resolved.
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.BottleOfLye, S * 4); // Throw at empty tile too
        BrainTest.AddPause(2);
        BrainTest.GetPiece(Enemy2).AssertIsDead();
        BrainTest.GetPiece(Enemy3).AssertIsDead();
    }
}
