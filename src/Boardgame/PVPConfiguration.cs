/*
 * Editor-created asset that groups the PVP mode's settings: Photon application IDs for the room,
 * voice and chat services, the level sequence used for PVP matches, the screen prefabs the mode
 * shows, and its unlock configuration.
 */
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.LevelLoading;
using Boardgame.Unlockables;
using UnityEngine;
using DataKeys;
using Prototyping;

namespace Boardgame
{
    [CreateAssetMenu(menuName = "ScriptableObjects/PVPConfig")]
    public class PVPConfiguration : ScriptableObject
    {
        /// <summary>
        /// The header and tooltip attributes attach to pvpAppIdPUN, the next field declared.
        /// </summary>
        [Header("PVP version - Photon configuration")]
        [Tooltip("Photon Demeo Demo App ID")]

        [SerializeField]
        public string pvpAppIdPUN = "";
        [Tooltip("Photon Voice Demeo PVP App ID")]

        [SerializeField]
        public string pvpAppIdVoice = "";
        [SerializeField]
        public LevelSequenceConfiguration pvpLevelSequenceConfig;
        
        [SerializeField]
        public string pvpAppIdChat;
        /// <summary>
        /// Prefab references for the PVP screens: shop, post-game, team select, lobby, scoreboards,
        /// timers, map vote and tutorial selection.
        /// </summary>
        public GameObject PVPShopGUI;
        public GameObject PVPPostGameGUI;
        public GameObject teamSelectViewPrefab;
        public GameObject PVPLobbyMenu;
        public GameObject PVPScoreBoard;
        public GameObject pvpTableScoreBoard;
        public GameObject pvpTimerGUI;
        public GameObject pvpTurnTimerGUI;
        public GameObject mapVotePrefab;
        public GameObject PVPTutorialSelectionView;
        public UnlockConfig unlockConfig;
    }
}
