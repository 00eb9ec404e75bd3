/*
 * Holds a serialized LevelSequence.GameType on a selectable option, so code that reads the chosen
 * leaflet can tell which game type it stands for.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Boardgame.NonVR.Ui
{
    /// <summary>
    /// NonVrSelectableOptionBase for LevelSelectLeaflet that represents a game type for multiplayer unlocked games in adventure mode.
    /// Also used for personal games in levels mode.
    /// </summary>
    public class NonVrMultiplayerAdventureLeaflet : NonVrSelectableOptionBase
    {
        /// <summary>
        /// Set in the inspector and read-only at runtime through GameType.
        /// </summary>
        [SerializeField] private LevelSequence.GameType gameType;
        public LevelSequence.GameType GameType => gameType;
    }
}
