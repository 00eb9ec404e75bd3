/*
 * Icon whose effect type is set directly, with no image to update.
 */
namespace Boardgame.BoardPiece
{
    using DataKeys;
    using Fidelity;
    using UnityEngine;
    using UnityEngine.UI;

    public class EffectGameObjectIcon : EffectIcon
    {
        public void SetEffect(EffectStateType type)
        {
            this.effectStateType = type;
        }
    }
}
