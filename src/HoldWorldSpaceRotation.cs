/*
 * Forces a fixed world rotation on every frame, overriding any rotation inherited from the parent.
 */
using UnityEngine;
public class HoldWorldSpaceRotation : MonoBehaviour
{
    [SerializeField]
    private Vector3 rotation;

    void Update()
    {
        transform.rotation = Quaternion.Euler(rotation);
    }
}
