/*
 * Adaptive trigger pickup kinds, fixed at 0 piece, 1 card, 2 die.
 */
namespace Boardgame.Networking
{
	public enum AdaptiveTriggerType
	{
		PiecePickup = 0,
		CardPickup = 1,
		DiePickup = 2,
	}

}
