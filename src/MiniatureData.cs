/*
 * Holds the scene references for a miniature's grab trigger, collider and meshes.
 */
using Bowser.Core;
using UnityEngine;

public class MiniatureData : MonoBehaviour
{
    public GrabTriggerData grabTrigger;
    public Collider grabCollider;
    public MeshFilter miniatureMeshFilter;
    public Renderer miniatureRenderer;
    public MeshFilter staticMiniatureMeshFilter;
}
