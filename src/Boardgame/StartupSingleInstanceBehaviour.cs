/*
 * Keeps one static instance per concrete T, since each closed generic type has its own static
 * field: InternalSetup stores the object and OnDestroy clears it.
 */
using UnityEngine;

namespace Boardgame
{
    /// <summary>
    /// Every class that should only have one instance should inherit from StartupSingleInstanceBehaviour
    /// </summary>
    public abstract class StartupSingleInstanceBehaviour<T> : StartupBehaviour where T : StartupSingleInstanceBehaviour<T>
    {
        private static T instance;
        private static string noInstanceMessage = string.Format("No instance of {0}", typeof(T));

        public static T Instance { get { return instance; } }

        public override void InternalSetup()
        {
            instance = (T) this;
        }

        public static T GetInstance()
        {
            return instance;
        }

        public virtual void OnDestroy()
        {
            // Overrides, such as InputControllersDetection's, call this base so the static
            // reference does not outlive the object.
            instance = null;
        }
    }
}
