/*
 * Builds a single lambda node: with no defenders it spawns board pieces, otherwise it enables the
 * TorchPlayer effect state on the first defender only.
 */
using Boardgame.BoardEntities;
using Boardgame.GameplayEffects;
using Boardgame.Sequence;
using Boardgame.SerializableEvents;

namespace Boardgame
{
    public class TorchLight : GameplaySequence
    {
        internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
        {
            return new LambdaSequenceNode(() =>
            {
                if (abilityContext.defenders.Length == 0)
                {
                    // spawn board pieces handles effect states already
                    SpawnBoardPieces(abilityContext, gameContext.pieceAndTurnController, gameContext.gameDataAPI);
                }
                else
                {
                    // enable torch light on defender
                    abilityContext.defenders[0].EnableEffectState(DataKeys.EffectStateType.TorchPlayer);
                }

                // Both branches end with a fog update request sent through the serializable event
                // queue.
                SerializableEventQueue.GetInstance().SendEventRequest(new SerializableEventUpdateFog());
            });
        }
    }
}
