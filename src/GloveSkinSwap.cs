/*
 * Applies a glove skin: the glove mesh and material go onto its single LOD0 skinned renderer.
 */
using System;
using UnityEngine;

public class GloveSkinSwap : SkinSwap
{
	public Mesh gloveLOD0;

	public Material gloveMaterial;

	public GloveRenderReferences renderReferences;

	public override void UpdateSkin()
	{
		renderReferences.gloveSkinRendererLOD0.sharedMesh = gloveLOD0;
		renderReferences.gloveSkinRendererLOD0.sharedMaterial = gloveMaterial;
	}
}

/// <summary>
/// One skinned renderer at one detail level is all the glove needs.
/// </summary>
[Serializable]
public class GloveRenderReferences
{
	public SkinnedMeshRenderer gloveSkinRendererLOD0;
}
