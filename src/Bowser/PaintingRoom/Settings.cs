/*
 * Holds the painting room's seated height adjustment as a float Setting, keyed by its own prefs
 * name and defaulting to 0.
 */
using Bowser.Settings;
using UnityEngine;

namespace Bowser.PaintingRoom
{
    public class Settings
    {
        public Setting<float> seatedHeightAdjustment;

        public Settings()
        {
            seatedHeightAdjustment = new Setting<float>(
                new FloatPlayerPrefsHandler("Bowser.PaintingRoom.SeatedHeightAdjustment"),
                0,
                false
                );

        }
    }
}
