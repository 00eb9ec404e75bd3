/*
 * Lists the input schemes for playing cards; DragAndDrop is 0 and Gamepad is fixed at 2.
 */
namespace Boardgame.NonVR.Cards
{
	public enum CardControlType
	{
		DragAndDrop,
		Gamepad = 2,
	}
}
