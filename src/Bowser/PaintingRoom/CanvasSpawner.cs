/*
 * Places one of the prefab canvas models on a model base by copying mesh, materials, collider mesh
 * and transform into the base's existing CanvasData. Despawning clears these values again. The
 * constructor creates one inactive grab collider per prefab under each base, so spawning only
 * switches which collider is active. The canvas id is set to the prefab index and reset to -1 on
 * despawn.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Bowser.PaintingRoom {
    public class CanvasSpawner {
        private CanvasSpawnerData data;
        private CanvasHandler canvasHandler;
        private Material[] noMaterials = new Material[0];

        public CanvasSpawner(CanvasSpawnerData data, List<ModelBaseData> modelBases, CanvasHandler canvasHandler) {
            this.data = data;
            this.canvasHandler = canvasHandler;
            // Cache grab collider to each base object
            for (int i = 0; i < modelBases.Count; i++) {
                var modelBase = modelBases[i];
                modelBase.canvasData.name = $"CanvasData[{i}]";
                modelBase.grabColliderCache = new List<GameObject>();
                for (int j = 0; j < data.modelPrefabs.Length; j++) {
                    var modelPrefab = data.modelPrefabs[j];
                    // Colliders are created in modelPrefabs order, so list position i matches
                    // prefab index i, which SpawnCanvas relies on when activating one.
                    var sharedGrabCollider = Object.Instantiate(modelPrefab.grabCollider, modelBase.transform);
                    sharedGrabCollider.name = $"GrabCollider ({j})";
                    var prefabTransform = modelPrefab.transform;
                    sharedGrabCollider.transform.localPosition = prefabTransform.localPosition;
                    sharedGrabCollider.transform.localRotation = prefabTransform.localRotation;
                    sharedGrabCollider.transform.localScale = prefabTransform.localScale;
                    modelBase.grabColliderCache.Add(sharedGrabCollider);
                    sharedGrabCollider.SetActive(false);
                }
            }
        }

        public int GetRandomCanvasIndex() {
            // The upper bound is exclusive for ints, so the result is a valid prefab index when at
            // least one prefab exists.
            return Random.Range(0, data.modelPrefabs.Length);
        }

        public CanvasData SpawnCanvas(int modelIndex, ModelBaseData modelBaseData) {
            var modelPrefab = data.modelPrefabs[modelIndex];
            var canvas = modelBaseData.canvasData;
            canvas.meshFilter.sharedMesh = modelPrefab.meshFilter.sharedMesh;
            canvas.canvasRenderer.sharedMaterials = modelPrefab.canvasRenderer.sharedMaterials;
            canvas.canvasCollider.sharedMesh = modelPrefab.canvasCollider.sharedMesh;
            canvas.modelType = modelPrefab.modelType;

            var canvasTransform = canvas.transform;
            var prefabTransform = modelPrefab.transform;
            canvasTransform.localPosition = prefabTransform.localPosition;
            canvasTransform.localRotation = prefabTransform.localRotation;
            canvasTransform.localScale = prefabTransform.localScale;
            // The id is the prefab index, so another client can rebuild the same model from it.
            canvas.id = modelIndex;
            canvas.modelBaseData = modelBaseData;

            for (int i = 0; i < modelBaseData.grabColliderCache.Count; i++) {
                modelBaseData.grabColliderCache[i].SetActive(i == modelIndex);
            }

            return canvas;
        }
        
        public void DespawnCanvas(CanvasData baseCanvas) {
            // Read before modelBaseData is cleared below, because the collider loop at the end
            // still needs it.
            ModelBaseData modelBase = baseCanvas.modelBaseData;
            // The handler resets the canvas while its mesh and model data are still set.
            canvasHandler.ResetCanvas(baseCanvas);
            baseCanvas.meshFilter.sharedMesh = null;
            baseCanvas.canvasRenderer.sharedMaterials = noMaterials;
            baseCanvas.canvasCollider.sharedMesh = null;
            baseCanvas.id = -1;
            baseCanvas.modelType = PaintingModelType.None;
            baseCanvas.modelBaseData = null;
            for (int i = 0; i < modelBase.grabColliderCache.Count; i++) {
                modelBase.grabColliderCache[i].SetActive(false);
            }
        }
    }
}
