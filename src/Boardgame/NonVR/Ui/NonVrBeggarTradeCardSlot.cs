/*
 * Drop target for a dragged card in the beggar trade, scaled to show its state. The base scale is
 * 0.62 when idle, x1.075 (about 0.667) while a valid card is dragged, and x1.15 (about 0.713)
 * while the cursor is over it. Tick polls the mouse position on each call and changes scale only
 * when hovering changes, so each transition sets the scale once.
 */
using Boardgame.Audio;
using Boardgame.Cards;
using Fidelity.VectorExtensions;
using Prototyping;
using UnityEngine;

namespace Boardgame.NonVR.Ui
{
    public class NonVrBeggarTradeCardSlot : INonVrTradeCardSlot
    {
        [SerializeField] private RectTransform tradingTargetRect = null;

        /// <summary>
        /// Starts true so the OnNoValidCardHeld call in Initialize passes its guard and applies the
        /// idle scale.
        /// </summary>
        private bool inCardHeldState = true;
        private bool hovering;
        
        private readonly Vector3 initialScale = new Vector3(.62f, .62f, .62f);

        private const float activeScaleFactor = 1.075f;
        private const float hoverScaleFactor = 1.15f;
        private Vector3 ActiveScale => initialScale * activeScaleFactor;
        private Vector3 HoverScale => initialScale * hoverScaleFactor;
        
        public override void Initialize()
        {
            OnNoValidCardHeld(); //always make set up empty
        }
        
        public override void SetRequestedCard(CardUIModel cardUIModel)
        {
            
        }
        
        public override void OnValidCardStartDragging()
        {
            inCardHeldState = true;
            
            this.transform.localScale = ActiveScale;
        }

        /// <summary>
        /// Acts only when leaving the held state, so repeated calls do not keep rewriting the
        /// scale.
        /// </summary>
        public override void OnNoValidCardHeld(bool preservePreview = false)
        {
            if (inCardHeldState)
            {
                inCardHeldState = false;
                
                this.transform.localScale = initialScale;
            }
        }

        public override bool DetectCursorOverSlot(Vector3 screenPosition)
        {
            Camera screenSpaceCamera = RG.ActiveCamera;
            
            // Sets z to the active camera's near clip plane and converts with a null camera, which
            // Unity treats as a screen-space overlay canvas. Returns false whenever this slot's
            // GameObject is inactive.
            if (gameObject.activeSelf && RectTransformUtility.ScreenPointToLocalPointInRectangle(tradingTargetRect, screenPosition.WithZ(screenSpaceCamera.nearClipPlane), null, out var localCursor))
            {
                return tradingTargetRect.rect.Contains(localCursor);
            }
            
            return false;
        }

        public override void Tick()
        {
            if (inCardHeldState)
            {
                if (DetectCursorOverSlot(NonVrInput.MousePosition))
                {
                    if (!hovering)
                    {
                       transform.localScale = HoverScale;
                       
                       hovering = true;
                    }
                }
                else if(hovering)
                {
                    transform.localScale = ActiveScale;
                    
                    hovering = false;
                }
            }
        }
    }
}
