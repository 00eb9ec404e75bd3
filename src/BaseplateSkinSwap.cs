/*
 * Applies a baseplate skin: the mesh goes through the MeshFilter and the material onto the
 * MeshRenderer, at one detail level.
 */
using System;
using UnityEngine;

public class BaseplateSkinSwap : SkinSwap
{
	public Mesh baseplateLOD0;

	public Material baseplateMaterial;

	public BasePlateRenderReferences renderReferences;

	public override void UpdateSkin()
	{
		renderReferences.baseplateMeshFilterLOD0.mesh = baseplateLOD0;
		renderReferences.baseplateRendererLOD0.sharedMaterial = baseplateMaterial;
	}
}

[Serializable]
public class BasePlateRenderReferences
{
	public MeshRenderer baseplateRendererLOD0;

	public MeshFilter baseplateMeshFilterLOD0;
}
