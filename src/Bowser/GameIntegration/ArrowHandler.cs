using System;
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

namespace Bowser.GameIntegration
{
    /// <summary>
    /// Coordinates every arrow this client knows of, its own and remote ones; only locally owned
    /// arrows are ticked, collided, scored or destroyed here, while remote ones follow through
    /// serialized state.
    /// </summary>
    public class ArrowHandler : IBowserPunObservable
    {
        // Dependencies
        private ArrowHandlerData data;
        private ArcheryMinigame archeryMinigame;
        private Core.BowserParticlePool particlePool;
        private ArrowSpawner arrowSpawner;

        /// <summary>
        /// Holds each spawned arrow once; spawn and destroy callbacks check membership so a repeat
        /// notification neither adds it twice nor unregisters it twice.
        /// </summary>
        private List<ArrowData> activeArrows = new List<ArrowData>();
        /// <summary>
        /// Reused buffer for non-allocating raycasts; a ray that passes more than 32 colliders only
        /// reports the first 32.
        /// </summary>
        private RaycastHit[] raycastHits = new RaycastHit[32];

        // State
        public ArrowData ArrowHeldInLeft { get; private set; }
        public ArrowData ArrowHeldInRight { get; private set; }

        // Constants
        private const string SCORE_BOARD_COLLIDER_NAME = "BowTargetCollider";

        /// <summary>
        /// Constructs the ArrowHandler graph handler. Should only be called once.
        /// </summary>
        /// <param name="handlerData"></param>
        /// <param name="grabbableHandler"></param>
        /// <param name="pool"></param>
        /// <param name="archeryMinigame"></param>
        /// <param name="particlePool"></param>
        public ArrowHandler(ArrowHandlerData handlerData, Core.GrabbableHandler grabbableHandler, BowserPhotonPrefabPool pool, ArcheryMinigame archeryMinigame, Core.BowserParticlePool particlePool)
        {
            data = handlerData;
            this.archeryMinigame = archeryMinigame;
            this.particlePool = particlePool;

            // Runs on every client when the destroy effect RPC arrives, so remote players also see
            // the arrow vanish.
            data.onPlayArrowDestroyedEffectRPC = (Vector3 position) =>
            {
                this.particlePool.PlayEffectAt(data.arrowDestroyEffect, position, Quaternion.identity, true);
            };

            this.arrowSpawner = new ArrowSpawner(
                data.arrowPrefab,
                data.poolSize,
                data.poolGrowthCount,
                data.reuseActiveInstances,
                data.forceDestroyOnLowPoolCount,
                data.forceDestroyLimit,
                pool,
                grabbableHandler,
                OnArrowSpawned,
                OnArrowGrabbedLocally,
                OnArrowDroppedLocally,
                OnArrowDestroyed);
            // Unsubscribed in Stop; the minigame would otherwise keep this handler alive and call
            // into it after removal.
            archeryMinigame.onScoreReset += OnArcheryMinigameReset;
        }
        
        /// <summary>
        /// Component should be destroyed now since it's been removed from the graph registry.
        /// </summary>
        public void Stop()
        {
            // Tears down the data first, then removes the handler's external subscriptions.
            data.Stop();

            // Un-register external callbacks
            archeryMinigame.onScoreReset -= OnArcheryMinigameReset;
            this.arrowSpawner.Stop();
        }

        /// <summary>
        /// Called when the archery minigame scores are reset.
        /// </summary>
        private void OnArcheryMinigameReset()
        {
            // Clear all active arrows currently stuck to the target
            for (int i = activeArrows.Count - 1; i >= 0; i--) 
            {
                ArrowData activeArrow = activeArrows[i];
                // Only the owner destroys, so each client clears its own target arrows and no
                // arrow gets two destroy requests.
                if (activeArrow.photonView.IsMine && activeArrow.arrowState == ArrowData.ArrowState.StuckToTarget)
                {
                    DestroyArrow(activeArrow, true);
                }
            }
        }

        /// <summary>
        /// Simulation tick for the active arrow duty cycle.
        /// </summary>
        public void Tick()
        {
            // Destroy arrows if they've been dropped for too long
            for (int i = 0; i < activeArrows.Count; i++)
            {
                ArrowData arrow = activeArrows[i];
                // Remote copies expire when their owner destroys them, not on this client's timer.
                if (!arrow.photonView.IsMine)
                {
                    continue;
                }

                switch (arrow.arrowState)
                {
                    case ArrowData.ArrowState.Dropped:
                    case ArrowData.ArrowState.Fired:
                    case ArrowData.ArrowState.Stuck:
                    case ArrowData.ArrowState.StuckToTarget:
                        arrow.lifeTime += Time.deltaTime;

                        if (arrow.lifeTime > data.lifeTime)
                        {
                            // Destroy Arrow
                            DestroyArrow(arrow, true);
                        }
                        break;
                    case ArrowData.ArrowState.Nocked:
                    case ArrowData.ArrowState.Grabbed:
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Called when a new arrow is spawned & ready to be used
        /// </summary>
        /// <param name="arrow"></param>
        private void OnArrowSpawned(ArrowData arrow)
        {
            if (!activeArrows.Contains(arrow))
            {
                this.activeArrows.Add(arrow);

                // Register callback for this specific instance
                arrow.onCollisionEnter = OnArrowCollisionEnter;
                // Links this handler to the arrow's proxy so OnPhotonSerializeView is called with
                // that arrow as the instance.
                arrow.photonObservableProxy.AddHandlerTarget(this, arrow);
            }
        }

        private void OnArrowDestroyed(ArrowData arrow)
        {
            if (activeArrows.Contains(arrow))
            {
                this.activeArrows.Remove(arrow);

                // Un-register callback for this specific instance
                arrow.onCollisionEnter = null;
                arrow.photonObservableProxy.RemoveHandlerTarget(this, arrow);
            }
        }

        // States 
        private void OnArrowGrabbedLocally(RGXR_Device device, ArrowData arrow)
        {
            arrow.lifeTime = 0;
            SetArrowState(arrow, ArrowData.ArrowState.Grabbed);

            // Any device other than Left is treated as the right hand.
            if (device == RGXR_Device.Left)
            {
                ArrowHeldInLeft = arrow;
            }
            else
            {
                ArrowHeldInRight = arrow;
            }
        }

        private void OnArrowDroppedLocally(ArrowData arrow)
        {
            SetArrowState(arrow, ArrowData.ArrowState.Dropped);

            // Both hands are checked because a single arrow could be recorded in either slot.
            if (ArrowHeldInLeft == arrow)
            {
                ArrowHeldInLeft = null;
            }

            if (ArrowHeldInRight == arrow)
            {
                ArrowHeldInRight = null;
            }
        }

        /// <summary>
        /// Get a new nocked arrow.
        /// </summary>
        /// <param name="bowColor"></param>
        /// <param name="position"></param>
        /// <param name="rotation"></param>
        /// <returns></returns>
        public ArrowData GetNewNockedArrow(ArcheryMinigame.BowColor bowColor, Vector3 position, Quaternion rotation)
        {
            var arrow = arrowSpawner.GetArrow(position, rotation);
            return NockArrow(arrow, bowColor);
        }

        /// <summary>
        /// Resets the lifetime and applies the bow colour before setting the state, so the
        /// serialized colour and the Nocked state go out together.
        /// </summary>
        public ArrowData NockArrow(ArrowData arrow, ArcheryMinigame.BowColor bowColor)
        {
            arrow.lifeTime = 0;
            arrow.firedFromBow = bowColor;
            UpdateColorToMatchBow(arrow, bowColor);

            SetArrowState(arrow, ArrowData.ArrowState.Nocked);

            return arrow;
        }

        /// <summary>
        /// Called when an arrow instance collides with something.
        /// </summary>
        /// <param name="arrow"></param>
        /// <param name="collision"></param>
        private void OnArrowCollisionEnter(ArrowData arrow, Collision collision)
        {
            // Instance must be locally owned in order to call Unity physics functions
            if (!arrow.photonView.IsMine)
                return;

            // A collider without an attached rigidbody counts as static scenery.
            bool isRigidbodyColliderStatic = collision.collider.attachedRigidbody == null;
            bool targetWasHit = false;

            if (arrow.debugCollision)
            {
                Debug.Log($"[Arrow {arrow.photonView.ViewID}] Collision with {collision.collider.gameObject.name}, is it static? {isRigidbodyColliderStatic}. Current arrow state is {arrow.arrowState}");
            }

            // Only collide with something if the arrow is not in a nocked or grabbed state
            if (arrow.arrowState != ArrowData.ArrowState.Dropped && (arrow.arrowState != ArrowData.ArrowState.Fired || !isRigidbodyColliderStatic))
            {
                return;
            }

            // Fire a raycast from the current position to verify that we hit a static-rigidbody object
            // Sometimes, like on corners, collisions won't trigger correctly 

            bool raycastResult = false;
            RaycastHit raycastHit = default;
            // Casts along the arrow's forward axis from its center of mass; only a static hit
            // within rayCastLength confirms the stick, and its normal is used for the rotation.
            int raycastHitCount = Physics.RaycastNonAlloc(arrow.centerOfMass.position, arrow.centerOfMass.transform.forward, raycastHits, arrow.rayCastLength);
            for (int i = 0; i < raycastHitCount; i++)
            {
                raycastHit = raycastHits[i];
                if (raycastHit.collider.attachedRigidbody == null)
                {
                    raycastResult = true;
                    break;
                }
            }

            if (!raycastResult)
            {
                return;
            }

            // A fired arrow that hits the score board earns the player points and sticks to the target
            for (int i = 0; i < raycastHitCount; i++)
            {
                var hit = raycastHits[i];
                // Only fired arrows score; a dropped arrow that lands on the target still sticks,
                // as Stuck, without points.
                if (hit.collider.gameObject.name == SCORE_BOARD_COLLIDER_NAME && arrow.arrowState == ArrowData.ArrowState.Fired)
                {
                    archeryMinigame.OnArrowHitTargetLocally(
                        arrow.firedFromBow,
                        arrow.photonView.ViewID,
                        hit.point,
                        arrow.firedFromPosition);
                    // Uses the target hit's normal instead of the first static hit, so the arrow
                    // aligns with the board.
                    raycastHit = hit;
                    targetWasHit = true;
                    break;
                }
            }

            // Set state here since we now know what kind of stuck state we're in
            SetArrowState(arrow, targetWasHit ? ArrowData.ArrowState.StuckToTarget : ArrowData.ArrowState.Stuck);

            // Rotate to face surface normal, and start the adjustment time
            // This occurs locally, but all arrows could adjust to the Stuck position since their positions are networked
            arrow.StartCoroutine(RotateToFaceSurface(arrow, raycastHit.normal));
        }

        private IEnumerator RotateToFaceSurface(ArrowData arrow, Vector3 surfaceNormal)
        {
            // Points the arrow into the surface, opposite the normal.
            Vector3 targetDirection = -surfaceNormal;
            Quaternion targetRotation = Quaternion.LookRotation(targetDirection);
            float timeLeft = arrow.stuckAdjustTime;
            Quaternion startRotation = arrow.transform.rotation;
            while (timeLeft > 0f)
            {
                Vector3 tipPositionBeforeRotation = arrow.arrowTip.position;

                // Maps elapsed time to 0..1; for example, with a stuckAdjustTime of 0.2 and
                // timeLeft of 0.05, the curve is sampled at 0.75. LerpUnclamped lets curve values
                // outside 0..1 overshoot.
                float rotationProportion = arrow.stuckAnimationCurve.Evaluate(1 - (timeLeft / arrow.stuckAdjustTime));
                arrow.transform.rotation = Quaternion.LerpUnclamped(startRotation, targetRotation, rotationProportion);

                // Move the transform such that the tip position remains the same
                Vector3 tipOffsetFromRotation = tipPositionBeforeRotation - arrow.arrowTip.position;
                arrow.transform.position += tipOffsetFromRotation;

                // The last frame can end before the curve reaches 1, so the final rotation may
                // stop short of the target.
                timeLeft -= Time.deltaTime;
                yield return null;
            }
        }

        /// <summary>
        /// Destroy the arrow instance when it is either being destroyed under circumstances where the archery game should not spawn a new one,
        /// or when it's being returned to some form of object pool.
        /// </summary>
        public void DestroyArrow(ArrowData arrow, bool playEffect = false)
        {
            if (playEffect)
            {
                // Position is captured before the arrow is returned to the spawner.
                this.data.photonView.RPC(nameof(ArrowHandlerData.BowserPlayArrowDestroyedEffectRPC), RpcTarget.All,
                    arrow.centerOfMass.transform.position);
            }
            
            this.arrowSpawner.ReturnArrow(arrow);
        }

        public void LaunchArrow(ArrowData nockedArrow, float force, Vector3 direction)
        {
            SetArrowState(nockedArrow, ArrowData.ArrowState.Fired);

            // Recorded at release and passed to scoring when the target is hit.
            nockedArrow.firedFromPosition = nockedArrow.transform.position;
            nockedArrow.arrowRigidbody.AddForce(force * direction, ForceMode.Impulse);
        }

        public void DropArrow(ArrowData nockedArrow)
        {
            SetArrowState(nockedArrow, ArrowData.ArrowState.Dropped);
        }

        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info, UnityEngine.Object instance)
        {
            ArrowData arrow = (ArrowData) instance;

            // Send parameters to the server
            if (stream.IsWriting)
            {
                // The write and read order must match: state first, then bow colour, both as ints.
                stream.SendNext((int)arrow.arrowState);
                stream.SendNext((int)arrow.firedFromBow);
                return;
            }

            // Receive parameters from the server
            ArrowData.ArrowState prevState = arrow.arrowState;
            ArrowData.ArrowState newState = (ArrowData.ArrowState)(int)stream.ReceiveNext();

            ArcheryMinigame.BowColor prevColor = arrow.firedFromBow;
            ArcheryMinigame.BowColor newColor = (ArcheryMinigame.BowColor)(int)stream.ReceiveNext();

            // Only applies changes, so unchanged state does not re-fire side effects every
            // serialization tick.
            if (prevColor != newColor)
            {
                arrow.firedFromBow = newColor;
                UpdateColorToMatchBow(arrow, newColor);
            }

            if (prevState != newState)
            {
                SetArrowState(arrow, newState);
            }
        }

        private void UpdateColorToMatchBow(ArrowData arrow, ArcheryMinigame.BowColor firedFromBow)
        {
            var colorIndex = (int)firedFromBow;
            // Enum value indexes the material and trail arrays, so both need an entry for every
            // BowColor.
            arrow.arrowRenderer.sharedMaterial = arrow.arrowColorMaterials[colorIndex];

            var trailMain = arrow.arrowTrailSystem.main;
            trailMain.startColor = new ParticleSystem.MinMaxGradient(arrow.trailColors[colorIndex]);
        }

        private void SetArrowState(ArrowData arrow, ArrowData.ArrowState newState)
        {
            ArrowData.ArrowState prevState = arrow.arrowState;
            arrow.arrowState = newState;

            // Nocked arrows follow the bow locally on each client, so transform and rigidbody sync
            // are turned off while nocked, and grabbing is blocked so the string can be pulled
            // instead.
            bool shouldTransformSync = newState != ArrowData.ArrowState.Nocked;
            arrow.transformView.enabled = shouldTransformSync;
            arrow.rigidbodyView.enabled = shouldTransformSync;

            arrow.grabbable.localGrabbingEnabled = newState != ArrowData.ArrowState.Nocked;

            switch (newState)
            {
                case ArrowData.ArrowState.Dropped:
                case ArrowData.ArrowState.Fired:
                    arrow.arrowRigidbody.isKinematic = false;
                    arrow.arrowRigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
                    // Dropped and Fired share this case, so the trail burst is skipped only when
                    // an already-fired arrow is set to Fired again.
                    if (prevState != ArrowData.ArrowState.Fired)
                    {
                        arrow.arrowTrailSystem.Emit(1);
                    }
                    break;
                case ArrowData.ArrowState.Nocked:
                    arrow.arrowRigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
                    arrow.arrowRigidbody.isKinematic = true;
                    if (prevState != ArrowData.ArrowState.Nocked)
                    {
                        BowserMotherbrainTriggerHandler.OnArrowNocked(arrow.transform);
                    }
                    break;
                case ArrowData.ArrowState.Grabbed:
                    if (prevState == ArrowData.ArrowState.Stuck ||
                        prevState == ArrowData.ArrowState.StuckToTarget)
                    {
                        // We're grabbing an arrow back from a sticky state
                        BowserMotherbrainTriggerHandler.OnStickyArrowDeattach(arrow.arrowTip.transform);
                    }
                    break;
                case ArrowData.ArrowState.Stuck:
                case ArrowData.ArrowState.StuckToTarget:
                    arrow.arrowRigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
                    arrow.arrowRigidbody.isKinematic = true;
                    break;
            }

            bool nextIsSticky = newState == ArrowData.ArrowState.Stuck || newState == ArrowData.ArrowState.StuckToTarget;

            // Guarded by the state change so re-applying Stuck from the network does not repeat
            // the attach event or the hit effect.
            if (prevState != newState && nextIsSticky)
            {
                BowserMotherbrainTriggerHandler.OnStickyArrowAttach(arrow.arrowTip.transform);
                if (prevState == ArrowData.ArrowState.Fired)
                {
                    Transform tipTransform = arrow.arrowTip;
                    // Hit effects are indexed by bow colour, like the arrow materials.
                    particlePool.PlayEffectAt(data.arrowHitEffects[(int)arrow.firedFromBow], tipTransform.position, tipTransform.rotation, true);
                }
            }
        }
    }
}
