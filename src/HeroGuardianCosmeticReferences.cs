/*
 * Exposes the guardian body, shield, spear and baseplate renderers as public fields, with LOD0 and
 * LOD1 variants for all but the baseplate.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class HeroGuardianCosmeticReferences : MonoBehaviour
{
    public SkinnedMeshRenderer guardianSkinRendererLOD0;
	public SkinnedMeshRenderer guardianSkinRendererLOD1;
	/// <summary>
	/// Shield and spear are rigid meshes, so each of their renderers pairs with a MeshFilter.
	/// </summary>
	public MeshRenderer guardianShieldRendererLOD0;
	public MeshFilter guardianShieldMeshFilterLOD0;
	public MeshRenderer guardianShieldRendererLOD1;
	public MeshFilter guardianShieldMeshFilterLOD1;
	public MeshRenderer guardianSpearRendererLOD0;
	public MeshFilter guardianSpearMeshFilterLOD0;
	public MeshRenderer guardianSpearRendererLOD1;
	public MeshFilter guardianSpearMeshFilterLOD1;
	public MeshFilter baseplateMeshFilter;
	public MeshRenderer baseplateMeshRenderer;
}
