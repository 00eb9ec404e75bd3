/*
 * Applies a guardian skin by writing the assigned body, spear and shield meshes and one material
 * into the renderers held in renderReferences, at two detail levels. The body is a skinned mesh,
 * set through sharedMesh; spear and shield are static meshes set through their MeshFilters. Every
 * reference must be set, as each is dereferenced.
 */
using System;
using UnityEngine;

public class GuardianSkinSwap : SkinSwap
{
	public Mesh guardianLOD0;

	public Mesh guardianLOD1;

	public Mesh spearLOD0;

	public Mesh spearLOD1;

	public Mesh shieldLOD0;

	public Mesh shieldLOD1;

	public Material guardianMaterial;

	public GuardianRenderReferences renderReferences;

	/// <summary>
	/// Every renderer, body, shield and spear at both detail levels, gets guardianMaterial, so the
	/// whole figure changes material together.
	/// </summary>
	public override void UpdateSkin()
	{
		renderReferences.guardianSkinRendererLOD0.sharedMesh = guardianLOD0;
		renderReferences.guardianSkinRendererLOD1.sharedMesh = guardianLOD1;
		renderReferences.guardianSkinRendererLOD0.sharedMaterial = guardianMaterial;
		renderReferences.guardianSkinRendererLOD1.sharedMaterial = guardianMaterial;
		renderReferences.guardianShieldRendererLOD0.sharedMaterial = guardianMaterial;
		renderReferences.guardianShieldRendererLOD1.sharedMaterial = guardianMaterial;
		renderReferences.guardianShieldMeshFilterLOD0.mesh = shieldLOD0;
		renderReferences.guardianShieldMeshFilterLOD1.mesh = shieldLOD1;
		renderReferences.guardianSpearMeshFilterLOD0.mesh = spearLOD0;
		renderReferences.guardianSpearMeshFilterLOD1.mesh = spearLOD1;
		renderReferences.guardianSpearRendererLOD0.sharedMaterial = guardianMaterial;
		renderReferences.guardianSpearRendererLOD1.sharedMaterial = guardianMaterial;
	}
}

/// <summary>
/// Shield and spear each need a MeshRenderer for the material and a MeshFilter for the mesh, per
/// detail level.
/// </summary>
[Serializable]
public class GuardianRenderReferences
{
	public SkinnedMeshRenderer guardianSkinRendererLOD0;

	public SkinnedMeshRenderer guardianSkinRendererLOD1;

	public MeshRenderer guardianShieldRendererLOD0;

	public MeshFilter guardianShieldMeshFilterLOD0;

	public MeshRenderer guardianShieldRendererLOD1;

	public MeshFilter guardianShieldMeshFilterLOD1;

	public MeshRenderer guardianSpearRendererLOD0;

	public MeshFilter guardianSpearMeshFilterLOD0;

	public MeshRenderer guardianSpearRendererLOD1;

	public MeshFilter guardianSpearMeshFilterLOD1;
}
