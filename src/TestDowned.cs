/*
 * Registers a sequence of scripted board test cases with BrainTest, all about the Downed state of
 * hero pieces. Each case starts with NewTestCase, builds its pieces, and then chains steps: piece
 * setup, ability uses, turn ends, pauses and assertions on effect states or stats. Steps that must
 * change game state directly, such as forcing a piece down, are wrapped in PieceTestCommand and
 * passed to CustomFunc so they take their place among the other steps in order. The SetPieceDowned
 * helper is shared by the cases that need a piece downed without dealing damage.
 */
using Boardgame.BoardEntities;
using Boardgame.Testing;
using Boardgame.Testing.Impl;
using DataKeys;
using UnityEngine;

#pragma warning disable 618

public class TestDowned : MonoBehaviour
{
  /// <summary>
  /// Looks up the piece registered under the tag, marks it downed through the piece-and-turn
  /// controller, then sets its base Health to 0.
  /// </summary>
  void SetPieceDowned(TestTag.Tag tag)
  {
    var player = BrainTest.GetPieceFromTag(tag);
    player.SetIsDowned(true, BrainTest.gameContext.pieceAndTurnController);
    player.effectSink.TrySetStatBaseValue(Stats.Type.Health, 0);
  }

  void Awake()
  {
    // Pause length shared by the first case only; later cases pass literal pause values.
    const float pauseDuration = 2f;

    // The assertions here expect the Downed state to be 3 on the first downing, 2 on the second
    // and 1 on the third, with a potion heal in between each time, and death on the fourth
    // downing.
    BrainTest.NewTestCase("TestDownedCounterDecreasing")
      .CreatePiece(BoardPieceId.HeroHunter, TestTag.Tag.Player2);

    // The downing runs inside a command so it happens at this point in the step sequence, after
    // the piece has been created.
    BrainTest.CustomFunc(new PieceTestCommand((TestContext context) =>
    {
      SetPieceDowned(TestTag.Tag.Player2);
    }));
    BrainTest.GetPiece(TestTag.Tag.Player2).AssertHasEffectState(EffectStateType.Downed, 3);
    BrainTest.AddPause(pauseDuration);
    // The potion heal is expected to clear Downed, so the next downing starts from a standing
    // piece.
    BrainTest.CurrentPiece().Action1().UseAbility(AbilityKey.HealingPotion, BrainTest.E * 3);
    BrainTest.GetPiece(TestTag.Tag.Player2).AssertDontHaveEffectState(EffectStateType.Downed);
    BrainTest.AddPause(pauseDuration);
    BrainTest.CustomFunc(new PieceTestCommand((TestContext context) =>
    {
      SetPieceDowned(TestTag.Tag.Player2);
    }));
    BrainTest.GetPiece(TestTag.Tag.Player2).AssertHasEffectState(EffectStateType.Downed, 2);
    BrainTest.AddPause(pauseDuration);
    BrainTest.CurrentPiece().Action1().UseAbility(AbilityKey.HealingPotion, BrainTest.E * 3);
    BrainTest.GetPiece(TestTag.Tag.Player2).AssertDontHaveEffectState(EffectStateType.Downed);
    BrainTest.CustomFunc(new PieceTestCommand((TestContext context) =>
    {
      SetPieceDowned(TestTag.Tag.Player2);
    }));
    BrainTest.GetPiece(TestTag.Tag.Player2).AssertHasEffectState(EffectStateType.Downed, 1);
    BrainTest.AddPause(pauseDuration);
    BrainTest.CurrentPiece().Action1().UseAbility(AbilityKey.HealingPotion, BrainTest.E * 3);
    BrainTest.GetPiece(TestTag.Tag.Player2).AssertDontHaveEffectState(EffectStateType.Downed);
    BrainTest.CustomFunc(new PieceTestCommand((TestContext context) =>
    {
      SetPieceDowned(TestTag.Tag.Player2);
    }));
    // The fourth downing follows three earlier ones, and the case expects death here instead of a
    // fourth Downed state.
    BrainTest.GetPiece(TestTag.Tag.Player2).AssertIsDead();
    BrainTest.AddPause(pauseDuration);

    ////////////////////////////////////////////////////////////////////////////////

    BrainTest.NewTestCase("TestPoisonedPlayerResultsInDowned_NOT_instaDeath")
      .CreatePiece(BoardPieceId.HeroHunter, TestTag.Tag.Player2);
    // With health set to 1 and Diseased applied, the two turn ends below give the disease a chance
    // to bring health to zero; the case expects Downed rather than death.
    BrainTest.GetPiece(TestTag.Tag.Player2).Init().SetHealth(1).SetStatusEffect(EffectStateType.Diseased); // auto stacking lvl increased
    BrainTest.CurrentPiece().EndTurn();
    BrainTest.AddPause(1);
    BrainTest.CurrentPiece().EndTurn();
    BrainTest.AddPause(1);
    BrainTest.GetPiece(TestTag.Tag.Player2).AssertHasEffectState(EffectStateType.Downed);

    ////////////////////////////////////////////////////////////////////////////////
    BrainTest.NewTestCase("TestDowned")
      .SetCharacterClass(CharacterClass.Assassin)
      .CreatePiece(BoardPieceId.HeroHunter, TestTag.Tag.Player2);
    BrainTest.GetPiece(TestTag.Tag.Player2).Init().SetHealth(1);
    // With Player2 at 1 health, the Fireball is expected to take it down rather than kill it.
    BrainTest.CurrentPiece().Action1().UseAbility(AbilityKey.Fireball, BrainTest.E * 3);
    BrainTest.AddPause(1);
    BrainTest.GetPiece(TestTag.Tag.Player2).AssertHasEffectState(EffectStateType.Downed);

    // first end turn will not progress the downed timer because we are in the middle of a turn
    BrainTest.GetPiece(TestTag.Tag.Player2).AssertStat(Stats.Type.DownedTimer, 3);
    BrainTest.CurrentPiece().EndTurn(); // due to dnd turn order, we get the turn again after this abitlity used
    BrainTest.CurrentPiece().EndTurn();
    BrainTest.GetPiece(TestTag.Tag.Player2).AssertHasEffectState(EffectStateType.Downed);
    // Across this case the timer reads 3 after the Fireball, 2 after the first pair of EndTurn
    // calls and 1 after the second pair.
    BrainTest.GetPiece(TestTag.Tag.Player2).AssertStat(Stats.Type.DownedTimer, 2);
    BrainTest.AddPause(1);
    BrainTest.CurrentPiece().EndTurn();
    BrainTest.CurrentPiece().EndTurn();
    BrainTest.GetPiece(TestTag.Tag.Player2).AssertHasEffectState(EffectStateType.Downed);
    BrainTest.GetPiece(TestTag.Tag.Player2).AssertStat(Stats.Type.DownedTimer, 1);
    BrainTest.AddPause(1);
    BrainTest.CurrentPiece().EndTurn();
    BrainTest.CustomFunc(new PieceTestCommand((TestContext context) =>
    {
      BrainTest.gameContext.pieceAndTurnController
        .FindFirstPiece(p => (p.boardPieceId == BoardPieceId.HeroHunter));
    }));

    ////////////////////////////////////////////////////////////////////////////////

    BrainTest.NewTestCase("TestDowned_damageDontAffectDownedTimer")
      .SetCharacterClass(CharacterClass.Assassin)
      .CreatePiece(BoardPieceId.OilLamp, TestTag.Tag.Enemy1) // oil lamp has nonvital health so it wont die when enemy1 does self destroy
      .CreatePiece(BoardPieceId.HeroHunter, TestTag.Tag.Player2);
    // Same steps and expected timer values as TestDowned, with the oil lamp's health changed
    // mid-wait; matching numbers show that change does not shift the downed timer.
    BrainTest.GetPiece(TestTag.Tag.Player2).Init().SetHealth(1);
    BrainTest.CurrentPiece().Action1().UseAbility(AbilityKey.Fireball, BrainTest.E * 3);
    BrainTest.AddPause(1);
    BrainTest.GetPiece(TestTag.Tag.Player2).AssertHasEffectState(EffectStateType.Downed);

    // first end turn will not progress the downed timer because we are in the middle of a turn
    BrainTest.GetPiece(TestTag.Tag.Player2).AssertStat(Stats.Type.DownedTimer, 3);
    BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetHealth(0); // damage the oil lamp such that it will get bitter while player is waiting for timeout
    BrainTest.CurrentPiece().EndTurn(); // due to dnd turn order, we get the turn again after this abitlity used
    BrainTest.CurrentPiece().EndTurn();
    BrainTest.GetPiece(TestTag.Tag.Player2).AssertHasEffectState(EffectStateType.Downed);
    BrainTest.GetPiece(TestTag.Tag.Player2).AssertStat(Stats.Type.DownedTimer, 2);
    BrainTest.AddPause(1);
    BrainTest.CurrentPiece().EndTurn();
    BrainTest.CurrentPiece().EndTurn();
    BrainTest.GetPiece(TestTag.Tag.Player2).AssertHasEffectState(EffectStateType.Downed);
    BrainTest.GetPiece(TestTag.Tag.Player2).AssertStat(Stats.Type.DownedTimer, 1);
    BrainTest.AddPause(1);
    BrainTest.CurrentPiece().EndTurn();

    // turn backs to player that should get back up
    BrainTest.CustomFunc(new PieceTestCommand((TestContext context) =>
    {
      BrainTest.gameContext.pieceAndTurnController
        .FindFirstPiece(p => (p.boardPieceId == BoardPieceId.HeroHunter));
    }));

    ////////////////////////////////////////////////////////////////////////////////

    BrainTest.NewTestCase("TestPlayerLoosesKeyWhenDowned")
      .SetCharacterClass(CharacterClass.Hunter)
      .CreatePiece(BoardPieceId.ElvenArcher, TestTag.Tag.Enemy1)
      .DisableEnemyAI();

    // The hero stands at (7, 8) and the archer at (7, 7), one tile apart along y, with 1 health so
    // a single hit downs it while it holds the Key.
    BrainTest.GetPiece(TestTag.Tag.Player1).Init()
      .SetPosition(7, 8)
      .SetHealth(1)
      .SetStatusEffect(EffectStateType.Key);

    BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetPosition(7, 7);

    BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasEffectState(EffectStateType.Key);
    // Enemy AI is disabled, so turns are ended until the archer is the current piece and its melee
    // is then issued by hand.
    BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
    BrainTest.AddPause(1);
    // Dice.Outcome.Hit fixes the roll so the attack lands.
    BrainTest.CurrentPiece().Action1().UseAbility(AbilityKey.EnemyMelee, BrainTest.N, Dice.Outcome.Hit);  // gotta wait for telegraph to go off
    BrainTest.AddPause(1);
    BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasEffectState(EffectStateType.Downed);
    // Going down is expected to remove the Key effect from the piece.
    BrainTest.GetPiece(TestTag.Tag.Player1).AssertDontHaveEffectState(EffectStateType.Key);

    ////////////////////////////////////////////////////////////////////////////////

    BrainTest.NewTestCase("RegressionTest_KeyAndPoision_ShouldNotInstaDie")
      .SetCharacterClass(CharacterClass.Assassin)
      .CreatePiece(BoardPieceId.HeroHunter, TestTag.Tag.Player2);
    // Health 3 with both Key and Diseased; six turn ends with pauses let the disease play out, and
    // the piece is expected to end Downed with Diseased gone.
    BrainTest.GetPiece(TestTag.Tag.Player2).Init()
      .SetHealth(3)
      .SetStatusEffect(EffectStateType.Key)
      .SetStatusEffect(EffectStateType.Diseased);
    BrainTest.AddPause(1);
    BrainTest.CurrentPiece().EndTurn();
    BrainTest.AddPause(1);
    BrainTest.CurrentPiece().EndTurn();
    BrainTest.AddPause(1);
    BrainTest.CurrentPiece().EndTurn();
    BrainTest.AddPause(1);
    BrainTest.CurrentPiece().EndTurn();
    BrainTest.AddPause(1);
    BrainTest.CurrentPiece().EndTurn();
    BrainTest.AddPause(1);
    BrainTest.CurrentPiece().EndTurn();
    BrainTest.AddPause(1);

    BrainTest.CustomFunc(new PieceTestCommand((TestContext context) =>
    {
      BrainTest.gameContext.pieceAndTurnController
        .FindFirstPiece(p => (p.boardPieceId == BoardPieceId.HeroHunter));
    }));
    BrainTest.GetPiece(TestTag.Tag.Player2).AssertDontHaveEffectState(EffectStateType.Diseased);
    BrainTest.GetPiece(TestTag.Tag.Player2).AssertHasEffectState(EffectStateType.Downed);

    // Mirror of the previous case with Diseased applied before Key, so both orders of applying the
    // two effects are covered.
    BrainTest.NewTestCase("RegressionTest_PoisionAndKey_ShouldNotInstaDie")
      .SetCharacterClass(CharacterClass.Assassin)
      .CreatePiece(BoardPieceId.HeroHunter, TestTag.Tag.Player2);
    BrainTest.GetPiece(TestTag.Tag.Player2).Init()
      .SetHealth(3)
      .SetStatusEffect(EffectStateType.Diseased)
      .SetStatusEffect(EffectStateType.Key);
    BrainTest.AddPause(1);
    BrainTest.CurrentPiece().EndTurn();
    BrainTest.AddPause(1);
    BrainTest.CurrentPiece().EndTurn();
    BrainTest.AddPause(1);
    BrainTest.CurrentPiece().EndTurn();
    BrainTest.AddPause(1);
    BrainTest.CurrentPiece().EndTurn();
    BrainTest.AddPause(1);
    BrainTest.CurrentPiece().EndTurn();
    BrainTest.AddPause(1);
    BrainTest.CurrentPiece().EndTurn();
    BrainTest.AddPause(1);

    BrainTest.CustomFunc(new PieceTestCommand((TestContext context) =>
    {
      BrainTest.gameContext.pieceAndTurnController
        .FindFirstPiece(p => (p.boardPieceId == BoardPieceId.HeroHunter));
    }));
    BrainTest.GetPiece(TestTag.Tag.Player2).AssertDontHaveEffectState(EffectStateType.Diseased);
    BrainTest.GetPiece(TestTag.Tag.Player2).AssertHasEffectState(EffectStateType.Downed);


    ////////////////////////////////////////////////////////////////////////////////

    BrainTest.NewTestCase("TestDowned_PlayerGetsDowned_After_Petrified_RemovesPetrifiedEffect")
      .CreatePiece(BoardPieceId.HeroHunter, TestTag.Tag.Player2);


    // Petrified is applied first and given a 3-unit pause before the downing; the case expects
    // Downed to replace it.
    BrainTest.GetPiece(TestTag.Tag.Player2).Init()
      .SetHealth(3)
      .SetStatusEffect(EffectStateType.Petrified);
    BrainTest.AddPause(3);

    BrainTest.CustomFunc(new PieceTestCommand((TestContext context) =>
    {
      SetPieceDowned(TestTag.Tag.Player2);
    }));
    BrainTest.AddPause(1);
    BrainTest.GetPiece(TestTag.Tag.Player2).AssertHasEffectState(EffectStateType.Downed);
    BrainTest.GetPiece(TestTag.Tag.Player2).AssertDontHaveEffectState(EffectStateType.Petrified);

    // Reverse order of the previous case: the piece is downed first and Petrified is applied
    // afterwards, and the same end state is expected.
    BrainTest.NewTestCase("TestDowned_PlayerGetsDowned_Before_Petrified_RemovesPetrifiedEffect")
      .CreatePiece(BoardPieceId.HeroHunter, TestTag.Tag.Player2);

    BrainTest.CustomFunc(new PieceTestCommand((TestContext context) =>
    {
      SetPieceDowned(TestTag.Tag.Player2);
    }));
    BrainTest.AddPause(3);
    BrainTest.GetPiece(TestTag.Tag.Player2).Init()
      .SetHealth(3)
      .SetStatusEffect(EffectStateType.Petrified);
    BrainTest.AddPause(1);
    BrainTest.GetPiece(TestTag.Tag.Player2).AssertHasEffectState(EffectStateType.Downed);
    BrainTest.GetPiece(TestTag.Tag.Player2).AssertDontHaveEffectState(EffectStateType.Petrified);

    ////////////////////////////////////////////////////////////////////////////////

    BrainTest.NewTestCase("TestDowned_PlayerCanBeRevivedWhenDownedAfterBeingPetrified")
      .CreatePiece(BoardPieceId.HeroHunter, TestTag.Tag.Player2);


    // Same setup as the Petrified-then-downed case, extended to show that a potion heal still
    // lifts Downed afterwards.
    BrainTest.GetPiece(TestTag.Tag.Player2).Init()
      .SetHealth(3)
      .SetStatusEffect(EffectStateType.Petrified);
    BrainTest.AddPause(3);

    BrainTest.CustomFunc(new PieceTestCommand((TestContext context) =>
    {
      SetPieceDowned(TestTag.Tag.Player2);
    }));
    BrainTest.AddPause(1);
    BrainTest.GetPiece(TestTag.Tag.Player2).AssertHasEffectState(EffectStateType.Downed);
    BrainTest.AddPause(1);
    // The heal is used by the current piece on a target given as BrainTest.E * 3, as in the first
    // case.
    BrainTest.CurrentPiece().Action1().UseAbility(AbilityKey.HealingPotion, BrainTest.E * 3);
    BrainTest.AddPause(1);
    BrainTest.GetPiece(TestTag.Tag.Player2).AssertDontHaveEffectState(EffectStateType.Downed);
  }
}
