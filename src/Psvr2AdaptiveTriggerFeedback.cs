/*
 * A Haptic asset with one adaptive trigger feedback setting: a position in 0–9 and a strength in
 * 0–8, as the inspector sliders allow.
 */
using UnityEngine;

[CreateAssetMenu(
    menuName = "ScriptableObjects/Haptics/Psvr2 Haptics/Adaptive Trigger Feedback"
)]
[System.Serializable]
public class Psvr2AdaptiveTriggerFeedback : Boardgame.Haptic.Haptic
{
    [Range(0, 9)]
    public byte feedbackPos;

    [Range(0, 8)]
    public byte feedbackStrength;

    public Psvr2AdaptiveTriggerFeedback() { }
}
