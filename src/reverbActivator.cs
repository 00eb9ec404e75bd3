/*
 * Enables objectToEnable when any collider enters the trigger and disables it when any collider
 * leaves, even if others remain inside.
 */
using UnityEngine;
public class reverbActivator : MonoBehaviour {
    public GameObject objectToEnable;
    private void OnTriggerEnter(Collider other) {
        objectToEnable.SetActive(true);
    }

    private void OnTriggerExit(Collider other) {
        objectToEnable.SetActive(false);
    }
}
