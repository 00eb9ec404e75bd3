/*
 * A simpler card grab handler with no piece or board. While the card is dragged it shows trash,
 * cancel and put-back feedback. On release it reports a drop at fixed coordinates, and the drop's
 * validity depends only on the card still existing and being active.
 */
using Fidelity.UnityMisc;
using Prototyping;
using UnityEngine;
using DataKeys;
using Boardgame.Data;
using Boardgame.BoardEntities.Abilities;
using Boardgame.BoardEntities;
using Boardgame.Ui;
using Boardgame.Cards;

namespace Boardgame.Cards
{
    public class GrabbableActionableCardForCardHandTest : GrabbableActionableCardBase
    {
        Grabbable grabbable;
        CardUIBase cardUI;
        CardTargetPointer targetPointer;
        Ability ability;
        bool isTouching;

        void Awake()
        {
            grabbable = this.GetComponentOnGameObject<Grabbable>();
            grabbable.OnGrabStatusChanged += OnGrabStatusChanged;
            grabbable.OnTouchStatusChanged += OnTouchStatusChanged;
            grabbable.OnGrabMove += OnGrabMove;

            targetPointer = GetComponentInChildren<CardTargetPointer>();
            cardUI = GetComponent<CardUIBase>();
            targetPointer.Deactivate();
        }

        /// <summary>
        /// Only the ability is kept; the piece id is ignored and IsActive is left unchanged.
        /// </summary>
        public override void PrepareGrabbing(int pieceId, Ability ability)
        {
            this.ability = ability;
        }
        
        void OnDestroy()
        {
            IsDestroyed = true;
            OnCardReleasedCallback = null;
            grabbable.OnGrabStatusChanged -= OnGrabStatusChanged;
            grabbable.OnTouchStatusChanged -= OnTouchStatusChanged;
            grabbable.OnGrabMove -= OnGrabMove;
        }

        void OnTouchStatusChanged(Grabbable who, HandId handinfo, bool status)
        {
            isTouching = status;
        }

        /// <summary>
        /// Unlike the board versions, no piece, turn or action point checks apply here.
        /// </summary>
        private bool CanUseCard()
        {
            if (IsDestroyed) return false;
            if (!gameObject.activeSelf) return false;
            return true;
        }
        
        void OnGrabStatusChanged(Grabbable who, HandId handinfo, bool grabbing)
        {
            RG.Log("OnGrabStatusChanged", "grabbing: " + grabbing);
            // Every release is reported, including releases over the trash or put-back zones,
            // always with target tile (0,0) and TileRect(0,0,1).
            if(!grabbing){
                if(OnCardReleasedCallback != null){
                    var info = new DropCardInfo();
                    info.validDrop = CanUseCard();
                    info.targetTile = new IntPoint2D(0,0);
                    info.toInteractFrom = new TileRect(0,0,1);
                    OnCardReleasedCallback(info);
                }
            }
            // Set after the callback, so IsGrabbing() is still true inside it.
            isGrabbing = grabbing;
        }

        void ClearInteractionIndicators()
        {
            targetPointer.Deactivate();
        }

        /// <summary>
        /// Follows the same priority order as the board card: indicators off, trash zone, put-back
        /// zone, then usability. An unusable card shows the cancel marker, and a usable one clears
        /// it.
        /// </summary>
        void OnGrabMove(Grabbable who, HandId handinfo, Vector3 pos, Quaternion rot, ref bool movehandled)
        {
            if (!interactionIndicatorsEnabled) {
                ClearInteractionIndicators();
                return;
            }

            if (isInTrashRange()) {
                if (isTrashable(cardInHand)) {
                    ClearInteractionIndicators();
                    cardUI.RenderAsTrash(true);
                } else {
                    cardUI.RenderAsCancel(true);
                }
                return;
            }
            else {
                cardUI.RenderAsTrash(false);
                cardUI.RenderAsCancel(false);
            }                

            if (isInPutBackRange()) {
                ClearInteractionIndicators();
                cardInHand.ShowAsPutbackInHand(true);
                return;
            }
            
            cardInHand.ShowAsPutbackInHand(false);

            if (!CanUseCard()) {
                cardUI.RenderAsCancel(true);
                targetPointer.Deactivate();
                return;
            }

            cardUI.RenderAsCancel(false);
        }
    }
}
