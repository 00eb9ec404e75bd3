/*
 * Applies a sorcerer skin: the body gets its meshes at two detail levels and sorcererMaterial, and
 * the staff gets its LOD0 mesh and its own staffMaterial.
 */
using System;
using UnityEngine;

public class SorcererSkinSwap : SkinSwap
{
	public Mesh sorcererLOD0;

	public Mesh sorcererLOD1;

	public Mesh staffLOD0;

	public Mesh staffLOD1;

	public Material sorcererMaterial;

	public Material staffMaterial;

	public SorcererRenderReferences renderReferences;

	/// <summary>
	/// Body and staff take different materials, unlike most skins here, so swapping one does not
	/// change the other.
	/// </summary>
	public override void UpdateSkin()
	{
		renderReferences.sorcererLod0SkinRenderer.sharedMesh = sorcererLOD0;
		renderReferences.sorcererLod0SkinRenderer.sharedMaterial = sorcererMaterial;
		renderReferences.sorcererLod1SkinRenderer.sharedMesh = sorcererLOD1;
		renderReferences.sorcererLod1SkinRenderer.sharedMaterial = sorcererMaterial;
		renderReferences.staffLod0MeshFilter.mesh = staffLOD0;
		renderReferences.staffMeshRenderer.sharedMaterial = staffMaterial;
	}
}

/// <summary>
/// The staff has one MeshRenderer, which takes staffMaterial, and a MeshFilter per detail level.
/// </summary>
[Serializable]
public class SorcererRenderReferences
{
	public SkinnedMeshRenderer sorcererLod0SkinRenderer;

	public SkinnedMeshRenderer sorcererLod1SkinRenderer;

	public MeshRenderer staffMeshRenderer;

	public MeshFilter staffLod0MeshFilter;

	public MeshFilter staffLod1MeshFilter;
}
