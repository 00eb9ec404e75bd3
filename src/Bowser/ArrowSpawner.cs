/*
 * Spawns networked arrows from a BowserPhotonPrefabPool and recycles or trims them when the pool
 * runs low. The constructor creates the pool with OnNewArrowInstanceInPool as its per-instance
 * callback. That callback records every instance in allInstances and wires the instance's pool and
 * grab events to the callbacks passed in. GetArrow uses allInstances and the pool's remaining
 * count to choose between a new PhotonNetwork.Instantiate, moving an existing owned arrow, and
 * asking other arrows to destroy themselves.
 */
using Bowser.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using UnityEngine;

namespace Bowser
{
	public class ArrowSpawner
	{

		/// <summary>
		/// Holds every arrow the pool has created, active or not. Entries are added here but never
		/// removed.
		/// </summary>
		List<ArrowData> allInstances;
        List<ArrowData> sortedByLifeTime = new List<ArrowData>();

        BowserPhotonPrefabPool prefabPool;
        string prefabName;
        GrabbableHandler grabbableHandler;

        int poolSize;
        bool reuseActiveInstances;
        int forceDestroyLimit;
        bool forceDestroyOnLowPoolCount;

        Action<ArrowData> onArrowSpawned;
        Action<RGXR_Device, ArrowData> onArrowGrabbedLocally;
        Action<ArrowData> onArrowDroppedLocally;
        Action<ArrowData> onArrowDestroyed;

        public ArrowSpawner(
            ArrowData arrowPrefab,
            int poolSize,
            int poolGrowthCount,
            bool reuseActiveInstances,
            bool forceDestroyOnLowPoolCount,
            int forceDestroyLimit,
            BowserPhotonPrefabPool prefabPool,
            GrabbableHandler grabbableHandler,

            Action<ArrowData> onArrowSpawned,
            Action<RGXR_Device, ArrowData> onArrowGrabbedLocally,
            Action<ArrowData> OnArrowDroppedLocally,
            Action<ArrowData> onArrowDestroyed)
        {
            this.prefabPool = prefabPool;
            this.grabbableHandler = grabbableHandler;

            this.poolSize = poolSize;
            this.forceDestroyLimit = forceDestroyLimit;
            this.reuseActiveInstances = reuseActiveInstances;
            this.forceDestroyOnLowPoolCount = forceDestroyOnLowPoolCount;

            this.onArrowSpawned = onArrowSpawned;
            this.onArrowGrabbedLocally = onArrowGrabbedLocally;
            this.onArrowDroppedLocally = OnArrowDroppedLocally;
            this.onArrowDestroyed = onArrowDestroyed;

            prefabName = arrowPrefab.gameObject.name;

            allInstances = new List<ArrowData>();

            // This call comes last so that the fields the pool callback relies on are already set,
            // in case the pool creates instances during the call.
            prefabPool.CreatePool(arrowPrefab.poolEntry, poolSize, poolGrowthCount, OnNewArrowInstanceInPool);
        }

		public void Stop()
		{
            onArrowSpawned = null;
            onArrowGrabbedLocally = null;
            onArrowDroppedLocally = null;
            onArrowDestroyed = null;
            prefabPool.Stop();
        }

		#region Pool

		void OnNewArrowInstanceInPool(BowserPhotonPrefabPoolEntry instance)
        {
            var arrow = (ArrowData)instance.primaryComponent;

            allInstances.Add(arrow);

            arrow.onPoolInstantiate = onArrowSpawned;
            arrow.onPoolDestroy = onArrowDestroyed;

            arrow.arrowRigidbody.centerOfMass = arrow.centerOfMass.localPosition;
            grabbableHandler.RegisterGrabbableInstance(arrow.grabbable);

            // The lambdas capture this arrow so each grabbable reports its own instance. The
            // grab's first argument is ignored.
            arrow.grabbable.OnGrabBegin += (lp, device) => OnArrowedGrabbedLocally(device, arrow); 
            arrow.grabbable.OnGrabEnd += (_) => OnArrowDroppedLocally(arrow);
        }

        void OnArrowedGrabbedLocally(RGXR_Device device, ArrowData arrow)
        {
            onArrowGrabbedLocally?.Invoke(device, arrow);
        }

        void OnArrowDroppedLocally(ArrowData arrow)
        {
            onArrowDroppedLocally?.Invoke(arrow);
        }

        public ArrowData GetArrow(Vector3 position, Quaternion rotation)
		{
            ArrowData instance = null;

            sortedByLifeTime.Clear();
            var availableInstances = prefabPool.NumberOfInstancesLeft(prefabName);
            var alliveInstances = 0;
            for (int i = 0; i < allInstances.Count; i++)
            {
                var arrow = allInstances[i];
                if (arrow.gameObject.activeInHierarchy)
                {
                    alliveInstances++;
                }
            }
            // Active instances are counted directly instead of relying on the pool. For example,
            // with poolSize 20 and 21 arrows active, the pool counts as extended even if it still
            // reports free entries.
            bool poolExtended = alliveInstances > poolSize;

            // Sorting happens only when the pool is low or extended. Otherwise sortedByLifeTime
            // stays empty after the Clear above, and both the reuse search and the force-destroy
            // loop find nothing.
            if (availableInstances <= forceDestroyLimit || poolExtended)
			{
                sortedByLifeTime = allInstances.OrderByDescending(d => d.lifeTime).ToList();
			}

            if (availableInstances > 0 && !poolExtended)
            {
                var localInstance = PhotonNetwork.Instantiate(prefabName, position, rotation, 0);

                instance = localInstance.GetComponent<ArrowData>();
            }
            else if (reuseActiveInstances)
            {
                // Need to manually find an instance

                var index = -1;
                // Arrows are checked in order of largest lifeTime first. The first one that is
                // active, has a lifeTime above zero and is owned by this client is taken.
                for (int i = 0; i < sortedByLifeTime.Count; i++)
                {
                    var arrow = sortedByLifeTime[i];
                    if (!arrow.gameObject.activeInHierarchy) continue;

                    var lifeTime = arrow.lifeTime;
                    if (lifeTime <= 0) continue;

                    if (!arrow.photonView.IsMine) continue;

                    index = i;
                    break;
                }

                // Element found
                if (index != -1)
                {
                    instance = sortedByLifeTime[index];
                    instance.transform.SetPositionAndRotation(position, rotation);
                    // Removing this arrow from the list stops the force-destroy loop below from
                    // requesting destruction of the arrow just handed out.
                    sortedByLifeTime.RemoveAt(index);
                }
            }
           
            // This is the fallback when reuse is off or no candidate qualified. A new instance is
            // created even if the pool is empty or extended.
            if (instance == null)
            {
                var localInstance = PhotonNetwork.Instantiate(prefabName, position, rotation, 0);
                instance = localInstance.GetComponent<ArrowData>();
            }

			bool requestForceDestroy = forceDestroyOnLowPoolCount && (availableInstances <= forceDestroyLimit || poolExtended);

			// When forcing is enabled and the pool is low or extended, destruction is requested
			// for up to 4 arrows if extended and 2 otherwise. For example, 21 active arrows with
			// poolSize 20 gives four requests.
			if (requestForceDestroy)
			{
                // The force destroy limit has been reached, we will request the destruction of X instances
                int destroyCount = poolExtended ? 4 : 2;


                for (int i = 0; i < sortedByLifeTime.Count; i++)
                {
                    var arrow = sortedByLifeTime[i]; 
                    if (!arrow.gameObject.activeInHierarchy) continue;

                    var lifeTime = arrow.lifeTime;
                    if (lifeTime <= 0) continue;
                    
                    // Unlike reuse, this loop does not check ownership. The RPC reaches all
                    // clients. destroyCount counts requests sent, so fewer go out if the list runs
                    // out first.
                    arrow.photonView.RPC(nameof(ArrowData.BowserDestroyPooledInstanceRequestRPC), RpcTarget.All);
                    
                    destroyCount -= 1;
                    if (destroyCount == 0) break;
                }
            }

            return instance;
        }

        public void ReturnArrow(ArrowData nockedArrow)
		{
            PhotonNetwork.Destroy(nockedArrow.photonView);
        }

        #endregion Pool
    }
}
