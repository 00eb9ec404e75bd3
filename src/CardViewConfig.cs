/*
 * Asset holding where the card hand is placed in each display mode: hand and camera offsets,
 * widget offsets and two scales, which CardHandView reads when it lays out the hand and attaches
 * it to its follow target.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObjects/Card View Config")]
public class CardViewConfig : ScriptableObject {
    public Vector3 positionOffsetLeftHand;
    public Vector3 rotationOffsetLeftHand;
    public Vector3 menuButtonOffsetLeftHand;

    public Vector3 positionOffsetRightHand;
    public Vector3 rotationOffsetRightHand;
    public Vector3 menuButtonOffsetRightHand;

    public Vector3 trashOffset;
    public Vector3 heroSelectOffset;

    public Vector3 positionOffsetCamera;
    public Vector3 rotationOffsetCamera;

    public Vector3 trashOffsetWhenCardHandEmpty;

    public Vector3 actionPointsOffset;

    public float scale;
    public float desktopScale;
}
