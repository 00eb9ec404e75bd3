/*
 * Links each shelf's miniatures to canvas prefabs by index and turns a grab of a miniature into a
 * grab of that shelf's canvas base. The constructor copies mesh, material and scale from
 * canvasPrefabs[i] onto miniature i of every shelf. It records the prefab's model type and scale
 * in the shelf's arrays, wires each grab trigger to OnMiniatureGrabbed and leaves grab colliders
 * off. Shelves and canvasBaseGrabbables share one index, so shelf n moves canvas base n. Once
 * SetActiveShelf enables grabbing, a grab moves the base onto the miniature, reports the choice
 * and grows the base from miniature size with a coroutine stored on the shelf.
 */
namespace Bowser.PaintingRoom
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using Bowser.Core;
    using Bowser.GameIntegration;

    public class MiniatureShelfHandler
    {
        /// <summary>
        /// One block is reused for every texture write; each write reads the renderer's current
        /// block first, so other overrides on that renderer survive.
        /// </summary>
        private MaterialPropertyBlock materialPropertyBlock;
        private static readonly int textureProperty = Shader.PropertyToID("_MainTex");
        private List<MiniatureShelfData> shelves;
        private GrabbableHandler grabbableHandler;
        private LocalPlayer localPlayer;
        private List<GrabbableData> canvasBaseGrabbables;
        private CanvasData[] canvasPrefabs;
        private IPaintingRoomTracking tracking;
        private Action<int, int> onMiniatureSelected;

        public MiniatureShelfHandler(
            List<MiniatureShelfData> shelves,
            CanvasData[] canvasPrefabs,
            List<GrabbableData> canvasBaseGrabbables,
            GrabbableHandler grabbableHandler,
            LocalPlayer localPlayer,
            Action<int,int> onMiniatureSelected,
            IPaintingRoomTracking tracking
        ) {
            this.onMiniatureSelected = onMiniatureSelected;
            this.shelves = shelves;
            this.grabbableHandler = grabbableHandler;
            this.localPlayer = localPlayer;
            this.canvasBaseGrabbables = canvasBaseGrabbables;
            this.canvasPrefabs = canvasPrefabs;
            this.tracking = tracking;
            materialPropertyBlock = new MaterialPropertyBlock();

            for (var shelf_i = 0; shelf_i < shelves.Count; shelf_i++) {
                var shelf = shelves[shelf_i];
                var miniatures = shelf.miniatures;

                // Both arrays are sized to the shelf's miniatures but filled only for miniatures
                // that have a matching prefab; slots past canvasPrefabs.Length keep default
                // values.
                shelf.paintingModelType = new PaintingModelType[miniatures.Length];
                shelf.paintingScales = new Vector3[miniatures.Length];

                for (int i = 0; i < miniatures.Length; i++) {
                    var miniature = miniatures[i];
                    grabbableHandler.RegisterGrabTrigger(miniature.grabTrigger);

                    // Miniature i takes its look from canvasPrefabs[i] on every shelf; with 3
                    // prefabs and 5 miniatures, miniatures 3 and 4 keep their own mesh and
                    // material.
                    if (i < canvasPrefabs.Length) {
                        var canvas = canvasPrefabs[i];
                        miniature.miniatureMeshFilter.sharedMesh = canvas.meshFilter.sharedMesh;
                        var mr = miniature.miniatureRenderer;
                        mr.sharedMaterial = canvas.canvasRenderer.sharedMaterial;
                        mr.transform.localScale = canvas.miniatureScale;
                        shelf.paintingModelType[i] = canvas.modelType;
                        shelf.paintingScales[i] = canvas.transform.localScale;

                        miniature.staticMiniatureMeshFilter.sharedMesh = canvas.meshFilter.sharedMesh;
                        miniature.staticMiniatureMeshFilter.transform.localScale = canvas.miniatureScale;
                    }

                    // A for-loop variable is one variable shared by all iterations, so the lambda
                    // captures per-iteration copies; without them every trigger would see the
                    // final loop values.
                    var capturedMiniatureIndex = i;
                    var capturedShelfIndex = shelf_i;
                    miniature.grabTrigger.onGrab = (LocalPlayer _) => OnMiniatureGrabbed(capturedShelfIndex, capturedMiniatureIndex);
                    // Stays off until SetActiveShelf is called with active set to true for this
                    // shelf.
                    miniature.grabCollider.enabled = false;
                }
            }
        }

        /// <summary>
        /// The returned canvas base is what the trigger's onGrab yields instead of the miniature.
        /// If the local player already holds the base, it is dropped before being moved onto the
        /// miniature's pose.
        /// </summary>
        private GrabbableData OnMiniatureGrabbed(int shelfIndex, int miniatureIndex) {
            var canvasBase = canvasBaseGrabbables[shelfIndex];

            if (canvasBase.IsLocallyGrabbed) {
                localPlayer.DropGrabbable(canvasBase);
            }

            var shelf = shelves[shelfIndex];
            var miniatureTransform = shelf.miniatures[miniatureIndex].transform;
            canvasBase.transform.SetPositionAndRotation(miniatureTransform.position, miniatureTransform.rotation);

            // The selection callback runs before the scale-up starts and before tracking records
            // the model type of the chosen miniature.
            onMiniatureSelected.Invoke(shelfIndex, miniatureIndex);
            ScaleUpCanvasGrabbable(shelfIndex, miniatureIndex);
            tracking.TrackMiniatureChanged(shelf.paintingModelType[miniatureIndex]);

            return canvasBase;
        }

        public void ScaleUpCanvasGrabbable(int shelfIndex, int miniatureIndex) {
            var canvasBase = canvasBaseGrabbables[shelfIndex];
            var shelf = shelves[shelfIndex];

            // Only a routine stored in scaleUpRoutine can be stopped here; the one started below
            // is stored in it.
            if (shelf.scaleUpRoutine != null) {
                shelf.StopCoroutine(shelf.scaleUpRoutine);
            }

            // The start scale is the miniature scale divided by the prefab's own scale on each
            // axis, so the base first appears miniature-sized: miniatureScale (0.1, 0.1, 0.1) over
            // painting scale (0.5, 0.5, 0.5) gives 0.2, which grows to 1. Without a prefab the
            // multiplier stays one and nothing visibly grows.
            Vector3 scaleMultiplier = Vector3.one;
            if (miniatureIndex < canvasPrefabs.Length) {
                Vector3 desiredScale = canvasPrefabs[miniatureIndex].miniatureScale;
                Vector3 paintingScale = shelf.paintingScales[miniatureIndex];
                scaleMultiplier = new Vector3(desiredScale.x/paintingScale.x, desiredScale.y/paintingScale.y, desiredScale.z/paintingScale.z);
            }

            shelf.scaleUpRoutine = shelf.StartCoroutine(
                ScaleUpMiniatureRoutine(
                    canvasBase.transform,
                    shelf.scaleUpTime, scaleMultiplier, Vector3.one
                )
            );

            BowserMotherbrainTriggerHandler.MiniatureSelected(canvasBase.transform.position);
        }

        /// <summary>
        /// Counts the timer down by frame time; with time 0.5, after 0.1 s the lerp factor is 1 -
        /// 0.4/0.5 = 0.2. The last step can push the factor past 1, which Vector3.Lerp clamps, and
        /// the final assignment lands exactly on end. A time of zero or less skips the loop.
        /// </summary>
        private IEnumerator ScaleUpMiniatureRoutine(Transform target, float time, Vector3 start, Vector3 end) {
            target.localScale = start;
            float timer = time;

            while (timer > 0f) {
                timer -= Time.deltaTime;
                target.localScale = Vector3.Lerp(start, end, 1f - timer/time);
                yield return null;
            }

            target.localScale = end;
        }

        /// <summary>
        /// Deactivating only disables grab colliders and leaves the live or static visuals as they
        /// are. Either way a running scale-up stops and the base returns to unit scale.
        /// </summary>
        public void SetActiveShelf(int slotIndex, bool active) {
            var shelf = shelves[slotIndex];

            for (int i = 0; i < shelf.miniatures.Length; i++) {
                var miniature = shelf.miniatures[i];
                miniature.grabCollider.enabled = active;

                if (active) {
                    miniature.miniatureRenderer.gameObject.SetActive(true);
                    miniature.staticMiniatureMeshFilter.gameObject.SetActive(false);
                }
            }

            if (shelf.scaleUpRoutine != null) {
                shelf.StopCoroutine(shelf.scaleUpRoutine);                        
            }

            // Cleared so the next ScaleUpCanvasGrabbable finds no handle to stop.
            shelf.scaleUpRoutine = null;
            canvasBaseGrabbables[slotIndex].transform.localScale = Vector3.one;
        }

        /// <summary>
        /// Swaps every miniature on the shelf from its live renderer to its static mesh;
        /// SetActiveShelf with active set to true swaps them back.
        /// </summary>
        public void ShowStaticMiniaturesAtSlot(int slotIndex) {
            var shelf = shelves[slotIndex];

            for (int i = 0; i < shelf.miniatures.Length; i++) {
                var miniature = shelf.miniatures[i];
                miniature.miniatureRenderer.gameObject.SetActive(false);
                miniature.staticMiniatureMeshFilter.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Hides the miniature whose canvas now sits on the base and shows the rest; an index
        /// outside the shelf shows all. Textures are requested for every miniature, the hidden one
        /// included.
        /// </summary>
        public void SetActiveCanvas(int slotIndex, int miniatureIndex, bool scaleUpCanvas = false, Action<int, PaintingModelType, Action<bool, int, Texture2D>> loadSavedTexture = null) {
            var shelf = shelves[slotIndex];

            for (int i = 0; i < shelf.miniatures.Length; i++) {
                var mini = shelf.miniatures[i];
                mini.gameObject.SetActive(i != miniatureIndex);
                LoadMiniatureTexture(loadSavedTexture, i, shelf);
            }

            // Rotation is reset every time, while scale changes only when scaleUpCanvas is set.
            canvasBaseGrabbables[slotIndex].transform.localRotation = Quaternion.identity;

            if (scaleUpCanvas) {
                ScaleUpCanvasGrabbable(slotIndex, miniatureIndex);
            }
        }

        /// <summary>
        /// canvasId is a miniature index on the shelf. The callback ignores its first two arguments
        /// and applies the texture to that miniature's renderer whenever the loader calls it back.
        /// A null loader leaves textures unchanged.
        /// </summary>
        private void LoadMiniatureTexture(Action<int, PaintingModelType, Action<bool, int, Texture2D>> loadSavedTexture, int canvasId, MiniatureShelfData shelf) {
            if (loadSavedTexture != null) {
                loadSavedTexture(canvasId, shelf.paintingModelType[canvasId], (_, __, texture) => {
                    var rend = shelf.miniatures[canvasId].miniatureRenderer;
                    rend.GetPropertyBlock(materialPropertyBlock);
                    materialPropertyBlock.SetTexture(textureProperty, texture);
                    rend.SetPropertyBlock(materialPropertyBlock);
                });
            }
        }
    }
}
