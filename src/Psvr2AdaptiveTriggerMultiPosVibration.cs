/*
 * A Haptic asset with ten adaptive trigger vibration amplitudes in fields suffixed 0 to 9, each
 * held to 0–8 by its inspector slider. It also has one frequency byte whose 0–255 slider spans
 * every byte value. There is a single frequency field against ten amplitudes, and each amplitude
 * is its own field rather than an array element.
 */
using UnityEngine;

[CreateAssetMenu(
    menuName =
        "ScriptableObjects/Haptics/Psvr2 Haptics/Adaptive Trigger Multi Position Vibration"
)]
[System.Serializable]
public class Psvr2AdaptiveTriggerMultiPosVibration : Boardgame.Haptic.Haptic
{
    [Range(0, 8)]
    public byte multiPosVibrationAmplitude0;
    [Range(0, 8)]
    public byte multiPosVibrationAmplitude1;
    [Range(0, 8)]
    public byte multiPosVibrationAmplitude2;
    [Range(0, 8)]
    public byte multiPosVibrationAmplitude3;
    [Range(0, 8)]
    public byte multiPosVibrationAmplitude4;
    [Range(0, 8)]
    public byte multiPosVibrationAmplitude5;
    [Range(0, 8)]
    public byte multiPosVibrationAmplitude6;
    [Range(0, 8)]
    public byte multiPosVibrationAmplitude7;
    [Range(0, 8)]
    public byte multiPosVibrationAmplitude8;
    [Range(0, 8)]
    public byte multiPosVibrationAmplitude9;
    [Range(0, 255)]
    public byte multiPosVibrationFrequency;

    public Psvr2AdaptiveTriggerMultiPosVibration() { }
}
