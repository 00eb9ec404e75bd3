/*
 * A Haptic asset, made from the editor's asset menu, holding one serialized audio clip for the
 * controller.
 */
using UnityEngine;

[CreateAssetMenu(
    menuName = "ScriptableObjects/Haptics/Psvr2 Haptics/Controller Haptic"
)]
[System.Serializable]
public class Psvr2ControllerHaptic : Boardgame.Haptic.Haptic
{
    [SerializeField]
    public AudioClip controllerHapticAudioClip;

    public Psvr2ControllerHaptic() { }
}
