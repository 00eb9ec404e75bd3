/*
 * Applies a hunter skin by writing the assigned body, bow and arrow meshes and one material into
 * the renderers held in renderReferences, at two detail levels. Body and bow are skinned, so they
 * take sharedMesh; the arrow is static and goes through its MeshFilter.
 */
using System;
using UnityEngine;

public class HunterSkinSwap : SkinSwap
{
	public Mesh hunterLOD0;

	public Mesh hunterLOD1;

	public Mesh bowLOD0;

	public Mesh bowLOD1;

	public Mesh arrowLOD0;

	public Mesh arrowLOD1;

	public Material hunterMaterial;

	public HunterRenderReferences renderReferences;

	/// <summary>
	/// All six renderers, body, bow and arrow at both levels, get hunterMaterial.
	/// </summary>
	public override void UpdateSkin()
	{
		renderReferences.hunterSkinRendererLOD0.sharedMesh = hunterLOD0;
		renderReferences.hunterSkinRendererLOD1.sharedMesh = hunterLOD1;
		renderReferences.hunterSkinRendererLOD0.sharedMaterial = hunterMaterial;
		renderReferences.hunterSkinRendererLOD1.sharedMaterial = hunterMaterial;
		renderReferences.bowSkinRendererLOD0.sharedMaterial = hunterMaterial;
		renderReferences.bowSkinRendererLOD1.sharedMaterial = hunterMaterial;
		renderReferences.bowSkinRendererLOD0.sharedMesh = bowLOD0;
		renderReferences.bowSkinRendererLOD1.sharedMesh = bowLOD1;
		renderReferences.arrowMeshFilterLOD0.mesh = arrowLOD0;
		renderReferences.arrowMeshFilterLOD1.mesh = arrowLOD1;
		renderReferences.arrowRendererLOD0.sharedMaterial = hunterMaterial;
		renderReferences.arrowRendererLOD1.sharedMaterial = hunterMaterial;
	}
}

/// <summary>
/// The bow uses SkinnedMeshRenderers while the arrow pairs a MeshRenderer with a MeshFilter.
/// </summary>
[Serializable]
public class HunterRenderReferences
{
	public SkinnedMeshRenderer hunterSkinRendererLOD0;

	public SkinnedMeshRenderer hunterSkinRendererLOD1;

	public SkinnedMeshRenderer bowSkinRendererLOD0;

	public SkinnedMeshRenderer bowSkinRendererLOD1;

	public MeshRenderer arrowRendererLOD0;

	public MeshFilter arrowMeshFilterLOD0;

	public MeshRenderer arrowRendererLOD1;

	public MeshFilter arrowMeshFilterLOD1;
}
