using System;
using Boardgame.Data;
using Boardgame.Networking;
using Boardgame.PrefabRegistries;
using Boardgame.Rendering;
using Boardgame.Sequence;
using Boardgame.SerializableEvents;
using UnityEngine;

namespace Boardgame
{
    /// <summary>Houses the end game tree's chest logic and interface.
    /// 
    /// IMPORTANT
    /// 
    /// When using multi-locking, the chest needs to have one key per lock.
    /// Each key must currently be in a position so that the key's animatingspiritbookpiece component
    /// will end up in that position without any animation. So in practice keys start on
    /// the lock they will be inserted into when the chest opens.
    /// </summary>
    public class ForestEndGameChest : MonoBehaviour, IEndGameChest
    {
        /// <summary>
        /// The key hovers this many world units above its lock before it enters, within a range of
        /// 0 to 20.
        /// </summary>
        [SerializeField] [Range(0, 20)] private float keyHeightAboveLock = 5f;
        /// <summary>
        /// Each lock index maps to one key. Keys are expected to start at the lock they will open.
        /// </summary>
        [SerializeField] Transform[] lockPositionTransforms;
        [SerializeField] GameObject[] firstLidGameObjects;

        public Vector3 GetKeyPositionBeforeEnteringLock(int lockIndex)
        {
            return GetLockPosition(lockIndex) + new Vector3(0, keyHeightAboveLock, 0);
        }

        public Vector3 GetLockPosition(int lockIndex)
        {
            return GetLockTransform(lockIndex).position;
        }

        public void InactivateFirstLidObjects()
        {
            ToggleFirstLidGameobjectsOnOrOff(false);
        }

        public void ActivateFirstLidObjects()
        {
            ToggleFirstLidGameobjectsOnOrOff(true);
        }

        private void ToggleFirstLidGameobjectsOnOrOff(bool isOn)
        {
            // A chest with no lid objects assigned is skipped without an error.
            if (firstLidGameObjects == null)
                return;

            foreach (var gameObject in firstLidGameObjects)
            {
                gameObject.SetActive(isOn);
            }
        }

        public Transform GetLockTransform(int lockIndex)
        {
            var lockCount = lockPositionTransforms.Length;
            // With no locks configured, the chest's own transform is returned so that callers
            // always receive a usable position.
            if (lockCount == 0)
            {
                Debug.LogError("ForestEndGameChest: No lock positions configured. Returning transform position instead.");
                return transform;
            }
            // An out-of-range index logs an error and falls back to lock 0, rather than throwing.
            if (lockIndex < 0 || lockIndex >= lockCount)
            {
                Debug.LogError(string.Format("ForestEndGameChest: lockIndex ({0}) out of range (lock count is {1}). Returning first lock position instead.", lockIndex, lockCount));
                return lockPositionTransforms[0];
            }
            return lockPositionTransforms[lockIndex];
        }
        
        public SequenceNode CreateOpenChestSequence()
        {
            // This chest supplies no open sequence, so callers receive null.
            return null;
        }
    }
}
