/*
 * Builds the strings "0%" to "100%" once in the static constructor, so each lookup returns a
 * cached string instead of formatting a new one.
 */
using UnityEngine;


namespace Boardgame
{
    public static class PercentageStrings
    {
        private static readonly string[] percentageStrings;

        static PercentageStrings()
        {
            percentageStrings = new string[101];
            for (int i = 0, count = percentageStrings.Length; i < count; i++)
            {
                percentageStrings[i] = i.ToString() + "%";
            }
        }

        public static string GetString(int percentage)
        {
            // Indexes the array directly, so the percentage must be between 0 and 100.
            return percentageStrings[percentage];
        }
        public static string GetString(float normalizedPercentage)
        {
            // Scales by 100, rounds and clamps; for example, 0.456 gives "46%" and 1.3 gives
            // "100%".
            return GetString(Mathf.Clamp(Mathf.RoundToInt((normalizedPercentage* 100f)), 0, 100));
        }
    }
}
