/*
 * Enables one configured effect state on every player piece at once. It does this by putting one
 * single-step node per piece into a parallel sequence; with no player pieces the parallel sequence
 * is empty.
 */
using Boardgame.BoardEntities;
using DataKeys;

using Boardgame.Sequence;
namespace Boardgame.GameplayEffects
{
	public class AddEffectToAll : GameplaySequence
	{
		#region Fields
		[UnityEngine.SerializeField]
		private EffectStateType effect = EffectStateType.Undefined;
		#endregion
		#region Public methods
		internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
		{
			var parallelSequence = new Sequence.ParallelSequence();

			foreach (var piece in gameContext.pieceAndTurnController.GetPlayerPieces())
			{
				parallelSequence.AddSequence(new AddEffectSequence(piece, effect));
			}

			return parallelSequence;
		}

		private class AddEffectSequence : SequenceNode
		{
			bool _isDone = false;
			private readonly Piece _piece;
			private readonly EffectStateType _effect;

			public AddEffectSequence(Piece piece, EffectStateType addEffect) => (_piece, _effect) = (piece, addEffect);

			/// <summary>
			/// Finishes on its first Tick: it marks itself done and enables the effect on the
			/// piece.
			/// </summary>
			public override void Tick()
			{
				_isDone = true;
				_piece.EnableEffectState(_effect);
			}

			public override bool IsDone() => _isDone;
		}
		#endregion
	}
}
