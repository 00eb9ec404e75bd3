/*
 * Spreads disorientation among the defenders of an ability. When its node runs, each non-Player
 * defender gets Disoriented with probability probabilityForSpreadingConfused, and its build-up and
 * charge states are cleared at the same time. A one-second wait is appended when there was at
 * least one defender.
 */
using System;
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.GameplayEffects.Sequences;
using Boardgame.Sequence;
using Boardgame.Board;
using Prototyping;
using UnityEngine;

namespace Boardgame.GameplayEffects
{
    internal class ShatteringVoice : GameplaySequence
    {
        [SerializeField]
        [Range(0f, 1f)]
        private float probabilityForSpreadingConfused = 0.0f;

        private const string LOG_CAT = "ShatteringVoice";

        [SerializeField]
        private int brittleBonusDamage = 5;

        [SerializeField]
        private int brittleCritBonusDamage = 10;

        private void Log(string msg)
        {
            RG.Log(LOG_CAT, msg);
        }

        internal override ISequenceNode BuildSequence(
            AbilityContext abilityContext,
            GameContext gameContext
        )
        {
            var sequence = new SequentialSequence();

            sequence.AddSequence(
                new LambdaSequenceNode(() =>
                {
                    var defenders = abilityContext.defenders;
                    int defenderCount = defenders.Length;
                    Log("Defenders: " + defenderCount);
                    var random = abilityContext.Random;

                    for (int i = 0; i < defenderCount; i++)
                    {
                        _ = abilityContext.damage.Amount;

                        Piece piece = defenders[i].piece;
                        // There is one roll per defender against the inspector value in 0..1: with
                        // 0.25, a roll of 0.1 disorients and a roll of 0.3 does not. Player pieces
                        // are never affected.
                        if (random.Value < probabilityForSpreadingConfused && !piece.HasPieceType(DataKeys.PieceType.Player))
                        {
                            Log("Adding Confused to " + piece.GameObject.name + ".");
                            piece.EnableEffectState(DataKeys.EffectStateType.Disoriented);
                            // The piece is left with no ability, spawn, summoning-rift or
                            // charge-up build-up state.
                            piece.DisableEffectState(DataKeys.EffectStateType.AbilityBuildUp);
                            piece.DisableEffectState(DataKeys.EffectStateType.SpawnBuildUp);
                            piece.DisableEffectState(DataKeys.EffectStateType.SummoningRiftSpawn);
                            piece.DisableEffectState(DataKeys.EffectStateType.ChargeUp);
                        }
                    }

                    if (defenderCount > 0)
                    {
                        // The wait is appended to the same sequence from inside its own running
                        // node, so it is only added at execution time and plays after this node.
                        sequence.AddSequence(new WaitSequenceNode(1f));
                    }
                }
            ));
            return sequence;
        }
    }
}
