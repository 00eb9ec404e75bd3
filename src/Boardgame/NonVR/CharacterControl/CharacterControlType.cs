/*
 * Lists the input schemes for moving characters: none, drag-and-drop or gamepad.
 */
namespace Boardgame.NonVR.CharacterControl
{
	public enum CharacterControlType
	{
		None,
		DragAndDrop,
		GamePad,
	}
}
