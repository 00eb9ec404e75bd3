/*
 * Applies a mask skin: the mesh goes through the MeshFilter and the material onto the
 * MeshRenderer, at one detail level.
 */
using System;
using UnityEngine;

public class MaskSkinSwap : SkinSwap
{
	public Mesh maskLOD0;

	public Material maskMaterial;

	public MaskRenderReferences renderReferences;

	public override void UpdateSkin()
	{
		renderReferences.maskMeshFilterLOD0.mesh = maskLOD0;
		renderReferences.maskRendererLOD0.sharedMaterial = maskMaterial;
	}
}

[Serializable]
public class MaskRenderReferences
{
	public MeshRenderer maskRendererLOD0;

	public MeshFilter maskMeshFilterLOD0;
}
