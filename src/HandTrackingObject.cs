/*
 * Data holder with no behaviour. It carries inspector fields for the networked hand prefab, hand,
 * thumb and index transforms, the tracking space, per-hand position and rotation offsets, and a
 * card hover distance.
 */
using Boardgame;
using UnityEngine;

public class HandTrackingObject : MonoBehaviour
{
    public NetworkedHandTracking networkedHandTrackingPrefab;
    public Transform oculusHandL;
    public Transform oculusHandR;
    public Transform trackingSpace;
    public Vector3 leftHandPositionOffset;
    public Vector3 rightHandPositionOffset;
    public Quaternion leftHandRotationOffset;
    public Quaternion rightHandRotationOffset;

    public Transform thumbLeft;
    public Transform thumbRight;

    public Transform indexLeft;
    public Transform indexRight;

    public float cardHoverDistance;
}
