/*
 * On wake, sets its GameObject's active state from the first list entry whose platform matches the
 * selected platform. If no entry matches, it applies the fallback state only when the fallback
 * flag is on; otherwise it leaves the object as it is.
 */
using System;
using System.Collections.Generic;
using Boardgame.NonVR.Ui;
using UnityEngine;
using UnityEngine.Serialization;

namespace Boardgame
{
    public class ChangeActiveStateOnSpecificPlatforms : MonoBehaviour
    {
        /// <summary>
        /// Scanned in order, so when a platform appears twice only the first entry counts.
        /// </summary>
        [Header("Change this GameObject active state on those platforms")]
        [ArrayElementTitle("Platform")]
        [SerializeField] List<GameObjectActiveState> changeActiveState;
        
        [FormerlySerializedAs("disableOnUndefinedPlatforms")]
        [Header("If current platform is not defined in changeActiveState list then this GameObject will be disabled")]
        [SerializeField] bool changeStateOnUndefinedPlatforms;
        /// <summary>
        /// The fallback state is hidden in the inspector unless the flag above is on.
        /// </summary>
        [DrawIf("changeStateOnUndefinedPlatforms", true, DrawIfAttribute.DisablingType.DontDraw)]
        [SerializeField] bool stateOnUndefinedPlatforms;
        
        void Awake()
        {
            foreach (var platformActiveState in changeActiveState)
            {
                if (MotherbrainGlobalVars.SelectedPlatform == platformActiveState.Platform)
                {
                    // When the object is being turned off, its ShowOnlyInGamepadMode component, if
                    // present, is destroyed first.
                    if (!platformActiveState.IsActive)
                    {
                        var showOnlyInGamepadMode = GetComponent<ShowOnlyInGamepadMode>();
                        if (showOnlyInGamepadMode != null)
                        {
                            Destroy(showOnlyInGamepadMode);
                        }
                    }
                    
                    gameObject.SetActive(platformActiveState.IsActive);
                    return;
                }
            }

            if (changeStateOnUndefinedPlatforms)
            {
                gameObject.SetActive(stateOnUndefinedPlatforms);
            }
        }

        [Serializable]
        struct GameObjectActiveState
        {
            public MotherbrainPlatform Platform; 
            public bool IsActive;
        }
    }
}
