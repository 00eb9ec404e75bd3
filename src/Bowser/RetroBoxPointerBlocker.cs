/*
 * Blocks hand pointers while the retro box joystick is grabbed and leaves other pointer devices
 * active. Start and End do no setup or teardown, and Start returns the same instance.
 */
using Bowser.Interaction;
using Bowser.RetroBox;

namespace Bowser
{
    public class RetroBoxPointerBlocker : ILogicLifecycle<RetroBoxPointerBlocker>, IPointerActiveBlocker
    {
        private readonly RetroBoxJoystick retroBoxJoystick;

        public RetroBoxPointerBlocker(RetroBoxJoystick retroBoxJoystick)
        {
            this.retroBoxJoystick = retroBoxJoystick;
        }

        public RetroBoxPointerBlocker Start()
        {
            return this;
        }

        public void End()
        {
        }

        /// <summary>
        /// Both the left and right hand return false while IsGrabbed is true. Any other device type
        /// returns true.
        /// </summary>
        public bool IsPointerActive(PointerData pointerData, PointerInteractionType interactionType)
        {
            switch (pointerData.pointerDeviceType)
            {
                case PointerDeviceType.LeftHand:
                    return !retroBoxJoystick.IsGrabbed;
                case PointerDeviceType.RightHand:
                    return !retroBoxJoystick.IsGrabbed;
                default:
                    return true;
            }
        }
    }
}
