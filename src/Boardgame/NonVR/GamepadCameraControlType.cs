/*
 * Gamepad camera modes: Follow or ContextSwitch.
 */
namespace Boardgame.NonVR
{
	public enum GamepadCameraControlType
	{
		Follow,
		ContextSwitch
	}
}
