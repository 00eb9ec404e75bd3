/*
 * A Haptic asset, made from the asset menu, holding one serialized animation curve for the
 * headset.
 */
using UnityEngine;

[CreateAssetMenu(
    menuName = "ScriptableObjects/Haptics/Psvr2 Haptics/Hmd Haptic"
)]
[System.Serializable]
public class Psvr2HmdHaptic : Boardgame.Haptic.Haptic
{
    [SerializeField]
    public AnimationCurve hmdHapticCurve;

    public Psvr2HmdHaptic() { }
}
