using Boardgame.UserAdjustableSettings;
using UnityEngine;

/// <summary>
/// Offsets are picked per hand, or for the camera when the menu is not held in VR.
/// </summary>
[CreateAssetMenu(menuName = "ScriptableObjects/Hand Menu Config")]
public class HandMenuConfig : ScriptableObject
{

    [Header("During character select")]
    public Vector3 positionOffsetLeftHandCharacterSelect;
    public Vector3 rotationOffsetLeftHandCharacterSelect;

    [Header("Left hand")]
    public Vector3 positionOffsetLeftHand;
    public Vector3 rotationOffsetLeftHand;
    public Vector3 cardRotationOffsetLeftHand;
    public Vector3 trashOffsetLeftHand;

    [Header("Right hand")]
    public Vector3 positionOffsetRightHand;
    public Vector3 rotationOffsetRightHand;
    public Vector3 cardRotationOffsetRightHand;
    public Vector3 trashOffsetRightHand;

    [Header("Camera")]
    public Vector3 positionOffsetCamera;
    public Vector3 rotationOffsetCamera;

    /// <summary>
    /// The scale applies in VR and desktopScale is used otherwise.
    /// </summary>
    public float scale;
    public float desktopScale;
}
