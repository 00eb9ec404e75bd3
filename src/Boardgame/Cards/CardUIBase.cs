/*
 * Abstract contract for drawing a hand card. Subclasses render an ability from a CardUIModel, show
 * drag feedback and play or undo a burn, while the base class supplies shared helpers for
 * placement and visibility.
 */
using Photon.Pun;
using UnityEngine;

namespace Boardgame.Cards
{
    public abstract class CardUIBase : MonoBehaviourPun
    {
        public abstract void RenderAsAbility(CardUIModel cardUIModel);
        public abstract void RenderAsPutBackInHand(bool showAsPutBack);
        public abstract void RenderAsCancel(bool cancel);
        public abstract void RenderAsTrash(bool trash);
        public abstract void RenderAsSelectedInHand(bool isSelected);
        public abstract void ShowUI(bool show);
        public abstract void SetBurnAmount(float burn);
        public abstract void DoBurnAnimation();
        public abstract void ResetBurn();
        public abstract void RenderAsInactive(bool isInactive);
    
        /// <summary>
        /// World position and rotation are copied, but the other transform's world scale is written
        /// as local scale, so the sizes match only when this card's parent is unscaled.
        /// </summary>
        public void ClonePosition(Transform otherTransform)
        {
            transform.position = otherTransform.position;
            transform.rotation = otherTransform.rotation;
            transform.localScale = otherTransform.lossyScale;
        }

        public virtual void Show(bool show)
        {
            gameObject.SetActive(show);
        }
    }

}
