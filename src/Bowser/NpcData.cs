/*
 * Per-NPC configuration and per-frame state used by NpcHandler: origin transforms for the distance
 * and line-of-sight checks, look-at settings, an Animator and a list of animation inputs.
 * Serialized fields are set in the inspector. The hidden and non-serialized fields hold hashes,
 * lookups and measurements that NpcHandler fills at construction and updates every Tick. The
 * BowserOnNpcTargetUpdateRPC Photon RPC forwards a target actor number to onNpcTargetUpdateRPC,
 * which NpcHandler assigns only for NPCs with dynamic target syncing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using Bowser.Core;
using RGEditor;

namespace Bowser
{
    public class NpcData : MonoBehaviour
    {
        [Header("Player Distance")]
        public Transform distanceOrigin;
        [Header("Line of Sight")]
        public Transform sightOrigin;
        [Header("Look At Player")]
        public LookAtPlayerSettings lookAtSettings;
        [Header("Animation")]
        public Animator animator;
        public NPCAnimationInput[] animationInput;

        /// <summary>
        /// True when a ray from sightOrigin to the target head hits no Environment collider.
        /// </summary>
        [NonSerialized]
        public bool inLineOfSight;
        /// <summary>
        /// Degrees between the target head's forward direction and the direction back to
        /// sightOrigin; 0 means the player faces the NPC.
        /// </summary>
        [NonSerialized]
        public float playerLookAtAngle;
        [NonSerialized]
        public float npcLookAtAngle;
        /// <summary>
        /// Distance to the target head with height ignored.
        /// </summary>
        [NonSerialized]
        public float localPlayerDistance;
        /// <summary>
        /// Not normalized; its length bounds the line-of-sight ray.
        /// </summary>
        [NonSerialized]
        public Vector3 lineOfSightDirection;

        //
        // LookAtPlayer
        //
        [Serializable]
        public class LookAtPlayerSettings
        {
            public Transform lookAtTarget;
            public Transform lookAtReference;

            [Header("Conditions")]
            public bool rotationRequireLineOfSight = true;
            /// <summary>
            /// Horizontal distance below which the look-at weights move toward their targets
            /// instead of zero, provided line of sight is met when it is required.
            /// </summary>
            public float lookAtWithinRange = 5f;
            public float bodyMaxRotationAngle = 90f;
            /// <summary>
            /// Inverts the sign of both head parameters.
            /// </summary>
            public bool flipLookAtAngleSign = false;

            /// <summary>
            /// MoveTowards rates, in weight units per second.
            /// </summary>
            [Header("Weights")]
            public float weightChangeSpeedHead = 1f;
            public float weightChangeSpeedBody = 0.5f;
            public float defaultHeadWeightTarget = 1f;
            public float defaultBodyWeightTarget = 0.5f;

            [Header("Network")]
            public bool dynamicallyChooseAndSyncTarget = false;
            [ConditionalField(nameof(dynamicallyChooseAndSyncTarget), null, true)]
            public PhotonView photonView;

            /// <summary>
            /// State names must be unique: they are added to a dictionary keyed by their hash, and
            /// a repeated name throws.
            /// </summary>
            public LookAtStateCustomWeights[] customStateWeights;

            [Header("Body")]
            public Transform bodyToRotate;
            /// <summary>
            /// Sampled at the absolute body angle divided by 180; the result times
            /// bodyMaxRotationAngle gives the yaw in degrees.
            /// </summary>
            public AnimationCurve bodyAngleToValueCurve;

            [Header("Head")]
            public string headHorizontalParameter;
            public string headVerticalParameter;
            public AnimationCurve headAngleToValueCurve;

            [HideInInspector]
            public float currentBodyWeight;
            [HideInInspector]
            public float currentHeadWeight;

            [HideInInspector]
            public HashSet<int> disableDuringStateHashes;
            [HideInInspector]
            public int headHorizontalHash;
            [HideInInspector]
            public int headVerticalHash;
            [HideInInspector]
            public Dictionary<int, LookAtStateCustomWeights> customStateWeightLookup;
            [HideInInspector]
            public int targetActorID;

            [Serializable]
            public class LookAtStateCustomWeights
            {
                public string stateName;
                [HideInInspector]
                public int stateHash;

                public float weightChangeSpeedHead = 1f;
                public float weightChangeSpeedBody = 0.5f;
                [Range(0, 1)]
                public float headWeightTarget = 1f;
                [Range(0, 1)]
                public float bodyWeightTarget = 0.5f;
            }
        }

        //
        // NPCAnimationInput
        //
        [Serializable]
        public class NPCAnimationInput
        {
            public enum AnimationInputType
            {
                TriggerOnce,
                /// <summary>
                /// Re-armed once the player leaves the distance range, so it fires again on the
                /// next entry.
                /// </summary>
                TriggerRepeatOnEntry,
                BoolSetOnce,
                /// <summary>
                /// Adds frame time while all conditions hold and resets to 0 otherwise.
                /// </summary>
                FloatTimeInRange,
                /// <summary>
                /// Written only while the conditions hold; otherwise the last value stays.
                /// </summary>
                FloatPlayerDistance,
                /// <summary>
                /// True while the conditions hold, false otherwise.
                /// </summary>
                BoolPlayerDistance,
            }
            [Tooltip("Name of the animation parameter")]
            public string parameterName;
            [Tooltip("Index of the animation layer")]
            public string layerName;
            [Tooltip("Which type of parameter and behaviour you want")]
            public AnimationInputType animationInputType;

            /// <summary>
            /// Both distance bounds are exclusive and measured horizontally.
            /// </summary>
            [Tooltip("The minimum distance the player have to be relative to this NPC to be able to activate this parameter")]
            public float minDistance;
            [Tooltip("The maximum distance the player have to be relative to this NPC to be able to activate this parameter")]
            public float maxDistance = 4f;
            [Tooltip("Max allowed angle between the players current look direction and if they had looked straight at the NPC to activate the parameter")]
            [Range(0, 180)]
            public float maxAllowedLookAtAngle = 25f;
            [Tooltip("Max allowed angle between the NPC's current look direction and if they had looked straight at the player to activate the parameter")]
            [Range(0, 180)]
            public float maxAllowedNpcLookAtAngle = 180f;
            public bool requireLineOfSight;
            [Tooltip("If the animator is in these states, do not activate this parameter even if all other criteras are met")]
            public string[] ignoreDuringStates;

            /// <summary>
            /// Set once a trigger or one-shot bool has fired; only unconsumed inputs change their
            /// parameter or layer weight.
            /// </summary>
            [HideInInspector]
            public bool consumed;
            [HideInInspector]
            public int parameterHash;
            [HideInInspector]
            public int layerIndex;
            [HideInInspector]
            public HashSet<int> ignoreDuringStateHashes;
        }

        public Action<int> onNpcTargetUpdateRPC;

        [PunRPC]
        public void BowserOnNpcTargetUpdateRPC(int actorId)
        {
            onNpcTargetUpdateRPC?.Invoke(actorId);
        }
    }
}
