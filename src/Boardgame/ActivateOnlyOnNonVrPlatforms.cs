/*
 * Deactivates its GameObject on wake unless running on a non-VR platform.
 */
using UnityEngine;

namespace Boardgame
{
    public class ActivateOnlyOnNonVrPlatforms : MonoBehaviour
    {
        void Awake()
        {
            gameObject.SetActive(MotherbrainGlobalVars.IsRunningOnNonVRPlatform);
        }
    }
}
