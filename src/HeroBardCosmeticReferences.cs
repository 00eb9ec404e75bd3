/*
 * Exposes only the baseplate's mesh filter and renderer as public fields.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class HeroBardCosmeticReferences : MonoBehaviour
{
	//Baseplate
	public MeshFilter baseplateMeshFilter;
	public MeshRenderer baseplateMeshRenderer;
    
}
