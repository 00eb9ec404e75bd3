/*
 * Implements the button haptics interface by passing device, amplitude and duration unchanged to
 * BowserXR.PlayHaptics.
 */
using Bowser.Legacy;
using UnityEngine;

namespace Bowser.GameIntegration {
    public class BowserButtonHaptics : IBowserButtonHaptics {

        public void PlayHaptics(RGXR_Device device, float amplitude, float duration) {
            BowserXR.PlayHaptics(device, amplitude, duration);
        }
    }
}
