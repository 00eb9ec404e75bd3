using UnityEngine;

public class SetRotation_VFX : MonoBehaviour
{

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        // Copies only the parent's local rotation, once at start.
        this.transform.localRotation = this.transform.parent.localRotation;
    }
}
