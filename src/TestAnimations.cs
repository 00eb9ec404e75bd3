/*
 * Stages scenarios meant to be watched: hero teleports, a wolf-companion turn, a HeroBot arrow
 * shot, and melee hits and crits for four classes. Steps are queued in order on BrainTest and
 * separated by pauses so each animation has time to play. Most scenarios disable enemy AI, so only
 * the scripted action runs. The whole body suppresses CS0618, the compiler's obsolete-member
 * warning, for the BrainTest calls it makes.
 */
using System;
using UnityEngine;
using Boardgame.BoardEntities;
using static Boardgame.BoardEntities.AI.Behaviour;
using Boardgame.Cards;
using Boardgame.Effects;
using Boardgame.Ui;
using static Dice;
using NUnit.Framework;
using Boardgame.Board;
using Boardgame.Data;
using DG.Tweening;
using Boardgame.Testing;
using Boardgame.Testing.Impl;

public class TestAnimations : MonoBehaviour
{
    void Awake()
    {
#pragma warning disable CS0618 // Type or member is obsolete
        //Ability test
        BrainTest
            .NewTestCase("TeleportHeroes", 1)
            .SetCharacterClass(DataKeys.CharacterClass.Guardian)
            .CreatePiece(DataKeys.BoardPieceId.HeroSorcerer, TestTag.Tag.Player2)
            .CreatePiece(DataKeys.BoardPieceId.HeroRogue, TestTag.Tag.Player3)
            .CreatePiece(DataKeys.BoardPieceId.HeroHunter, TestTag.Tag.Player4);

        BrainTest.AddPause(2.0f);

        // Four hero pieces take part (Player1 plus Player2 to Player4). Each of the four identical
        // steps makes the current piece teleport with target BrainTest.N * 10 and then end its
        // turn, passing control to the next piece.
        BrainTest.CurrentPiece().Action1()
            .UseAbility(DataKeys.AbilityKey.Teleportation, BrainTest.N * 10, Dice.Outcome.None)
            .EndTurn();

        BrainTest.CurrentPiece().Action1()
            .UseAbility(DataKeys.AbilityKey.Teleportation, BrainTest.N * 10, Dice.Outcome.None)
            .EndTurn();

        BrainTest.CurrentPiece().Action1()
            .UseAbility(DataKeys.AbilityKey.Teleportation, BrainTest.N * 10, Dice.Outcome.None)
            .EndTurn();

        BrainTest.CurrentPiece().Action1()
            .UseAbility(DataKeys.AbilityKey.Teleportation, BrainTest.N * 10, Dice.Outcome.None).EndTurn();

        BrainTest.AddPause(2.0f);

        //Wolf Companion Test
        {
            // Enemy AI stays on in this scenario, unlike the others in this file. The turn ended
            // below is followed by a pause so whatever acts next can be seen.
            BrainTest
                .NewTestCase("TestWolfCompanionAttack", 1)
                .CreatePiece(DataKeys.BoardPieceId.Verochka, TestTag.Tag.Player2)
                .CreatePiece(DataKeys.BoardPieceId.Rat, TestTag.Tag.Enemy2);

            BrainTest.AddPause(1f);

            BrainTest.CurrentPiece().EndTurn();

            BrainTest.AddPause(1f);
        }

        //Q/R Range Ability

        {
            BrainTest
                .NewTestCase("TestHeroBotShootArrow", 1)
                .DisableEnemyAI()
                .CreatePiece(DataKeys.BoardPieceId.Rat, TestTag.Tag.Enemy2)
                .CreatePiece(DataKeys.BoardPieceId.HeroBot, TestTag.Tag.Player2);
            // The first turn is ended before the shot, so the Arrow is used by whichever piece is
            // current after that hand-off.
            BrainTest.CurrentPiece().EndTurn();
            BrainTest.AddPause(1f);

            BrainTest.CurrentPiece()
                .Action1()
                .UseAbility(DataKeys.AbilityKey.Arrow, BrainTest.N * 3, Dice.Outcome.None);

            BrainTest.AddPause(1f);
        }

        //Melee Attack tests
        {
            // The melee cases come in pairs per class: one attack forced to Dice.Outcome.Hit and
            // one forced to Crit, each against a single Rat.
            BrainTest
                .NewTestCase("TestGuardianMelee", 1)
                .SetCharacterClass(DataKeys.CharacterClass.Guardian)
                .CreatePiece(DataKeys.BoardPieceId.Rat, TestTag.Tag.Enemy1)
                .DisableEnemyAI();

            BrainTest.CurrentPiece()
                .Action1()
                .Attack(BrainTest.N, Dice.Outcome.Hit);

            BrainTest.AddPause(1f);
        }

        {
            BrainTest
                .NewTestCase("TestGuardianMeleeCrit", 1)
                .SetCharacterClass(DataKeys.CharacterClass.Guardian)
                .CreatePiece(DataKeys.BoardPieceId.Rat, TestTag.Tag.Enemy1)
                .DisableEnemyAI();

            BrainTest.CurrentPiece()
                .Action1()
                .Attack(BrainTest.N, Dice.Outcome.Crit);
            BrainTest.AddPause(1f);
        }

        {
            BrainTest
                .NewTestCase("TestSorcererMelee", 1)
                .SetCharacterClass(DataKeys.CharacterClass.Sorcerer)
                .CreatePiece(DataKeys.BoardPieceId.Rat, TestTag.Tag.Enemy1)
                .DisableEnemyAI();

            BrainTest.CurrentPiece()
                .Action1()
                .Attack(BrainTest.N, Dice.Outcome.Hit);

            BrainTest.AddPause(1f);
        }

        {
            BrainTest
                .NewTestCase("TestSorcererMeleeCrit", 1)
                .SetCharacterClass(DataKeys.CharacterClass.Sorcerer)
                .CreatePiece(DataKeys.BoardPieceId.Rat, TestTag.Tag.Enemy1)
                .DisableEnemyAI();
            // Only the Sorcerer crit case waits two seconds before attacking as well as after.
            BrainTest.AddPause(2.0f);
            BrainTest.CurrentPiece()
                .Action1()
                .Attack(BrainTest.N, Dice.Outcome.Crit);
            BrainTest.AddPause(1f);
        }

        {
            BrainTest
                .NewTestCase("TestAssassinMelee", 1)
                .SetCharacterClass(DataKeys.CharacterClass.Assassin)
                .CreatePiece(DataKeys.BoardPieceId.Rat, TestTag.Tag.Enemy1)
                .DisableEnemyAI();

            BrainTest.CurrentPiece()
                .Action1()
                .Attack(BrainTest.N, Dice.Outcome.Hit);
            BrainTest.AddPause(1f);
        }

        {
            BrainTest
                .NewTestCase("TestAssassinMeleeCrit", 1)
                .SetCharacterClass(DataKeys.CharacterClass.Assassin)
                .CreatePiece(DataKeys.BoardPieceId.Rat, TestTag.Tag.Enemy1)
                .DisableEnemyAI();

            BrainTest.CurrentPiece()
                .Action1()
                .Attack(BrainTest.N, Dice.Outcome.Crit);
            BrainTest.AddPause(1f);
        }

        {
            BrainTest
                .NewTestCase("TestHunterMelee", 1)
                .SetCharacterClass(DataKeys.CharacterClass.Hunter)
                .CreatePiece(DataKeys.BoardPieceId.Rat, TestTag.Tag.Enemy1)
                .DisableEnemyAI();

            BrainTest.CurrentPiece()
                .Action1()
                .Attack(BrainTest.N, Dice.Outcome.Hit);
            BrainTest.AddPause(1f);
        }

        {
            BrainTest
                .NewTestCase("TestHunterMeleeCrit", 1)
                .SetCharacterClass(DataKeys.CharacterClass.Hunter)
                .CreatePiece(DataKeys.BoardPieceId.Rat, TestTag.Tag.Enemy1)
                .DisableEnemyAI();

            BrainTest.CurrentPiece()
                .Action1()
                .Attack(BrainTest.N, Dice.Outcome.Crit);
            BrainTest.AddPause(1f);
        }

#pragma warning restore CS0618 // Type or member is obsolete

    }
}
