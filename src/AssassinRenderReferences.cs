/*
 * Serialized set of the assassin's body and sword renderers and mesh filters at two detail levels,
 * which AssassinSkinSwap fills with a skin's meshes and material.
 */
using System;
using UnityEngine;

[Serializable]
public class AssassinRenderReferences
{
	public SkinnedMeshRenderer assassinSkinRendererLOD0;

	public SkinnedMeshRenderer assassinSkinRendererLOD1;

	public MeshRenderer leftSwordRendererLOD0;

	public MeshFilter leftSwordMeshFilterLOD0;

	public MeshRenderer leftSwordRendererLOD1;

	public MeshFilter leftSwordMeshFilterLOD1;

	public MeshRenderer rightSwordRendererLOD0;

	public MeshFilter rightSwordMeshFilterLOD0;

	public MeshRenderer rightSwordRendererLOD1;

	public MeshFilter rightSwordMeshFilterLOD1;
}
