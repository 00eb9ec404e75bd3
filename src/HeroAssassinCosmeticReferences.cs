/*
 * Exposes the renderers for the assassin body and both swords as public fields, in LOD0 and LOD1
 * variants, plus the baseplate; it holds references only and has no behaviour.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class HeroAssassinCosmeticReferences : MonoBehaviour
{
    // Assassin
    public SkinnedMeshRenderer assassinLod0SkinRenderer;
	public SkinnedMeshRenderer assassinLod1SkinRenderer;
	
	//Sword Left
	public MeshRenderer swordLeftLOD0MeshRenderer;
	/// <summary>
	/// Each sword LOD pairs a MeshRenderer with the MeshFilter that supplies its mesh.
	/// </summary>
	public MeshFilter swordLeftLOD0MeshFilter;
	public MeshRenderer swordLeftLOD1MeshRenderer;
	public MeshFilter swordLeftLOD1MeshFilter;
	
	//Sword Right
	public MeshRenderer swordRightLOD0MeshRenderer;
	public MeshFilter swordRightLOD0MeshFilter;
	public MeshRenderer swordRightLOD1MeshRenderer;
	public MeshFilter swordRightLOD1MeshFilter;
	
	//Baseplate
	public MeshFilter baseplateMeshFilter;
	public MeshRenderer baseplateMeshRenderer;
    
}
