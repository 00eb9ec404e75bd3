using Fidelity.Singleton;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Boardgame.PrefabRegistries
{
    /// <summary>
    /// Pool for acquiring and releasing instances linking and storing the prefab the instance was instantitated from for easy comparison and reuse.
    /// Releases instances on the instance basis when it becomes ready.
    /// </summary>
    public class GameObjectPool : StartupSingleInstanceBehaviour<GameObjectPool>
    {
        override public void Init()
        {
        }
        /// <summary>
        /// Runs only while enabled; the release calls turn it back on when they queue work.
        /// </summary>
        void Update()
        {
            FlushPendingRelease();
            // Turning off in the same frame the queues empty keeps Update from polling every frame
            // when nothing is waiting.
            if (HasPendingRelease == false)
            {
                /// Disable to save performance.
                //  This assumes ReleaseAfterTime and ReleaseGameObjectWhenFinished would
                //  not be always called directly after each other without yielding the frame inbetween.
                enabled = false;
            }
        }

        /// <summary>
        /// Instances of prefabs in the pool.
        /// The key is the prefab the instance was created from and the value
        /// is list of active and released instances.
        /// </summary>
        Dictionary<GameObject, Pool> caches = new Dictionary<GameObject, Pool>();

        /// <summary>
        /// List of monitored game objects with particles that is released after particle finish playing.
        /// </summary>
        List<PooledGameObject> pendingRelease = new List<PooledGameObject>();
        List<DelayedRelese> delayedRelease = new List<DelayedRelese>();

        /// <summary>
        /// True while either queue, particle-finished or timed, still holds entries.
        /// </summary>
        public bool HasPendingRelease => pendingRelease.Count > 0 || delayedRelease.Count > 0;

        /// <summary>
        /// Pool element that stores instances created from a particular prefab.
        /// </summary>
        class Pool
        {
            /// <summary>
            /// Instances of the prefab that are currently in use.
            /// </summary>
            public List<GameObject> active = new List<GameObject>();
            /// <summary>
            /// Instances of the prefab that are disabled and ready to get reused.
            /// </summary>
            public List<GameObject> disabled = new List<GameObject>();
        }
        /// <summary>
        /// Returns a reusable or new instance of a given prefab.
        /// </summary>
        /// <param name="prefab">Prefab that should be instantiated.</param>
        /// <param name="parent">Transform parent that the instance should be attached to.</param>
        /// <param name="name">Name of for the instance. If an instance is reused the name is not changed.</param>
        /// <returns></returns>
        public PooledGameObject AquireGameObject(GameObject prefab, Transform parent = null, string name = "")
        {
            if (prefab == null)
            {
                // A null prefab cannot serve as a dictionary key, so it is rejected up front.
                throw new ArgumentNullException("prefab is null");
            }

            if (parent == null)
            {
                // Falls back to the shared holder from the game context; that holder may itself be
                // null if its object has been destroyed.
                parent = gameContext.prefabRegistry.DefaultSpawnHolder;
            }

            if (!caches.TryGetValue(prefab, out var pool))
            {
                pool = new Pool();
                caches.Add(prefab, pool);
            }
            var pooledObject = default(GameObject);
            // Disabled entries whose objects were destroyed compare equal to null and are dropped
            // here until a live one is found or the list empties.
            while (pool.disabled.Count > 0 && pooledObject == null)
            {
                var index = pool.disabled.Count - 1;
                pooledObject = pool.disabled[index];
                pool.disabled.RemoveAt(index);
            }
            if (pooledObject != null)
            {
                // A reused instance is reset to the prefab's local transform so leftovers from its
                // last use do not carry over.
                pooledObject.transform.SetParent(parent);
                pooledObject.transform.localPosition = prefab.transform.localPosition;
                pooledObject.transform.localRotation = prefab.transform.localRotation;
                pooledObject.transform.localScale = prefab.transform.localScale;
            }
            else
            {
                pooledObject = GameObject.Instantiate(prefab, parent);
                if (!string.IsNullOrEmpty(name))
                {
                    // Suffix is the pool's size before this add, e.g. 2 active and 1 disabled
                    // named "Hit" gives "Hit3".
                    pooledObject.name = name + (pool.active.Count + pool.disabled.Count);
                }
                // Only fresh instances are added to active; a reused one is not added back here.
                pool.active.Add(pooledObject);
            }
            pooledObject.SetActive(true);
            return new PooledGameObject(prefab, pooledObject);
        }

        /// <summary>
        /// Releases an instance and stores it for later reuse.
        /// GameObject should not be managed after calling this function, use prefab to aquire a new instance.
        /// If gameObject is marked for pending release it will be cancelled.
        /// </summary>
        /// <param name="cached">Obtained cached reference.</param>
        public void ReleaseGameObject(PooledGameObject cached)
        {
            // A default PooledGameObject has no prefab; releasing it with no object is a no-op,
            // but with a live object it is an error.
            if (cached.prefab == null)
            {
                if (cached.gameObject != null)
                {
                    throw new Exception("PooledGameObject prefab is null but has a live gameObject!!!");
                }
                else
                {
                    return;
                }
            }
            if (!caches.TryGetValue(cached.prefab, out var pool))
            {
                pool = new Pool();
                caches.Add(cached.prefab, pool);
            }
            // Swap-remove: the match is overwritten by the last element and the tail dropped,
            // shrinking lastIndex so the scan stops at the new end.
            for (int i = 0, lastIndex = pool.active.Count; i < lastIndex; ++i)
            {
                if (pool.active[i] == cached.gameObject)
                {
                    pool.active[i++] = pool.active[lastIndex = lastIndex - 1];
                    pool.active.RemoveAt(lastIndex);
                }
            }
            // A destroyed object is removed from active but not kept for reuse.
            if (cached.gameObject == null)
            {
                return;
            }
            if (!pool.disabled.Contains(cached.gameObject))
            {
                pool.disabled.Add(cached.gameObject);
            }
            // Deactivation comes after adding to disabled so the object is already in the list the
            // next acquire reads.
            cached.gameObject.SetActive(false);
        }

        /// <summary>
        /// Marks an instance for pending release. When instance completes all
        /// actions it can release itself by executing FlushPendingRelease.
        /// </summary>
        /// <param name="cached">Obtained cached reference.</param>
        public void ReleaseGameObjectWhenFinished(PooledGameObject cached)
        {
            // The same entry can be queued more than once; each flush entry releases it again.
            pendingRelease.Add(cached);
            enabled = true;
        }

        class DelayedRelese
        {
            public PooledGameObject cachedObject;
            public float secondsLeft;
            public DelayedRelese(PooledGameObject cachedObject, float secondsLeft)
            {
                this.cachedObject = cachedObject;
                this.secondsLeft = secondsLeft;
            }
        }
        public void ReleaseAfterTime(PooledGameObject cached, float seconds)
        {
            delayedRelease.Add(new DelayedRelese(cached, seconds));
            enabled = true;
        }
        /// <summary>
        /// Check the pending release and release then if the instance has become ready.
        /// This check if the any of all sub instances has a particle system that is playing.
        /// </summary>
        public void FlushPendingRelease()
        {
            // Destroyed objects are removed with swap-remove; i is stepped back so the swapped-in
            // entry is checked in the same pass.
            for (int i = 0, count = pendingRelease.Count; i < count; ++i)
            {
                if (pendingRelease[i].gameObject == null)
                {
                    Debug.LogWarning("ParticleSystem GameObject set for pending release has been destroyed and cannot be reused " + pendingRelease[i].prefab + ".");
                    pendingRelease[i--] = pendingRelease[count = count - 1];
                    pendingRelease.RemoveAt(count);
                    continue;
                }
                // Includes inactive children only as GetComponentsInChildren does by default, so
                // systems under inactive children are not checked.
                var particelSystems = pendingRelease[i].gameObject.GetComponentsInChildren<ParticleSystem>();
                int j = 0;
                var jMax = particelSystems.Length;
                for (; j < jMax; ++j)
                {
                    // Abort if found active
                    if (particelSystems[j].isPlaying)
                    {
                        break;
                    }
                }
                // j reaching jMax means no child system is playing, including when there are no
                // particle systems at all.
                if (j == jMax)
                {
                    // Release if no active particles found
                    ReleaseGameObject(pendingRelease[i]);
                    pendingRelease[i--] = pendingRelease[count = count - 1];
                    pendingRelease.RemoveAt(count);
                }
            }
            if (delayedRelease.Count == 0)
            {
                return;
            }
            // Walks backward so RemoveAt does not shift entries still to be visited.
            for (int i = delayedRelease.Count - 1; i >= 0; i--)
            {
                // Counts down with scaled frame time, so a paused time scale also pauses delayed
                // releases.
                delayedRelease[i].secondsLeft -= Time.deltaTime;
                // Zero or negative delays release on the first flush after being queued.
                if (delayedRelease[i].secondsLeft <= 0)
                {
                    ReleaseGameObject(delayedRelease[i].cachedObject);
                    delayedRelease.RemoveAt(i);
                }
            }
        }
    }

    /// <summary>
    /// Struct for easely comparing a spawned gameobject with a prefab and
    /// for releasing the spawned gameobject when no longer needed.
    /// </summary>
    public struct PooledGameObject
    {
        /// <summary>
        /// Prefab that the GameObject was instantiated from.
        /// </summary>
        public GameObject prefab { get; private set; }
        /// <summary>
        /// GameObject that was instantiated from the prefab and can be reused for other instances of the prefab on relase.
        /// </summary>
        public GameObject gameObject { get; private set; }
        /// <summary>
        /// Chaining to this() is needed so auto-properties are assigned before use inside a struct
        /// constructor.
        /// </summary>
        public PooledGameObject(GameObject prefab, GameObject gameObject) : this()
        {
            this.prefab = prefab;
            this.gameObject = gameObject;
        }
    }
}
