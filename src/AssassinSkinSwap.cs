/*
 * Applies an assassin skin by writing the assigned body and sword meshes and one material into the
 * renderers held in renderReferences, at both detail levels. UpdateSkin dereferences each
 * reference field, so each one must be set before it is called.
 */
using UnityEngine;

public class AssassinSkinSwap : SkinSwap
{
	public Mesh assassinLOD0;

	public Mesh assassinLOD1;

	public Mesh swordLOD0;

	public Mesh swordLOD1;

	public Material assassinMaterial;

	public AssassinRenderReferences renderReferences;

	/// <summary>
	/// Both sword hands get the same swordLOD0 and swordLOD1 meshes, and body and swords all use
	/// assassinMaterial.
	/// </summary>
	public override void UpdateSkin()
	{
		renderReferences.assassinSkinRendererLOD0.sharedMesh = assassinLOD0;
		renderReferences.assassinSkinRendererLOD1.sharedMesh = assassinLOD1;
		renderReferences.assassinSkinRendererLOD0.sharedMaterial = assassinMaterial;
		renderReferences.assassinSkinRendererLOD1.sharedMaterial = assassinMaterial;
		renderReferences.leftSwordRendererLOD0.sharedMaterial = assassinMaterial;
		renderReferences.leftSwordRendererLOD1.sharedMaterial = assassinMaterial;
		renderReferences.leftSwordMeshFilterLOD0.mesh = swordLOD0;
		renderReferences.leftSwordMeshFilterLOD1.mesh = swordLOD1;
		renderReferences.rightSwordMeshFilterLOD0.mesh = swordLOD0;
		renderReferences.rightSwordMeshFilterLOD1.mesh = swordLOD1;
		renderReferences.rightSwordRendererLOD0.sharedMaterial = assassinMaterial;
		renderReferences.rightSwordRendererLOD1.sharedMaterial = assassinMaterial;
	}
}
