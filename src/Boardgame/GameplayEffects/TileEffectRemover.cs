/*
 * Removes one configured tile effect from every tile in the ability's area of effect.
 * BuildSequence returns a sequence whose single node creates a TileEffectRemoverSequence, and that
 * constructor does all the removal.
 */
using Boardgame.Board;
using Boardgame.BoardPiece;
using Boardgame.Data;
using Boardgame.Sequence;
using UnityEngine;

namespace Boardgame.GameplayEffects
{
    internal class TileEffectRemover : GameplaySequence
    {
        public TileEffect effectToRemove;

        /// <summary>
        /// Does all of its work in its constructor. Tick does nothing and IsDone is already true,
        /// so it is finished as soon as it exists.
        /// </summary>
        private class TileEffectRemoverSequence : SequenceNode
        {
            private GameContext gameContext;
            private AbilityContext abilityContext;
            private TileEffectRemover config;

            private bool isDone;

            public TileEffectRemoverSequence(GameContext gameContext, AbilityContext abilityContext, TileEffectRemover config, TileEffect effectToRemove)
            {
                this.gameContext = gameContext;
                this.abilityContext = abilityContext;
                this.config = config;

                MoveSet areaOfEffect = abilityContext.areaOfEffect;
                for (int i = 0; i < abilityContext.areaOfEffect.Count; i++)
                {
                    // RemoveTileAttrib is called for each tile the move set visits; the action
                    // type and distance are ignored.
                    areaOfEffect.ForEachMove((IntPoint2D tile, ActionType action, int dist) =>
                    {
                        gameContext.boardModel.GetTileEffectsModel().RemoveTileAttrib(effectToRemove, tile);
                    });
                }

                isDone = true;
            }

            public override void Tick()
            {
            }

            public override bool IsDone()
            {
                return isDone;
            }
        }

        internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
        {
            var sequence = new SequentialSequence();
            sequence.AddSequence(new LambdaSequenceNode(0, () =>
            {
                // The node is created only for its constructor's effect and is not added to any
                // sequence.
                new TileEffectRemoverSequence(gameContext, abilityContext, this, this.effectToRemove);
            }));

            return sequence;
        }
    }
}
