/*
 * Exposes hunter body, bow, arrow and baseplate renderers by LOD. The body and bow are skinned
 * meshes, while the arrow and baseplate pair a MeshRenderer with a MeshFilter.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class HeroHunterCosmeticReferences : MonoBehaviour
{
    public SkinnedMeshRenderer hunterLod0SkinRenderer;
	public SkinnedMeshRenderer hunterLod1SkinRenderer;
	public SkinnedMeshRenderer bowLod0SkinRenderer;
	public SkinnedMeshRenderer bowLod1SkinRenderer;
	public MeshRenderer arrowLod0MeshRenderer;
	public MeshFilter arrowLod0MeshFilter;
	public MeshRenderer arrowLod1MeshRenderer;
	public MeshFilter arrowLod1MeshFilter;
	public MeshFilter baseplateMeshFilter;
	public MeshRenderer baseplateMeshRenderer;
    
}
