/*
 * Holds the boombox's scene references, tuning values and the runtime state it shares with its
 * handler. The two Photon RPC methods only forward their arguments to delegates the handler
 * assigns. The debug button feeds the catch-up path directly without any network traffic.
 */
using System;
using System.Collections.Generic;
using Bowser.Core;
using Bowser.Legacy;
using DarkTonic.MasterAudio;
using InspectorToolkit;
using Photon.Pun;
using UnityEngine;

namespace Bowser {
    public class BoomboxData : MonoBehaviour {
        public enum BoomboxState {
            OpenNoCassette,
            OpenWithCassette,
            Playing
        }

        [Header("References")]
        public Transform boomboxHatch;
        /// <summary>
        /// The slot pose the inserted or pending cassette is snapped to every LateTick.
        /// </summary>
        public Transform cassetteInsideTransform;
        public Transform cassetteHoveringTransform;
        public List<CassetteData> activeCassettes = new List<CassetteData>();
        public PlaylistController playlistController;
        public BowserButtonData ejectButton;
        public BowserButtonData playButton;
        public PhotonView photonView;

        [Header("Settings")]
        public string defaultPlaylistName;
        public float openedHatchRotationAngle = 27f;
        public float hatchSpeed = 1f;
        /// <summary>
        /// A released cassette counts as inserted only within this distance of the hatch.
        /// </summary>
        public float maxDropCassetteDistance;

        [NonSerialized, ShowInInspector]
        public BoomboxState state;

        [NonSerialized]
        public bool localSyncPointPending;

        [NonSerialized, ShowInInspector]
        public int currentCassetteIndex = -1;

        /// <summary>
        /// -1 means the slot is empty; any other value indexes activeCassettes.
        /// </summary>
        public CassetteData CurrentCassette => currentCassetteIndex == -1 ? null : activeCassettes[currentCassetteIndex];

        [NonSerialized, ShowInInspector]
        public CassetteData pendingLocalCasette;

        [NonSerialized]
        public int startSongAt;

        [NonSerialized, ShowInInspector]
        public bool shouldStartTrack;

        [NonSerialized, ShowInInspector]
        public bool shouldTriggerStopPlaylistAfterCurrentSong;

        public enum BoomBoxSyncPoint {
            CasetteGrabbed,
            CasetteInserted,
            PlayButtonPressed,
            StopButtonPressed,
            Catchup
        }

        public Action<BoomBoxSyncPoint, BoomboxState, int> onSyncPointRPC;
        public Action<int, int, int> onBoomboxCatchupRPC;

        [PunRPC]
        public void BoomBoxSyncPointRPC(BoomBoxSyncPoint syncPoint, BoomboxState newState, int casetteId) {
            onSyncPointRPC?.Invoke(syncPoint, newState, casetteId);
        }

        [PunRPC]
        public void BowserBoomboxCatchupRPC(int boomboxState, int cassette, int timeSamples) {
            onBoomboxCatchupRPC?.Invoke(boomboxState, cassette, timeSamples);
        }

        [Header("Debug")]
        public BoomboxState debugBoomBoxState = BoomboxState.Playing;
        public int debugCassetteIndex = 0;
        public int debugTimeSamples;

        [ButtonMethod]
        public void DebugCatchup() {
            // State 0 is OpenNoCassette, so it is sent with -1 (no cassette) instead of the debug
            // index.
            int cassetteIndex = (int)debugBoomBoxState == 0 ? -1 : debugCassetteIndex;
            onBoomboxCatchupRPC?.Invoke((int)debugBoomBoxState, cassetteIndex, debugTimeSamples);
        }
    }
}
