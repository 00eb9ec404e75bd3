using System.Collections.Generic;
using Fidelity.VectorExtensions;
using UnityEngine;
using VectorExtensions = Fidelity.VectorExtensions.VectorSwizzle;

/// <summary>
/// Plain data describing one mapped surface and its content-space anchor.
/// </summary>
public class RGAnchor
{
    public ContentSpaceAnchor contentSpaceAnchor;
    public Transform referenceAnchor;
    public List<string> labels;
    public Vector2[] boundary;
    public Vector3 size;
}
