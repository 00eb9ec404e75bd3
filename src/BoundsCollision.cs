/*
 * Tracks whether this object's trigger collider overlaps another collider. Entering colliders that
 * carry BoundsCollision are ignored, and any trigger exit clears the flag.
 */
using UnityEngine;

public class BoundsCollision : MonoBehaviour
{
    [HideInInspector] public bool intersecting = default!;
    [HideInInspector] public Collider boundsCollider = default!;

    void Awake()
    {
        boundsCollider = GetComponent<Collider>();
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.GetComponent<BoundsCollision>())
            return;
        intersecting = true;
    }

    void OnTriggerExit(Collider other)
    {
        intersecting = false;
    }
}
