// Stand-in for the studio library's singletons (Fidelity.Singleton): plain working replacement.
using UnityEngine;

namespace Fidelity.Singleton
{
    /// <summary>One lazily created instance of a plain class, shared by the whole process.</summary>
    public class Singleton<T> where T : class, new()
    {
        static readonly object s_Lock = new object();
        static T s_Instance;

        public static T Instance => GetInstance();

        public static T GetInstance()
        {
            lock (s_Lock)
            {
                if (s_Instance == null) s_Instance = new T();
                return s_Instance;
            }
        }
    }

    /// <summary>A behaviour of which one instance is registered at a time: registered in Awake, cleared in OnDestroy.</summary>
    public class SingleInstanceBehavior<T> : MonoBehaviour where T : SingleInstanceBehavior<T>
    {
        static T s_Instance;

        /// <summary>The registered instance; before any has woken, one found among the live objects; otherwise null.</summary>
        public static T Instance => GetInstance();

        public static T GetInstance()
        {
            if (s_Instance != null && s_Instance) return s_Instance;
            s_Instance = null;
            return FindObjectOfType<T>();
        }

        public virtual void Awake()
        {
            if (s_Instance != null && s_Instance && s_Instance != this)
            {
                Debug.LogWarning($"A second {typeof(T).Name} woke while one is registered; the first stays registered.", this);
                return;
            }
            s_Instance = (T)this;
        }

        public virtual void OnDestroy()
        {
            if (ReferenceEquals(s_Instance, this)) s_Instance = null;
        }
    }
}
