/*
 * Keeps a fixed-length list of palette colour indices, newest first, and stores it in PlayerPrefs
 * as a string with one char per byte. LoadRecentColors must run first: it fills the list to its
 * fixed length, and AddNewRecentColor keeps that length by dropping the oldest entry.
 * SaveRecentColors writes the list back.
 */
using Bowser.Settings;
using UnityEngine;
using System.Collections.Generic;

namespace Bowser.PaintingRoom
{
    public class RecentColorsManager
    {
        static readonly string PAINTING_ROOM_RECENT_COLORS = "painting_room_recent_colors_key";

        public List<byte> recentColors;
        /// <summary>
        /// Null until the first add, so the first colour added after a load is always processed.
        /// </summary>
        public byte? latestColor;

        ColorManager colorManager;

        public RecentColorsManager(ColorManager colorManager)
        {
            this.colorManager = colorManager;
            recentColors = new List<byte>();
        }

        /// <summary>
        /// Moves the colour to the front. Example: with [3,5,7], adding 9 gives [9,3,5], and then
        /// adding 5 gives [5,9,3]. The list needs at least one entry, because a new colour removes
        /// the last element.
        /// </summary>
        public void AddNewRecentColor(byte colorUsedIndex)
        {
            // Repeated use of the same colour leaves the order untouched.
            if (latestColor == colorUsedIndex)
            {
                return;
            }

            latestColor = colorUsedIndex;
            var recentIndex = recentColors.IndexOf(colorUsedIndex);
            if (recentIndex == -1)
            {
                recentColors.RemoveAt(recentColors.Count - 1);
                recentColors.Insert(0, colorUsedIndex);
            }
            else
            {
                recentColors.RemoveAt(recentIndex);
                recentColors.Insert(0, colorUsedIndex);
            }
        }

        /// <summary>
        /// A stored string shorter than recentColorCount is padded with the white index; extra
        /// stored chars beyond that count are ignored.
        /// </summary>
        public void LoadRecentColors(int recentColorCount)
        {
            recentColors.Clear();
            var loadString = PlayerPrefs.GetString(PAINTING_ROOM_RECENT_COLORS, "");
            for (var i = 0; i < recentColorCount; i++)
            {
                if (i < loadString.Length)
                {
                    recentColors.Add((byte)loadString[i]);
                }
                else
                {
                    recentColors.Add(colorManager.GetWhiteColorIndex());
                }
            }
        }

        /// <summary>
        /// Casts each byte to a char, which is the reverse of the byte cast in LoadRecentColors.
        /// </summary>
        public void SaveRecentColors()
        {
            var loadString = "";
            foreach (var color in recentColors)
            {
                loadString += ((char)color).ToString();
            }
            PlayerPrefs.SetString(PAINTING_ROOM_RECENT_COLORS, loadString);
            PlayerPrefs.Save();
        }
    }
}
