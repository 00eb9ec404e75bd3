/*
 * Static lookup tables tie game types to activity ID strings, activity IDs to play-with-friends
 * destinations, game types to task prefixes, and floor indices to floor names. Each dictionary
 * reads its strings by position from the private arrays, so each string is written only once.
 */
using Boardgame.Social;
using static Boardgame.LevelSequence;
using System.Collections.Generic;

namespace Boardgame.Networking
{
    public class PS5ActivityManager
    {

        /// <summary>
        /// Dictionaries below pick entries by index, so index 0 is the tutorial and index 6 is
        /// quickplay. Reordering this array silently changes every mapping that uses it.
        /// </summary>
        private static readonly string[] Activities = {
            "tutorialActivity",
            "blackSarcophagus",
            "ratKing",
            "rootsOfEvil",
            "serpentLord",
            "reignOfMadness",
            "quickplay"
        };
        /// <summary>
        /// Tasks inside the third floor can change floor to floor. So this is just a prefix.
        /// </summary>
        private static readonly string[] TaskPrefix = {
            "bs", // Black Sarcophagus
            "rk", // Rat King
            "re", // Roots of Evil
            "sl", // Serpent Lord
            "rm" // Reign of Madness
        };
        /// <summary>
        /// Three floor names, reached by index only through FloorIndexToTaskFloor.
        /// </summary>
        private static readonly string[] TaskFloors = {
            "FirstFloor",
            "SecondFloor",
            "ThirdFloor"
        };
        /// <summary>
        /// SingleLevel maps to the tutorial activity and Invalid to quickplay. A GameType with no
        /// entry here makes the indexer throw KeyNotFoundException.
        /// </summary>
        public static readonly Dictionary<GameType, string> GameTypeToActivityID = new Dictionary<GameType, string>
        {
            { GameType.SingleLevel,  Activities[0]}, // Really is the tutorial
            { GameType.ElvenQueen, Activities[1] },
            { GameType.RatKing, Activities[2] },
            { GameType.Forest, Activities[3] },
            { GameType.Desert, Activities[4] },
            { GameType.Town, Activities[5] },
            { GameType.Invalid, Activities[6] }
        };
        /// <summary>
        /// Keyed by the same array entries as GameTypeToActivityID, so an ID produced there always
        /// resolves to a destination here.
        /// </summary>
        public static readonly Dictionary<string, PlayWithFriendsController.Destination> ActivityIDToDestination = new Dictionary<string, PlayWithFriendsController.Destination>
        {
            { Activities[0], PlayWithFriendsController.Destination.Tutorial }, // Really is the tutorial
            { Activities[1], PlayWithFriendsController.Destination.TheBlackSarcophagus },
            { Activities[2], PlayWithFriendsController.Destination.RealmOfTheRatKing },
            { Activities[3], PlayWithFriendsController.Destination.RootsOfEvil },
            { Activities[4], PlayWithFriendsController.Destination.Desert },
            { Activities[5], PlayWithFriendsController.Destination.ReignOfMadness },
            { Activities[6], PlayWithFriendsController.Destination.QuickPlay } // If not part of a party, we play Quick Play
        };
        /// <summary>
        /// Only these five game types have a prefix. Indexing with SingleLevel or Invalid throws,
        /// because neither has an entry.
        /// </summary>
        public static readonly Dictionary<GameType, string> GameTypeToTaskPrefix = new Dictionary<GameType, string>
        {
            { GameType.ElvenQueen, TaskPrefix[0] },
            { GameType.RatKing, TaskPrefix[1] },
            { GameType.Forest, TaskPrefix[2] },
            { GameType.Desert, TaskPrefix[3] },
            { GameType.Town, TaskPrefix[4] }
        };
        /// <summary>
        /// Indices 0 and 1 both give FirstFloor, 2 gives SecondFloor and 3 gives ThirdFloor. Any
        /// index above 3 has no entry.
        /// </summary>
        public static readonly Dictionary<int, string> FloorIndexToTaskFloor = new Dictionary<int, string>
        {
            { 0, TaskFloors[0] },
            { 1, TaskFloors[0] },
            { 2, TaskFloors[1] },
            { 3, TaskFloors[2] }
        };
    }
}
