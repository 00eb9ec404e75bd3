/*
 * Applies a dice skin by setting only the material of the one referenced renderer; no mesh is
 * changed.
 */
using System;
using UnityEngine;

public class DiceSkinSwap : SkinSwap
{
	public Material diceMaterial;

	public DiceRenderReferences renderReferences;

	public override void UpdateSkin()
	{
		renderReferences.baseplateRendererLOD0.sharedMaterial = diceMaterial;
	}
}

[Serializable]
public class DiceRenderReferences
{
	public MeshRenderer baseplateRendererLOD0;
}
