/*
 * When the sequence plays, lifts the first defender's negative Defence to 0 unless it already has
 * the PVPHuntersMark state. It then reveals the piece through its fog-of-war component, if it has
 * one.
 */
using System;
using UnityEngine;
using Sequence = Boardgame.Sequence;

namespace Boardgame.GameplayEffects
{
    public class PVPHuntersMark : GameplaySequence
    {
        internal override Sequence.ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
        {
            return new Sequence.LambdaSequenceNode(() =>
            {
                var target = abilityContext.defenders[0].piece;
                
                if (!target.HasEffectState(DataKeys.EffectStateType.PVPHuntersMark))
                {
                    int defence = target.GetStat(BoardEntities.Stats.Type.Defence);
                    // Only negative values change: -2 becomes 0, while 0 or 3 stay as they are.
                    if (defence < 0)
                    {
                        Prototyping.RG.Log("PVPHuntersMark", $"Defence Before: {defence}, After: 0");
                        target.SetStatAbsoluteValue(BoardEntities.Stats.Type.Defence, 0);
                    }
                }

                target.GetPieceFogOfWar()?.OnRevealed();
            });
        }
    }
}
