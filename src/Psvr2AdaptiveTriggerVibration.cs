/*
 * A Haptic asset for one adaptive trigger vibration: amplitude 0–8, frequency 0–255 (any byte) and
 * position 0–9 in the inspector.
 */
using UnityEngine;

[CreateAssetMenuAttribute(
    menuName = "ScriptableObjects/Haptics/Psvr2 Haptics/Adaptive Trigger Vibration"
)]
[System.Serializable]
public class Psvr2AdaptiveTriggerVibration : Boardgame.Haptic.Haptic
{
    [Range(0, 8)]
    public byte vibrationAmplitude;
    [Range(0, 255)]
    public byte vibrationFrequency;
    [Range(0, 9)]
    public byte vibrationPosition;

    public Psvr2AdaptiveTriggerVibration()
    {
    }
}
