/*
 * Gives each defender APAmount action points when the built sequence node runs.
 */
using Boardgame;
using Boardgame.Data;
using Boardgame.GameplayEffects;
using Boardgame.Sequence;
using UnityEngine;

public class FreeAP : GameplaySequence
{
    public int APAmount = 1;

    internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
    {
        return new LambdaSequenceNode(() =>
        {
            // Defenders are read from the ability context captured at build time; an empty array
            // grants nothing.
            foreach (var defender in abilityContext.defenders)
            {
                defender.piece.effectSink.TryAddActionPoints(APAmount);
            }
        });
    }
}
