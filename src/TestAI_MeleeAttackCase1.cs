/*
 * Checks that an enemy set up to attack the player steps into reach and hits. Two enemy configs
 * are built: one with attack-player and patrol behaviours plus a melee ability, and one without. A
 * Hunter scenario is then staged and play is advanced to the first enemy's turn before player
 * health is checked.
 */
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

public class TestAI_MeleeAttackCase1 : MonoBehaviour
{
    public void Awake()
    {
        // Plain enemy config with no added behaviour; it is placed twice below, as Enemy2 and
        // Enemy3.
        var piece_en2 = BrainTest.ConfigurePieceConfigDTO().SetupEnemy();
        var piece_en1 = BrainTest.ConfigurePieceConfigDTO().SetupEnemy()
                                .AddBehaviour(DataKeys.Behaviour.AttackPlayer)
                                .AddBehaviour(DataKeys.Behaviour.Patrol)
                                .AddAbility(DataKeys.AbilityKey.EnemyMelee);

        // Every random roll is fixed at 1f, so the damage checked below does not vary between
        // runs.
        BrainTest.NewTestCase("AttackFromAnAvailableSpot", 1)
            .SetCharacterClass(DataKeys.CharacterClass.Hunter)
            .CreatePiece(DataKeys.BoardPieceId.HeroGuardian, TestTag.Tag.Player2)
            .CreatePiece(piece_en1, TestTag.Tag.Enemy1)
            .CreatePiece(piece_en2, TestTag.Tag.Enemy2)
            .CreatePiece(piece_en2, TestTag.Tag.Enemy3)
            .SetRndAlwaysReturnValue(1f);

        // Prep for enemy1 turn
        BrainTest.CurrentPiece().EndTurn();//player
        // After the two EndTurn calls the enemy has already acted, so Player1 should have dropped
        // to 9 health.
        BrainTest.CurrentPiece().EndTurn();//en1
        // verify enemy 1 moved and attacked player1
        BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasHealth(9);

        // Pause after the assertion so the result stays on screen.
        BrainTest.AddPause(1.0f);

    }
}
