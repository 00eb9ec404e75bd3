/*
 * Builds four Bone test cases in Awake, each a run of pauses, a Bone use by the current piece at a
 * target built from B.N, B.E or B.S, and assertions on a tagged piece. Only the first case creates
 * a piece: Enemy2, with 12 starting health. The later cases act on Enemy1, Enemy3 and Enemy5 by
 * tag.
 */
using Boardgame.BoardEntities;
using Boardgame.Testing;
using DG.Tweening;
using NUnit.Framework;
using UnityEngine;
using B = Boardgame.Testing.BrainTest;

public class TestBone : MonoBehaviour
{
    void Awake()
    {       
        var config = B.ConfigurePieceConfigDTO().SetupEnemy().SetStartHealth(12);
        
        B.NewTestCase("TestBone - Bone deals 1 damage and applies Taunt to non-Canine units")
            .CreatePiece(config, TestTag.Tag.Enemy2);

        B.AddPause(2);
        
        B.CurrentPiece()
        .Action1()
        .UseAbility(DataKeys.AbilityKey.Bone, B.N*5);

        B.AddPause(2);

        // Expected on Enemy2: the Aggroed state, and health down from 12 to 11.
        B.GetPiece(TestTag.Tag.Enemy2).AssertHasEffectState(DataKeys.EffectStateType.Aggroed);
        B.GetPiece(TestTag.Tag.Enemy2).AssertHasHealth(11);

        B.AddPause(2);

        B.NewTestCase("TestBone - Bone turns a hostile Canine unit into a Friendly");

        B.AddPause(2);

        B.CurrentPiece()
        .Action1()
        .UseAbility(DataKeys.AbilityKey.Bone, B.N*3);
        
        B.AddPause(2);

        // Expected: Enemy1 is moved to Team.One.
        B.GetPiece(TestTag.Tag.Enemy1).AssertHasTeam(Team.One);

        B.AddPause(2);

        B.NewTestCase("TestBone - Bone heals a Friendly Canine unit for 5 points");

        B.AddPause(2);

        // Enemy5 starts at 1 health, with UncharmedBaseTeam set to Team.One as a step before the
        // Bone use, and is expected at 5 afterwards.
        B.GetPiece(TestTag.Tag.Enemy5).Init().SetStat(Stats.Type.Health, 1);
        B.CustomFunc((context) => B.GetPieceFromTag(TestTag.Tag.Enemy5).UncharmedBaseTeam = Team.One);
        B.CurrentPiece()
        .Action1()
        .UseAbility(DataKeys.AbilityKey.Bone, B.E*4);
        
        B.AddPause(2);

        B.GetPiece(TestTag.Tag.Enemy5).AssertHasHealth(5);
        
        B.AddPause(2);

        B.NewTestCase("TestBone - Confused Canine units loose the Confused effect when they gain the Friendly effect");

        // Enemy3 starts at 1 health and Confused; after Bone it is expected on Team.One, without
        // Confused and at 5 health.
        B.GetPiece(TestTag.Tag.Enemy3).Init().SetStat(Stats.Type.Health, 1);
        B.GetPiece(TestTag.Tag.Enemy3).Init().SetStatusEffect(DataKeys.EffectStateType.Confused);

        B.CurrentPiece()
        .Action1()  // S2
        .UseAbility(DataKeys.AbilityKey.Bone, B.S*2);
        
        B.AddPause(2);

        B.GetPiece(TestTag.Tag.Enemy3).AssertHasTeam(Team.One);
        B.GetPiece(TestTag.Tag.Enemy3).AssertDontHaveEffectState(DataKeys.EffectStateType.Confused);
        B.GetPiece(TestTag.Tag.Enemy3).AssertHasHealth(5);
        
        B.AddPause(2);
    }

}
