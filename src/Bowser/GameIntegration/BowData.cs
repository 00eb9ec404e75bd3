using UnityEngine;

namespace Bowser.GameIntegration
{
    /// <summary>
    /// Stores all information relevant for the bow objects
    /// </summary>
    public class BowData : MonoBehaviour
    {
        /// <summary>
        /// References to scene objects wired up in the inspector.
        /// </summary>
        [Header("References")]
        /// <summary>
        /// grabbable component that allows grabbing the entire bow
        /// </summary>
        public Core.GrabbableData grabbable;

        /// <summary>
        /// Proxy object that's registered with photon observables
        /// </summary>
        public PhotonObservableProxy photonObservableProxy;

        public Transform bowTransform;
        /// <summary>
        /// Pull range endpoints; proportionPulled is 0 at minPull and 1 at maxPull.
        /// </summary>
        public Transform minPull;
        public Transform maxPull;
        public Transform stringOrigin;
        public Transform stringTransform;

        /// <summary>
        /// grabbable component that allows grabbing the string once nocked
        /// </summary>
        public Core.GrabbableData stringGrabbable;

        /// <summary>
        /// animator for the bow
        /// </summary>
        public Animator animator;

        /// <summary>
        /// colliders for the entire bow such that arrows can collide
        /// </summary>
        public Collider[] bowColliders;

        /// <summary>
        /// Tuning values set per bow.
        /// </summary>
        [Header("Settings")]
        /// <summary>
        /// relative position that the left hand should be in when grabbing the string of a left-handed bow
        /// </summary>
        public Vector3 leftStringHandOffset;

        /// <summary>
        /// relative position that the right hand should be in when grabbing the string of a right-handed bow
        /// </summary>
        public Vector3 rightStringHandOffset;

        /// <summary>
        /// color of the bow dictates which hand it's held in
        /// </summary>
        public ArcheryMinigame.BowColor bowColor;

        /// <summary>
        /// Scales the launch force derived from the pull.
        /// </summary>
        public float fireVelocityFactor = 1;
        
        public bool dropArrowIfPulledTooHard;

        [Header("Feedback")]
        
        public float loopingPullSoundThreshold = .75f;
        
        /// <summary>
        /// haptics curves for when string is being pulled (highest is at max pull)
        /// </summary>
        public AnimationCurve hapticsFeedbackCurve;

        public float hapticsFactor = 1;

        /// <summary>
        /// states for the bow...
        /// </summary>
        public enum BowState
        {
            /// <summary>
            /// Explicit zero marks OnShelf as the default value of this enum.
            /// </summary>
            OnShelf = 0,
            Dropped,
            Held,
            StringPulled,
        }

        /// <summary>
        /// Runtime state below is not serialized, so it starts at its defaults each session.
        /// </summary>
        [System.NonSerialized]
        public BowState bowState;

        [System.NonSerialized]
        public Transform bowHand;

        [System.NonSerialized]
        public Transform stringHand;

        /// <summary>
        /// once the string has been pulled past the maximum, it can be nocked and fired
        /// </summary>
        [System.NonSerialized]
        public bool pulledBeyondMax;

        /// <summary>
        /// if an locally-owed arrow is nocked in the bow, this is the reference. otherwise null
        /// </summary>
        [System.NonSerialized]
        public ArrowData nockedArrow;

        /// <summary>
        /// This is 0 when its at the minimumm position, 1 when its at the maxium position, and goes quadratically or linearly from 0 to 1 when in between
        /// </summary>
        [System.NonSerialized]
        public float proportionPulled;

        /// <summary>
        /// Allows feedback to be looped to get a constant pressure value
        /// </summary>
        [System.NonSerialized]
        public float hapticsTimer;

        /// <summary>
        /// Received the id of the arrow that should be nocked when the nock action is being played
        /// </summary>
        [System.NonSerialized]
        public int receivedArrowId = -1;
        
        /// <summary>
        /// Used for faking speeds while an arrow hasn't been created yet
        /// </summary>
        [System.NonSerialized]
        public float receivedPullValue;

        /// <summary>
        /// Received the proportion pulled for when an animation should be played
        /// </summary>
        [System.NonSerialized]
        public float receivedPullValueDistance;
        
        /// <summary>
        /// Holds the reference of a remote arrow that should be nocked when the animation is complete
        /// </summary>
        [System.NonSerialized]
        public ArrowData remoteNockedArrow;

        /// <summary>
        /// Holds the reference of a locally held arrow that will be nocked when pulled completely
        /// </summary>
        [System.NonSerialized] 
        public ArrowData heldArrowToNock;

        /// <summary>
        /// the bow state last executed by the local player
        /// used to prevent orphaned arrows if they throw the bow while an arrow is nocked
        /// </summary>
        [System.NonSerialized]
        public BowState latestLocalState = BowState.Dropped;
    }
}
