using System;
using System.Collections.Generic;
using Prototyping;
using UnityEngine;

namespace Boardgame.BoardPiece
{
    /**
     * Grabbing requires MeshColliders, but that's too heavy for default raycasting.
     * To avoid expensive ray-collider calculations, remove all colliders, and replace them with compatible MeshColliders that match the Renderers render resolution.
     */
    public static class PieceColliderUtils
    {
        private static readonly string RaycastColliderGameObjectTag = "RaycastCollider";
        private static readonly Dictionary<int, Mesh> BaseplateConvexMeshes = new Dictionary<int, Mesh>(8);

        /// <summary>
        /// Only runs when the root has a trigger collider and no skinned renderers; otherwise the
        /// piece keeps its colliders.
        /// </summary>
        public static void ReplacePieceCollidersWithRaycastSuitable(
            GameObject rootGameObject,
            List<GameObject> bodyRendererGameObjects,
            GameObject baseplateGameObject,
            int baseplateSideCount
            )
        {
            var originalCollider = rootGameObject.GetComponent<Collider>();
            if (originalCollider == null || !originalCollider.isTrigger)
                return;

            // Support only MeshRenderer for now.
            var (meshRenderers, skinnedMeshRenderers) = FindMeshRenderers(bodyRendererGameObjects);
            
            // Return early for SkinnedMeshRenderer LOD, updating its bounds for every frame is too heavy.
            if (skinnedMeshRenderers.Count > 0)
                return;

            
            var lods = rootGameObject.GetComponentsInChildren<LODGroup>(true);
            
            var listOfRenderersToMakeColliders = new List<MeshRenderer>(meshRenderers.Count);
            foreach (var lod in lods)
            {
                var lodsArray = lod.GetLODs();
                
                // Let's find and store the LOD with the lowest transition, also ensure that this LOD has at least one renderer.
                float screenRelativeTransitionHeightOfPreferredRenderer = float.MaxValue;
                
                int indexOfPreferredRenderer = -1;
                // Picks the LOD with the smallest transition height that has renderers, usually
                // the coarsest mesh, e.g. heights 0.6, 0.3, 0.1 pick the last one.
                for (int i = lodsArray.Length - 1; i >= 0 ; i--)
                {
                    ref var lodItem = ref lodsArray[i];

                    // First LOD is 0, then LOD1 etc.
                    // LOD models have less dense meshes the higher the LOD, meaning smaller collider can be used at farther away views.
                    // Let's keep the LOD with the lowest transition height.
                    var height = lodItem.screenRelativeTransitionHeight;
                    if (height < screenRelativeTransitionHeightOfPreferredRenderer && lodItem.renderers.Length > 0)
                    {
                        screenRelativeTransitionHeightOfPreferredRenderer = height;
                        indexOfPreferredRenderer = i;
                    }
                }


                if (indexOfPreferredRenderer != -1)
                {
                    // Keep the renderers in the LOD
                    var preferredRenderers = lodsArray[indexOfPreferredRenderer].renderers;
                    foreach (var lodRenderer in preferredRenderers)
                    {
                        // Remove returns false for renderers not in the body list, so only body
                        // renderers get colliders.
                        if (lodRenderer is MeshRenderer meshRenderer && meshRenderers.Remove(meshRenderer))
                            listOfRenderersToMakeColliders.Add(meshRenderer);
                    }

                    // Remove all other LOD renderers, so that they are not in the list of raycast collider generation
                    for (int i = 0, len = lodsArray.Length; i < len; i++)
                    {
                        if (i == indexOfPreferredRenderer)
                            continue;

                        var lodRenderers = lodsArray[i].renderers;
                        foreach (var lodRenderer in lodRenderers)
                        {
                            if (lodRenderer is MeshRenderer meshRenderer)
                                meshRenderers.Remove(meshRenderer);
                        }
                    }
                }
            }
            
            // All lods that did not have a best preferred renderer
            listOfRenderersToMakeColliders.AddRange(meshRenderers);

            if (listOfRenderersToMakeColliders.Count > 0)
            {
                // Since we will replace with raycast colliders, remove the original
                UnityEngine.Object.DestroyImmediate(originalCollider);
                
                // Create raycast suitable colliders (mesh readable colliders)
                foreach (var meshRenderer in listOfRenderersToMakeColliders)
                {
                    var hitBoxObject = meshRenderer.gameObject;
                    var newCollider = AddRaycastCollider<MeshCollider>(rootGameObject, hitBoxObject);
                    // Convex mesh colliders are simpler for ray queries; the shared mesh assumes
                    // each renderer has a MeshFilter.
                    newCollider.convex = true;
                    newCollider.sharedMesh = hitBoxObject.GetComponent<MeshFilter>().sharedMesh;
                }

                // Additional convex collider for baseplate
                var baseplateRenderer = baseplateGameObject == null ? null : baseplateGameObject.GetComponent<MeshRenderer>();
                if (baseplateRenderer != null)
                {
                    var baseplateBounds = baseplateRenderer.localBounds.extents;
                    // The radius is taken from z alone and the height is the full y size.
                    var radius = baseplateBounds.z; // z is always the largest extend, yeah
                    var height = baseplateBounds.y * 2;
                    var meshCollider = AddRaycastCollider<MeshCollider>(rootGameObject, baseplateGameObject);
                    meshCollider.convex = true;
                    meshCollider.sharedMesh = GetBaseplateConvexMesh(radius, height, baseplateSideCount);
                }
            }
        }
        

        private static (List<MeshRenderer> meshRenderers, List<SkinnedMeshRenderer> skinnedMeshRenderers) FindMeshRenderers(List<GameObject> gameObjects)
        {
            var meshRenderers = new List<MeshRenderer>();
            var skinnedMeshRenderers = new List<SkinnedMeshRenderer>();
            
            foreach (var gameObject in gameObjects)
            {
                var components = gameObject.GetComponents<Renderer>();
                foreach (var component in components)
                {
                    if (component is SkinnedMeshRenderer skinnedMeshRenderer)
                    {
                        skinnedMeshRenderers.Add(skinnedMeshRenderer);
                    }
                    else if (component is MeshRenderer meshRenderer)
                    {
                        meshRenderers.Add(meshRenderer);
                    }
                }
            }
            
            return (meshRenderers, skinnedMeshRenderers);
        }

        private static TCollider AddRaycastCollider<TCollider>(GameObject rootGameObject,
            GameObject sourceGameObject) where TCollider : Collider
        {
            return AddRaycastColliderGameObject(rootGameObject, sourceGameObject).AddComponent<TCollider>();
        }

        private static GameObject AddRaycastColliderGameObject(GameObject rootGameObject, GameObject sourceGameObject)
        {
            var gameObject = new GameObject("RaycastCollider_" + sourceGameObject.name)
            {
                layer = rootGameObject.layer,
                tag = RaycastColliderGameObjectTag
            };
            var transform = gameObject.transform;
            // The pose is copied before parenting with world position kept, so the collider
            // matches the source object in world space.
            transform.SetScaledPose(sourceGameObject.transform.GetScaledPose());
            transform.SetParent(rootGameObject.transform, true);
            
            return gameObject;
        }

        private static Mesh GetBaseplateConvexMesh(float radius, float height, int sideCount)
        {
            // Sizes are rounded to 0.001 so baseplates of almost equal size share one cached mesh.
            const float precision = 0.001f;

            // NOTE: These values are updated every grab session, so it's not perfect.
            // Otherwise come up w/ a system that does not change the geometry size mid game.
            var roughRadius = RoundToPrecision(radius, precision);
            var roughHeight = RoundToPrecision(height, precision);
            
            // Keys are hashes; two different sizes with the same hash would share a mesh.
            var key = GetBaseplateConvexMeshKey(roughRadius, roughHeight, sideCount);
            if (BaseplateConvexMeshes.TryGetValue(key, out var existingMesh))
            {
                return existingMesh;
            }
            
            var mesh = new Mesh();
            
            // Two rings of points, no triangles; a convex collider is built from the vertices
            // alone. The top ring is 92% of the radius, e.g. radius 0.05 gives 0.046.
            var vertices = new Vector3[sideCount * 2];
            float angleStep = MathF.PI * 2f / sideCount;
            for (int i = 0; i < 2; i++)
            {
                float y = i == 0 ? 0f : roughHeight;
                float ringRadius = i == 0 ? roughRadius : roughRadius * 0.92f;
                for (int j = 0; j < sideCount; j++)
                {
                    float angle = j * angleStep;
                    vertices[i * sideCount + j] = new Vector3(Mathf.Sin(angle) * ringRadius, y, Mathf.Cos(angle) * ringRadius);
                }
            }

            mesh.vertices = vertices;
            mesh.RecalculateBounds();
            
            BaseplateConvexMeshes[key] = mesh;
            
            return mesh;
        }

        private static float RoundToPrecision(float value, float precision)
        {
            return Mathf.Round(value / precision) * precision;
        }

        private static int GetBaseplateConvexMeshKey(float roughRadius, float roughHeight, int sideCount)
        {
            unchecked
            {
                var hashCode = roughRadius.GetHashCode();
                hashCode = (hashCode * 397) ^ roughHeight.GetHashCode();
                hashCode = (hashCode * 397) ^ (sideCount.GetHashCode());
                return hashCode;
            }
        }

        public static List<Collider> FindPieceCollidersInChildren(GameObject gameObject, bool isHeroPiece)
        {
            // On desktop the added raycast colliders are returned, plus capsule colliders on hero
            // pieces; otherwise, or when none are found, the root collider.
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                // In case we replaced the single collider, return one of the multiple added
                // Note: also adding HeroPiece capsule collider. Hopefully this does not cause issues with animation etc.
                var allColliders = gameObject.GetComponentsInChildren<Collider>();
                var targetMeshColliders = new List<Collider>(allColliders.Length);
                foreach (var col in allColliders)
                {
                    if (IsColliderRaycastSuitableReplacement(col))
                        targetMeshColliders.Add(col);
                    if (isHeroPiece && col is CapsuleCollider)
                        targetMeshColliders.Add(col);
                }

                if (targetMeshColliders.Count != 0)
                {
                    return targetMeshColliders;
                }
            }

            // The list may hold null when the root has no collider.
            var single = gameObject.GetComponent<Collider>();
            var list = new List<Collider>(1);
            list.Add(single);
            return list;
        }

        private static bool IsColliderRaycastSuitableReplacement(Collider collider)
        {
            return collider.CompareTag(RaycastColliderGameObjectTag);
        }

        public static void AssertHasPieceCollider(GameObject gameObject, bool throwIfMissing)
        {
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                var allColliders = gameObject.GetComponentsInChildren<Collider>();
                foreach (var col in allColliders)
                {
                    if (IsColliderRaycastSuitableReplacement(col))
                        return;
                }
            }

            UnityEngine.Collider pieceCol = gameObject.GetComponent<UnityEngine.Collider>();
            return;
        }

        /**
         * Returns the first component of specified on any parent GameObject of the collider the ray hit
         * This is useful to find out which specific object hit was hit, like a BoardTile or BoardObjective
         * If done by searching child GameObjects of HandTile etc, an "in-between" GameObject may be missed
         */
        public static TComponent GetComponentFromRaycastHit<TComponent>(in RaycastHit raycastHit) where TComponent : Component
        {
            var collider = raycastHit.collider;
            var transform = collider == null ? null : collider.transform;
            while (transform != null)
            {
                var component = transform.GetComponent<TComponent>();
                if (component != null)
                {
                    return component;
                }
                transform = transform.parent;
            }

            return default;
        }

        public static Bounds CalculateWorldBounds(GameObject grabbableGameObject, Collider[] colliders)
        {
            // Starts as a zero-size box at the object's position, so the result always contains
            // that point.
            var bounds = new Bounds(grabbableGameObject.transform.position, Vector3.zero);
            var layer = grabbableGameObject.layer;
            // Only include bounds that are not on another layer (This typically should not occur on piece objects)
            foreach (var col in colliders)
            {
                if (col.gameObject.layer == layer)
                    bounds.Encapsulate(col.bounds);
            }
            return bounds;
        }
    }
}
