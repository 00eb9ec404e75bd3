/*
 * A Haptic asset with ten adaptive trigger feedback strengths in fields suffixed 0 to 9. The
 * inspector's Range slider keeps each one within 0–8. They are separate byte fields rather than an
 * array, so any code that reads them must name each field and cannot loop over them.
 */
using UnityEngine;

[CreateAssetMenu(
    menuName = "ScriptableObjects/Haptics/Psvr2 Haptics/Adaptive Trigger Multi Position Feedback")
]
[System.Serializable]
public class Psvr2AdaptiveTriggerMultiPosFeedback : Boardgame.Haptic.Haptic
{
    [Range(0, 8)]
    public byte multiPosFeedbackStrength0;
    [Range(0, 8)]
    public byte multiPosFeedbackStrength1;
    [Range(0, 8)]
    public byte multiPosFeedbackStrength2;
    [Range(0, 8)]
    public byte multiPosFeedbackStrength3;
    [Range(0, 8)]
    public byte multiPosFeedbackStrength4;
    [Range(0, 8)]
    public byte multiPosFeedbackStrength5;
    [Range(0, 8)]
    public byte multiPosFeedbackStrength6;
    [Range(0, 8)]
    public byte multiPosFeedbackStrength7;
    [Range(0, 8)]
    public byte multiPosFeedbackStrength8;
    [Range(0, 8)]
    public byte multiPosFeedbackStrength9;

    public Psvr2AdaptiveTriggerMultiPosFeedback() { }
}
