/*
 * Asset holding left-hand position and rotation offsets for the character select view; it can be
 * created from the asset menu.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObjects/CharacterSelectViewConfig")]
public class CharacterSelectViewConfig : ScriptableObject
{
    [Header("Left hand")]
    public Vector3 positionOffsetLeftHand;
    public Vector3 rotationOffsetLeftHand;
}
