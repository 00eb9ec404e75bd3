/*
 * Tracks an ordered list of level scene names and a cursor into it, along with the game type,
 * control type, game config and random seed the run was created with. The cursor starts at -1,
 * meaning not started. StartSequence, MoveNext and MoveTo move it, and EndSequence marks the run
 * finished. The current-level getters throw LevelSequenceException outside that
 * started-and-not-ended window. SerializeTo and the BinaryReader constructor write and read the
 * same fields in the same order, so a saved state can be restored.
 */
using System.IO;
using System.Runtime.CompilerServices;
using Fidelity.UnityMisc;
using UnityEngine;

namespace Boardgame
{
    public class LevelSequence : IGameStateSerializable
    {
        public enum ControlType
        {
            OneHero = 0,
            TwoHeroes = 1
        }

        public enum GameType
        {
            Invalid = 0,
            ElvenQueen = 1,
            RatKing = 2,
            SingleLevel = 3,
            Forest = 4,
            HeroesHangout = 5,
            PVP = 6,
            Desert = 7,
            Town = 8,
            PVPRanked = 9,
            PVPTutorial = 10,
            PVPInGameTutorial = 11,
            Freeplay = 12,
            Any = 13,
            Custom = 14
        }

        /// <summary>
        /// Scene names in play order; the cursor indexes into this array.
        /// </summary>
        private string[] levels;

        /// <summary>
        /// -1 until the sequence is started; HasStarted is derived from this being above -1.
        /// </summary>
        private int currentLevelIndex;

        /// <summary>
        /// -1 when the caller passes no seed; it is only stored, exposed and serialized here.
        /// </summary>
        private int createdWithRandomSeed;

        public GameType gameType { get; private set; }
        
        // Check if the game is a PVP game type
        public bool IsPVPGameType
        {
            get
            {
                return (gameType == GameType.PVP || gameType == GameType.PVPRanked || gameType == GameType.PVPTutorial || gameType == GameType.PVPInGameTutorial);
            }
        }

        public ControlType controlType { get; private set; }

        public GameConfigType gameConfig { get; private set; }

        public int CurrentLevelIndex => currentLevelIndex;

        /// <summary>
        /// True only at index Length-1, for example at index 2 of three scenes; before starting
        /// (index -1) it is true only for an empty array.
        /// </summary>
        public bool CurrentLevelIsLastLevel => currentLevelIndex == levels.Length - 1;

        public bool IsPlayingALevel => HasStarted && !HasEnded;

        public bool IsSinglePlayer { get; private set; }
        
        public int NumberOfSinglePlayerBots { get; private set; }

        public bool HasStarted => currentLevelIndex > -1;

        public bool HasEnded { get; private set; }

        public int CreatedWithSeed => createdWithRandomSeed;

        /// <summary>
        /// Infers the game type from the level count: exactly one scene gives SingleLevel, and any
        /// other count gives Invalid, so three scenes yield Invalid.
        /// </summary>
        public LevelSequence(string[] levels, GameConfigType gameConfig, ControlType controlType, int randomSeed = -1)
        {
            currentLevelIndex = -1;
            this.levels = levels;
            gameType = ((levels.Length != 1) ? GameType.Invalid : GameType.SingleLevel);
            this.controlType = controlType;
            this.gameConfig = gameConfig;
            createdWithRandomSeed = randomSeed;
        }

        public LevelSequence(string[] levels, GameType gameType, GameConfigType gameConfig, ControlType controlType, int randomSeed = -1)
        {
            currentLevelIndex = -1;
            this.levels = levels;
            this.gameType = gameType;
            this.gameConfig = gameConfig;
            this.controlType = controlType;
            createdWithRandomSeed = randomSeed;
        }

        public LevelSequence(string singleScene, GameConfigType gameConfig, ControlType controlType, int randomSeed = -1)
        {
            currentLevelIndex = -1;
            levels = new string[1]
            {
                singleScene
            };
            gameType = GameType.SingleLevel;
            this.gameConfig = gameConfig;
            this.controlType = controlType;
            createdWithRandomSeed = randomSeed;
        }

        /// <summary>
        /// Leaves every field at its default: levels is null and the index is 0, so HasStarted
        /// already reads true.
        /// </summary>
        public LevelSequence()
        {
        }

        /// <summary>
        /// Restores the state in the layout written by SerializeTo.
        /// </summary>
        public LevelSequence(BinaryReader reader)
        {
            DeserializeFrom(reader);
        }

        /// <summary>
        /// Does not require the sequence to be started; only the array's own bounds apply.
        /// </summary>
        public string GetSceneByIndex(int index)
        {
            return levels[index];
        }

        public int GetNumberOfScenes()
        {
            return levels.Length;
        }

        public int GetCurrentLevelIndex()
        {
            CheckIsInActiveSequence();
            return currentLevelIndex;
        }

        public string GetCurrentLevelSceneName()
        {
            CheckIsInActiveSequence();
            return levels[currentLevelIndex];
        }

        /// <summary>
        /// Works whether or not the sequence has started.
        /// </summary>
        public string GetFirstLevelName()
        {
            return levels[0];
        }

        /// <summary>
        /// Before starting, the index is -1, so this returns levels[0]. At the last index it throws
        /// instead of reading past the end.
        /// </summary>
        public string GetNextLevelName()
        {
            if (CurrentLevelIsLastLevel)
            {
                throw new LevelSequenceException("LevelSequence has no more levels. Can't ask for next level name.");
            }

            return levels[currentLevelIndex + 1];
        }

        /// <summary>
        /// A negative bot count marks the run as not single-player. Zero or more marks it
        /// single-player with that many bots, for example -1 gives false and 0 gives true with no
        /// bots.
        /// </summary>
        public void SetIsSinglePlayerExperience(int numBots)
        {
            IsSinglePlayer = numBots > -1;
            NumberOfSinglePlayerBots = numBots;
        }

        /// <summary>
        /// Replaces the upcoming scene name in place; the call does nothing when the cursor is
        /// already on the last level.
        /// </summary>
        public void SetNextLevelName(string name)
        {
            if (!CurrentLevelIsLastLevel)
            {
                levels[currentLevelIndex + 1] = name;
            }
        }

        /// <summary>
        /// From -1 the first call moves to 0, like StartSequence. At the last index it throws
        /// rather than overrunning.
        /// </summary>
        public void MoveNext()
        {
            if (currentLevelIndex >= levels.Length - 1)
            {
                throw new LevelSequenceException("Moving outside level sequence.");
            }

            currentLevelIndex++;
        }

        /// <summary>
        /// Jumps to any index from 0 to Length-1; HasEnded is not cleared.
        /// </summary>
        public void MoveTo(int levelIndex)
        {
            if (levelIndex < 0 || levelIndex >= levels.Length)
            {
                throw new LevelSequenceException("Moving outside level sequence.");
            }

            currentLevelIndex = levelIndex;
        }

        /// <summary>
        /// Resets the cursor to the first level whatever its current value; HasEnded is left
        /// unchanged.
        /// </summary>
        public void StartSequence()
        {
            currentLevelIndex = 0;
        }

        /// <summary>
        /// Only sets the flag; the cursor keeps its last value.
        /// </summary>
        public void EndSequence()
        {
            HasEnded = true;
        }

        private void CheckIsInActiveSequence()
        {
            if (!HasStarted)
            {
                throw new LevelSequenceException("LevelSequence has not been started.");
            }

            if (HasEnded)
            {
                throw new LevelSequenceException("LevelSequence has Ended.");
            }
        }

        /// <summary>
        /// Field order here must match DeserializeFrom exactly. The count goes before the names so
        /// the reader can size the array. IsSinglePlayer and the bot count are not written.
        /// </summary>
        public void SerializeTo(GameStateBinaryWriter writer)
        {
            writer.Write(currentLevelIndex);
            writer.Write(HasEnded);
            writer.Write(levels.Length);
            writer.Write((int)gameType);
            writer.Write((int)controlType);
            writer.Write((int)gameConfig);
            writer.Write(createdWithRandomSeed);
            for (int i = 0; i < levels.Length; i++)
            {
                writer.Write(levels[i]);
            }
        }

        /// <summary>
        /// Reads fields in SerializeTo's order; enum values are cast back from their stored ints
        /// without range checks.
        /// </summary>
        private void DeserializeFrom(BinaryReader reader)
        {
            currentLevelIndex = reader.ReadInt32();
            HasEnded = reader.ReadBoolean();
            int levelCount = reader.ReadInt32();
            gameType = (GameType)reader.ReadInt32();
            controlType = (ControlType)reader.ReadInt32();
            gameConfig = (GameConfigType)reader.ReadInt32();
            createdWithRandomSeed = reader.ReadInt32();
            levels = new string[levelCount];
            for (int i = 0; i < levelCount; i++)
            {
                levels[i] = reader.ReadString();
            }
        }

        /// <summary>
        /// Compares the cursor, the start and end flags, game and control type, and each scene name
        /// in order. gameConfig, the seed and the single-player settings do not affect equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            LevelSequence levelSequence = obj as LevelSequence;
            if (levelSequence == null)
            {
                return false;
            }

            if (currentLevelIndex != levelSequence.currentLevelIndex)
            {
                return false;
            }

            if (HasStarted != levelSequence.HasStarted)
            {
                return false;
            }

            if (HasEnded != levelSequence.HasEnded)
            {
                return false;
            }

            if (gameType != levelSequence.gameType)
            {
                return false;
            }

            if (controlType != levelSequence.controlType)
            {
                return false;
            }

            if (levels.Length != levelSequence.levels.Length)
            {
                return false;
            }

            if (gameType != levelSequence.gameType)
            {
                return false;
            }

            for (int i = 0; i < levels.Length; i++)
            {
                if (levels[i] != levelSequence.levels[i])
                {
                    return false;
                }
            }

            return true;
        }

        public override int GetHashCode()
        {
            // Only fields that Equals also compares are XORed in, so equal sequences get equal
            // hashes. Because XOR is order-independent, reordering the scene names gives the same
            // hash.
            int hash = currentLevelIndex.GetHashCode() ^ HasStarted.GetHashCode() ^ HasEnded.GetHashCode() ^ gameType.GetHashCode();
            for (int i = 0; i < levels.Length; i++)
            {
                hash ^= levels[i].GetHashCode();
            }

            return hash;
        }

        public override string ToString()
        {
            // Returns a fixed label, not a description of the state.
            return "LevelSequence";
        }
    }
}
