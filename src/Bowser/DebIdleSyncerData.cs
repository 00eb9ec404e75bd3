/*
 * Holds the Animator, PhotonView and timing settings for a reaction animation, plus runtime timer
 * and last-reaction fields that are not serialized. The BowserDebSyncReactionRPC Photon RPC passes
 * its reaction index to onDebSyncReactionCatchupRPC, and does nothing when no handler is assigned.
 */
using Photon.Pun;
using System;
using UnityEngine;

namespace Bowser
{
    public class DebIdleSyncerData : MonoBehaviour
    {
        public Animator animator;
        public PhotonView photonView;

        [Tooltip("Time in seconds to wait before reaction animation to occur with the reactionProbability")]
        public float reactionInterval;
        [Range(0, 1), Tooltip("Probability for reaction animation to occur in the reactionInterval")]
        public float reactionProbability;

        [NonSerialized]
        public float reactionTimer;
        [NonSerialized]
        public int latestReactionIndex;

        internal Action<int> onDebSyncReactionCatchupRPC;

        [PunRPC]
        public void BowserDebSyncReactionRPC(int reaction)
        {
            onDebSyncReactionCatchupRPC?.Invoke(reaction);
        }
    }
}
