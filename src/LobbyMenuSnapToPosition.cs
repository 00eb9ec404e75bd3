/*
 * Copies the target's local position onto this object once, at Start.
 */
using UnityEngine;

public class LobbyMenuSnapToPosition : MonoBehaviour
{
    public Transform target;

    void Start()
    {
        transform.localPosition = target.localPosition;
    }
}
