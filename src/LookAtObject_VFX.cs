using UnityEngine;

public class LookAtObject_VFX : MonoBehaviour
{
    [SerializeField] private Transform lookAt;
    // Update is called once per frame
    void Update()
    {
        // Turns this object every frame so its forward axis faces lookAt.
        this.transform.LookAt(lookAt);
    }
}
