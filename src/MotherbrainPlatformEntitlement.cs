/*
 * Calls CheckOculusPlatformEntitlement from Unity's Awake, so it runs once when the component
 * wakes.
 */
using Boardgame;
using DataKeys;
using Prototyping;
using UnityEngine;


public class MotherbrainPlatformEntitlement : MonoBehaviour {

    private void Awake() {
        CheckOculusPlatformEntitlement();
    }

    private void CheckOculusPlatformEntitlement() {
    }
}
