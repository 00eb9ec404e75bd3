/*
 * Strips bark armor by setting each defender's BarkArmor base stat to 0 when the sequence node
 * runs.
 */
using System;
using Boardgame.BoardEntities;
using UnityEngine;
using Boardgame.Sequence;
using static Boardgame.BoardEntities.Stats;
using Boardgame.PrefabRegistries;
using Boardgame.Board;

namespace Boardgame.GameplayEffects
{
    public class RemoveBarkArmor : GameplaySequence
    {
        internal override ISequenceNode BuildSequence(
            AbilityContext abilityContext,
            GameContext gameContext)
        {
            // The defenders are read when the node executes, not when the sequence is built, and
            // an empty array does nothing.
            return new LambdaSequenceNode(() =>
            {
                var defenders = abilityContext.defenders;
                for (int i = 0; i < defenders.Length; i++)
                {
                    var piece = defenders[i];
                    piece.piece.SetStatBaseValue(Boardgame.BoardEntities.Stats.Type.BarkArmor, 0);
                }
            });
        }
    }
}
