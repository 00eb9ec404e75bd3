/*
 * A Haptic asset for slope-style adaptive trigger feedback. Start and end positions have sliders
 * of 0–8 and 1–9, and both strengths have sliders of 1–8.
 */
using UnityEngine;

[CreateAssetMenu(
    menuName = "ScriptableObjects/Haptics/Psvr2 Haptics/Adaptive Trigger Slope Feedback"
)]
[System.Serializable]
public class Psvr2AdaptiveTriggerSlopeFeedback : Boardgame.Haptic.Haptic
{
    [Range(0, 8)]
    public byte slopeFeedbackStartPos;

    [Range(1, 9)]
    public byte slopeFeedbackEndPos;

    [Range(1, 8)]
    public byte slopeFeedbackStartStrength;

    [Range(1, 8)]
    public byte slopeFeedbackEndStrength;

    public Psvr2AdaptiveTriggerSlopeFeedback() { }
}
