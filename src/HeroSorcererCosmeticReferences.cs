/*
 * Exposes the sorcerer body and baseplate renderers as public fields, plus a single staff
 * MeshRenderer alongside two staff MeshFilter fields named for LOD0 and LOD1.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class HeroSorcererCosmeticReferences : MonoBehaviour
{
    public SkinnedMeshRenderer sorcererLod0SkinRenderer;
	public SkinnedMeshRenderer sorcererLod1SkinRenderer;
	public MeshRenderer staffMeshRenderer;
	public MeshFilter staffLod0MeshFilter;
	public MeshFilter staffLod1MeshFilter;
	public MeshFilter baseplateMeshFilter;
	public MeshRenderer baseplateMeshRenderer;
    
}
