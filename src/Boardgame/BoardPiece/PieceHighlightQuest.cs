/*
 * Highlights a piece by setting a fresnel strength and colour through one MaterialPropertyBlock on
 * its highlight renderers, and by tweening its scale with LeanTween. OnAssembled takes a Renderer
 * from each highlight object, picks yellow for interactable pieces and red otherwise, and records
 * the starting scale. ShowHighlight sets the strength to 1 or 0 and tweens toward the scaled or
 * original size over half a second. Without highlight objects, ShowHighlight does nothing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Boardgame.BoardPiece
{
    public class PieceHighlightQuest : MonoBehaviour, IBoardPieceComponent, IPieceHighlight
    {
        const string SHADER_FRESNELSTR_PROPERTY_NAME = "_FresnelStr";
        const string SHADER_FRESNELCOLOR_PROPERTY_NAME = "_FresnelColor";
        
        bool isInteractable;

        List<GameObject> highlightRendererParent;
        Color highlightColor;

        MaterialPropertyBlock matPropBlock;

        Vector3 initScale;

        /// <summary>
        /// For example, a piece at scale 1 grows to 1.1 when highlighted as an enemy and to 1.02
        /// when interactable.
        /// </summary>
        float enemyScaleupFactor = 1.1f;
        float interactableScaleupFactor = 1.02f;
        List<Renderer> highlightRenderers; 
        
        public void OnAssembled(BoardPieceContext context)
        {
            isInteractable = context.isInteractable;
            highlightRendererParent = context.highlightRenderer;

            if (highlightRendererParent == null)
            {
                // Leaves matPropBlock and the renderer list unset; ShowHighlight checks the same
                // null before using them.
                return;
            }
            
            highlightRenderers = new List<Renderer>();
            for (int i = 0; i < highlightRendererParent.Count; i++)
            {
                // Highlight objects without a Renderer are skipped.
                if (highlightRendererParent[i].TryGetComponent(out Renderer renderer))
                {
                    highlightRenderers.Add(renderer);
                }
            }


            if (isInteractable)
            {
                highlightColor = Color.yellow;
            }
            else
            {
                highlightColor = Color.red;
            }

            matPropBlock = new MaterialPropertyBlock();
            // The colour is written once here; ShowHighlight only changes the strength in the same
            // block.
            matPropBlock.SetColor(SHADER_FRESNELCOLOR_PROPERTY_NAME, highlightColor);

            initScale = transform.localScale;
        }
        
        public void UpdateHightLightRenderers(List<Renderer> newRenderers)
        {
            // The previous list object itself is emptied, so a list handed in by an earlier call
            // is cleared as well.
            highlightRenderers?.Clear();
            highlightRenderers = newRenderers;
        }
        
        public void ShowHighlight(bool highlight)
        {
            if (highlightRendererParent == null)
            {
                return;
            }

            if (highlight)
            {
                matPropBlock.SetFloat(SHADER_FRESNELSTR_PROPERTY_NAME, 1f);
            }
            else
            {
                matPropBlock.SetFloat(SHADER_FRESNELSTR_PROPERTY_NAME, 0f);
            }

            for (int i = 0; i < highlightRenderers.Count; i++)
            {
                // The block replaces any property block already set on each renderer.
                highlightRenderers[i].SetPropertyBlock(matPropBlock);
            }

            float scaleupfactor = isInteractable ? interactableScaleupFactor : enemyScaleupFactor;
            var easeType = highlight ? LeanTweenType.easeOutElastic : LeanTweenType.easeOutQuart;

            // Uses an elastic ease when growing and a quart ease when shrinking. The target is
            // always relative to the scale stored in OnAssembled.
            LeanTween.scale(gameObject, initScale * (highlight ? scaleupfactor : 1f), 0.5f).setEase(easeType);
        }
   
        public void OnDestroy()
        {
            highlightRendererParent = null;
        }
    }
}
