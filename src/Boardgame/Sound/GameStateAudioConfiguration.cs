using System;
using System.Collections.Generic;
using static Boardgame.LevelSequence; // For GameType
using UnityEngine;

namespace Boardgame.Sound
{
    /// <summary>
    /// Serialized so the whole audio setup can be edited as one block; lobby, shop and every
    /// adventure entry live side by side.
    /// </summary>
    [Serializable]
    public class GameStateAudioConfiguration
    {
        public AudioReverbPreset defaultReverbZonePreset;

        // The audio state for when the player is hanging out in the level not doing anything this includes the Tavern zones level
        public StateAudioConfig lobby = new StateAudioConfig
        {
            type = AudioStateType.Lobby
        };

        // The default audio state for when you open the shop
        public StateAudioConfig defaultShopConfig = new StateAudioConfig
        {
            type = AudioStateType.Shop
        };

        // A list of the different adventure configs this list do not actually contain which adventure directly only the corresponding GameType
        public List<AdventureAudioConfiguration> adventureConfigs = new List<AdventureAudioConfiguration>();

        // How we find the correct adventure config in the list based on game type
        public bool TryGetAdventureConfig(GameType gameType, out AdventureAudioConfiguration adventureConfig)
        {
            // Linear scan returning the first entry whose gameType matches, so with duplicate game
            // types later entries are never reached.
            for (var i = 0; i < adventureConfigs.Count; i++)
            {
                if (adventureConfigs[i].gameType == gameType)
                {
                    adventureConfig = adventureConfigs[i];
                    return true;
                }
            }

            // On no match the out value is null; callers must check the return value before using
            // it.
            adventureConfig = null;
            return false;
        }

        // Below are methods for getting audio data from the Lobby and Shop
        // This way we don't need to know what level it is and whether the level is the lobby or not when using these methods
        public List<string> GetLobbyPlaylists()
        {
            // Returns the live list, not a copy, so changes made by the caller alter the
            // configuration itself.
            return lobby.playlists;
        }
        
        public List<string> GetLobbyAmbiences()
        {
            return lobby.ambiences;
        }
        
        public List<string> GetShopPlaylists()
        {
            return defaultShopConfig.playlists;
        }
        
        public List<string> GetShopAmbiences()
        {
            return defaultShopConfig.ambiences;
        }
        
        public SoundTriggerCollection GetShopOnEnterTrigger()
        {
            return defaultShopConfig.onEnterTrigger;
        }
    }
}
