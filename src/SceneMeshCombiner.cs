/*
 * In play mode, cuts draw calls by merging the static meshes found under the configured parent
 * transforms. Each MeshRenderer with a single material is put in a bucket by material name, then
 * in whichever of nine fixed grid cells has the centre nearest to it. For each non-empty cell, the
 * meshes are merged in world space into one new child object that carries that material and one
 * lightmap index. The source renderers and filters are destroyed, and a whole source object is
 * destroyed when it has no Collider.
 */
using System;
using System.Collections.Generic;
using Prototyping;
using UnityEngine;
using UnityEngine.Rendering;

[ExecuteAlways]
public class SceneMeshCombiner : MonoBehaviour
{
    /// <summary>
    /// Runs once at start in play mode; Start also fires in the editor because of ExecuteAlways, so that run is skipped.
    /// </summary>
    private void Start()
    {
        if (!Application.isPlaying) return;
        var meshGroups = GroupMeshes();
        CombineMeshGroups(meshGroups);
    }

    [SerializeField]
    public Transform[] parents;

    private const float GRID_SIZE = 3f;
    private const float GRID_SPACING = 13.3f;

    /// <summary>
    /// Organize the meshes in their groups or create new groups
    /// </summary>
    /// <returns>material name,list of mesh groups in grid</returns>
    private Dictionary<string, List<MeshGroup>> GroupMeshes()
    {
        Dictionary<string, List<MeshGroup>> groups = new Dictionary<string, List<MeshGroup>>();

        // Every entry in parents must be set, since each is searched with GetComponentsInChildren.
        for (int i = 0; i < parents.Length; i++)
        {
            foreach (var meshRenderer in parents[i].GetComponentsInChildren<MeshRenderer>())
            {
                // Only submesh 0 is combined, so a renderer with several materials is left as it is.
                if (meshRenderer.sharedMaterials.Length > 1) continue;

                // Materials are grouped by name, so two different materials with the same name
                // share a bucket, and the merged mesh gets the first renderer's material.
                var mat = meshRenderer.sharedMaterial;

                // The renderer's object is expected to carry a MeshFilter.
                var meshFilter = meshRenderer.gameObject.GetComponent<MeshFilter>();

                var rendererTransform = meshRenderer.gameObject.transform;

                if (!groups.ContainsKey(mat.name))
                {
                    groups.Add(mat.name, CreateMeshGroupGrid());
                }

                var grid = groups[mat.name];

                var group = GetClosestGroup(grid, rendererTransform);

                // A filter without a mesh is logged and skipped.
                if (meshFilter.sharedMesh == null)
                {
                    RG.LogError($"meshFilter.sharedMesh null on {meshFilter}");
                    continue;
                }

                group.meshFilters.Add(meshFilter);
            }
        }


        return groups;
    }

    /// <summary>
    /// Loops through all groups and finds the closes group by comparing distance
    /// </summary>
    /// <param name="groups"></param>
    /// <param name="rendererTransform"></param>
    /// <returns></returns>
    private MeshGroup GetClosestGroup(List<MeshGroup> groups, Transform rendererTransform)
    {
        MeshGroup closestGroup = null;
        float shortestDistance = float.MaxValue;
        for (int i = 0; i < groups.Count; i++)
        {
            // The distance is in full 3D, but every cell centre has y = 0.
            float dist = Vector3.Distance(rendererTransform.position, groups[i].position);
            if (dist < shortestDistance)
            {
                closestGroup = groups[i];
                shortestDistance = dist;
            }
        }

        if (closestGroup == null)
        {
            throw new Exception("Cannot find a suitable for the renderer.");
        }
        
        return closestGroup;
    }

    /// <summary>
    /// Combines and optimizes the meshes in the group map
    /// </summary>
    /// <param name="groupMap"></param>
    private void CombineMeshGroups(Dictionary<string, List<MeshGroup>> groupMap)
    {
        foreach (var groupKvp in groupMap)
        {
            var matName = groupKvp.Key;
            var grid = groupKvp.Value;

            for (int i = 0; i < grid.Count; i++)
            {
                var meshGroup = grid[i];
                if (meshGroup.meshFilters.Count == 0) continue;

                // All meshes in a batch share one lightmap, so the first renderer's index is used
                // and any later mismatch is only logged.
                int? currentLightmapIndex = null;
                string currentLightmapOwner = null;

                CombineInstance[] combine = new CombineInstance[meshGroup.meshFilters.Count];
                for (int k = 0; k < meshGroup.meshFilters.Count; ++k)
                {
                    var meshObject = meshGroup.meshFilters[k].gameObject;
                    var meshRenderer = meshObject.GetComponent<MeshRenderer>();

                    combine[k].mesh = meshGroup.meshFilters[k].sharedMesh;
                    // The scale and offset are kept for each instance so that CombineMeshes,
                    // called with lightmap data enabled, can map each part's second UV set into
                    // its area of the shared lightmap.
                    combine[k].lightmapScaleOffset = meshRenderer.lightmapScaleOffset;
                    // The vertices are baked into world space, so the combined object must sit at
                    // the world origin with no rotation or scale for them to land in place.
                    combine[k].transform = meshGroup.meshFilters[k].transform.localToWorldMatrix;

                    // Merging needs readable meshes; an unreadable one is only logged and still
                    // added.
                    if (!combine[k].mesh.isReadable)
                    {
                        RG.LogError($"Mesh {combine[k].mesh} is not readable! Make sure static batching is unchecked?");
                    }

                    if(currentLightmapIndex == null)
                    {
                        currentLightmapIndex = meshRenderer.lightmapIndex;
                        currentLightmapOwner = meshRenderer.ToString();
                    }
                    else if(currentLightmapIndex != meshRenderer.lightmapIndex)
                    {
                        RG.LogError($"Mesh lightmap index={meshRenderer.lightmapIndex} of {meshRenderer} had lightmapIndex different from rest of batch, which is {currentLightmapIndex} (from {currentLightmapOwner}). They should all have the same lightmap index.");
                    }

                    //destroy game objects because we combined their transform
                    if (meshGroup.meshFilters[k].gameObject.TryGetComponent(out Collider _))
                    {
                        // Objects with a collider keep their GameObject so that collisions still
                        // work; only the drawing components go.
                        Destroy(meshObject.GetComponent<MeshFilter>());
                        Destroy(meshObject.GetComponent<MeshRenderer>());
                    }
                    else
                    {
                        // Destroy is deferred to the end of the frame, so the meshes and renderers
                        // read later in this method are still available.
                        Destroy(meshObject);
                    }
                }

                var combinedMeshObject = new GameObject();

                if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
                {
                    combinedMeshObject.isStatic = true;
                }
                else
                {
                    combinedMeshObject.isStatic = false;
                }

                // Setting parent keeps the world pose, so the new object stays at the world origin
                // and follows this transform only if it moves later.
                combinedMeshObject.transform.parent = transform;
                combinedMeshObject.name = $"CombinedMesh_{matName}_{i}";

                MeshFilter combinedFilter = combinedMeshObject.AddComponent<MeshFilter>();
                Renderer combinedRenderer = combinedMeshObject.AddComponent<MeshRenderer>();
                // The first source renderer is still readable here because its destruction has not
                // yet taken effect.
                combinedRenderer.sharedMaterial = meshGroup.meshFilters[0].gameObject.GetComponent<MeshRenderer>().sharedMaterial;

                if (currentLightmapIndex == null)
                {
                    RG.LogWarn($"Computed lightmap index not found, are there no meshes in this batch? (count={meshGroup.meshFilters.Count})");
                }

                // With no index found, the default is lightmap 0.
                combinedRenderer.lightmapIndex = currentLightmapIndex.GetValueOrDefault();

                var combinedMesh = new Mesh();
                // The arguments merge everything into one submesh, apply each instance's
                // transform, and apply the lightmap offsets.
                combinedMesh.CombineMeshes(combine, true, true, true);
                combinedMesh.Optimize();
                // Passing true frees the CPU copy, so the combined mesh is no longer readable from
                // script.
                combinedMesh.UploadMeshData(true);

                combinedFilter.sharedMesh = combinedMesh;

                combinedMeshObject.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Creates predefined grid slots by Grid size
    /// </summary>
    private List<MeshGroup> CreateMeshGroupGrid()
    {
        List<MeshGroup> grid = new List<MeshGroup>();

        // The cells start at (-13.3, 13.3) and step by 10. The outer loop moves along X and the
        // inner one moves along -Z. For example, y=2, x=1 gives (6.7, 0, 3.3), and the nine
        // centres span X -13.3 to 6.7 and Z 13.3 to -6.7.
        float startPointX = -1 * GRID_SPACING;
        float startPointZ = GRID_SPACING;


        for (int y = 0; y < GRID_SIZE; y++)
        {
            for (int x = 0; x < GRID_SIZE; x++)
            {
                MeshGroup newGroup = new MeshGroup();
                newGroup.position = new Vector3(startPointX + (y * 10), 0f, startPointZ - (x * 10));
                grid.Add(newGroup);
            }
        }

        return grid;
    }

    /// <summary>
    /// A grid cell: its centre and the filters assigned to it.
    /// </summary>
    private class MeshGroup
    {
        public List<MeshFilter> meshFilters = new List<MeshFilter>();
        public Vector3 position = Vector3.zero;
    }
}
