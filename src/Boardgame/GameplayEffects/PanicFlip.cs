/*
 * When played, resolves the attacker's panic roll. A critical failure requests an end to the
 * attacker's turn through the serializable event queue, and any other result clears the
 * PlayerPanic state.
 */
using System;
using Boardgame.SerializableEvents;
using UnityEngine;
using Sequence = Boardgame.Sequence;

namespace Boardgame.GameplayEffects
{
    public class PanicFlip : GameplaySequence
    {
        internal override Sequence.ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
        {
            var seq = new Sequence.SequentialSequence();
            seq.AddSequence(new Sequence.LambdaSequenceNode(
                () =>
                {
                    var rnd = abilityContext.Random;
                    if (abilityContext.damage.IsCritFail)
                    {
                        // The end of turn is sent as an event request to the queue rather than
                        // applied directly here.
                        SerializableEventQueue.GetInstance().SendEventRequest(
                            SerializableEvent.CreateEndTurn(abilityContext.attacker.piece.networkID));
                    }
                    else
                    {
                        abilityContext.attacker.piece.DisableEffectState(DataKeys.EffectStateType.PlayerPanic);
                    }
                }));
            return seq;
        }
    }
}
