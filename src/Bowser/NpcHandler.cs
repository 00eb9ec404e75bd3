/*
 * Drives NPC reactions every frame from a set of NpcData components. For each NPC it measures
 * horizontal distance, line of sight and facing angles to a target head, sets Animator parameters
 * and layer weights from the NPC's animation inputs, and turns the body and head toward that
 * target. The constructor caches animator hashes and subscribes to the network manager's
 * player-entered event, which Stop removes. For NPCs with dynamic target syncing, the master
 * client keeps choosing the nearest active avatar and broadcasts its actor number by Photon RPC,
 * and the view's owner resends it to each joining player; other NPCs target the local avatar's
 * headset.
 */
using Bowser.Core;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;

namespace Bowser
{
    public class NpcHandler
    {
        NpcData[] npcs;
        Ray ray;
        /// <summary>
        /// Only colliders on the Environment layer can block line of sight.
        /// </summary>
        readonly int layerMask = LayerMask.GetMask("Environment");
        /// <summary>
        /// Only the hit count is read, so a full buffer of 16 hits still counts as blocked.
        /// </summary>
        RaycastHit[] raycastHits;
        AvatarHandler avatarHandler;
        NetworkManager networkManager;

        /// <summary>
        /// Expects every NPC to have lookAtSettings, an animator when it has animation inputs, a
        /// non-null ignoreDuringStates array for each input, and customStateWeights when
        /// lookAtReference is set; a duplicate custom state name throws from Dictionary.Add.
        /// </summary>
        public NpcHandler(NpcData[] data, AvatarHandler avatarHandler, NetworkManager networkManager)
        {
            this.avatarHandler = avatarHandler;
            this.networkManager = networkManager;

            networkManager.onPlayerEnteredRoom += OnPlayerEnteredRoom;

            npcs = data;
            ray = new Ray();
            raycastHits = new RaycastHit[16];

            // Cache animator hashes and other caches
            for (int i = 0; i < npcs.Length; i++)
            {
                NpcData npc = npcs[i];

                if (npc.lookAtSettings.dynamicallyChooseAndSyncTarget)
                {
                    // npc is declared inside the loop, so each lambda captures its own NPC.
                    npc.onNpcTargetUpdateRPC = (actorID) => OnNpcCatchupRPC(npc, actorID);
                    // The master client picks a first target at once rather than waiting for the
                    // first Tick.
                    if (Photon.Pun.PhotonNetwork.IsMasterClient)
                    {
                        UpdateTarget(npc);
                    }
                }

                if (npc.animationInput != null)
                {
                    for (int j = 0; j < npc.animationInput.Length; j++)
                    {
                        NpcData.NPCAnimationInput inp = npc.animationInput[j];

                        // GetLayerIndex returns -1 when no layer has that name.
                        inp.layerIndex = npc.animator.GetLayerIndex(inp.layerName);
                        inp.parameterHash = Animator.StringToHash(inp.parameterName);

                        inp.ignoreDuringStateHashes = GetStateHashes(inp.ignoreDuringStates);
                    }
                }

                NpcData.LookAtPlayerSettings lookAt = npc.lookAtSettings;
                // The hashes and the custom weight lookup are built only when lookAtReference is
                // set, matching the same check in Tick that reads them.
                if (lookAt.lookAtReference != null)
                {
                    lookAt.headHorizontalHash = Animator.StringToHash(lookAt.headHorizontalParameter);
                    lookAt.headVerticalHash = Animator.StringToHash(lookAt.headVerticalParameter);
                    lookAt.customStateWeightLookup = new Dictionary<int, NpcData.LookAtPlayerSettings.LookAtStateCustomWeights>();
                    for (int j = 0; j < lookAt.customStateWeights.Length; j++)
                    {
                        NpcData.LookAtPlayerSettings.LookAtStateCustomWeights customWeights = lookAt.customStateWeights[j];

                        customWeights.stateHash = Animator.StringToHash(customWeights.stateName);
                        lookAt.customStateWeightLookup.Add(customWeights.stateHash, customWeights);
                    }
                }
            }
        }

        /// <summary>
        /// Stores the actor number carried by the RPC; the master's own broadcast to all clients
        /// also arrives here, with the value it has already set.
        /// </summary>
        void OnNpcCatchupRPC(NpcData npc, int actorID)
        {
            npc.lookAtSettings.targetActorID = actorID;
        }

        /// <summary>
        /// Picks the active avatar whose head is nearest on the horizontal plane; for example,
        /// heads 3 and 2 units away choose the second. A tie keeps the earlier avatar because the
        /// comparison is strict, and with no avatars the previous target stays.
        /// </summary>
        private void UpdateTarget(NpcData npc)
        {
            IReadOnlyList<PlayerData> avatars = avatarHandler.ActiveAvatars;
            if (avatars.Count == 0)
            {
                return;
            }

            PlayerData target = avatars[0];
            float distance = float.MaxValue;
            for (int j = 0; j < avatars.Count; j++)
            {
                PlayerData player = avatars[j];

                Vector3 diff = player.avatarHead.position - npc.distanceOrigin.position;
                diff.y = 0;
                float dist = diff.magnitude;
                if (dist < distance)
                {
                    distance = dist;
                    target = player;
                }
            }

            int actorId = target.photonView.CreatorActorNr;
            // The RPC is sent only when the choice changes, so calling this every frame sends
            // nothing while the nearest player stays the same.
            if (actorId != npc.lookAtSettings.targetActorID)
            {
                npc.lookAtSettings.targetActorID = actorId;
                npc.lookAtSettings.photonView.RPC(nameof(NpcData.BowserOnNpcTargetUpdateRPC), RpcTarget.All, actorId);
            }
        }

        HashSet<int> GetStateHashes(string[] stateNames)
        {
            var hashes = new HashSet<int>();
            for (int i = 0; i < stateNames.Length; i++)
            {
                hashes.Add(Animator.StringToHash(stateNames[i]));
            }
            return hashes;
        }

        /// <summary>
        /// Runs once per frame for every NPC: resolve the target head, measure, drive the animation
        /// inputs, then apply the look-at.
        /// </summary>
        public void Tick()
        {
            for (int i = 0; i < npcs.Length; i++)
            {
                NpcData npc = npcs[i];
                Transform playerHead = GetTargetHead(npc);
                // Returning here ends the whole loop, so NPCs after this one are not updated this
                // frame.
                if (playerHead == null)
                {
                    return;
                }

                //
                //
                // Calculate Parameters
                //
                //
                Vector3 diff = playerHead.position - npc.distanceOrigin.position;
                // Height is dropped, so a head at (3, 1.7, 4) seen from an origin at (0, 0, 0) is
                // 5 units away.
                diff.y = 0;
                npc.localPlayerDistance = diff.magnitude;
                npc.lineOfSightDirection = playerHead.position - npc.sightOrigin.position;
                ray.origin = npc.sightOrigin.position;
                ray.direction = npc.lineOfSightDirection;
                // The ray length is the distance to the head, so Environment colliders behind the
                // target do not block sight.
                var numHits = Physics.RaycastNonAlloc(ray, raycastHits, npc.lineOfSightDirection.magnitude, layerMask);
                npc.inLineOfSight = numHits == 0;
                // Angle between where the target head faces and the direction from it to
                // sightOrigin; 0 when looking straight at the NPC.
                npc.playerLookAtAngle = Vector3.Angle(playerHead.forward, -npc.lineOfSightDirection);
                npc.npcLookAtAngle = Vector3.Angle(npc.sightOrigin.forward, npc.lineOfSightDirection);

                int animStateHash = 0;
                if (npc.animator != null)
                {
                    // Only the base layer state is checked; shortNameHash matches
                    // Animator.StringToHash of a plain state name, as cached in the constructor.
                    // Without an animator the hash stays 0.
                    animStateHash = npc.animator.GetCurrentAnimatorStateInfo(0).shortNameHash;
                }

                //
                //
                // Animator
                //
                //
                for (int j = 0; npc.animationInput != null && j < npc.animationInput.Length; j++)
                {
                    NpcData.NPCAnimationInput inp = npc.animationInput[j];

                    // The bounds are exclusive; with the defaults 0 and 4, a distance of exactly 4
                    // is out of range.
                    var inRange = npc.localPlayerDistance > inp.minDistance && npc.localPlayerDistance < inp.maxDistance;
                    // Consumed inputs skip all writes and leave their layer weight as last set. A
                    // consumed TriggerRepeatOnEntry input is re-armed once the player is out of
                    // range on either side.
                    if (!inp.consumed)
                    {
                        //
                        // Apply Parameter when criteras are met
                        //
                        var inRangeAngle = npc.playerLookAtAngle < inp.maxAllowedLookAtAngle;
                        var inNpcRangeAngle = npc.npcLookAtAngle < inp.maxAllowedNpcLookAtAngle;
                        // The sight check and both angle checks apply only when the input requires
                        // line of sight.
                        bool lineOfSightMet = inp.requireLineOfSight ? (npc.inLineOfSight && inRangeAngle && inNpcRangeAngle) : true;
                        bool correctState = !inp.ignoreDuringStateHashes.Contains(animStateHash);
                        if (inRange && lineOfSightMet && correctState)
                        {
                            switch (inp.animationInputType)
                            {
                                case NpcData.NPCAnimationInput.AnimationInputType.TriggerOnce:
                                case NpcData.NPCAnimationInput.AnimationInputType.TriggerRepeatOnEntry:
                                    // Both trigger kinds are consumed here; only
                                    // TriggerRepeatOnEntry is re-armed later.
                                    npc.animator.SetTrigger(inp.parameterHash);
                                    inp.consumed = true;
                                    break;
                                case NpcData.NPCAnimationInput.AnimationInputType.BoolSetOnce:
                                    npc.animator.SetBool(inp.parameterHash, true);
                                    inp.consumed = true;
                                    break;
                                case NpcData.NPCAnimationInput.AnimationInputType.FloatTimeInRange:
                                    // Accumulates seconds in range; for example, 30 frames at 1/60
                                    // s reach 0.5.
                                    npc.animator.SetFloat(inp.parameterHash, npc.animator.GetFloat(inp.parameterHash) + Time.deltaTime);
                                    break;
                                case NpcData.NPCAnimationInput.AnimationInputType.FloatPlayerDistance:
                                    npc.animator.SetFloat(inp.parameterHash, npc.localPlayerDistance);
                                    break;
                                case NpcData.NPCAnimationInput.AnimationInputType.BoolPlayerDistance:
                                    npc.animator.SetBool(inp.parameterHash, true);
                                    break;
                            }
                            // Inputs that share a layer all write its weight, so the last one in
                            // array order decides it for the frame.
                            npc.animator.SetLayerWeight(inp.layerIndex, 1f);
                        }
                        else
                        {
                            // FloatPlayerDistance keeps its last value here, and the one-shot
                            // types are untouched until they fire.
                            switch (inp.animationInputType)
                            {
                                case NpcData.NPCAnimationInput.AnimationInputType.FloatTimeInRange:
                                    npc.animator.SetFloat(inp.parameterHash, 0f);
                                    break;
                                case NpcData.NPCAnimationInput.AnimationInputType.BoolPlayerDistance:
                                    npc.animator.SetBool(inp.parameterHash, false);
                                    break;
                            }
                            npc.animator.SetLayerWeight(inp.layerIndex, 0f);
                        }
                    }
                    else if (inp.animationInputType == NpcData.NPCAnimationInput.AnimationInputType.TriggerRepeatOnEntry && !inRange)
                    {
                        //
                        // Allow TriggerRepeatOnEntry animation parameters to be activated again
                        // by triggering when the player leaves the minDistance
                        //
                        inp.consumed = false;
                    }
                }

                //
                //
                // Look At Player
                //
                //
                NpcData.LookAtPlayerSettings lookAt = npc.lookAtSettings;
                if (lookAt.lookAtReference != null)
                {
                    var lineOfSightMet = !lookAt.rotationRequireLineOfSight || npc.inLineOfSight;
                    bool inRange = npc.localPlayerDistance < lookAt.lookAtWithinRange;
                    // A zero factor sets both weight targets to zero, so the weights fade toward
                    // zero at the configured speeds.
                    float rotationTargetFactor = (lineOfSightMet && inRange) ? 1.0f : 0.0f;

                    // A custom entry for the current base-layer state replaces both targets and
                    // both speeds; for example, a speed of 0.5 takes one second to move a weight
                    // from 0 to 0.5.
                    if (lookAt.customStateWeightLookup.TryGetValue(animStateHash, out var config))
                    {
                        lookAt.currentBodyWeight = Mathf.MoveTowards(lookAt.currentBodyWeight, config.bodyWeightTarget * rotationTargetFactor, config.weightChangeSpeedBody * Time.deltaTime);
                        lookAt.currentHeadWeight = Mathf.MoveTowards(lookAt.currentHeadWeight, config.headWeightTarget * rotationTargetFactor, config.weightChangeSpeedHead * Time.deltaTime);
                    }
                    else
                    {
                        lookAt.currentBodyWeight = Mathf.MoveTowards(lookAt.currentBodyWeight, lookAt.defaultBodyWeightTarget * rotationTargetFactor, lookAt.weightChangeSpeedBody * Time.deltaTime);
                        lookAt.currentHeadWeight = Mathf.MoveTowards(lookAt.currentHeadWeight, lookAt.defaultHeadWeightTarget * rotationTargetFactor, lookAt.weightChangeSpeedHead * Time.deltaTime);
                    }

                    // Toy
                    Vector3 toyPosition = playerHead.position;
                    Vector3 toyDiff = toyPosition - lookAt.lookAtReference.position;

                    // Body
                    Vector3 toyPlanarDiff = Vector3.ProjectOnPlane(toyDiff, lookAt.lookAtReference.up);
                    // Signed yaw from the reference's forward direction to the target, between
                    // -180 and 180 degrees.
                    float bodyAngle = Vector3.SignedAngle(lookAt.lookAtReference.forward, toyPlanarDiff.normalized, lookAt.lookAtReference.up);
                    float bodyAngleSign = Mathf.Sign(bodyAngle);
                    // For example, an angle of -90 with a linear identity curve and the default
                    // maximum of 90 gives 0.5 * 90 * -1 = -45 degrees.
                    float bodyParam = lookAt.bodyAngleToValueCurve.Evaluate(Mathf.InverseLerp(0, 180, Mathf.Abs(bodyAngle))) * lookAt.bodyMaxRotationAngle * bodyAngleSign;
                    // Overwrites the local rotation each frame with yaw only, scaled by the
                    // current body weight.
                    lookAt.bodyToRotate.localRotation = Quaternion.Euler(0, bodyParam * lookAt.currentBodyWeight, 0);

                    // Head
                    Vector3 verticalPlanarNormal = Vector3.ProjectOnPlane(toyDiff, lookAt.lookAtReference.up).normalized;
                    // The vertical normal drops the component along the reference's up axis, and
                    // the horizontal one drops the component along its right axis, so each angle
                    // to the full direction measures deviation on one axis.
                    Vector3 horizontalPlanarNormal = Vector3.ProjectOnPlane(toyDiff, -lookAt.lookAtReference.right).normalized;
                    npc.animator.SetFloat(lookAt.headHorizontalHash, lookAt.currentHeadWeight * CalculateLookAtParameter(npc, Vector3.right, toyDiff.normalized, horizontalPlanarNormal));
                    npc.animator.SetFloat(lookAt.headVerticalHash, lookAt.currentHeadWeight * CalculateLookAtParameter(npc, Vector3.up, toyDiff.normalized, verticalPlanarNormal));

                    // Set
                    lookAt.lookAtTarget.position = toyPosition;
                }
            }
        }

        /// <summary>
        /// Returns the curve value at the unsigned angle between the two directions divided by 180,
        /// signed by the world-axis component of their difference. For example, from (0.707, 0,
        /// 0.707) to (0, 0, 1) on the right axis it gives +1 times the curve at 0.25. Mathf.Sign
        /// returns 1 for 0, so equal directions yield the curve at 0, negated only when the sign is
        /// flipped.
        /// </summary>
        float CalculateLookAtParameter(NpcData npc, Vector3 axisMask, Vector3 angleFrom, Vector3 angleTo)
        {
            NpcData.LookAtPlayerSettings lookAt = npc.lookAtSettings;
            var diff = Vector3.Scale(angleFrom - angleTo, axisMask);
            int angleSign = System.Math.Sign(diff.x + diff.y + diff.z);
            float angle = Vector3.Angle(angleFrom, angleTo) * angleSign;
            float angle01 = Mathf.InverseLerp(0, 180, Mathf.Abs(angle));
            return (lookAt.flipLookAtAngleSign ? -Mathf.Sign(angle) : Mathf.Sign(angle)) * lookAt.headAngleToValueCurve.Evaluate(angle01);
        }

        /// <summary>
        /// Only the client that owns the NPC's PhotonView resends the current target, and only to
        /// the joining player.
        /// </summary>
        void OnPlayerEnteredRoom(Player newPlayer)
        {
            for (int i = 0; i < npcs.Length; i++)
            {
                NpcData npc = npcs[i];
                if (npc.lookAtSettings.dynamicallyChooseAndSyncTarget && npc.lookAtSettings.photonView.IsMine)
                {
                    npc.lookAtSettings.photonView.RPC(nameof(NpcData.BowserOnNpcTargetUpdateRPC), newPlayer, npc.lookAtSettings.targetActorID);
                }
            }
        }

        /// <summary>
        /// Unsubscribes the constructor's room event handler; without this, the network manager
        /// keeps calling this handler.
        /// </summary>
        public void Stop()
        {
            networkManager.onPlayerEnteredRoom -= OnPlayerEnteredRoom;
        }

        /// <summary>
        /// Defaults to the local avatar's headset, which is null without a local avatar. For synced
        /// NPCs the master refreshes the target on every call, and a target actor number that has
        /// an avatar takes precedence over the default.
        /// </summary>
        Transform GetTargetHead(NpcData npc)
        {
            Transform playerHead = avatarHandler.GetLocalAvatar()?.headset;
            if (npc.lookAtSettings.dynamicallyChooseAndSyncTarget)
            {
                if (Photon.Pun.PhotonNetwork.IsMasterClient)
                {
                    UpdateTarget(npc);
                }

                if (avatarHandler.HasAvatar(npc.lookAtSettings.targetActorID))
                {
                    return avatarHandler.GetAvatar(npc.lookAtSettings.targetActorID).avatarHead;
                }
            }
            return playerHead;
        }
    }
}
