using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Turns each serialized mesh collider into an anchor, letting scene geometry act as mapped
/// surfaces.
/// </summary>
public class StandalonePhysicalSpaceAligner : MonoBehaviour, PhysicalSpaceAligner
{
    List<RGAnchor> anchors = new List<RGAnchor>();
    public MeshCollider[] surfaces;

    void Awake()
    {
        // Replaces the initializer's list. surfaces must be assigned before Awake, or Select
        // throws.
        anchors = surfaces.Select(collider =>
        {
            RGAnchor anchor = new RGAnchor();

            // Assume one renderer per collider
            var cssAnchor = collider.gameObject.AddComponent<ContentSpaceAnchor>();
            cssAnchor.visual = collider.transform;
            cssAnchor.meshRenderers = collider.GetComponents<MeshRenderer>();

            // Set up the anchors
            anchor.contentSpaceAnchor = cssAnchor;

            // Set up the image anchor values
            anchor.size = collider.bounds.size;
            anchor.referenceAnchor = collider.transform;
            return anchor;
        }).ToList();
    }

    public void SetPlanesVisible(bool visibility)
    {
        foreach (RGAnchor anchor in anchors)
        {

            foreach (MeshRenderer meshRenderer in anchor.contentSpaceAnchor.meshRenderers)
            {
                meshRenderer.enabled = visibility;
            }
        }
    }

    public List<RGAnchor> GetRGAnchorsList()
    {
        return anchors;
    }

    /// <summary>
    /// Anchors are always reported as created.
    /// </summary>
    public bool GetRGAnchorsCreated()
    {
        return true;
    }

    public bool IsInOriginalRoom()
    {
        return true;
    }
}
