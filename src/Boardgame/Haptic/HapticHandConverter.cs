/*
 * Maps the two controller-handedness enums onto HapticHand. No controller, Invalid, and any
 * unlisted value all become Unspecified, which XrHapticModule plays on both hands.
 */
using Prototyping.Gui;
using Prototyping;

namespace Boardgame.Haptic
{
	public static class HapticHandConverter
	{
		public static HapticHand GetHapticHand(IButtonEffect.ControllerHandedness interactHandedness)
		{
			switch (interactHandedness)
			{
				case IButtonEffect.ControllerHandedness.NoController:
					return HapticHand.Unspecified;
				case IButtonEffect.ControllerHandedness.Left:
					return HapticHand.LeftHand;
				case IButtonEffect.ControllerHandedness.Right:
					return HapticHand.RightHand;
				default:
					return HapticHand.Unspecified;
			}
		}

		public static HapticHand GetHapticHand(HandType handType)
		{
			switch (handType)
			{
				case HandType.Invalid:
					return HapticHand.Unspecified;
				case HandType.Left:
					return HapticHand.LeftHand;
				case HandType.Right:
					return HapticHand.RightHand;
				default:
					return HapticHand.Unspecified;
			}
		}
	}
}
