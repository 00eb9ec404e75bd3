/*
 * Networked idle reactions. Each frame, the owning client of the photon view counts down a timer
 * and, unless the animator's "Look" bool is set, rolls against reactionProbability to pick one of
 * five reaction triggers. It sends the chosen animation hash to every client by RPC. The handler
 * that receives the RPC fires the animator trigger and restarts the timer. All state lives in the
 * shared DebIdleSyncerData, which this class mutates.
 */
using Photon.Pun;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Bowser
{
    public class DebIdleSyncer
    {
        private DebIdleSyncerData data;
        private readonly int[] animationHashes = new int[5];
        private List<int> hashesToRandomise = new List<int>();
        private readonly int lookAt;

        public DebIdleSyncer(DebIdleSyncerData data)
        {
            this.data = data;
            // Starting at the full interval delays the first roll by reactionInterval seconds.
            this.data.reactionTimer = this.data.reactionInterval;
            // Hands the handler to the data object as a callback, so whatever invokes
            // onDebSyncReactionCatchupRPC drives the trigger and timer reset below.
            this.data.onDebSyncReactionCatchupRPC = new Action<int>(this.BowserOnDebSyncReactionRPC);
            animationHashes[0] = Animator.StringToHash("TouchEarring");
            animationHashes[1] = Animator.StringToHash("Sigh");
            animationHashes[2] = Animator.StringToHash("Glance");
            animationHashes[3] = Animator.StringToHash("LiftGlasses");
            animationHashes[4] = Animator.StringToHash("Win");
            lookAt = Animator.StringToHash("Look");

            for (int i = 0; i < animationHashes.Length; i++)
            {
                this.hashesToRandomise.Add(animationHashes[i]);
            }
        }

        public void Tick()
        {
            this.data.reactionTimer -= Time.deltaTime;
            // Non-owners only count down, because their reactions arrive through the RPC.
            if (this.data.photonView.IsMine && this.data.reactionTimer < 0f && !this.data.animator.GetBool(lookAt))
            {
                // Random.value lies in [0, 1], so with reactionProbability 0.25 the reaction fires
                // when the value exceeds 0.75, about one roll in four.
                if (UnityEngine.Random.value > 1f - this.data.reactionProbability)
                {
                    int oldHash = this.data.latestReactionIndex;
                    // Takes out the last stored value, draws an index below the remaining count,
                    // then appends the old value back to the list.
                    this.hashesToRandomise.Remove(this.data.latestReactionIndex);
                    this.data.latestReactionIndex = UnityEngine.Random.Range(0, this.hashesToRandomise.Count);
                    this.hashesToRandomise.Add(oldHash);
                    this.data.photonView.RPC("BowserDebSyncReactionRPC", RpcTarget.All, new object[]
                    {
                    this.animationHashes[this.data.latestReactionIndex]
                    });
                    // Skips the reset here: RpcTarget.All includes this client, so the RPC handler
                    // restarts the timer.
                    return;
                }
                // A failed roll waits a full interval before trying again.
                this.data.reactionTimer = this.data.reactionInterval;
            }
        }

        private void BowserOnDebSyncReactionRPC(int reaction)
        {
            this.data.latestReactionIndex = reaction;
            this.data.animator.SetTrigger(this.data.latestReactionIndex);
            this.data.reactionTimer = this.data.reactionInterval;
        }
    }
}
