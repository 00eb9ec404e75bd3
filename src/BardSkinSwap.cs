/*
 * Applies a bard skin by writing the assigned body, dagger and lute meshes and one material into
 * the renderers listed in BardRenderReferences, at two detail levels. Each field there must be
 * set, since UpdateSkin dereferences all of them.
 */
using System;
using UnityEngine;

public class BardSkinSwap : SkinSwap
{
	public Mesh bardLOD0;

	public Mesh bardLOD1;

	public Mesh daggerLOD0;

	public Mesh daggerLOD1;

	public Mesh luteLOD0;

	public Mesh luteLOD1;

	public Material bardMaterial;

	public BardRenderReferences renderReferences;

	/// <summary>
	/// The body is skinned, so its mesh goes on sharedMesh; dagger and lute are static meshes set
	/// through their MeshFilter, with the material on the paired MeshRenderer.
	/// </summary>
	public override void UpdateSkin()
	{
		renderReferences.bardSkinRendererLOD0.sharedMesh = bardLOD0;
		renderReferences.bardSkinRendererLOD1.sharedMesh = bardLOD1;
		renderReferences.bardSkinRendererLOD0.sharedMaterial = bardMaterial;
		renderReferences.bardSkinRendererLOD1.sharedMaterial = bardMaterial;
		renderReferences.daggerRendererLOD0.sharedMaterial = bardMaterial;
		renderReferences.daggerRendererLOD1.sharedMaterial = bardMaterial;
		renderReferences.daggerMeshFilterLOD0.mesh = daggerLOD0;
		renderReferences.daggerMeshFilterLOD1.mesh = daggerLOD1;
		renderReferences.luteMeshFilterLOD0.mesh = luteLOD0;
		renderReferences.luteMeshFilterLOD1.mesh = luteLOD1;
		renderReferences.luteRendererLOD0.sharedMaterial = bardMaterial;
		renderReferences.luteRendererLOD1.sharedMaterial = bardMaterial;
	}
}

/// <summary>
/// Each static prop needs both its renderer, for the material, and its filter, for the mesh, per
/// detail level.
/// </summary>
[Serializable]
public class BardRenderReferences
{
	public SkinnedMeshRenderer bardSkinRendererLOD0;

	public SkinnedMeshRenderer bardSkinRendererLOD1;

	public MeshRenderer daggerRendererLOD0;

	public MeshFilter daggerMeshFilterLOD0;

	public MeshRenderer daggerRendererLOD1;

	public MeshFilter daggerMeshFilterLOD1;

	public MeshRenderer luteRendererLOD0;

	public MeshFilter luteMeshFilterLOD0;

	public MeshRenderer luteRendererLOD1;

	public MeshFilter luteMeshFilterLOD1;
}
