/*
 * Registers scripted BrainTest cases in Awake that place lamp pieces (VortexLamp, OilLamp,
 * GasLamp, IceLamp) near the player and hit them with an ability or attack. The checks cover piece
 * positions after a Zap near vortex lamps, Gas on tiles and the Diseased state on the player after
 * gas lamps are hit, player damage and a chain of oil lamp deaths, and cases where a second lamp
 * must stay alive. Two cases pin randomness with SetRndAlwaysReturnValue(0) and disable enemy AI
 * so only the scripted actions change the board.
 */
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.Testing;
using Board = Boardgame.Board;
using DataKeys;
using UnityEngine;
using Utils;

public class TestExplodingBarrels : MonoBehaviour
{
	private void Awake()
	{
		// Two VortexLamps and an OilLamp are placed with a Cavetroll, and the Zap is aimed four
		// tiles east of the player.
		BrainTest.NewTestCase("MultipleVortexLamps")
			.SetCharacterClass(CharacterClass.Sorcerer)
			.CreatePiece(BoardPieceId.Cavetroll, TestTag.Tag.Enemy5)
			.CreatePiece(BoardPieceId.VortexLamp, TestTag.Tag.Enemy2)
			.CreatePiece(BoardPieceId.VortexLamp, TestTag.Tag.Enemy4)
			.CreatePiece(BoardPieceId.OilLamp, TestTag.Tag.Enemy3)
			.DisableEnemyAI();

		BrainTest.CurrentPiece().Action1().UseAbility(AbilityKey.Zap,
			BrainTest.E * 4);
		// Both expected positions are absolute board coordinates, checked once the Zap has been
		// used.
		BrainTest.GetPiece(TestTag.Tag.Player1).AssertPosition(12, 5);
		BrainTest.GetPiece(TestTag.Tag.Enemy5).AssertPosition(13, 6);
		BrainTest.AddPause(1f);

		
		BrainTest.NewTestCase("TestVortextTriggerGasLamps")
			.CreatePiece(BoardPieceId.VortexLamp, TestTag.Tag.Enemy2)
			.CreatePiece(BoardPieceId.GasLamp, TestTag.Tag.Enemy4)
			.CreatePiece(BoardPieceId.GasLamp, TestTag.Tag.Enemy5)
			.CreatePiece(BoardPieceId.GasLamp, TestTag.Tag.Enemy1)
			.SetCharacterClass(CharacterClass.Hunter);

		BrainTest.CurrentPiece().Action1().UseAbility(AbilityKey.Arrow,
			BrainTest.E * 3);

		BrainTest.AddPause(1f);
		// Gas is checked on specific tiles after the arrow and the one-second pause.
		BrainTest.TileLayer().HasTileEffect(Board.TileEffect.Gas, new IntPoint2D(11, 4));
		BrainTest.TileLayer().HasTileEffect(Board.TileEffect.Gas, new IntPoint2D(12, 3));
		BrainTest.TileLayer().HasTileEffect(Board.TileEffect.Gas, new IntPoint2D(12, 3));
		BrainTest.TileLayer().HasTileEffect(Board.TileEffect.Gas, new IntPoint2D(9, 6));
		BrainTest.TileLayer().HasTileEffect(Board.TileEffect.Gas, new IntPoint2D(10, 4));

		// Player1 must carry Diseased; the second argument is -1 here, unlike the 3 passed in the
		// dealsPoisonEffect case below.
		BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasEffectState(
			EffectStateType.Diseased, -1);

		// A single GasLamp is shot from three tiles north; the two checked tiles (7, 7) and (7, 8)
		// are neighbours in y.
		BrainTest.NewTestCase("TestExplodingGasLamp_dontLeaveHoleInTheMiddle")
			.CreatePiece(BoardPieceId.GasLamp, TestTag.Tag.Enemy1)
			.SetCharacterClass(CharacterClass.Hunter);

		BrainTest.CurrentPiece().Action1().UseAbility(AbilityKey.Arrow,
			BrainTest.N * 3);
		BrainTest.TileLayer().HasTileEffect(Board.TileEffect.Gas, new IntPoint2D(7, 7));
		BrainTest.TileLayer().HasTileEffect(Board.TileEffect.Gas, new IntPoint2D(7, 8));

		BrainTest.NewTestCase("TestExplodingGasLamp_dealsPoisonEffect")
			.CreatePiece(BoardPieceId.GasLamp, TestTag.Tag.Enemy1)
			.SetCharacterClass(CharacterClass.Sorcerer);

		// The Sorcerer moves two tiles north and then attacks one tile further north, so the lamp
		// is hit at melee range.
		BrainTest.CurrentPiece().Action1().MoveRel(BrainTest.N * 2);
		BrainTest.CurrentPiece().Action2().Attack(BrainTest.N);

		BrainTest.GetPiece(TestTag.Tag.Player1)
			.AssertHasEffectState(EffectStateType.Diseased, 3);

		BrainTest.NewTestCase("ExplodingBarrels")
			.DisableEnemyAI()
			.SetRndAlwaysReturnValue(0)
			.SetCharacterClass(CharacterClass.Assassin)
			.CreatePiece(BoardPieceId.OilLamp, TestTag.Tag.Enemy1)
			.CreatePiece(BoardPieceId.OilLamp, TestTag.Tag.Enemy2)
			.CreatePiece(BoardPieceId.OilLamp, TestTag.Tag.Enemy3)
			.CreatePiece(BoardPieceId.OilLamp, TestTag.Tag.Enemy4)
			.CreatePiece(BoardPieceId.OilLamp, TestTag.Tag.Enemy5);

		// Health 8 and the expected 3 below mean the player takes 5 damage in total during the
		// move and attack, with random values pinned at 0.
		BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetHealth(8);
		BrainTest.CurrentPiece().Action1().MoveRel(BrainTest.N * 2)
			.Action2().Attack(BrainTest.N);

		BrainTest.GetPiece(TestTag.Tag.Enemy1).AssertIsDead();
		BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasHealth(3);
		
		BrainTest.AddPause(1f);

		BrainTest.NewTestCase("ExplodingBarrels-chainReaction")
			.SetCharacterClass(CharacterClass.Hunter)
			.DisableEnemyAI()
			.SetRndAlwaysReturnValue(0)
			.CreatePiece(BoardPieceId.OilLamp, TestTag.Tag.Enemy1)
			.CreatePiece(BoardPieceId.OilLamp, TestTag.Tag.Enemy2)
			.CreatePiece(BoardPieceId.OilLamp, TestTag.Tag.Enemy3)
			.CreatePiece(BoardPieceId.OilLamp, TestTag.Tag.Enemy4)
			.CreatePiece(BoardPieceId.OilLamp, TestTag.Tag.Enemy5);

		// Dice.Outcome.Hit forces the arrow to land; the checks that follow require Enemy2 through
		// Enemy5 all to be dead.
		BrainTest.CurrentPiece().Action1()
			.UseAbility(AbilityKey.Arrow, BrainTest.E * 3, Dice.Outcome.Hit);
		BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertIsDead();
		BrainTest.GetPiece(TestTag.Tag.Enemy3).AssertIsDead();
		BrainTest.GetPiece(TestTag.Tag.Enemy4).AssertIsDead();
		BrainTest.GetPiece(TestTag.Tag.Enemy5).AssertIsDead();
		BrainTest.AddPause(1f);


		// No DisableEnemyAI or fixed random value is set here; the check is that the GasLamp dies
		// while the OilLamp stays alive.
		BrainTest.NewTestCase("ExplodingBarrels-gasLampDontTriggerChainReaction")
			.SetCharacterClass(CharacterClass.Hunter)
			.CreatePiece(BoardPieceId.GasLamp, TestTag.Tag.Enemy2)
			.CreatePiece(BoardPieceId.OilLamp, TestTag.Tag.Enemy3);

		BrainTest.CurrentPiece().Action1()
			.UseAbility(AbilityKey.Arrow, BrainTest.E * 3);

		BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertIsDead();
		BrainTest.GetPiece(TestTag.Tag.Enemy3).AssertIsAlive();



		// The arrow goes south; afterwards the OilLamp must be dead and the IceLamp alive.
		BrainTest.NewTestCase("ExplodingBarrels-aroundCorners")
			.SetCharacterClass(CharacterClass.Hunter)
			.CreatePiece(BoardPieceId.OilLamp, TestTag.Tag.Enemy6)
			.CreatePiece(BoardPieceId.IceLamp, TestTag.Tag.Enemy8);

		BrainTest.CurrentPiece().Action1()
			.UseAbility(AbilityKey.Arrow, BrainTest.S * 3);
		BrainTest.GetPiece(TestTag.Tag.Enemy6).AssertIsDead();
		BrainTest.GetPiece(TestTag.Tag.Enemy8).AssertIsAlive();


		// Final pause after the last case in this file.
		BrainTest.AddPause(1f);
	}
}
