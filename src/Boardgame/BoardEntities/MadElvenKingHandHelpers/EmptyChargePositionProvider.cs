/*
 * Implements the charge position provider with no positions at all. Nothing is ever available,
 * charge data is always null, no tile is on a trajectory, index lookups fail with -1, and updates
 * do nothing.
 */
using Boardgame.Data;
using Boardgame.LayerCake;
using System.Collections.Generic;

namespace Boardgame.BoardEntities.MadElvenKingHandHelpers
{
    public class EmptyChargePositionProvider : IMadElvenKingHandChargePositionProvider
    {
        /// <summary>
        /// This one static list is returned to every caller, so anything added to it would be seen
        /// by all of them.
        /// </summary>
        static readonly List<ChargePosition> emptyChargePositions =
            new List<ChargePosition>();

        public List<ChargePosition> GetAvailableChargePositions(BoardModel boardModel)
        {
            return emptyChargePositions;
        }

        public MadElvenKingHandChargeData GetChargeData(int chargePositionIndex, BoardModel boardModel)
        {
            return null;
        }

        public bool IsPointInChargeTrajectory(ChargePosition chargePosition, Data.IntPoint2D point)
        {
            return false;
        }

        public bool TryGetIndexForChargePosition(Data.IntPoint2D chargePosition, out int index)
        {
            index = -1;
            return false;
        }

        public void UpdatePositions(LevelPlaceHolderObject[] levelPlaceHolderObjects, BoardModel boardModel)
        {
        }
    }
}
