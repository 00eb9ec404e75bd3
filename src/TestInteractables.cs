/*
 * Scripted test cases for interactable board pieces, registered in Awake through BrainTest: a town
 * breakable wall, two chests and a healing fountain. The wall cases share three helpers that add
 * CustomFunc steps or moves: SetBreakableWallHealth fixes the wall's health,
 * InteractWithBreakableWall moves the current piece to the wall and back, and
 * EvaluateBreakableWallHealth checks the remaining health and the interacted flag. Both wall
 * lookups use the fixed townBreakableWall tile. The chest and fountain cases query
 * pieceAndTurnController directly inside lambdas placed between moves and pauses.
 */
using UnityEngine;
using System;
using System.Linq;
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.BoardPiece;
using Boardgame.Testing.Impl;
using Boardgame.Utils;
using Boardgame.Testing;
using Boardgame.Data;

public class TestInteractables : MonoBehaviour
{
    
    private void Awake()
    {

        // Tiles of the visible chest and the fog-hidden chest; the fog test repeats the
        // hiddenChest coordinates as a literal, so any change here must be made there too.
        IntPoint2D chest1Pos = new IntPoint2D(13, 9);
        IntPoint2D hiddenChest = new IntPoint2D(7, 9);


        // With AttackDamage 1, a 100-health wall must drop to 99, so exactly 1 damage lands and
        // Stealthed adds nothing against the wall.
        BrainTest.NewTestCase("TownBreakableWall_StealthedAssassin_StealthDamageIsNotIncludedDuringDamageCalculationWhenAttackingWall")
           .SetCharacterClass(DataKeys.CharacterClass.Bard)
           .SetRndAlwaysReturnValue(0);
        BrainTest.GetPiece(TestTag.Tag.Player1).Init()
            .SetStat(global::Boardgame.BoardEntities.Stats.Type.AttackDamage, 1)
            .SetStatusEffect(DataKeys.EffectStateType.Stealthed, -1);
        SetBreakableWallHealth(100);
        InteractWithBreakableWall();
        EvaluateBreakableWallHealth(99);

        // With AttackDamage 2, a 2-health wall must end at 1, so Weaken2Turns lowers the damage
        // against the wall from 2 to 1.
        BrainTest.NewTestCase("TownBreakableWall_HeroWithWeaknessStatusEffect_WeaknessPenaltyIsIncludedDuringDamageCalculationWhenAttackingWall")
            .SetCharacterClass(DataKeys.CharacterClass.Bard)
            .SetRndAlwaysReturnValue(0);
        BrainTest.GetPiece(TestTag.Tag.Player1).Init()
            .SetStat(global::Boardgame.BoardEntities.Stats.Type.AttackDamage, 2)
            .SetStatusEffect(DataKeys.EffectStateType.Weaken2Turns, -1);
        SetBreakableWallHealth(2);
        InteractWithBreakableWall();
        EvaluateBreakableWallHealth(1);


        // AttackDamage and Strength start at 0; after StrengthPotion and a round of turns back to
        // Player1, the wall must drop from 2 to 1, so the potion alone supplies 1 damage.
        BrainTest.NewTestCase("TownBreakableWall_HeroWithOneStrengthPotion_StrengthPotionDamageIsIncludedDuringDamageCalculationWhenAttackingWall")
            .SetCharacterClass(DataKeys.CharacterClass.Bard)
            .SetRndAlwaysReturnValue(0);
        BrainTest.GetPiece(TestTag.Tag.Player1).Init()
            .SetStat(global::Boardgame.BoardEntities.Stats.Type.AttackDamage, 0)
            .SetStat(global::Boardgame.BoardEntities.Stats.Type.Strength, 0);
        SetBreakableWallHealth(2);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.StrengthPotion, BrainTest.SELF);
        BrainTest.EndTurnsUntil(TestTag.Tag.Player1);
        InteractWithBreakableWall();
        EvaluateBreakableWallHealth(1);

        // With AttackDamage 0, Heroic alone must take a 1-health wall to 0, which also makes
        // EvaluateBreakableWallHealth require the interacted flag.
        BrainTest.NewTestCase("TownBreakableWall_HeroWithCourageLevel2_CourageLevel2DamageIsIncludedDuringDamageCalculationWhenAttackingWall")
            .SetCharacterClass(DataKeys.CharacterClass.Bard)
            .SetRndAlwaysReturnValue(0);
        BrainTest.GetPiece(TestTag.Tag.Player1).Init()
            .SetStat(global::Boardgame.BoardEntities.Stats.Type.AttackDamage, 0)
            .SetStatusEffect(DataKeys.EffectStateType.Heroic, -1);
        SetBreakableWallHealth(1);
        InteractWithBreakableWall();
        EvaluateBreakableWallHealth(0);

        BrainTest.NewTestCase("TownBreakableWall_WeakHeroStrongWall_HeroCanDamageWallToButWallCanStillBeInteractedWith")
            .SetCharacterClass(DataKeys.CharacterClass.Bard)
            .SetRndAlwaysReturnValue(0);
        BrainTest.GetPiece(TestTag.Tag.Player1).Init()
           .SetStat(global::Boardgame.BoardEntities.Stats.Type.AttackDamage, 1);
        SetBreakableWallHealth(100);
        InteractWithBreakableWall();
        EvaluateBreakableWallHealth(99);


        // AttackDamage 100 against 3 health must end at exactly 0, not below, and the wall must
        // then be flagged as interacted.
        BrainTest.NewTestCase("TownBreakableWall_SuperStrongHero_HeroCanDamageWallToZeroHealthMarkingItAsFullyInteractedWith")
            .SetCharacterClass(DataKeys.CharacterClass.Bard)
            .SetRndAlwaysReturnValue(0);
        BrainTest.GetPiece(TestTag.Tag.Player1).Init()
            .SetStat(global::Boardgame.BoardEntities.Stats.Type.AttackDamage, 100);
        SetBreakableWallHealth(3);
        InteractWithBreakableWall();
        EvaluateBreakableWallHealth(0);


        BrainTest.NewTestCase("TestChestsNotVisibleInFOW");
        // The chest at (7,9) must start hidden in fog of war and become visible after the current
        // piece moves by BrainTest.W scaled by 3.
        BrainTest.AddPause(1.5f);
        BrainTest.CustomFunc((context) => {
            var hiddenChestFog = BrainTest.gameContext.pieceAndTurnController
                .FindPieceWithPosition(new IntPoint2D(7,9), PieceAndTurnController.SearchPiece.NonTurnQueue).GetPieceFogOfWar();
            context.AssertFalse(hiddenChestFog.IsVisible, "hidden in fog of war");
        });
        BrainTest.CurrentPiece().Action1().MoveRel(BrainTest.W * 3);
        BrainTest.CustomFunc((context) => {
            var hiddenChestFog = BrainTest.gameContext.pieceAndTurnController
                .FindPieceWithPosition(new IntPoint2D(7,9), PieceAndTurnController.SearchPiece.NonTurnQueue).GetPieceFogOfWar();
            context.AssertTrue(hiddenChestFog.IsVisible, "visible in fog of war");
        });

        BrainTest.NewTestCase("InteractWithChestOutsideFOW");
        BrainTest.AddPause(0.5f);
        // Before any move, the hidden chest must be undiscovered and not interacted while still
        // showing its point-of-interest arrow; this lookup searches SearchPiece.All, whereas the
        // one after the move searches NonTurnQueue.
        BrainTest.CustomFunc((context) => {
            //initially get chest before it is unexplored
            var hiddenChestPiece = BrainTest.gameContext.pieceAndTurnController
                .FindPieceWithPosition(hiddenChest, PieceAndTurnController.SearchPiece.All);
            var chestPoiArrows = hiddenChestPiece.GameObject.GetComponent<InteractableVisualStateHandler>();
            bool foundPiece = hiddenChestPiece.PieceVisualState.HasFlag(PieceVisualStateFlag.InteractableDiscovered);
            context.AssertFalse(foundPiece, "has been discovered");
            context.AssertTrue(chestPoiArrows.DebugPoiArrowVisible, "poi arrow visible before activated");
            //chest not interacted with untill interacted with
            context.AssertFalse(hiddenChestPiece.PieceVisualState.HasFlag(PieceVisualStateFlag.InteractableInteracted), "visual state untampered");
        });
        //interact with hidden chest
        BrainTest.CurrentPiece().Action1().MoveRel(BrainTest.N * 2 + BrainTest.W * 3);
        BrainTest.AddPause(0.1f);
        BrainTest.CustomFunc((context) =>
        {
            // After the move and a 0.1 second pause, the chest must be both discovered and
            // interacted, and its arrow must be hidden.
            var hiddenChestPiece = BrainTest.gameContext.pieceAndTurnController.FindPieceWithPosition(hiddenChest, PieceAndTurnController.SearchPiece.NonTurnQueue);
            var chestPoiArrows = hiddenChestPiece.GameObject.GetComponent<InteractableVisualStateHandler>();
            context.AssertTrue(hiddenChestPiece.PieceVisualState.HasFlag(PieceVisualStateFlag.InteractableDiscovered), "has been discovered");
            context.AssertFalse(chestPoiArrows.DebugPoiArrowVisible, "poi arrow visible before activated");
            context.AssertTrue(hiddenChestPiece.PieceVisualState.HasFlag(PieceVisualStateFlag.InteractableInteracted), "visual state - has been interacted");
        });
        //Test opening the chest.
        BrainTest.CurrentPiece().Action2().MoveRel(BrainTest.W * 2);
        BrainTest.AddPause(5f);

        BrainTest.NewTestCase("TestInteractWithChest");
        BrainTest.AddPause(0.1f);
        BrainTest.CustomFunc((context) =>
        {
            // Unlike the hidden chest, chest1 must already be discovered before any move, yet its
            // arrow is still shown and it is not yet interacted.
            var chest1 = BrainTest.gameContext.pieceAndTurnController.FindPieceWithPosition(chest1Pos, PieceAndTurnController.SearchPiece.All);
            var chestPoiArrows = chest1.GameObject.GetComponent<InteractableVisualStateHandler>();
            context.AssertTrue(chestPoiArrows.DebugPoiArrowVisible, "poi arrow visible before activated");
            context.AssertFalse(chest1.PieceVisualState.HasFlag(PieceVisualStateFlag.InteractableInteracted) , "has been interacted");
            context.AssertTrue(chest1.PieceVisualState.HasFlag(PieceVisualStateFlag.InteractableDiscovered), "has been discovered");
        });
        //interact with chest in map
        BrainTest.CurrentPiece().Action1().MoveRel(BrainTest.N * 2 + BrainTest.E * 3);
        BrainTest.AddPause(0.1f);
        BrainTest.CustomFunc((context) =>
        {
            // After the current piece moves by N*2 + E*3, the arrow must be hidden and both flags
            // must be set.
            var chest1 = BrainTest.gameContext.pieceAndTurnController.FindPieceWithPosition(chest1Pos, PieceAndTurnController.SearchPiece.NonTurnQueue);
            var chestPoiArrows = chest1.GameObject.GetComponent<InteractableVisualStateHandler>();
            context.AssertFalse(chestPoiArrows.DebugPoiArrowVisible, "poi arrow not visible after activated");
            context.AssertTrue(chest1.PieceVisualState.HasFlag(PieceVisualStateFlag.InteractableDiscovered), "has been discovered");
            context.AssertTrue(chest1.PieceVisualState.HasFlag(PieceVisualStateFlag.InteractableInteracted), "has been interacted");
        });
        //Test opening the chest.
        BrainTest.CurrentPiece().Action2().MoveRel(BrainTest.W * 2);

        BrainTest.AddPause(5);

        // Both heroes start at 1 health; after EndTurn, the next piece moves by BrainTest.W scaled
        // by 3, and both heroes, not only the one that moved, must be at 8 after a 2 second pause.
        BrainTest.NewTestCase("TestHealingFountain")
            .SetCharacterClass(DataKeys.CharacterClass.Hunter)
            .CreatePiece(DataKeys.BoardPieceId.HeroHunter, TestTag.Tag.Player2);
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetHealth(1);
        BrainTest.GetPiece(TestTag.Tag.Player2).Init().SetHealth(1);
        BrainTest.CurrentPiece().EndTurn();
        BrainTest.CurrentPiece().Action1().MoveRel(BrainTest.W * 3);
        BrainTest.AddPause(2);
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasHealth(8);
        BrainTest.GetPiece(TestTag.Tag.Player2).AssertHasHealth(8);
    }

    /// <summary>
    /// Tile of the town breakable wall; both SetBreakableWallHealth and EvaluateBreakableWallHealth
    /// look the wall up here.
    /// </summary>
    IntPoint2D townBreakableWall = new IntPoint2D(13, 7);

    /// <summary>
    /// Move to the breakable wall and damage it.
    /// </summary>
    private void InteractWithBreakableWall()
    {
        // The current piece moves by BrainTest.E scaled by 3 and back by BrainTest.W scaled by 3,
        // with a 0.1 second pause in between; each wall case asserts the damage of this single
        // trip.
        BrainTest.CurrentPiece().Action1().MoveRel(BrainTest.E * 3);
        BrainTest.AddPause(0.1f);
        BrainTest.CurrentPiece().Action1().MoveRel(BrainTest.W * 3);
    }

    /// <summary>
    /// Sets the health of the breakable wall to be a certain value. "Max" and "absolute" are explained in SetStatMaxValue/Stats.cs
    /// </summary>
    private void SetBreakableWallHealth(int newHealth)
    {
        // The maximum is set before the current value, and GetHealth is then asserted equal to it,
        // so SetBreakableWallHealth(2) starts the interaction at exactly 2.
        BrainTest.CustomFunc((context) =>
        {
            var wall = BrainTest.gameContext.pieceAndTurnController.FindPieceWithPosition(townBreakableWall, PieceAndTurnController.SearchPiece.All);
            wall.SetStatMaxValue(Stats.Type.Health, newHealth);
            wall.SetStatAbsoluteValue(Stats.Type.Health,newHealth);
            context.AssertTrue(wall.GetHealth() == newHealth, "");
        });
    }

    /// <summary>
    /// Check the remaining health of the wall.
    /// </summary>
    private void EvaluateBreakableWallHealth(int expectedHealth)
    {
        BrainTest.CustomFunc((context) =>
        {
            // Uses the Pieces(All, true) scan by tile instead of FindPieceWithPosition, which the
            // setup step uses.
            var wall = FindPieceAtPositionIncludingInactiveOnes(BrainTest.gameContext.pieceAndTurnController, townBreakableWall);


            context.AssertTrue(wall.GetHealth() == expectedHealth, $"Health is expected to be {expectedHealth}, is {wall.GetHealth()}!");
            // The interacted flag must follow zero health: an expected 0 requires the flag, and
            // any other value, such as 99 after one hit on a 100-health wall, requires its
            // absence.
            if (expectedHealth == 0)
            {
                context.AssertTrue(wall.PieceVisualState.HasFlag(PieceVisualStateFlag.InteractableInteracted), "Wall should be flagged as interacted with.");
            }
            else 
            {
                context.AssertFalse(wall.PieceVisualState.HasFlag(PieceVisualStateFlag.InteractableInteracted), "Wall should not be flagged as interacted with.");
            }

        });
    }

    Boardgame.BoardEntities.Piece FindPieceAtPositionIncludingInactiveOnes(PieceAndTurnController pieceAndTurnController, IntPoint2D tile)
    {
        // Returns the first piece whose gridPos.min equals the tile, or null when none matches; a
        // piece that covers the tile without its min corner there is not matched.
        foreach (var p in pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All, true))
        {
            if (p.gridPos.min == tile)
                return p;
        }

        return null;
    }

}
