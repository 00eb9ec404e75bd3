/*
 * Collects the inspector-assigned components that implement IAmbientEvent into a list during
 * Awake, logging and skipping any entry that does not implement it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Boardgame.AmbientEvents
{
    public class AmbientEventProvider : MonoBehaviour, IAmbientEventProvider
    {
        private const string LOG_CAT = "AmbientEventProvider";

        [SerializeField]
        [Header("All entries require an IAmbientEvent component")]
        private MonoBehaviour[] ambientEventMonoBehaviours;

        private readonly List<IAmbientEvent> ambientEvents = new List<IAmbientEvent>();

        private void Awake()
        {
            foreach (MonoBehaviour monoBehaviour in ambientEventMonoBehaviours)
            {
                if (monoBehaviour is not IAmbientEvent ambientEvent)
                {
                    LogError($"No IAmbientEvent component found on gameObject '{monoBehaviour.gameObject.name}'.");
                    continue;
                }
                
                ambientEvents.Add(ambientEvent);
            }
        }

        /// <summary>
        /// Returns the internal list itself, so it is filled only after Awake has run and any
        /// change a caller makes affects this provider too.
        /// </summary>
        public List<IAmbientEvent> GetAmbientEvents()
        {
            return ambientEvents;
        }

        private void LogError(string msg)
        {
            Debug.LogError($"{LOG_CAT}: {msg}");
        }
    }
}
