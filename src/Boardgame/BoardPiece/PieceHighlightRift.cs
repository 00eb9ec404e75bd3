/*
 * Outlines a piece by drawing its highlight renderers a second time with an outline material from
 * camera command buffers. The outline material and the piece's own material instances share a
 * stencil ID. OnAssembled copies the registry's interactable or enemy outline material, takes a
 * new stencil ID, writes it into that copy and into each renderer's material instance, and builds
 * one command buffer per renderer. ShowHighlight attaches or detaches all the buffers on the main
 * camera after forward alpha and tweens the scale of the piece or of ScaledChildGameObject.
 * UpdateHightLightRenderers points the outline at a new set of renderers, and OnDestroy releases
 * the buffers and destroys the materials made here.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Boardgame.BoardPiece
{
    public class PieceHighlightRift : MonoBehaviour, IBoardPieceComponent, IPieceHighlight
    {
        const string OUTLINE_SHADER_STENCIL_PROPERTY = "_StencilID";
        /// <summary>
        /// Static, so on VR platforms each assembled piece takes the next ID in one shared
        /// sequence.
        /// </summary>
        static private int stencilID;

        private Material highlightMat;
        private bool isInteractable;
        private Vector3 initScale;
        private Camera mainCam;
        private float enemyScaleupFactor = 1.1f;
        private float interactableScaleupFactor = 1.02f;

        private Camera MainCam
        {
            get
            {
                if (mainCam == null)
                {
                    mainCam = Camera.main;
                }
                return mainCam;
            }
        }
        private List<GameObject> highlightRenderersGO;
        private List<Renderer> highlightRenderers;
        private List<UnityEngine.Rendering.CommandBuffer> commandBuffers;
        private bool hasHighlightObjects;

        /// <summary>
        /// Object that have their scale modified when the highlight is triggered.
        /// If null, the component gameObject is used.
        /// </summary>
        public GameObject ScaledChildGameObject { get; set; }

        /// <summary>
        /// On non-VR platforms every piece gets 3. Elsewhere IDs count up from 2 and wrap without
        /// going below 2. For example, the first call from 0 gives max(2, 1) = 2, and after 255 the
        /// next value is max(2, 0) = 2, so 0 and 1 are never handed out.
        /// </summary>
        static int GetNewStencilID()
        {
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                stencilID = 3;
            }
            else
            {
                stencilID = Mathf.Max(2, (stencilID + 1) % 256);
            }
            return stencilID;
        }

        public void UpdateHightLightRenderers(List<Renderer> newRenderers)
        {
            if (hasHighlightObjects)
            {
                // Reuses the stencil ID already set on the outline material, so the new renderers
                // match it.
                int id = highlightMat.GetInt(OUTLINE_SHADER_STENCIL_PROPERTY);
                for (int i = 0; i < highlightRenderers.Count; i++)
                {
                    // Material instances of renderers dropped from the set are destroyed;
                    // renderers that stay keep theirs.
                    if (highlightRenderers[i] != null && !newRenderers.Contains(highlightRenderers[i]))
                    {
                        Destroy(highlightRenderers[i].material);
                    }
                }
                for (int i = 0; i < commandBuffers.Count; i++)
                {
                    // Every buffer is cleared, and all new renderers are drawn into the first one,
                    // so any other buffers stay empty.
                    commandBuffers[i].Clear();
                }
                for (int i = 0; i < newRenderers.Count; i++)
                {
                    newRenderers[i].material.SetInt(OUTLINE_SHADER_STENCIL_PROPERTY, id);
                    commandBuffers[0].DrawRenderer(newRenderers[i], highlightMat);
                }
            }
            // Without highlight objects only the list is replaced, and no outline is drawn because
            // ShowHighlight checks hasHighlightObjects.
            highlightRenderers?.Clear();
            highlightRenderers = newRenderers;
        }
        
        public void OnAssembled(BoardPieceContext context)
        {
            isInteractable = context.isInteractable;
            highlightRenderersGO = context.highlightRenderer;

            if (highlightRenderersGO == null)
            {
                return;
            }
            highlightRenderers = new List<Renderer>();
            for (int i = 0; i < highlightRenderersGO.Count; i++)
            {
                if (highlightRenderersGO[i].TryGetComponent(out Renderer renderer))
                {
                    highlightRenderers.Add(renderer);
                }
            }

            // With no renderers, no outline material or buffers are made and hasHighlightObjects
            // stays false, so ShowHighlight and OnDestroy skip their work.
            if (highlightRenderers.Count == 0)
            {
                return;
            }

            hasHighlightObjects = true;

            // Set highlight outline material based on whether the piece is interactable or an enemy.
            if (isInteractable)
            {
                // Each piece gets its own copy, so writing its stencil ID leaves the registry
                // material unchanged.
                highlightMat = Instantiate(CommonRegistry.Instance.outlineMaterialInteractable);
            }
            else
            {
                highlightMat = Instantiate(CommonRegistry.Instance.outlineMaterialEnemy);
            }

            Transform scaledTransform = ScaledChildGameObject == null ? transform : ScaledChildGameObject.transform;
            // The base scale is read only here, so ScaledChildGameObject must be assigned before
            // OnAssembled for its own scale to be the base.
            initScale = scaledTransform.localScale;

            // Set the shader properties (this has to be done manually, using materialproperty blocks does not work with stencil buffers)
            int newStencilID = PieceHighlightRift.GetNewStencilID();
            highlightMat.SetInt(OUTLINE_SHADER_STENCIL_PROPERTY, newStencilID);
            commandBuffers = new List<UnityEngine.Rendering.CommandBuffer>();

            for (int i = 0; i < highlightRenderers.Count; i++)
            {
                // Reading material gives this renderer its own instance, so the ID affects only
                // this piece; OnDestroy destroys these instances.
                highlightRenderers[i].material.SetInt(OUTLINE_SHADER_STENCIL_PROPERTY, newStencilID);

                UnityEngine.Rendering.CommandBuffer commandBuffer = new UnityEngine.Rendering.CommandBuffer();
                commandBuffer.name = string.Format("Outline: {0}{1}", gameObject.name, i);
                commandBuffer.DrawRenderer(highlightRenderers[i], highlightMat);
                commandBuffers.Add(commandBuffer);
            }
        }

        public void ShowHighlight(bool highlight)
        {
            if (!hasHighlightObjects)
            {
                return;
            }

            for (int i = 0; i < commandBuffers.Count; i++)
            {
                if (highlight)
                {
                    MainCam.AddCommandBuffer(UnityEngine.Rendering.CameraEvent.AfterForwardAlpha, commandBuffers[i]);
                }
                else
                {
                    MainCam.RemoveCommandBuffer(UnityEngine.Rendering.CameraEvent.AfterForwardAlpha, commandBuffers[i]);
                }
            }

            float scaleupfactor = isInteractable ? interactableScaleupFactor : enemyScaleupFactor;
            var easeType = highlight ? LeanTweenType.easeOutElastic : LeanTweenType.easeOutQuart;

            // For example, an enemy whose base scale is 1 tweens to 1.1 when highlighted and back
            // to 1 when released.
            LeanTween.scale(ScaledChildGameObject == null ? gameObject : ScaledChildGameObject, highlight ? initScale * scaleupfactor : initScale, 0.5f).setEase(easeType);
        }

        private void OnDestroy()
        {
            if (hasHighlightObjects)
            {
                for (int i = 0; i < highlightRenderers.Count; i++)
                {
                    if (highlightRenderers[i] != null && highlightRenderers[i].material != null)
                    {
                        Destroy(highlightRenderers[i].material);
                    }
                }
            }

            if (commandBuffers != null)
            {
                for (int i = 0; i < commandBuffers.Count; i++)
                {
                    // Uses the cached field rather than MainCam, so no camera lookup happens
                    // during destruction; each buffer is released either way.
                    if (mainCam != null)
                    {
                        mainCam.RemoveCommandBuffer(UnityEngine.Rendering.CameraEvent.AfterForwardAlpha, commandBuffers[i]);
                    }
                    commandBuffers[i].Release();
                }
            }

            if (highlightMat != null)
            {
                Destroy(highlightMat);
            }
            hasHighlightObjects = false;
        }
    }
}
