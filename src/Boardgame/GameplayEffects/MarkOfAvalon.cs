/*
 * When the sequence runs, it finds the piece on the target tile and, if that piece lacks the
 * MarkOfAvalon state, raises a negative Defence to 0 (-2 becomes 0, 3 stays 3). It then reveals
 * the piece's fog of war if it has one.
 */
namespace Boardgame.GameplayEffects
{
	using BoardEntities;
	using DataKeys;
	using Prototyping;
	using Sequence;

	public class MarkOfAvalon : GameplaySequence
	{
		internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
		{
			return new LambdaSequenceNode(() => {
				var piece = gameContext.pieceAndTurnController.FindPieceWithPosition(abilityContext.targetTile, PieceAndTurnController.SearchPiece.All);
				if (!piece.HasEffectState(EffectStateType.MarkOfAvalon))
				{
					// floor defence at 0
					int defence = piece.GetStat(Stats.Type.Defence);
					if (defence < 0)
					{
						RG.Log(nameof(MarkOfAvalon), $"Defence Before: {defence}, After: 0");
						piece.SetStatAbsoluteValue(Stats.Type.Defence, 0);
					}
				}

				var pieceFog = piece.GetPieceFogOfWar();
				pieceFog?.OnRevealed();
			});
		}
	}
}
