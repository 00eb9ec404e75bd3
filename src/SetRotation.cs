using UnityEngine;

public class SetRotation : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // Copies the parent's local rotation once at start; when the parent rotates later, the
        // child turns with it as usual on top of that copy.
        transform.localRotation = transform.parent.localRotation;
    }

}
