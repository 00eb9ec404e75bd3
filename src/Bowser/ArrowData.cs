/*
 * A networked arrow that keeps its references, tuning and per-flight state, and forwards
 * collision, pool lifecycle and destroy-request events to callbacks that a controller assigns. As
 * an IBowserPhotonPrefabPoolListener it is told when its pool entry is instantiated, destroyed or
 * unloaded. Unload runs Stop, which halts the observable proxy and clears all four callbacks so a
 * pooled instance keeps no handlers from earlier use.
 */
using Bowser.Core;
using Photon.Pun;
using System;
using UnityEngine;

namespace Bowser
{
    public class ArrowData : MonoBehaviour, IBowserPhotonPrefabPoolListener
    {
        public enum ArrowState
        {
            None,
            Dropped,
            Nocked,
            Fired,
            Stuck,
            StuckToTarget,
            Grabbed
        }

        [Header("References")]
        public BowserPhotonPrefabPoolEntry poolEntry;
        public PhotonObservableProxy photonObservableProxy;
        public BowserPhotonTransformView transformView;
        public PhotonRigidbodyView rigidbodyView;
        public Transform arrowTransform;
        public Transform arrowTip;
        public Transform centerOfMass;
        public GrabbableData grabbable;
        public Rigidbody arrowRigidbody;
        public PhotonView photonView;
        public MeshRenderer arrowRenderer;
        public Material[] arrowColorMaterials;

        [Header("Settings")]
        public float rayCastLength;
        public float stuckAdjustTime = 2f; 
        public AnimationCurve stuckAnimationCurve;

        [Header("Trail")]
        public ParticleSystem arrowTrailSystem;
        public Color[] trailColors;

        [Header("Debug")]
        public bool debugCollision;

        public Action<ArrowData, Collision> onCollisionEnter;
        public Action<ArrowData> onPoolInstantiate;
        public Action<ArrowData> onPoolDestroy;
        public Action<ArrowData> onBowserDestroyPooledInstanceRequest;

        /// <summary>
        /// These fields hold runtime state only and are excluded from serialization. ArrowSpawner
        /// sorts arrows by lifeTime when reusing or force-destroying them, and only arrows whose
        /// lifeTime is above zero qualify.
        /// </summary>
        [NonSerialized] public ArrowData.ArrowState arrowState;
        [NonSerialized] public float lifeTime;
        [NonSerialized] internal ArcheryMinigame.BowColor firedFromBow;
        [NonSerialized] public Vector3 firedFromPosition;

        private void OnCollisionEnter(Collision collision)
        {
            onCollisionEnter?.Invoke(this, collision);
        }

        /// <summary>
        /// ArrowSpawner sends this to all clients when it forces destruction, and each client hands
        /// the arrow to its own assigned handler.
        /// </summary>
        [PunRPC]
        public void BowserDestroyPooledInstanceRequestRPC() => onBowserDestroyPooledInstanceRequest?.Invoke(this);

        public void OnPoolInstantiate()
        {
            onPoolInstantiate?.Invoke(this);
        }

        public void OnPoolDestroy()
        {
            onPoolDestroy?.Invoke(this);
        }

        void IBowserPhotonPrefabPoolListener.OnPoolUnload()
        {
            Stop();
        }

        public void Stop()
        {
            photonObservableProxy.Stop();
            onCollisionEnter = null;
            onPoolInstantiate = null;
            onPoolDestroy = null;
            onBowserDestroyPooledInstanceRequest = null;
        }
    }
}
