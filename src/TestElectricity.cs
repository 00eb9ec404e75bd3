/*
 * Registers a series of BrainTest cases from Unity's Awake that check how electric abilities
 * interact with water tiles, the Wet status and height. Each case opens with a NewTestCase builder
 * chain that sets class, pieces and a fixed random value. The calls after it, up to the next
 * NewTestCase, lay out tiles, set statuses, end turns, use an ability and assert results, so their
 * order in the method matters. Most cases check health or stun state, but two only play an ability
 * out between pauses.
 */
using Boardgame.Board;
using Boardgame.Data;
using UnityEngine;
using Boardgame.Testing;

public class TestElectricity : MonoBehaviour
{
    void Awake()
    {
        // One shared piece configuration with 100 starting health is reused by the triple-damage
        // case, so the health asserts there start from 100.
        var test = Boardgame.Testing.BrainTest.ConfigurePieceConfigDTO().SetupEnemy().SetStartHealth(100);
        // Damage one Electricity hit deals to a dry target in that case: a dry Enemy1 ends at 100
        // - 3 = 97 and a wet Enemy2 at 100 - 3 * 3 = 91.
        var normalDamage = 3;

        // characters that are 1m higher, lightning bolt should hit
        BrainTest.NewTestCase("LightningBoltDoesNotTraverseExtremeHeightDifferencesUpper", 1)
            .SetCharacterClass(DataKeys.CharacterClass.Sorcerer)
            .CreatePiece(DataKeys.BoardPieceId.HeroSorcerer, TestTag.Tag.Player4)
            .CreatePiece(DataKeys.BoardPieceId.GoblinMadUn, TestTag.Tag.Enemy6)
            .CreatePiece(DataKeys.BoardPieceId.GoblinMadUn, TestTag.Tag.Enemy7)
            .CreatePiece(DataKeys.BoardPieceId.GoblinMadUn, TestTag.Tag.Enemy8)
            .SetRndAlwaysReturnValue(0.5f);
        // The same seven water tiles are laid out unchanged in the next two cases, so the three
        // height cases differ only in ability, aim and fixed random value.
        BrainTest.TileLayer().AddTileEffect(TileEffect.Water, new TileRect(5, 21, 1));
        BrainTest.TileLayer().AddTileEffect(TileEffect.Water, new TileRect(6, 22, 1));
        BrainTest.TileLayer().AddTileEffect(TileEffect.Water, new TileRect(7, 22, 1));
        BrainTest.TileLayer().AddTileEffect(TileEffect.Water, new TileRect(5, 18, 1));
        BrainTest.TileLayer().AddTileEffect(TileEffect.Water, new TileRect(4, 21, 1));
        BrainTest.TileLayer().AddTileEffect(TileEffect.Water, new TileRect(4, 22, 1));
        BrainTest.TileLayer().AddTileEffect(TileEffect.Water, new TileRect(4, 23, 1));
        // All three goblins are Wet in each height case, so wetness does not tell them apart in
        // the stun asserts.
        BrainTest.GetPiece(TestTag.Tag.Enemy6).Init().SetStatusEffect(DataKeys.EffectStateType.Wet, -1);
        BrainTest.GetPiece(TestTag.Tag.Enemy7).Init().SetStatusEffect(DataKeys.EffectStateType.Wet, -1);
        BrainTest.GetPiece(TestTag.Tag.Enemy8).Init().SetStatusEffect(DataKeys.EffectStateType.Wet, -1);
        // Turns are ended until the sorcerer is current, so the CurrentPiece call below acts as
        // Player4.
        BrainTest.EndTurnsUntil(TestTag.Tag.Player4);
        // Fired one step west with no dice outcome.
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.LightningBolt, BrainTest.W * 1, Dice.Outcome.None);

        // The pause sits between the ability and the asserts, so the checks come after the bolt
        // has played out.
        BrainTest.AddPause(1);
        // Only Enemy8 is expected to be stunned; Enemy6 and Enemy7 must stay free of Stunned.
        BrainTest.GetPiece(TestTag.Tag.Enemy8).AssertHasEffectState(DataKeys.EffectStateType.Stunned, -1);
        BrainTest.GetPiece(TestTag.Tag.Enemy6).AssertDontHaveEffectState(DataKeys.EffectStateType.Stunned);
        BrainTest.GetPiece(TestTag.Tag.Enemy7).AssertDontHaveEffectState(DataKeys.EffectStateType.Stunned);

        // characters that are 1m lower, lightning bolt should hit
        BrainTest.NewTestCase("LightningBoltDoesNotTraverseExtremeHeightDifferencesLower", 1)
            .SetCharacterClass(DataKeys.CharacterClass.Sorcerer)
            .CreatePiece(DataKeys.BoardPieceId.HeroSorcerer, TestTag.Tag.Player4)
            .CreatePiece(DataKeys.BoardPieceId.GoblinMadUn, TestTag.Tag.Enemy6)
            .CreatePiece(DataKeys.BoardPieceId.GoblinMadUn, TestTag.Tag.Enemy7)
            .CreatePiece(DataKeys.BoardPieceId.GoblinMadUn, TestTag.Tag.Enemy8)
            .SetRndAlwaysReturnValue(0.5f);
        BrainTest.TileLayer().AddTileEffect(TileEffect.Water, new TileRect(5, 21, 1));
        BrainTest.TileLayer().AddTileEffect(TileEffect.Water, new TileRect(6, 22, 1));
        BrainTest.TileLayer().AddTileEffect(TileEffect.Water, new TileRect(7, 22, 1));
        BrainTest.TileLayer().AddTileEffect(TileEffect.Water, new TileRect(5, 18, 1));
        BrainTest.TileLayer().AddTileEffect(TileEffect.Water, new TileRect(4, 21, 1));
        BrainTest.TileLayer().AddTileEffect(TileEffect.Water, new TileRect(4, 22, 1));
        BrainTest.TileLayer().AddTileEffect(TileEffect.Water, new TileRect(4, 23, 1));
        BrainTest.GetPiece(TestTag.Tag.Enemy6).Init().SetStatusEffect(DataKeys.EffectStateType.Wet, -1);
        BrainTest.GetPiece(TestTag.Tag.Enemy7).Init().SetStatusEffect(DataKeys.EffectStateType.Wet, -1);
        BrainTest.GetPiece(TestTag.Tag.Enemy8).Init().SetStatusEffect(DataKeys.EffectStateType.Wet, -1);
        BrainTest.EndTurnsUntil(TestTag.Tag.Player4);
        // Same layout as the upper case, but aimed one step northwest; here Enemy6 is the only one
        // expected to be stunned.
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.LightningBolt, BrainTest.NW * 1, Dice.Outcome.None);

        BrainTest.AddPause(1);
        BrainTest.GetPiece(TestTag.Tag.Enemy6).AssertHasEffectState(DataKeys.EffectStateType.Stunned, -1);
        BrainTest.GetPiece(TestTag.Tag.Enemy7).AssertDontHaveEffectState(DataKeys.EffectStateType.Stunned);
        BrainTest.GetPiece(TestTag.Tag.Enemy8).AssertDontHaveEffectState(DataKeys.EffectStateType.Stunned);

        // characters that are 1m lower, overload should hit
        BrainTest.NewTestCase("OverloadDoesNotTraverseExtremeHeightDifferences", 1)
            .SetCharacterClass(DataKeys.CharacterClass.Sorcerer)
            .CreatePiece(DataKeys.BoardPieceId.HeroSorcerer, TestTag.Tag.Player4)
            .CreatePiece(DataKeys.BoardPieceId.GoblinMadUn, TestTag.Tag.Enemy6)
            .CreatePiece(DataKeys.BoardPieceId.GoblinMadUn, TestTag.Tag.Enemy7)
            .CreatePiece(DataKeys.BoardPieceId.GoblinMadUn, TestTag.Tag.Enemy8)
            .SetRndAlwaysReturnValue(0);
        BrainTest.TileLayer().AddTileEffect(TileEffect.Water, new TileRect(5, 21, 1));
        BrainTest.TileLayer().AddTileEffect(TileEffect.Water, new TileRect(6, 22, 1));
        BrainTest.TileLayer().AddTileEffect(TileEffect.Water, new TileRect(7, 22, 1));
        BrainTest.TileLayer().AddTileEffect(TileEffect.Water, new TileRect(5, 18, 1));
        BrainTest.TileLayer().AddTileEffect(TileEffect.Water, new TileRect(4, 21, 1));
        BrainTest.TileLayer().AddTileEffect(TileEffect.Water, new TileRect(4, 22, 1));
        BrainTest.TileLayer().AddTileEffect(TileEffect.Water, new TileRect(4, 23, 1));
        BrainTest.GetPiece(TestTag.Tag.Enemy6).Init().SetStatusEffect(DataKeys.EffectStateType.Wet, -1);
        BrainTest.GetPiece(TestTag.Tag.Enemy7).Init().SetStatusEffect(DataKeys.EffectStateType.Wet, -1);
        BrainTest.GetPiece(TestTag.Tag.Enemy8).Init().SetStatusEffect(DataKeys.EffectStateType.Wet, -1);
        BrainTest.EndTurnsUntil(TestTag.Tag.Player4);
        // Overload targets SELF rather than a direction, and this case fixes the random value at 0
        // instead of 0.5; Enemy8 is the only one expected to be stunned.
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Overload, BrainTest.SELF, Dice.Outcome.None);

        BrainTest.AddPause(1);
        BrainTest.GetPiece(TestTag.Tag.Enemy8).AssertHasEffectState(DataKeys.EffectStateType.Stunned, -1);
        BrainTest.GetPiece(TestTag.Tag.Enemy6).AssertDontHaveEffectState(DataKeys.EffectStateType.Stunned);
        BrainTest.GetPiece(TestTag.Tag.Enemy7).AssertDontHaveEffectState(DataKeys.EffectStateType.Stunned);

        // Both enemies use the shared 100-health configuration; only Enemy2 is made Wet, which is
        // what separates the two health asserts.
        BrainTest.NewTestCase("WetTargetsTakeTripleDamageFromElectricity", 1)
            .CreatePiece(test, TestTag.Tag.Enemy1)
            .CreatePiece(test, TestTag.Tag.Enemy2)
            .SetRndAlwaysReturnValue(0);
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetStatusEffect(DataKeys.EffectStateType.Wet, -1);

        // Action1 aims five steps north at Enemy1, and Action2 aims eight steps north at Enemy2;
        // this first assert expects plain damage.
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Electricity, BrainTest.N * 5, Dice.Outcome.None);
        BrainTest.GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(100 - normalDamage);

        BrainTest.CurrentPiece().Action2().UseAbility(DataKeys.AbilityKey.Electricity, BrainTest.N * 8, Dice.Outcome.None);
        // Wet triples the damage to 9, and the Wet state is expected to be gone after the hit.
        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertHasHealth(100 - normalDamage * 3)
            .AssertDontHaveEffectState(DataKeys.EffectStateType.Wet);

        // The two Zap cases share the water tile at (7, 8) and a three-step north target, and
        // differ only in whether Enemy1 is Wet.
        BrainTest.NewTestCase("TestZap_multipliesInWaterTile_andDealsStun_wetTarget", 1)
            .SetCharacterClass(DataKeys.CharacterClass.Sorcerer)
            .CreatePiece(DataKeys.BoardPieceId.GoblinMadUn, TestTag.Tag.Enemy1)
            .CreatePiece(DataKeys.BoardPieceId.GoblinMadUn, TestTag.Tag.Enemy2)
            .SetRndAlwaysReturnValue(0);
        BrainTest.TileLayer().AddTileEffect(TileEffect.Water, new TileRect(7, 8, 1));
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetStatusEffect(DataKeys.EffectStateType.Wet, -1);

        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Zap, BrainTest.N * 3, Dice.Outcome.None);
        BrainTest.AddPause(1);

        BrainTest.GetPiece(TestTag.Tag.Enemy1).AssertHasEffectState(DataKeys.EffectStateType.Stunned, -1);
        // With Enemy1 Wet, Enemy2 is expected to be stunned as well.
        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertHasEffectState(DataKeys.EffectStateType.Stunned, -1);

        BrainTest.NewTestCase("TestZap_multipliesInWaterTile_andDealsStun_dryTarget", 1)
            .SetCharacterClass(DataKeys.CharacterClass.Sorcerer)
            .CreatePiece(DataKeys.BoardPieceId.GoblinMadUn, TestTag.Tag.Enemy1)
            .CreatePiece(DataKeys.BoardPieceId.GoblinMadUn, TestTag.Tag.Enemy2)
            .SetRndAlwaysReturnValue(0);
        BrainTest.TileLayer().AddTileEffect(TileEffect.Water, new TileRect(7, 8, 1));

        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Zap, BrainTest.N * 3, Dice.Outcome.None);
        BrainTest.AddPause(1);

        BrainTest.GetPiece(TestTag.Tag.Enemy1).AssertHasEffectState(DataKeys.EffectStateType.Stunned, -1);
        // Without Wet on Enemy1, Enemy2 must not be stunned; compare the previous case.
        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertDontHaveEffectState(DataKeys.EffectStateType.Stunned);


        // This case and the next have no asserts; enemy AI is off, so only the sorcerer's
        // Electricity plays out, here around three scattered water tiles.
        BrainTest.NewTestCase("TestElectricitySimple", 1)
            .SetCharacterClass(DataKeys.CharacterClass.Sorcerer)
            .CreatePiece(DataKeys.BoardPieceId.GoblinMadUn, TestTag.Tag.Enemy1)
            .CreatePiece(DataKeys.BoardPieceId.GoblinMadUn, TestTag.Tag.Enemy2)
            .CreatePiece(DataKeys.BoardPieceId.GoblinMadUn, TestTag.Tag.Enemy3)
            .CreatePiece(DataKeys.BoardPieceId.GoblinMadUn, TestTag.Tag.Enemy4)
            .CreatePiece(DataKeys.BoardPieceId.GoblinMadUn, TestTag.Tag.Enemy5)
            .DisableEnemyAI();
        BrainTest.TileLayer().AddTileEffect(TileEffect.Water, new TileRect(10, 10, 1));
        BrainTest.TileLayer().AddTileEffect(TileEffect.Water, new TileRect(5, 9, 1));
        BrainTest.TileLayer().AddTileEffect(TileEffect.Water, new TileRect(15, 12, 1));

        BrainTest.AddPause(1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Electricity, BrainTest.N * 5, Dice.Outcome.None);
        BrainTest.AddPause(2);

        BrainTest.NewTestCase("TestElectricityTargetWaterTile", 1)
            .SetCharacterClass(DataKeys.CharacterClass.Sorcerer)
            .CreatePiece(DataKeys.BoardPieceId.GoblinMadUn, TestTag.Tag.Enemy1)
            .CreatePiece(DataKeys.BoardPieceId.GoblinMadUn, TestTag.Tag.Enemy2)
            .CreatePiece(DataKeys.BoardPieceId.GoblinMadUn, TestTag.Tag.Enemy3)
            .CreatePiece(DataKeys.BoardPieceId.GoblinMadUn, TestTag.Tag.Enemy4)
            .CreatePiece(DataKeys.BoardPieceId.GoblinMadUn, TestTag.Tag.Enemy5)
            .DisableEnemyAI();
        // Water goes on (7, 8), the same tile the Zap cases use, with Electricity aimed three
        // steps north at it.
        BrainTest.TileLayer().AddTileEffect(TileEffect.Water, new TileRect(7, 8, 1));
        BrainTest.AddPause(1);

        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Electricity, BrainTest.N * 3, Dice.Outcome.None);
        BrainTest.AddPause(3);

        BrainTest.NewTestCase("TestElectricityCannotTravalThrouhgInvisible", 1)
            .SetCharacterClass(DataKeys.CharacterClass.Sorcerer)
            .CreatePiece(DataKeys.BoardPieceId.GoblinMadUn, TestTag.Tag.Enemy1)
            .CreatePiece(DataKeys.BoardPieceId.GoblinMadUn, TestTag.Tag.Enemy2)
            .DisableEnemyAI();
        // Both enemies get 4 health at fixed positions so the result is exact: Enemy1 at (7, 7)
        // drops by 3 to 1, and Enemy2 at (4, 7) stays at 4.
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetPosition(7, 7).SetHealth(4);
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetPosition(4, 7).SetHealth(4);
        // Aimed two steps north, with no water tiles or Wet status set in this case.
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Electricity, BrainTest.N * 2, Dice.Outcome.None);
        BrainTest.GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(1);
        BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertHasHealth(4);
    }
}
