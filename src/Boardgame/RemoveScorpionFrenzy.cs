/*
 * Ability effect that clears the ScorpionFrenzyTarget status from every piece carrying it. The
 * clearing happens in the nested sequence's constructor, that is, when BuildSequence is called,
 * not when the sequence runs. The running sequence holds only a single lambda node that marks it
 * done.
 */
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.GameplayEffects;
using Boardgame.Sequence;
using Prototyping;

namespace Boardgame
{
    public class RemoveScorpionFrenzy : GameplaySequence
    {
        internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
        {
            return new RemoveScorpionFrenzySequence(abilityContext, gameContext.pieceAndTurnController, gameContext.boardModel);
        }

        private class RemoveScorpionFrenzySequence : ParallelSequence
        {

            private bool isDone;

            public RemoveScorpionFrenzySequence(AbilityContext abilityContext, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
            {
                SequentialSequence sequential = new SequentialSequence();

                PieceAndTurnController.SearchPiece searchPiece = PieceAndTurnController.SearchPiece.All;
                foreach (BoardEntities.Piece target in pieceAndTurnController.Pieces(searchPiece, false))
                {
                    if(target.HasEffectState(DataKeys.EffectStateType.ScorpionFrenzyTarget))
                    {
                        target.effectSink.RemoveStatusEffect(DataKeys.EffectStateType.ScorpionFrenzyTarget);
                    }
                }

                sequential.AddSequence(new LambdaSequenceNode(0.1f, delegate ()
                {
                    isDone = true;
                }));

                this.AddSequence(sequential);
            }

            /// <summary>
            /// Completion comes from the flag the lambda sets rather than from the parallel
            /// children, so the node reports done only after that lambda has run.
            /// </summary>
            public override bool IsDone()
            {
                return isDone;
            }
        }

    }
}
