using System.Collections.Generic;
using UnityEngine;
using Boardgame;
using static Boardgame.Testing.BrainTest;
using Boardgame.Testing.Impl;
using Boardgame.BoardEntities;

/// <summary>
/// Tests that heroes recreated after death come back at full health, without negative effects or
/// Downed, and keep stat boosts.
/// </summary>
public class TestDeathRestorePiece : MonoBehaviour
{
    /// <summary>
    /// Each case kills exactly one hero, so the single dead entry is the one to recreate; the count
    /// assertion fails the case otherwise.
    /// </summary>
    Piece RecreateDeadPiece(TestContext context)
    {
        List<PieceAndTurnController.PieceAndPlayer> deadPieces = gameContext.pieceAndTurnController.GetDeadPlayerPieces();
        context.AssertEQ(deadPieces.Count, 1, "Piece should be dead but isn't");

        //because the pieces arent added as children to the level scene. we can find the scenemanager through Find
        Boardgame.LevelLoading.LevelManager levelManager = Object.FindObjectOfType<Boardgame.LevelLoading.LevelManager>();

        //it's a children of the levelscene so to be clean we leave boardgame.
        //also the starting tile should allways be the first entry of the first slot

        Boardgame.BoardPiece.BoardPieceLevelEntry.LevelEntries entry = gameContext.levelManager.currentLevelSceneReferences.levelEntry.SetCurrentPlayerSlot(0);

        // Recreates the dead piece for player id 1 on the first entry tile of slot 0 with its
        // rotation.
        return levelManager.RecreatePieceOnNewLevel(deadPieces[0].piece, new PlayerId(1), entry.Tile, entry.RotationY, 0);
    }

    void Awake()
    {
        //Test1: Revive a dead player comes back with max health
        NewTestCase("Dead recreated player comes back with 5 hp", 1)
            .CreatePiece(DataKeys.BoardPieceId.HeroHunter, TestTag.Tag.Player2);
        // Health 0 kills the piece; draining the event queue lets the death be processed before
        // the dead list is read.
        GetPiece(TestTag.Tag.Player2).Init().SetHealth(0);
        ExhaustEventQueue();

        CustomFunc(delegate (TestContext context)
        {
            Piece recreated = RecreateDeadPiece(context);

            //Tests
            context.AssertNotNull(recreated, ""); //on OP breaking changes this should be from character selection /UI level
            context.AssertEQ(recreated.GetHealth(), 5, "revived dead piece should start with 5 hp");
        });

        //Test2: RecreatedDeadPieceShouldmovedToNewLevel(); - cant be tested yet because yu cant move pieces on the BoardgameTestLevel
        //NOTE this test now just checks that all negative effects are removed

        NewTestCase("TestRecreatedPlayer_CleanedOfNegativeStats", 1)
           .CreatePiece(DataKeys.BoardPieceId.HeroHunter, TestTag.Tag.Player2);
        // Stealthed and the two Invulnerable states are set alongside the negative ones to check
        // they survive recreation while the others are removed.
        GetPiece(TestTag.Tag.Player2).Init()
            .SetStatusEffect(DataKeys.EffectStateType.Diseased,-1)
            .SetStatusEffect(DataKeys.EffectStateType.Weaken1Turn,-1)
            .SetStatusEffect(DataKeys.EffectStateType.Tangled,-1)
            .SetStatusEffect(DataKeys.EffectStateType.Frozen, -1)
            .SetStatusEffect(DataKeys.EffectStateType.Stealthed, -1) //stealthed is expected to not be cleaned dead pieces keep it
            .SetStatusEffect(DataKeys.EffectStateType.Invulnerable1, -1)
            .SetStatusEffect(DataKeys.EffectStateType.Invulnerable3, -1)
            .SetHealth(0);
        ExhaustEventQueue();

        CustomFunc(delegate (TestContext context)
        {
            Piece recreated = RecreateDeadPiece(context);

            context.AssertNotNull(recreated, ""); //on OP breaking changes this should be from character selection /UI level

            // Only these four states must be gone; the rest are checked as kept below.
            DataKeys.EffectStateType[] toBeRemoved = new DataKeys.EffectStateType[]
            {
                DataKeys.EffectStateType.Diseased,
                DataKeys.EffectStateType.Weaken1Turn,
                DataKeys.EffectStateType.Tangled,
                DataKeys.EffectStateType.Frozen,
            };

            for (int i = 0; i < toBeRemoved.Length; i++)
            {
                context.AssertFalse( recreated.HasEffectState(toBeRemoved[i]),string.Format("Does not have {0}", toBeRemoved[i]) );
            }
            context.AssertTrue(recreated.HasEffectState(DataKeys.EffectStateType.Stealthed), "Has Stealthed");
            context.AssertTrue(recreated.HasEffectState(DataKeys.EffectStateType.Invulnerable1), "Has Invulnerable1");
            context.AssertTrue(recreated.HasEffectState(DataKeys.EffectStateType.Invulnerable3), "Has Invulnerable3");
        });

        //Test3: Recreated piece should not be downed
        NewTestCase("TestRecreatedPlayer_IsNotDowned", 1)
           .CreatePiece(DataKeys.BoardPieceId.HeroHunter, TestTag.Tag.Player2);
        GetPiece(TestTag.Tag.Player2).Init()
            .SetStatusEffect(DataKeys.EffectStateType.Downed, -1)
            .SetHealth(0);

        //wait for turn,because we need to wait for the downedcnsequence to We have to wait for the downed to be removed
        CurrentPiece().EndTurn();
        // Several turn ends let the downed consequence resolve before the piece is recreated.
        CurrentPiece().EndTurn();
        CurrentPiece().EndTurn();
        CurrentPiece().EndTurn();
        CurrentPiece().EndTurn();
        CurrentPiece().EndTurn();

        AddPause(3.0f);
        ExhaustEventQueue();

        CustomFunc(delegate (TestContext context)
        {
            Piece recreated = RecreateDeadPiece(context);
            context.AssertNotNull(recreated, ""); //on OP breaking changes this should be from character selection /UI level

            context.AssertFalse(recreated.HasEffectState(DataKeys.EffectStateType.Downed),"");
        });

        //Test4: Recreated Player should have Same Speed and Strength
        NewTestCase("TestRecreatedPlayer_StrengthAndSpeedStays", 1)
           .CreatePiece(DataKeys.BoardPieceId.HeroHunter, TestTag.Tag.Player2);

        // Baseline 0 so the later value of 1 can only come from the potions.
        GetPiece(TestTag.Tag.Player2)
            .AssertStat(Stats.Type.Strength,0)
            .AssertStat(Stats.Type.Speed,0);

        //these are PLAYER potions setting the strength to 1..
        CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.StrengthPotion, dir: E * 3)
            .Action2().UseAbility(DataKeys.AbilityKey.SwiftnessPotion, dir: E * 3);

        GetPiece(TestTag.Tag.Player2)
            .AssertStat(Stats.Type.Strength, 1)
            .AssertStat(Stats.Type.Speed, 1);

        GetPiece(TestTag.Tag.Player2).Init()
            .SetHealth(0);
        ExhaustEventQueue();

        CustomFunc(delegate (TestContext context)
        {
            Piece recreated = RecreateDeadPiece(context);
            // The boosts gained before death must carry over to the recreated piece.
            context.AssertEQ(recreated.GetStat(Stats.Type.Strength, 0),1 , "strength = 1");
            context.AssertEQ(recreated.GetStat(Stats.Type.Speed, 0), 1, "speed= 1");
        });
    }
}
