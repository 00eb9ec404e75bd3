/*
 * Holds Inspector-assigned references to a mask's mesh renderer and mesh filter, and to each
 * hand's skinned mesh renderer.
 */
using UnityEngine;

public class BlockAvatarCosmeticReferences : MonoBehaviour
{
    public MeshRenderer maskMeshRenderer;
    public MeshFilter maskMeshFilter;

    public SkinnedMeshRenderer leftHandSkinnedMeshRenderer;

    public SkinnedMeshRenderer rightHandSkinnedMeshRenderer;
}
