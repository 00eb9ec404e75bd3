using Fidelity.VectorExtensions;
using Unity.Mathematics;
using UnityEngine;
using VectorExtensions = Fidelity.VectorExtensions.VectorSwizzle;

public class ContentSpaceAnchor : MonoBehaviour
{
    public Transform visual;
    public new MeshRenderer[] meshRenderers;
    public Transform deskUp;

    /// <summary>
    /// Facing comes from deskUp.forward through SwizzleX0Z, with deskUp.up as up. Requires deskUp
    /// to be set.
    /// </summary>
    public Quaternion GetDeskUpRotation() => Quaternion.LookRotation(deskUp.forward.SwizzleX0Z(), deskUp.up);
}
