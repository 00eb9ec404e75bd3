/*
 * Records the turn a tile layer appeared, with 0 meaning none, and expires it once more than
 * threshold turns have passed.
 */
namespace Boardgame.Board
{
	public struct TileLayerState
	{
		public byte turnCreated;
		public TileLayerState(int currentTurn)
		{
			// Stored as a byte, so turn 300 wraps to 44.
			turnCreated = (byte)currentTurn;
		}
		public bool HasExpired(int currentTurn, int threshold)
		{
			// For example, a layer created on turn 5 with threshold 3 expires from turn 9, since 9
			// - 5 = 4 > 3.
			return turnCreated > 0 && (currentTurn - turnCreated) > threshold;
		}
		public bool TryExpire(int currentTurn, int threshold)
		{
			if (HasExpired(currentTurn, threshold))
			{
				turnCreated = 0;
				return true;
			}
			return false;
		}
	}
}
