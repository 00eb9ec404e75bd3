using System;
using UnityEngine;

namespace Utils
{
    /// <summary>
    /// Refers to a GameObject without keeping it alive; once the object is collected or destroyed the
    /// reference reads as null.
    /// </summary>
    public class GameObjectWeakReference
    {
        private readonly WeakReference<GameObject> reference;

        public GameObjectWeakReference(GameObject gameObject)
        {
            reference = new WeakReference<GameObject>(gameObject);
        }

        public GameObject GameObject => reference.TryGetTarget(out GameObject target) && target != null ? target : null;

        public Transform Transform
        {
            get
            {
                GameObject target = GameObject;
                return target != null ? target.transform : null;
            }
        }
    }
}
