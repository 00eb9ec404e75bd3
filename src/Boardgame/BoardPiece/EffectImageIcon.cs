/*
 * Icon that stores an effect type and shows a sprite on this object's Image component.
 */
namespace Boardgame.BoardPiece
{
    using DataKeys;
    using Fidelity;
    using Fidelity.UnityMisc;
    using UnityEngine;
    using UnityEngine.UI;

    public class EffectImageIcon : EffectIcon
    {
        private Image image;

        public void SetImage(EffectStateType effectType, Sprite sprite)
        {
            this.effectStateType = effectType;
            // The Image is looked up on the first call and cached for later calls.
            if (this.image == null)
            {
                this.image = Find.ComponentOnGameObject<Image>(this);
            }

            this.image.sprite = sprite;
        }
    }
}
