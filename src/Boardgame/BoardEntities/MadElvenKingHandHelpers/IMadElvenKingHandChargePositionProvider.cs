/*
 * Manages charge positions for the Mad Elven King's hand: lists available ones for a board, maps a
 * position to its index, refreshes them from level placeholders, builds charge data and tests
 * trajectory points.
 */
using System.Collections.Generic;
using Boardgame.Data;
using Boardgame.LayerCake;

namespace Boardgame.BoardEntities.MadElvenKingHandHelpers
{
	public interface IMadElvenKingHandChargePositionProvider
	{
		List<ChargePosition> GetAvailableChargePositions(BoardModel boardModel);
		bool TryGetIndexForChargePosition (IntPoint2D chargePosition, out int index);
		void UpdatePositions(LevelPlaceHolderObject[] levelPlaceHolderObjects, BoardModel boardModel);
		MadElvenKingHandChargeData GetChargeData(int chargePositionIndex, BoardModel boardModel);
		bool IsPointInChargeTrajectory(ChargePosition chargePosition, IntPoint2D point);
	}
}
