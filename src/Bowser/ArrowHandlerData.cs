/*
 * Inspector settings and an RPC entry point for arrow handling: the prefab, lifetime, effect names
 * and pool options, whose names match ArrowSpawner's constructor parameters. It also has an RPC
 * that forwards the position for an arrow-destroyed effect to an assignable callback.
 */
using System;
using UnityEngine;
using Photon.Pun;

namespace Bowser
{
    public class ArrowHandlerData : MonoBehaviour
    {
        public ArrowData arrowPrefab;
        public PhotonView photonView;

        [Header("Pool Settings")]
        public float lifeTime = 10f;

        [Header("VFX")]
        public string arrowDestroyEffect;
        public string[] arrowHitEffects;

        public int poolSize;
        public int poolGrowthCount;
        public bool reuseActiveInstances;
        public bool forceDestroyOnLowPoolCount;
        public int forceDestroyLimit;

        public Action<Vector3> onPlayArrowDestroyedEffectRPC;

        [PunRPC]
        public void BowserPlayArrowDestroyedEffectRPC(Vector3 position) => onPlayArrowDestroyedEffectRPC?.Invoke(position);

        public void Stop()
        {
            onPlayArrowDestroyedEffectRPC = null;
        }
    }
}
