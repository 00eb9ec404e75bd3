/*
 * Builds a list of scripted board-game test cases in Unity's Awake, using the static BrainTest
 * builder API. Each NewTestCase call starts a named case, and the GetPiece, CurrentPiece,
 * CustomFunc, AddPause, EndTurnsUntil and TileLayer calls that follow up to the next NewTestCase
 * set up, drive and check that case. Pieces are looked up by TestTag, so each case refers to the
 * pieces it created by tag. One configured piece with 100 start health is shared by several cases,
 * and the damage constants declared beside it turn their expected health values into explicit
 * sums.
 */
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Effects;
using static Boardgame.BoardEntities.Stats;
using Boardgame.Board;
using Boardgame.Data;
using Boardgame.Testing.Impl;
using DataKeys;
using UnityEngine;
using System.Linq;
using static Boardgame.Testing.BrainTest;

public class TestKillPieces : MonoBehaviour
{
	void Awake()
	{
		// Created once and reused as the Enemy9 or Enemy5 piece in three later cases, so any
		// change to its start health or enemy setup affects all of them.
		var configurablePiece = ConfigurePieceConfigDTO().SetStartHealth(100).SetupEnemy();

		// These three values only feed the expected-health assertions below; they must match the
		// damage the game actually deals for those assertions to hold.
		var hitPower = 5;
		var meleeDamage = 3;
		var fireballDamage = 2;
		
        NewTestCase("TestOverkillAnimationsOnSmallAndBigPieces").DisableEnemyAI()
            .CreatePiece(BoardPieceId.Rat, TestTag.Tag.Enemy2)
            .CreatePiece(BoardPieceId.Cavetroll, TestTag.Tag.Enemy3);
        AddPause(1);
        GetPiece(TestTag.Tag.Enemy2).Init().SetHealth(1);
        GetPiece(TestTag.Tag.Enemy3).Init().SetHealth(1);
        // Attack damage of 100 against targets set to 1 health gives a large margin above the
        // damage needed to kill.
        GetPiece(TestTag.Tag.Player1).Init().SetStat(Stats.Type.AttackDamage, 100);

        // Player1 moves two tiles north, then hits the tile directly north. Turns are then cycled
        // back to Player1 for a second move four tiles east and a second northward hit, reaching
        // the other 1-health piece.
        CurrentPiece().Action1().MoveRel(N*2);
        CurrentPiece().Action2().UseAbility(AbilityKey.PlayerMelee, N*1, Dice.Outcome.None);
        EndTurnsUntil(TestTag.Tag.Player1);
        CurrentPiece().Action1().MoveRel(E*4);
        CurrentPiece().Action2().UseAbility(AbilityKey.PlayerMelee, N*1, Dice.Outcome.None);
        AddPause(1);
        
		NewTestCase("TestOverkillDisablesSpiderEggSpawns").Ignore("Removed OverKill for now").DisableEnemyAI().CreatePiece(BoardPieceId.SpiderEgg, TestTag.Tag.Enemy2);
		AddPause(1);
		GetPiece(TestTag.Tag.Enemy2).Init().SetHealth(1);
		GetPiece(TestTag.Tag.Player1).Init().SetStat(Stats.Type.AttackDamage, 100); 
		CurrentPiece().Action1().MoveRel(N*2);
		CurrentPiece().Action2().UseAbility(AbilityKey.PlayerMelee, N*1, Dice.Outcome.None);
		// Scans every piece on the board after the kill and fails the case if any of them is a
		// Spider.
		CustomFunc(context =>
		{
			bool noSpiderFound = true;
			foreach (var piece in gameContext.pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All,false))
			{
				if (piece.boardPieceId==BoardPieceId.Spider)
				{
					noSpiderFound = false;
				}	
			}
			context.AssertTrue(noSpiderFound);
		});
		AddPause(1);
		NewTestCase("TestOverkillDoesNotDisableElementalSuicideAttack").DisableEnemyAI()
            .CreatePiece(BoardPieceId.FireElemental, TestTag.Tag.Enemy2)
            .CreatePiece(BoardPieceId.IceElemental, TestTag.Tag.Enemy3);
        AddPause(1);
        GetPiece(TestTag.Tag.Enemy2).Init().SetHealth(1);
        GetPiece(TestTag.Tag.Enemy3).Init().SetHealth(1);
        GetPiece(TestTag.Tag.Player1).Init().SetStat(Stats.Type.AttackDamage, 100); 
		// Armor 0 and Health 10 set a known start, so any damage the elementals deal shows up
		// directly in the final health check.
		GetPiece(TestTag.Tag.Player1).Init().SetStat(Stats.Type.Armor, 0);
		GetPiece(TestTag.Tag.Player1).Init().SetStat(Stats.Type.Health, 10);
        CurrentPiece().Action1().MoveRel(N*2);
        EndTurnsUntil(TestTag.Tag.Player1);
        CurrentPiece().Action2().UseAbility(AbilityKey.PlayerMelee, N*1, Dice.Outcome.None);
		EndTurnsUntil(TestTag.Tag.Player1);
        CurrentPiece().Action1().MoveRel(E*4);
		EndTurnsUntil(TestTag.Tag.Player1);
		CurrentPiece().Action2().UseAbility(AbilityKey.PlayerMelee, N*1, Dice.Outcome.None);

		// Starting from the health of 10 set above, the expected 6 means Player1 lost 4 health
		// across the two kills.
		GetPiece(TestTag.Tag.Player1).AssertHasHealth(6);
		
		
		AddPause(1);
        NewTestCase("TestOverkillDoesNotDisableSoulAbsorb").DisableEnemyAI()
            .CreatePiece(BoardPieceId.RatKing, TestTag.Tag.Enemy1)
            .CreatePiece(BoardPieceId.Rat, TestTag.Tag.Enemy2);
        AddPause(1);
        GetPiece(TestTag.Tag.Enemy1).Init().SetHealth(6);
        GetPiece(TestTag.Tag.Enemy2).Init().SetHealth(1);
        // The fireball is aimed three tiles north, with the dice outcome fixed to None.
        CurrentPiece().Action1().UseAbility(AbilityKey.Fireball, N*3, Dice.Outcome.None);

        // Enemy1 starts at 6, so the expected 3 means it ends 3 lower after the fireball resolves.
        GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(3);

		AddPause(1);
		NewTestCase("TestSoulAbsorbDontTakeForever").DisableEnemyAI()
            .CreatePiece(BoardPieceId.Rat, TestTag.Tag.Enemy1)
            .CreatePiece(BoardPieceId.Rat, TestTag.Tag.Enemy2)
            .CreatePiece(BoardPieceId.Rat, TestTag.Tag.Enemy3)
            .CreatePiece(BoardPieceId.Rat, TestTag.Tag.Enemy5)
            .CreatePiece(BoardPieceId.Rat, TestTag.Tag.Enemy6)
            .CreatePiece(BoardPieceId.RatKing, TestTag.Tag.Enemy8);
        AddPause(1);
        GetPiece(TestTag.Tag.Enemy8).Init().SetHealth(1);

		// The damage is applied straight through each rat's effectSink inside CustomFunc rather
		// than through an ability. Five rats lose 99 health each, while the RatKing on Enemy8
		// stays at 1 health.
		CustomFunc(context =>
		{
			GetPieceFromTag(TestTag.Tag.Enemy1).effectSink.SubtractHealth(99);
			GetPieceFromTag(TestTag.Tag.Enemy2).effectSink.SubtractHealth(99);
			GetPieceFromTag(TestTag.Tag.Enemy3).effectSink.SubtractHealth(99);
			GetPieceFromTag(TestTag.Tag.Enemy5).effectSink.SubtractHealth(99);
			GetPieceFromTag(TestTag.Tag.Enemy6).effectSink.SubtractHealth(99);
		});
		AddPause(1);
		// This case and the next create the same pieces, and only the creation order of the
		// IceLamp and one OilLamp differs between them, with the tags Enemy7 and Enemy8 swapped.
		NewTestCase("TestMultiplePiecesDiedInOrder1_addFreezeBonusDamage").DisableEnemyAI()
	 		.SetCharacterClass(CharacterClass.Hunter)
 			.CreatePiece(BoardPieceId.OilLamp, TestTag.Tag.Enemy5)
 			.CreatePiece(BoardPieceId.IceLamp, TestTag.Tag.Enemy8)
			.CreatePiece(BoardPieceId.OilLamp, TestTag.Tag.Enemy7)
			.CreatePiece(configurablePiece, TestTag.Tag.Enemy9);
		CurrentPiece().Action1().UseAbility(AbilityKey.Arrow, N*4, Dice.Outcome.None);
		AddPause(1);
		// 100 - 5 - 5 - 3 - 2 = 85, so with this order the shared piece is expected to take the
		// fireball damage as well.
		GetPiece(TestTag.Tag.Enemy9).AssertHasHealth(100-hitPower-hitPower-meleeDamage-fireballDamage);
		
		
		NewTestCase("TestMultiplePiecesDiedInOrder2_noFreezeDamage").DisableEnemyAI()
	 		.SetCharacterClass(CharacterClass.Hunter)
 			.CreatePiece(BoardPieceId.OilLamp, TestTag.Tag.Enemy5)
 			.CreatePiece(BoardPieceId.OilLamp, TestTag.Tag.Enemy7)
			.CreatePiece(BoardPieceId.IceLamp, TestTag.Tag.Enemy8)
			.CreatePiece(configurablePiece, TestTag.Tag.Enemy9);
		CurrentPiece().Action1().UseAbility(AbilityKey.Arrow, N*4, Dice.Outcome.None);
		AddPause(1);
		// 100 - 5 - 5 - 3 = 87, two more than the previous case, because fireballDamage is left
		// out of the sum.
		GetPiece(TestTag.Tag.Enemy9).AssertHasHealth(100-hitPower-hitPower-meleeDamage);
		
		// This case and the next use the same pieces, with the GasLamp moved from tag Enemy7 to
		// the last-created position. The two cases then make opposite checks on the Gas tile
		// effect at (6, 11).
		NewTestCase("TestMultiplePiecesDiedInOrder3_ignitesGas").DisableEnemyAI()
	 		.SetCharacterClass(CharacterClass.Hunter)
 			.CreatePiece(BoardPieceId.OilLamp, TestTag.Tag.Enemy5)
 			.CreatePiece(BoardPieceId.GasLamp, TestTag.Tag.Enemy7)
			.CreatePiece(BoardPieceId.OilLamp, TestTag.Tag.Enemy8);
		CurrentPiece().Action1().UseAbility(AbilityKey.Arrow, N*4, Dice.Outcome.None);
		AddPause(1);
		// Expects the gas at (6, 11) to be gone with this creation order; the next case expects it
		// still present.
		TileLayer().DontHaveTileEffect(TileEffect.Gas, new IntPoint2D(6, 11));
		
		NewTestCase("TestMultiplePiecesDiedInOrder4_DontIgnitesGas").DisableEnemyAI()
	 		.SetCharacterClass(CharacterClass.Hunter)
 			.CreatePiece(BoardPieceId.OilLamp, TestTag.Tag.Enemy5)
 			.CreatePiece(BoardPieceId.OilLamp, TestTag.Tag.Enemy8)
			.CreatePiece(BoardPieceId.GasLamp, TestTag.Tag.Enemy7);
		CurrentPiece().Action1().UseAbility(AbilityKey.Arrow, N*4, Dice.Outcome.None);
		AddPause(1);
		TileLayer().HasTileEffect(TileEffect.Gas, new IntPoint2D(6, 11));
		
		NewTestCase("TestMultiplePiecesDiedInOrder4_MultipleVortexLamps").DisableEnemyAI()
	 		.SetCharacterClass(CharacterClass.Hunter)
 			.CreatePiece(BoardPieceId.VortexLamp, TestTag.Tag.Enemy2)
 			.CreatePiece(configurablePiece, TestTag.Tag.Enemy5)
			.CreatePiece(BoardPieceId.VortexLamp, TestTag.Tag.Enemy8)
			.CreatePiece(BoardPieceId.VortexLamp, TestTag.Tag.Enemy7);
		// The arrow goes three tiles north, rather than four as in the lamp cases above, with the
		// dice outcome fixed to None.
		CurrentPiece().Action1().UseAbility(AbilityKey.Arrow, N*3, Dice.Outcome.None);
		AddPause(1);

        NewTestCase("ConfusedPermanentShouldNotGetKey").DisableEnemyAI()
            .SetCharacterClass(CharacterClass.Hunter)
            .CreatePiece(BoardPieceId.Rat, TestTag.Tag.Enemy2)
            .CreatePiece(BoardPieceId.Rat, TestTag.Tag.Enemy1);

        // A duration of -1 is passed for the Key status here, and the assertions below check
        // Player1 for the same -1 Key state.
        GetPiece(TestTag.Tag.Enemy2)
            .Init().SetStatusEffect(EffectStateType.Key, -1);

        // Enemy1's UncharmedBaseTeam is set to Team.One on the live piece inside CustomFunc, since
        // this is a field assignment rather than a builder step.
        CustomFunc(_ => { GetPieceFromTag(TestTag.Tag.Enemy1).UncharmedBaseTeam = Team.One; });

        EndTurnsUntil(TestTag.Tag.Enemy1);

        // Both actions of Enemy1's turn hit the tile to the east, with the outcome forced to Hit.
        CurrentPiece().Action1().UseAbility(AbilityKey.EnemyMelee, E, Dice.Outcome.Hit);
        CurrentPiece().Action2().UseAbility(AbilityKey.EnemyMelee, E, Dice.Outcome.Hit);

        GetPiece(TestTag.Tag.Player1).AssertHasEffectState(EffectStateType.Key, -1);

        NewTestCase("ConfusedShouldNotGetKey").DisableEnemyAI()
            .SetCharacterClass(CharacterClass.Hunter)
            .CreatePiece(BoardPieceId.Rat, TestTag.Tag.Enemy2)
            .CreatePiece(BoardPieceId.Rat, TestTag.Tag.Enemy1);

        GetPiece(TestTag.Tag.Enemy2)
            .Init().SetStatusEffect(EffectStateType.Key, -1);
        // Here the Confused status with duration -1 is set on Enemy1 through the builder, in place
        // of the team field used in the previous case.
        GetPiece(TestTag.Tag.Enemy1)
            .Init().SetStatusEffect(EffectStateType.Confused, -1);

        EndTurnsUntil(TestTag.Tag.Enemy1);

        CurrentPiece().Action1().UseAbility(AbilityKey.EnemyMelee, E, Dice.Outcome.Hit);
        CurrentPiece().Action2().UseAbility(AbilityKey.EnemyMelee, E, Dice.Outcome.Hit);

        GetPiece(TestTag.Tag.Player1).AssertHasEffectState(EffectStateType.Key, -1);


        NewTestCase("HoundShouldNotGetKey").DisableEnemyAI()
            .SetCharacterClass(CharacterClass.Hunter)
            .CreatePiece(BoardPieceId.Rat, TestTag.Tag.Enemy2)
            .CreatePiece(BoardPieceId.ElvenHound, TestTag.Tag.Enemy5);
        GetPiece(TestTag.Tag.Enemy2)
            .Init().SetStatusEffect(EffectStateType.Key, -1);

        // This ability call passes no dice outcome, unlike the other ability calls in this method.
        CurrentPiece().Action1().UseAbility(AbilityKey.Bone, N*4);

        EndTurnsUntil(TestTag.Tag.Enemy5);

        // The hound hits south with a forced Hit, and Player1 is then checked for the Key.
        CurrentPiece().Action1().UseAbility(AbilityKey.EnemyMelee, S, Dice.Outcome.Hit);

        GetPiece(TestTag.Tag.Player1).AssertHasEffectState(EffectStateType.Key, -1);

        NewTestCase("DownedByOilLamp").DisableEnemyAI()
            .SetCharacterClass(CharacterClass.Hunter)
            .CreatePiece(BoardPieceId.HeroHunter, TestTag.Tag.Player2)
            .CreatePiece(BoardPieceId.OilLamp, TestTag.Tag.Enemy4);

        // Player1 starts holding the Key at 1 health, and the Key is then expected on Player2.
        GetPiece(TestTag.Tag.Player1).Init()
            .SetStatusEffect(EffectStateType.Key, -1)
            .SetHealth(1);

        // The arrow is shot one tile west with a forced Hit.
        CurrentPiece().Action1().UseAbility(AbilityKey.Arrow, W, Dice.Outcome.Hit);

        GetPiece(TestTag.Tag.Player2).AssertHasEffectState(EffectStateType.Key, -1);

        NewTestCase("DownedByOneSelf").DisableEnemyAI()
            .SetCharacterClass(CharacterClass.Hunter)
            .CreatePiece(BoardPieceId.HeroHunter, TestTag.Tag.Player2);

        GetPiece(TestTag.Tag.Player1).Init()
            .SetStatusEffect(EffectStateType.Key, -1)
            .SetHealth(1);

        // W*0 is a zero offset, so the arrow targets Player1's own tile.
        CurrentPiece().Action1().UseAbility(AbilityKey.Arrow, W*0, Dice.Outcome.Hit);

        GetPiece(TestTag.Tag.Player2).AssertHasEffectState(EffectStateType.Key, -1);

        NewTestCase("IGetKeyWhenKillingKeyholder").DisableEnemyAI()
            .SetCharacterClass(CharacterClass.Hunter)
            .CreatePiece(BoardPieceId.Rat, TestTag.Tag.Enemy2);

        GetPiece(TestTag.Tag.Enemy2).Init()
            .SetStatusEffect(EffectStateType.Key, -1)
            .SetHealth(1);

        // The keyholder is at 1 health, so a forced-Hit arrow three tiles north reaches it before
        // Player1 is checked for the Key.
        CurrentPiece().Action1().UseAbility(AbilityKey.Arrow, N*3, Dice.Outcome.Hit);

        GetPiece(TestTag.Tag.Player1).AssertHasEffectState(EffectStateType.Key, -1);


        NewTestCase("IGetKeyWhenKeyholder0hp").DisableEnemyAI()
            .SetCharacterClass(CharacterClass.Hunter)
            .CreatePiece(BoardPieceId.Rat, TestTag.Tag.Enemy2);

        GetPiece(TestTag.Tag.Enemy2).Init()
            .SetStatusEffect(EffectStateType.Key, -1)
            .SetHealth(1);
        // Health is set straight to 0 through Init, with no attack involved.
        GetPiece(TestTag.Tag.Enemy2).Init()
            .SetHealth(0);

        GetPiece(TestTag.Tag.Player1).AssertHasEffectState(EffectStateType.Key, -1);


        NewTestCase("KeyholderDiesNotPlayersTurn").DisableEnemyAI()
            .SetCharacterClass(CharacterClass.Hunter)
            .CreatePiece(BoardPieceId.Rat, TestTag.Tag.Enemy2);

        GetPiece(TestTag.Tag.Enemy2).Init()
            .SetStatusEffect(EffectStateType.Key, -1)
            .SetHealth(1);

        // The turn is ended before the keyholder's health drops to 0.
        CurrentPiece().EndTurn();
        GetPiece(TestTag.Tag.Enemy2).Init()
            .SetHealth(0);

        GetPiece(TestTag.Tag.Player1).AssertHasEffectState(EffectStateType.Key, -1);

        NewTestCase("BotsDontRecieveKey").DisableEnemyAI()
            .CreatePiece(BoardPieceId.Rat, TestTag.Tag.Enemy3)
            .CreatePiece(BoardPieceId.HeroBot, TestTag.Tag.Player2);

        GetPiece(TestTag.Tag.Enemy3).Init()
            .SetStatusEffect(EffectStateType.Key, -1);

        // CurrentPiece is read again after EndTurn, so the arrow is used by whichever piece holds
        // the turn at that point.
        CurrentPiece().EndTurn();
        CurrentPiece().Action1().UseAbility(AbilityKey.Arrow, N*3, Dice.Outcome.Hit);

        GetPiece(TestTag.Tag.Player1).AssertHasEffectState(EffectStateType.Key, -1);
    }
}
