/*
 * A Haptic asset, made from the editor's asset menu, that adds one serialized audio clip.
 */
using UnityEngine;

[CreateAssetMenu(
    menuName = "ScriptableObjects/Haptics/NonVR/Advanced Gamepad Rumble"
)]
[System.Serializable]
public class AdvancedGamepadHaptic : Boardgame.Haptic.Haptic
{
    [SerializeField]
    public AudioClip gamepadHapticAudioClip;

    public AdvancedGamepadHaptic() { }
}
