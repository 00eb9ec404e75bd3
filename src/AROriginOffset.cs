using UnityEngine;

/// <summary>
/// Holds an offset value only and has no behaviour of its own.
/// </summary>
public class AROriginOffset : MonoBehaviour{
    public Vector3 originOffset;
}
