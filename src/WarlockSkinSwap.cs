/*
 * Applies a warlock skin by writing the assigned body and thurible meshes and one material into
 * the skinned renderers held in renderReferences, at two detail levels.
 */
using System;
using UnityEngine;

public class WarlockSkinSwap : SkinSwap
{
	public Mesh warlockLOD0;

	public Mesh warlockLOD1;

	public Mesh thuribleLOD0;

	public Mesh thuribleLOD1;

	public Material warlockMaterial;

	public WarlockRenderReferences renderReferences;

	/// <summary>
	/// Body and thurible are both skinned, so each takes its mesh through sharedMesh, and all four
	/// renderers share warlockMaterial.
	/// </summary>
	public override void UpdateSkin()
	{
		renderReferences.warlockSkinRendererLOD0.sharedMesh = warlockLOD0;
		renderReferences.warlockSkinRendererLOD1.sharedMesh = warlockLOD1;
		renderReferences.warlockSkinRendererLOD0.sharedMaterial = warlockMaterial;
		renderReferences.warlockSkinRendererLOD1.sharedMaterial = warlockMaterial;
		renderReferences.thuribleSkinRendererLOD0.sharedMesh = thuribleLOD0;
		renderReferences.thuribleSkinRendererLOD1.sharedMesh = thuribleLOD1;
		renderReferences.thuribleSkinRendererLOD0.sharedMaterial = warlockMaterial;
		renderReferences.thuribleSkinRendererLOD1.sharedMaterial = warlockMaterial;
	}
}

/// <summary>
/// Four skinned renderers, body and thurible at each of two detail levels; no mesh filters are
/// needed.
/// </summary>
[Serializable]
public class WarlockRenderReferences
{
	public SkinnedMeshRenderer warlockSkinRendererLOD0;

	public SkinnedMeshRenderer warlockSkinRendererLOD1;

	public SkinnedMeshRenderer thuribleSkinRendererLOD0;

	public SkinnedMeshRenderer thuribleSkinRendererLOD1;
}
