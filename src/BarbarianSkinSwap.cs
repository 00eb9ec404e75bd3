/*
 * Applies a barbarian skin: the body and hook each get their assigned mesh and the shared
 * barbarianMaterial, on their single LOD0 skinned renderers.
 */
using System;
using UnityEngine;

public class BarbarianSkinSwap : SkinSwap
{
	public Mesh barbarianLOD0;

	public Mesh hookLOD0;

	public Material barbarianMaterial;

	public BarbarianRenderReferences renderReferences;

	public override void UpdateSkin()
	{
		renderReferences.barbarianSkinRendererLOD0.sharedMesh = barbarianLOD0;
		renderReferences.barbarianSkinRendererLOD0.sharedMaterial = barbarianMaterial;
		renderReferences.hookSkinRendererLOD0.sharedMesh = hookLOD0;
		renderReferences.hookSkinRendererLOD0.sharedMaterial = barbarianMaterial;
	}
}

/// <summary>
/// Both parts are skinned, so only SkinnedMeshRenderers are needed here, with no mesh filters.
/// </summary>
[Serializable]
public class BarbarianRenderReferences
{
	public SkinnedMeshRenderer barbarianSkinRendererLOD0;

	public SkinnedMeshRenderer hookSkinRendererLOD0;
}
