using System;
using UnityEngine;
using Boardgame;
using Boardgame.Data;
using Boardgame.Testing;
using Boardgame.Testing.Impl;
using Boardgame.SerializableEvents;
using System.Linq;
using static TestAI;
using Boardgame.BoardEntities.AI;

/// <summary>
/// Unity calls Awake on this component once, so every case is queued here, in order, before any of
/// them runs. The shared board state carries from one step to the next, so the order of the calls
/// is the order of play.
/// </summary>
public class TestMadElvenKing : MonoBehaviour
{
	void Awake()
	{
        // Enemy5 is named twice here; the second setup replaces the first (one setup per tag), so
        // a single BossTown piece is created.
        BrainTest.NewTestCase("MadElvenKingBehaviour_KingIsChargingAndAboutToCastShockwaveWithEnoughDamageToTriggerNextShockwaveBuildupThenSuffersDamageFromExplodingElementalAfterShockwaveIsCastPuttingHimInReturnToThroneRange_KingWillSkipChargingAnotherWaveAndReturnToThroneGracefully", 1)
            .CreatePiece(DataKeys.BoardPieceId.BossTown, TestTag.Tag.Enemy5)
            .CreatePiece(DataKeys.BoardPieceId.BossTown, TestTag.Tag.Enemy5)
            .SetRndAlwaysReturnValue(0.0f)
            .SetCharacterClass(DataKeys.CharacterClass.Hunter)
        ;
        //For some reason initialization hand still doesn't have all neceserry events(makes test fail)
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetStat(Boardgame.BoardEntities.Stats.Type.AttackDamage, 23);
        // Every case that calls this helper depends on it ending with the Hunter or Assassin to
        // act on turn 13. The turn numbers in the ability comments below count on from there.
        SkipToKingOnTheFieldFirstTimePhase();

        // All four abilities are queued on Action1. The second Fireball at the same tile is what
        // finishes HS1, so the two Crit rolls must both land for the later phase to start.
        BrainTest.CurrentPiece().Action1()
            .UseAbility(DataKeys.AbilityKey.OneMoreThing, BrainTest.SELF, Dice.Outcome.None)    //Turn 11-Increases Hunters Damage by 4.
            .UseAbility(DataKeys.AbilityKey.OneMoreThing, BrainTest.SELF, Dice.Outcome.None)    //Turn 12-Increases Hunters Damage by 4.
            .UseAbility(DataKeys.AbilityKey.Fireball, BrainTest.E * 12, Dice.Outcome.Crit)      //6 damage to HS1
            .UseAbility(DataKeys.AbilityKey.Fireball, BrainTest.E * 12, Dice.Outcome.Crit)      //6 damage to HS1, HS1 dies
        ;
        BrainTest.CurrentPiece().Action1()
            .UseAbility(DataKeys.AbilityKey.OneMoreThing, BrainTest.SELF, Dice.Outcome.None)    //Turn 11-Increases Hunters Damage by 4.
            .UseAbility(DataKeys.AbilityKey.OneMoreThing, BrainTest.SELF, Dice.Outcome.None)    //Turn 12-Increases Hunters Damage by 4.
        ;
        // The target W*4+N*2 hits both the king and HS2. The first Crit ends the king's first
        // health phase, and the second starts phase two while killing HS2.
        BrainTest.CurrentPiece().Action2()
            .UseAbility(DataKeys.AbilityKey.Fireball, BrainTest.W * 4 + BrainTest.N * 2, Dice.Outcome.Crit)      //King hp boss phase 1 ends, 6 damage to HS2
            .UseAbility(DataKeys.AbilityKey.Fireball, BrainTest.W * 4 + BrainTest.N * 2, Dice.Outcome.Crit)      //King revived and hp phase 2 started, 6 damage to HS2, HS2 dies
        ;
        BrainTest.CurrentPiece().Action1()
            .UseAbility(DataKeys.AbilityKey.OneMoreThing, BrainTest.SELF, Dice.Outcome.None)    //Turn 15-Increases Hunters Damage by 4.
        ;
        // The melee has to hit the king at E*7+N*6 for the shockwave charge to begin. The
        // assertions after EndTurn expect that charge to still be there.
        BrainTest.CurrentPiece().Action2()
            .UseAbility(DataKeys.AbilityKey.PlayerMelee, BrainTest.E * 7 + BrainTest.N * 6, Dice.Outcome.Hit) //5 damage to king, shockwave charge starts
        ;
        BrainTest.CurrentPiece().EndTurn();

        // A duration argument of -1 is passed for both effect checks. The same value is used
        // wherever a state is checked together with its duration.
        BrainTest.GetPiece(TestTag.Tag.Enemy5).AssertHasEffectState(DataKeys.EffectStateType.KingShockwaveCharge, -1);
        BrainTest.GetPiece(TestTag.Tag.Enemy5).AssertHasEffectState(DataKeys.EffectStateType.TownBossHP20, -1);
        BrainTest.CurrentPiece().Action1()
            .UseAbility(DataKeys.AbilityKey.OneMoreThing, BrainTest.SELF, Dice.Outcome.None)    //Turn 16-Increases Hunters Damage by 4.
            .UseAbility(DataKeys.AbilityKey.OneMoreThing, BrainTest.SELF, Dice.Outcome.None)    //Turn 17-Increases Hunters Damage by 4.
            .UseAbility(DataKeys.AbilityKey.OneMoreThing, BrainTest.SELF, Dice.Outcome.None)    //Turn 18-Increases Hunters Damage by 4.
        ;
        // One hit here sets off several steps: the king respawns, the shockwave goes off, the
        // explosion damages him, and he raises his hands again. After that he heads for the
        // throne.
        BrainTest.CurrentPiece().Action2()
            .UseAbility(DataKeys.AbilityKey.PlayerMelee, BrainTest.E * 7 + BrainTest.N * 6, Dice.Outcome.Hit) // 5 damage to king, king respawned and shockwave explodes, damage exploded king, king reraise hands and starts going to return to throne.
        ;
        // All three abilities land on E*6+N*6, next to the hands, so the area explosions catch the
        // elemental and both lye bottles. The first bottle's 6 damage is what puts the king in
        // return-to-throne range.
        BrainTest.CurrentPiece().Action2()
            .UseAbility(DataKeys.AbilityKey.SummonElemental, BrainTest.E * 6 + BrainTest.N * 6, Dice.Outcome.Hit) //Areas around hands exploded, destroying elemental and HS personal lye.
            .UseAbility(DataKeys.AbilityKey.BottleOfLye, BrainTest.E * 6 + BrainTest.N * 6, Dice.Outcome.Hit)    //BottleOfLye exploded as well and deals 6 damgage to king, king who is going to return to thrones is in return to thrones range and properly return to thrones.
            .UseAbility(DataKeys.AbilityKey.BottleOfLye, BrainTest.E * 6 + BrainTest.N * 6, Dice.Outcome.Hit)    //BottleOfLye exploded as well which has no additional effect, because BrainTest don't have DataKeys for bomb.
        ;
        BrainTest.CurrentPiece().EndTurn();

        // At this point the charge must be gone and the throne state present. That shows the king
        // skipped a second buildup and went back to his throne.
        BrainTest.GetPiece(TestTag.Tag.Enemy5).AssertDontHaveEffectState(DataKeys.EffectStateType.KingShockwaveCharge);
        BrainTest.GetPiece(TestTag.Tag.Enemy5).AssertHasEffectState(DataKeys.EffectStateType.TownBossThrone, -1);

        // The pause lets the scene settle before the next case rebuilds the board.
        BrainTest.AddPause(5.0f);

        // This case has the same opening as the one above. Without the elemental and lye, the
        // shockwave hit leaves the king charging again rather than going back to the throne.
        BrainTest.NewTestCase("MadElvenKingBehaviour_KingIsChargingAndAboutToCastShockwaveWithEnoughDamageToTriggerNextShockwaveBuildup_KingWillStartShockwaveBuildupDirectlyAfterTheFirstShockwaveAndEndTurn", 1)
            .CreatePiece(DataKeys.BoardPieceId.BossTown, TestTag.Tag.Enemy5)
            .SetRndAlwaysReturnValue(0.0f)
            .SetCharacterClass(DataKeys.CharacterClass.Hunter)
            ;
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetStat(Boardgame.BoardEntities.Stats.Type.AttackDamage, 23);
        SkipToKingOnTheFieldFirstTimePhase();

        BrainTest.CurrentPiece().Action1()
            .UseAbility(DataKeys.AbilityKey.OneMoreThing, BrainTest.SELF, Dice.Outcome.None)    //Turn 11-Increases Hunters Damage by 4.
            .UseAbility(DataKeys.AbilityKey.OneMoreThing, BrainTest.SELF, Dice.Outcome.None)    //Turn 12-Increases Hunters Damage by 4.
            .UseAbility(DataKeys.AbilityKey.Fireball, BrainTest.E * 12, Dice.Outcome.Crit)      //6 damage to HS1
            .UseAbility(DataKeys.AbilityKey.Fireball, BrainTest.E * 12, Dice.Outcome.Crit)      //6 damage to HS1, HS1 dies
        ;
        BrainTest.CurrentPiece().Action1()
            .UseAbility(DataKeys.AbilityKey.OneMoreThing, BrainTest.SELF, Dice.Outcome.None)    //Turn 11-Increases Hunters Damage by 4.
            .UseAbility(DataKeys.AbilityKey.OneMoreThing, BrainTest.SELF, Dice.Outcome.None)    //Turn 12-Increases Hunters Damage by 4.
        ;
        BrainTest.CurrentPiece().Action2()
            .UseAbility(DataKeys.AbilityKey.Fireball, BrainTest.W * 4 + BrainTest.N * 2, Dice.Outcome.Crit)      //King hp boss phase 1 ends, 6 damage to HS2
            .UseAbility(DataKeys.AbilityKey.Fireball, BrainTest.W * 4 + BrainTest.N * 2, Dice.Outcome.Crit)      //King revived and hp phase 2 started, 6 damage to HS2, HS2 dies
        ;
        BrainTest.CurrentPiece().Action1()
            .UseAbility(DataKeys.AbilityKey.OneMoreThing, BrainTest.SELF, Dice.Outcome.None)    //Turn 15-Increases Hunters Damage by 4.
        ;
        BrainTest.CurrentPiece().Action2()
            .UseAbility(DataKeys.AbilityKey.PlayerMelee, BrainTest.E * 7 + BrainTest.N * 6, Dice.Outcome.Hit) //5 damage to king, shockwave charge starts
        ;
        BrainTest.CurrentPiece().EndTurn();

        BrainTest.GetPiece(TestTag.Tag.Enemy5).AssertHasEffectState(DataKeys.EffectStateType.KingShockwaveCharge, -1);
        BrainTest.GetPiece(TestTag.Tag.Enemy5).AssertHasEffectState(DataKeys.EffectStateType.TownBossHP20, -1);
        // This is the same melee as the first case. With nothing else on the tile, the king starts
        // charging a new shockwave straight after the first one.
        BrainTest.CurrentPiece().Action2()
            .UseAbility(DataKeys.AbilityKey.PlayerMelee, BrainTest.E * 7 + BrainTest.N * 6, Dice.Outcome.Hit) // 5 damage to king, king respawned and shockwave explodes, damage exploded king, king reraise hands and starts going to return to throne.
        ;
        BrainTest.CurrentPiece().EndTurn();

        // The charge is present again, and the health state has moved from TownBossHP20 to
        // TownBossHP40. That proves a second buildup began right after the first shockwave.
        BrainTest.GetPiece(TestTag.Tag.Enemy5).AssertHasEffectState(DataKeys.EffectStateType.KingShockwaveCharge, -1);
        BrainTest.GetPiece(TestTag.Tag.Enemy5).AssertHasEffectState(DataKeys.EffectStateType.TownBossHP40, -1);

        BrainTest.AddPause(5.0f);

        BrainTest.NewTestCase("MadElvenKingBehaviour_HandsAreDownedAndKingReadyToGoToThrone_KingWillTeleportToThrone,ThenStayOnThroneWhileReraisingHands", 1)
            .CreatePiece(DataKeys.BoardPieceId.BossTown, TestTag.Tag.Enemy5)
            .SetRndAlwaysReturnValue(0.0f)
            .SetCharacterClass(DataKeys.CharacterClass.Assassin)
            ;

        // The Assassin is chosen here rather than the Hunter, so the OneMoreThing damage increases
        // apply to that class.
        SkipToKingOnTheFieldFirstTimePhase();

        // The trailing numbers record the planner counters expected after each action:
        // actionsPassed, movesPassed and reaction initiative.
        BrainTest.CurrentPiece().Action1()          //actionsPassed= 0 , movesPassed=12, Reaction initiative#21
            .UseAbility(DataKeys.AbilityKey.OneMoreThing, BrainTest.SELF, Dice.Outcome.None)    //Turn 11-Increases Assassins Damage by 4.
            .UseAbility(DataKeys.AbilityKey.Fireball, BrainTest.E*12, Dice.Outcome.Crit)      //6dmg-> actionsPassed= 0 , movesPassed=13, Reaction initiative#21
            .UseAbility(DataKeys.AbilityKey.OneMoreThing, BrainTest.SELF, Dice.Outcome.None)    //Turn 12-Increases Assassins Damage by 4.
        ;
        BrainTest.CurrentPiece().Action2()
            .UseAbility(DataKeys.AbilityKey.Fireball, BrainTest.W * 4 + BrainTest.N * 2, Dice.Outcome.Crit)      //(Boss barrier up)-> actionsPassed= 0 , movesPassed=16, Reaction initiative#22
        ;
        BrainTest.CurrentPiece().Action1()
            .UseAbility(DataKeys.AbilityKey.OneMoreThing, BrainTest.SELF, Dice.Outcome.None)    //18-Increases Assassins Damage by 4.
            .UseAbility(DataKeys.AbilityKey.OneMoreThing, BrainTest.SELF, Dice.Outcome.None)    //19-Increases Assassins Damage by 4.
            .UseAbility(DataKeys.AbilityKey.OneMoreThing, BrainTest.SELF, Dice.Outcome.None)    //20-Increases Assassins Damage by 4.
            .UseAbility(DataKeys.AbilityKey.Fireball, BrainTest.E * 7 + BrainTest.N * 6, Dice.Outcome.Crit)     //HS2 dies-> actionsPassed= 0 , movesPassed=23, Reaction initiative#23
            .UseAbility(DataKeys.AbilityKey.Fireball, BrainTest.E * 7 + BrainTest.N * 6, Dice.Outcome.Crit)     //HS1 dies-> actionsPassed= 0 , movesPassed=24-, Reaction initiative#23
            .UseAbility(DataKeys.AbilityKey.Fireball, BrainTest.E * 7 + BrainTest.N * 6, Dice.Outcome.Crit)     //Boss barrier down, King suffer damage and start going to thrones-> actionsPassed= 0 , movesPassed=25, Reaction initiative#25
            ;
        BrainTest.CurrentPiece().Action2()
            .UseAbility(DataKeys.AbilityKey.Fireball, BrainTest.E * 7 + BrainTest.N * 6, Dice.Outcome.Crit)     //Boss is going to the thrones after receiving damage-> actionsPassed=0 , movesPassed=26, Reaction initiative#27
            ;


        //King should recognize boss going to thrones and yet hs are down and should start to summon them.
        BrainTest.CustomFunc(new PieceTestCommand((context) => {

            // A fresh TownBossBehaviour is attached to Enemy5. Planning runs on this fixture, and
            // the checks read the events it produces, not the live turn.
            var bossAIFixture = SetupTestFixture(TestTag.Tag.Enemy5, new TownBossBehaviour());

            // The order is wake, then plan the next action, then create the plan. The events array
            // is read only after CreatePlan has run.
            bossAIFixture.WakeUpPiece();
            bossAIFixture.PlanNextAction();
            bossAIFixture.CreatePlan();

            // There must be exactly 13 events: three status changes, the teleport, the sit
            // statuses, two raises, two spawns, berserk, walls, EndAction and EndTurn. Adding or
            // removing any step in the behaviour changes this count.
            context.AssertEQ(bossAIFixture.events.Length, 13);
            //Turn 21: Wake up GOING TO START, King removes any UnitSpawnCounter just in case... nothing left
            context.AssertEQ(bossAIFixture.events[0].type, SerializableEvent.Type.SetStatusEffects);
            context.AssertEQ(((SerializeableEventSetStatusEffects)bossAIFixture.events[0]).remove.Length, 1);
            context.AssertEQ(((SerializeableEventSetStatusEffects)bossAIFixture.events[0]).add.Length, 0);
            context.AssertEQ(((SerializeableEventSetStatusEffects)bossAIFixture.events[0]).remove[0], DataKeys.EffectStateType.UnitSpawnCounter);

            //Turn 21: Wake up GOING TO START, The King removes his Shockwave buildup
            context.AssertEQ(bossAIFixture.events[1].type, SerializableEvent.Type.SetStatusEffects);
            context.AssertEQ(((SerializeableEventSetStatusEffects)bossAIFixture.events[1]).remove.Length, 1);
            context.AssertEQ(((SerializeableEventSetStatusEffects)bossAIFixture.events[1]).add.Length, 0);
            context.AssertEQ(((SerializeableEventSetStatusEffects)bossAIFixture.events[1]).remove[0], DataKeys.EffectStateType.KingShockwaveCharge);

            //Turn 21: Wake up GOING TO START, The King adds a Shockwave damage threshhold
            context.AssertEQ(bossAIFixture.events[2].type, SerializableEvent.Type.SetStatusEffects);
            context.AssertEQ(((SerializeableEventSetStatusEffects)bossAIFixture.events[2]).add.Length, 1);
            context.AssertEQ(((SerializeableEventSetStatusEffects)bossAIFixture.events[2]).remove.Length, 0);
            context.AssertEQ(((SerializeableEventSetStatusEffects)bossAIFixture.events[2]).add[0], DataKeys.EffectStateType.TownBossHP50);

            //Turn 21: Wake up GOING TO START, The King Teleports to the throne, its entrance interaction will automatically sit on the throne
            context.AssertEQ(bossAIFixture.events[3].type, SerializableEvent.Type.Ability);
            context.AssertEQ(((SerializableEventUseAbility)bossAIFixture.events[3]).abilityKey, DataKeys.AbilityKey.TeleportRotateSit);
            // The teleport takes place from a coord near the throne, not on it. The later
            // abilities must use throneCoord itself.
            IntPoint2D teleportCoord = ((SerializableEventUseAbility)bossAIFixture.events[3]).coordToInteractFrom;
            // The throne tile is (11, 13) on this board. Every throne-side ability below is
            // checked against this coord.
            var throneCoord = new IntPoint2D(11, 13);
            context.AssertNE(teleportCoord, throneCoord);

            //Turn 22: Wake up GOING TO SIT, changes statuses
            context.AssertEQ(bossAIFixture.events[4].type, SerializableEvent.Type.SetStatusEffects);
            context.AssertEQ(((SerializeableEventSetStatusEffects)bossAIFixture.events[4]).remove.Length, 1);
            context.AssertEQ(((SerializeableEventSetStatusEffects)bossAIFixture.events[4]).add.Length, 2);
            // Leaving the engaging state and adding the throne state and Untargetable happen in a
            // single event, with the throne state first.
            context.AssertEQ(((SerializeableEventSetStatusEffects)bossAIFixture.events[4]).remove[0], DataKeys.EffectStateType.TownBossEngaging);
            context.AssertEQ(((SerializeableEventSetStatusEffects)bossAIFixture.events[4]).add[0], DataKeys.EffectStateType.TownBossThrone);
            context.AssertEQ(((SerializeableEventSetStatusEffects)bossAIFixture.events[4]).add[1], DataKeys.EffectStateType.Untargetable);
            //Turn 22: Wake up GOING TO SIT, The King sits and raises his hands 
            context.AssertEQ(bossAIFixture.events[5].type, SerializableEvent.Type.Ability);
            // There are two raise events in a row, one for each downed hand. They come before the
            // spawn abilities.
            context.AssertEQ(((SerializableEventUseAbility)bossAIFixture.events[5]).abilityKey, DataKeys.AbilityKey.EnemyRaiseBossHands);
            context.AssertEQ(((SerializableEventUseAbility)bossAIFixture.events[5]).coordToInteractFrom, throneCoord);
            context.AssertEQ(bossAIFixture.events[6].type, SerializableEvent.Type.Ability);
            context.AssertEQ(((SerializableEventUseAbility)bossAIFixture.events[6]).abilityKey, DataKeys.AbilityKey.EnemyRaiseBossHands);
            context.AssertEQ(((SerializableEventUseAbility)bossAIFixture.events[6]).coordToInteractFrom, throneCoord);

            //Turn 22: Wake up GOING TO SIT, The King sees that both hands respawned and summons them
            context.AssertEQ(bossAIFixture.events[7].type, SerializableEvent.Type.Ability);
            context.AssertEQ(((SerializableEventUseAbility)bossAIFixture.events[7]).abilityKey, DataKeys.AbilityKey.EnemySpawnRightBossHand);
            context.AssertEQ(((SerializableEventUseAbility)bossAIFixture.events[7]).coordToInteractFrom, throneCoord);
            context.AssertEQ(bossAIFixture.events[8].type, SerializableEvent.Type.Ability);
            context.AssertEQ(((SerializableEventUseAbility)bossAIFixture.events[8]).abilityKey, DataKeys.AbilityKey.EnemySpawnLeftBossHand);
            context.AssertEQ(((SerializableEventUseAbility)bossAIFixture.events[8]).coordToInteractFrom, throneCoord);

            //Turn 22: Wake up GOING TO SIT, The King start berserking
            context.AssertEQ(bossAIFixture.events[9].type, SerializableEvent.Type.SetStatusEffects);
            context.AssertEQ(((SerializeableEventSetStatusEffects)bossAIFixture.events[9]).remove.Length, 0);
            context.AssertEQ(((SerializeableEventSetStatusEffects)bossAIFixture.events[9]).add.Length, 1);
            context.AssertEQ(((SerializeableEventSetStatusEffects)bossAIFixture.events[9]).add[0], DataKeys.EffectStateType.BerserkHandsActivated);
            context.AssertEQ(bossAIFixture.events[10].type, SerializableEvent.Type.Ability);
            context.AssertEQ(((SerializableEventUseAbility)bossAIFixture.events[10]).abilityKey, DataKeys.AbilityKey.TownBossAddXWalls);
            context.AssertEQ(((SerializableEventUseAbility)bossAIFixture.events[10]).coordToInteractFrom, throneCoord);
            context.AssertEQ(bossAIFixture.events[11].type, SerializableEvent.Type.EndAction);
            context.AssertEQ(bossAIFixture.events[12].type, SerializableEvent.Type.EndTurn);
        }));
        BrainTest.CurrentPiece()
            .EndTurn()
            ;
        BrainTest.AddPause(5.0f);


        BrainTest.NewTestCase("MadElvenKingBehaviour_HandsAreKilledAndKingReadyToGoToThrone_KingWillTeleportToThrone,ThenStayOnThroneWhileRevivingHands", 1)
            .CreatePiece(DataKeys.BoardPieceId.BossTown, TestTag.Tag.Enemy5)
            .SetRndAlwaysReturnValue(0.0f)
            .SetCharacterClass(DataKeys.CharacterClass.Assassin)
            ;

        SkipToKingOnTheFieldFirstTimePhase();

        BrainTest.CurrentPiece().Action1()          //actionsPassed= 0 , movesPassed=12, Reaction initiative#21
            .UseAbility(DataKeys.AbilityKey.OneMoreThing, BrainTest.SELF, Dice.Outcome.None)    //Turn 11-Increases Assassins Damage by 4.
            .UseAbility(DataKeys.AbilityKey.OneMoreThing, BrainTest.SELF, Dice.Outcome.None)    //Turn 12-Increases Assassins Damage by 4.
            .UseAbility(DataKeys.AbilityKey.Fireball, BrainTest.E*12, Dice.Outcome.Crit)        //6dmg-> actionsPassed= 0 , movesPassed=13, Reaction initiative#21
            .UseAbility(DataKeys.AbilityKey.Fireball, BrainTest.E*12, Dice.Outcome.Crit)        //6dmg-> actionsPassed= 0 , movesPassed=14, Reaction initiative#21
            .UseAbility(DataKeys.AbilityKey.Fireball, BrainTest.W * 4 + BrainTest.N * 2, Dice.Outcome.Crit)      //(Boss barrier up)-> actionsPassed= 0 , movesPassed=15, Reaction initiative#21
            ;
        BrainTest.CurrentPiece().Action2()
            .UseAbility(DataKeys.AbilityKey.Fireball, BrainTest.W * 4 + BrainTest.N * 2, Dice.Outcome.Crit)      //(Boss barrier up)-> actionsPassed= 0 , movesPassed=16, Reaction initiative#22
        ;
        BrainTest.CurrentPiece().EndTurn();

        BrainTest.CurrentPiece().Action1()
            .UseAbility(DataKeys.AbilityKey.OneMoreThing, BrainTest.SELF, Dice.Outcome.None)    //Turn 18-Increases Assassins Damage by 4.
            .UseAbility(DataKeys.AbilityKey.OneMoreThing, BrainTest.SELF, Dice.Outcome.None)    //Turn 19-Increases Assassins Damage by 4.
            .UseAbility(DataKeys.AbilityKey.OneMoreThing, BrainTest.SELF, Dice.Outcome.None)    //Turn 20-Increases Assassins Damage by 4.
            .UseAbility(DataKeys.AbilityKey.Fireball, BrainTest.W * 3 + BrainTest.S * 1, Dice.Outcome.Crit)     //HS2 dies-> actionsPassed= 0 , movesPassed=23, Reaction initiative#23
            .UseAbility(DataKeys.AbilityKey.Fireball, BrainTest.W * 3 + BrainTest.S * 1, Dice.Outcome.Crit)     //HS1 dies-> actionsPassed= 0 , movesPassed=24-, Reaction initiative#23
            .UseAbility(DataKeys.AbilityKey.Fireball, BrainTest.W * 3 + BrainTest.S * 1, Dice.Outcome.Crit)     //Boss barrier down, King suffer damage and start going to thrones-> actionsPassed= 0 , movesPassed=25, Reaction initiative#25
        ;
        BrainTest.CurrentPiece().Action2()
            .UseAbility(DataKeys.AbilityKey.Fireball, BrainTest.W * 3 + BrainTest.S * 1, Dice.Outcome.Crit)     //Boss is going to the thrones after receiving damage-> actionsPassed=0 , movesPassed=26, Reaction initiative#27
            ;

        //King should recognize boss going to thrones and yet hs are down and should start to summon them.
        BrainTest.CustomFunc(new PieceTestCommand((context) =>
        {
            var bossAIFixture = SetupTestFixture(TestTag.Tag.Enemy5, new TownBossBehaviour());

            bossAIFixture.WakeUpPiece();

            //Fake the hand to respawn and king to conclude this
            bossAIFixture.piece.effectSink.SetStatusEffectDuration(DataKeys.EffectStateType.ElvenHand1RespawnCooldown, 1);
            bossAIFixture.piece.effectSink.SetStatusEffectDuration(DataKeys.EffectStateType.ElvenHand2RespawnCooldown, 1);

            bossAIFixture.PlanNextAction();
            bossAIFixture.CreatePlan();

            // The count is 15 here, not 13. Each spawn is followed by an event removing that
            // hand's cooldown, and then both hands are spawned again.
            context.AssertEQ(bossAIFixture.events.Length, 15);
            //Turn 21: Wake up GOING TO START, King removes any UnitSpawnCounter just in case... nothing left
            context.AssertEQ(bossAIFixture.events[0].type, SerializableEvent.Type.SetStatusEffects);
            context.AssertEQ(((SerializeableEventSetStatusEffects)bossAIFixture.events[0]).remove.Length, 1);
            context.AssertEQ(((SerializeableEventSetStatusEffects)bossAIFixture.events[0]).add.Length, 0);
            context.AssertEQ(((SerializeableEventSetStatusEffects)bossAIFixture.events[0]).remove[0], DataKeys.EffectStateType.UnitSpawnCounter);

            //Turn 21: Wake up GOING TO START, The King removes his Shockwave buildup
            context.AssertEQ(bossAIFixture.events[1].type, SerializableEvent.Type.SetStatusEffects);
            context.AssertEQ(((SerializeableEventSetStatusEffects)bossAIFixture.events[1]).remove.Length, 1);
            context.AssertEQ(((SerializeableEventSetStatusEffects)bossAIFixture.events[1]).add.Length, 0);
            context.AssertEQ(((SerializeableEventSetStatusEffects)bossAIFixture.events[1]).remove[0], DataKeys.EffectStateType.KingShockwaveCharge);

            //Turn 21: Wake up GOING TO START, The King adds a Shockwave damage threshhold
            context.AssertEQ(bossAIFixture.events[2].type, SerializableEvent.Type.SetStatusEffects);
            context.AssertEQ(((SerializeableEventSetStatusEffects)bossAIFixture.events[2]).add.Length, 1);
            context.AssertEQ(((SerializeableEventSetStatusEffects)bossAIFixture.events[2]).remove.Length, 0);
            context.AssertEQ(((SerializeableEventSetStatusEffects)bossAIFixture.events[2]).add[0], DataKeys.EffectStateType.TownBossHP50);

            //Turn 21: Wake up GOING TO START, The King Teleports to the throne, its entrance interaction will automatically sit on the throne
            context.AssertEQ(bossAIFixture.events[3].type, SerializableEvent.Type.Ability);
            context.AssertEQ(((SerializableEventUseAbility)bossAIFixture.events[3]).abilityKey, DataKeys.AbilityKey.TeleportRotateSit);
            IntPoint2D teleportCoord = ((SerializableEventUseAbility)bossAIFixture.events[3]).coordToInteractFrom;
            var throneCoord = new IntPoint2D(11, 13);

            context.AssertNE(teleportCoord, throneCoord);

            //Turn 22: Wake up GOING TO SIT, changes statuses
            context.AssertEQ(bossAIFixture.events[4].type, SerializableEvent.Type.SetStatusEffects);
            context.AssertEQ(((SerializeableEventSetStatusEffects)bossAIFixture.events[4]).remove.Length, 1);
            context.AssertEQ(((SerializeableEventSetStatusEffects)bossAIFixture.events[4]).add.Length, 2);
            context.AssertEQ(((SerializeableEventSetStatusEffects)bossAIFixture.events[4]).remove[0], DataKeys.EffectStateType.TownBossEngaging);
            context.AssertEQ(((SerializeableEventSetStatusEffects)bossAIFixture.events[4]).add[0], DataKeys.EffectStateType.TownBossThrone);
            context.AssertEQ(((SerializeableEventSetStatusEffects)bossAIFixture.events[4]).add[1], DataKeys.EffectStateType.Untargetable);    //respawn down so king will respawn hands
                                                                                                                                               //Turn 22: Wake up GOING TO SIT, The King sees that both hands respawned and summons them
            context.AssertEQ(bossAIFixture.events[5].type, SerializableEvent.Type.Ability);
            context.AssertEQ(((SerializableEventUseAbility)bossAIFixture.events[5]).abilityKey, DataKeys.AbilityKey.EnemySpawnRightBossHand);
            context.AssertEQ(((SerializableEventUseAbility)bossAIFixture.events[5]).coordToInteractFrom, throneCoord);
            // Each spawn is followed straight away by the removal of its own cooldown, right first
            // and then left.
            context.AssertEQ(bossAIFixture.events[6].type, SerializableEvent.Type.SetStatusEffects);
            context.AssertEQ(((SerializeableEventSetStatusEffects)bossAIFixture.events[6]).remove.Length, 1);  //HandCooldown removed
            context.AssertEQ(((SerializeableEventSetStatusEffects)bossAIFixture.events[6]).add.Length, 0);
            context.AssertEQ(((SerializeableEventSetStatusEffects)bossAIFixture.events[6]).remove[0], DataKeys.EffectStateType.ElvenHand1RespawnCooldown);
            context.AssertEQ(bossAIFixture.events[7].type, SerializableEvent.Type.Ability);
            context.AssertEQ(((SerializableEventUseAbility)bossAIFixture.events[7]).abilityKey, DataKeys.AbilityKey.EnemySpawnLeftBossHand);
            context.AssertEQ(((SerializableEventUseAbility)bossAIFixture.events[7]).coordToInteractFrom, throneCoord);
            context.AssertEQ(bossAIFixture.events[8].type, SerializableEvent.Type.SetStatusEffects);
            context.AssertEQ(((SerializeableEventSetStatusEffects)bossAIFixture.events[8]).remove.Length, 1);  //HandCooldown removed
            context.AssertEQ(((SerializeableEventSetStatusEffects)bossAIFixture.events[8]).add.Length, 0);
            context.AssertEQ(((SerializeableEventSetStatusEffects)bossAIFixture.events[8]).remove[0], DataKeys.EffectStateType.ElvenHand2RespawnCooldown);

            //Turn 22: Wake up GOING TO SIT, The King revived hands again
            context.AssertEQ(bossAIFixture.events[9].type, SerializableEvent.Type.Ability);
            context.AssertEQ(((SerializableEventUseAbility)bossAIFixture.events[9]).abilityKey, DataKeys.AbilityKey.EnemySpawnRightBossHand);
            context.AssertEQ(((SerializableEventUseAbility)bossAIFixture.events[9]).coordToInteractFrom, throneCoord);
            context.AssertEQ(bossAIFixture.events[10].type, SerializableEvent.Type.Ability);
            context.AssertEQ(((SerializableEventUseAbility)bossAIFixture.events[10]).abilityKey, DataKeys.AbilityKey.EnemySpawnLeftBossHand);
            context.AssertEQ(((SerializableEventUseAbility)bossAIFixture.events[10]).coordToInteractFrom, throneCoord);

            //Turn 22: Wake up GOING TO SIT, The King start berserking
            context.AssertEQ(bossAIFixture.events[11].type, SerializableEvent.Type.SetStatusEffects);
            context.AssertEQ(((SerializeableEventSetStatusEffects)bossAIFixture.events[11]).remove.Length, 0);
            context.AssertEQ(((SerializeableEventSetStatusEffects)bossAIFixture.events[11]).add.Length, 1);
            context.AssertEQ(((SerializeableEventSetStatusEffects)bossAIFixture.events[11]).add[0], DataKeys.EffectStateType.BerserkHandsActivated);
            context.AssertEQ(bossAIFixture.events[12].type, SerializableEvent.Type.Ability);
            context.AssertEQ(((SerializableEventUseAbility)bossAIFixture.events[12]).abilityKey, DataKeys.AbilityKey.TownBossAddXWalls);
            context.AssertEQ(((SerializableEventUseAbility)bossAIFixture.events[12]).coordToInteractFrom, throneCoord);
            context.AssertEQ(bossAIFixture.events[13].type, SerializableEvent.Type.EndAction);
            context.AssertEQ(bossAIFixture.events[14].type, SerializableEvent.Type.EndTurn);

            // Both cooldowns are set to 2 after the checks, which changes the state the EndTurn
            // below starts from.
            bossAIFixture.piece.effectSink.SetStatusEffectDuration(DataKeys.EffectStateType.ElvenHand1RespawnCooldown, 2);
            bossAIFixture.piece.effectSink.SetStatusEffectDuration(DataKeys.EffectStateType.ElvenHand2RespawnCooldown, 2);
        }));

        BrainTest.CurrentPiece()
            .EndTurn();
        BrainTest.AddPause(5.0f);

        // With enemy AI disabled, only the fixture plans the king's moves. This case checks only
        // that both hand spawns are present, not their order.
        BrainTest.NewTestCase("MadElvenKingBehaviour_flowFromThroneToSummonHandsToThroneToBerserk", 1)
            .CreatePiece(DataKeys.BoardPieceId.BossTown, TestTag.Tag.Enemy5)
            .DisableEnemyAI()
            .SetCharacterClass(DataKeys.CharacterClass.Assassin)
            ;
        BrainTest.AddPause(2.0f);

        BrainTest.CustomFunc(new PieceTestCommand((context) => {

            var bossAIFixture = SetupTestFixture(TestTag.Tag.Enemy5, new TownBossBehaviour());

            bossAIFixture.WakeUpPiece();
            bossAIFixture.PlanNextAction();
            bossAIFixture.CreatePlan();

            context.AssertTrue(bossAIFixture.HasUseAbilityEventWithAbilityKey(DataKeys.AbilityKey.EnemySpawnLeftBossHand));
            context.AssertTrue(bossAIFixture.HasUseAbilityEventWithAbilityKey(DataKeys.AbilityKey.EnemySpawnRightBossHand));
        }));


        // This case follows the piece counts through the whole fight. Each count includes every
        // piece, because the search uses SearchPiece.All with false.
        BrainTest.NewTestCase("ElvenKing_BehaviourFlowFromStartToFinish", 1)
            .CreatePiece(DataKeys.BoardPieceId.BossTown, TestTag.Tag.Enemy5)
            .SetRndAlwaysReturnValue(0.0f)
            .SetCharacterClass(DataKeys.CharacterClass.Guardian)
            ;

        //Turn 11, Number of pieces is 2
        BrainTest.CustomFunc(new PieceTestCommand((context) => {
            int count = 0;
            foreach (var piece in BrainTest.gameContext.pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All, false))
                count++;
            context.AssertEQ(count, 2, "Number of pieces should be 2");
        }));
        BrainTest.CurrentPiece().EndTurn();







        // Using the potion on turn 12 is the trigger for the hand spawns. The count goes from 2 to
        // 7 right after it.
        BrainTest.CurrentPiece().Action1()
            .UseAbility(DataKeys.AbilityKey.AdamantPotion, BrainTest.SELF, Dice.Outcome.None)   //Turn 12(Spawn HS)
            ;
        //Turn 12, Number of pieces is 7
        BrainTest.CustomFunc(new PieceTestCommand((context) => {
            int count = 0;
            foreach (var piece in BrainTest.gameContext.pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All, false))
                count++;
            context.AssertEQ(count, 7, "Number of pieces should be 7");
        }));
        // The pause gives the spawn animations time before the turn ends.
        BrainTest.AddPause(2.5f);







        BrainTest.CurrentPiece().EndTurn();

        //Turn 13 (MadElvenKing's behaviour is handled here)
        BrainTest.AddPause(4.0f);


            //turn 14
            BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.AdamantPotion, BrainTest.SELF, Dice.Outcome.None)
            .CurrentPiece().Action2().UseAbility(DataKeys.AbilityKey.OneMoreThing, BrainTest.SELF, Dice.Outcome.None)
            .CurrentPiece().Action2().UseAbility(DataKeys.AbilityKey.OneMoreThing, BrainTest.SELF, Dice.Outcome.None)
            .CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.PiercingThrow, BrainTest.E * 3 + BrainTest.S * 4, Dice.Outcome.Crit)          //6 insta dmg to Ash, boss piercing throw starts

            //turn 15
            .CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.PiercingThrow, BrainTest.E * 3 + BrainTest.S * 4, Dice.Outcome.Crit)          //6 insta dmg to Ash

            //turn 16
            .CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.PiercingThrow, BrainTest.E * 3 + BrainTest.S * 4, Dice.Outcome.Crit)          //Attack is not performed, because it was not ready, king explodes HS1
            .CurrentPiece().Action2().UseAbility(DataKeys.AbilityKey.PiercingThrow,BrainTest.E * 3 + BrainTest.S * 4, Dice.Outcome.Crit) ;          //Attack is not performed, because it was not ready, explodes HS2
        //Turn 16, Numbers of pieces is 6
        BrainTest.CustomFunc(new PieceTestCommand((context) => {
            int count = 0;
            foreach (var piece in BrainTest.gameContext.pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All, false))
                count++;
            context.AssertEQ(count, 6, "Number of pieces should be 6");
        }));





        //turn 17 , shockwave charge starts
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.PiercingThrow, BrainTest.E * 9 + BrainTest.N * 8, Dice.Outcome.Crit)          //6 dmg to king, Throne Boss gets all HS abilities back, king cast Shockwave, gets damages from elemental explosion
        .CurrentPiece().Action2().UseAbility(DataKeys.AbilityKey.OneMoreThing, BrainTest.SELF, Dice.Outcome.None)
        .CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.PiercingThrow, BrainTest.E * 9 + BrainTest.N * 8, Dice.Outcome.Crit)   ;        // 1 damage to HS2
        // The second throw destroys HS2 and starts the shockwave cast. The charge and the Hand1
        // cooldown are checked before EndTurn.
        BrainTest.CurrentPiece().Action2().UseAbility(DataKeys.AbilityKey.PiercingThrow, BrainTest.E * 9 + BrainTest.N * 8, Dice.Outcome.Crit);  //HS2 destroyed, king starts casting Shockwave

        BrainTest.GetPiece(TestTag.Tag.Enemy5).AssertHasEffectState(DataKeys.EffectStateType.ElvenHand1RespawnCooldown);             //Hand one has been destroyed, it will respawn.
        BrainTest.GetPiece(TestTag.Tag.Enemy5).AssertHasEffectState(DataKeys.EffectStateType.KingShockwaveCharge);
        BrainTest.CurrentPiece().EndTurn();

        BrainTest.CustomFunc(new PieceTestCommand((context)=>
        {
            int count = 0;
            foreach (var piece in BrainTest.gameContext.pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All,false))
                ++count;
            // The count rises to 10 during the enemy turn, as pieces are summoned alongside the
            // charge.
            context.AssertEQ(count, 10, "Number of pieces should be 10");
        }));
        BrainTest.GetPiece(TestTag.Tag.Enemy5).AssertHasEffectState(DataKeys.EffectStateType.TownBossHP40);

        //turn 18 
        //22 dmg will be done, 
        //4+4 bottles of lye will explode and kill remaining elves(only 1 hand is destroyed).
        //Shockwave effect will be removed and will ignore 20 damage 
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.PiercingThrow, BrainTest.S * 4, Dice.Outcome.Crit)
        .CurrentPiece().Action2().UseAbility(DataKeys.AbilityKey.OneMoreThing, BrainTest.SELF, Dice.Outcome.None)
        .CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.PiercingThrow, BrainTest.S * 4, Dice.Outcome.Crit)           //Attack is not performed, because it was not ready, king gets Berserk 
        .CurrentPiece().Action2().UseAbility(DataKeys.AbilityKey.PiercingThrow, BrainTest.S * 4, Dice.Outcome.Crit)         ;  //Attack is not performed, because it was not ready, king explodes hs1 and starts entering throne location

        // The king is expected to have three states together: Berserk, the throne state and the
        // HP50 threshold.
        BrainTest.GetPiece(TestTag.Tag.Enemy5).AssertHasEffectState(DataKeys.EffectStateType.Berserk);
        BrainTest.GetPiece(TestTag.Tag.Enemy5).AssertHasEffectState(DataKeys.EffectStateType.TownBossThrone);
        BrainTest.GetPiece(TestTag.Tag.Enemy5).AssertHasEffectState(DataKeys.EffectStateType.TownBossHP50);
        BrainTest.CustomFunc(new PieceTestCommand((context) =>
        {
            int count = 0;
            foreach (var piece in BrainTest.gameContext.pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All, false))
                count++;
            // The count climbs to 15 after the throne return and berserk.
            context.AssertEQ(count, 15, "Number of pieces should be 15");
        }));

        BrainTest.CurrentPiece().EndTurn();

        
        //turn 19, King should be dead, HS1 will respawn right away attack Ash.
        BrainTest.GetPiece(TestTag.Tag.Enemy5).AssertHasHealth(65);           
        BrainTest.CurrentPiece().EndTurn();
        
        //turn 20, King should have discover that he wanted to start new wave, buildup health to destroy hand again
        BrainTest.GetPiece(TestTag.Tag.Enemy5).AssertHasEffectState(DataKeys.EffectStateType.TownBossHP60);
        BrainTest.GetPiece(TestTag.Tag.Enemy5).AssertHasEffectState(DataKeys.EffectStateType.TownBossEngaging);

        BrainTest.AddPause(5.0f);


    }
    /// <summary>
    /// The turns move forward from 9 to 13 using only potions and EndTurn, so that the boss is on
    /// the field before any case acts.
    /// </summary>
    void SkipToKingOnTheFieldFirstTimePhase()       //Black and white boss began after both of players perform action
    {
        BrainTest.CurrentPiece()						//Turn 9	
            .EndTurn();									//Turn 10
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.AdamantPotion, BrainTest.SELF, Dice.Outcome.None)	//Turn 11
            .EndTurn();									//Turn 12
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.AdamantPotion, BrainTest.SELF, Dice.Outcome.None)	//Turn 12
            .EndTurn();									//Turn 13
    }
}
