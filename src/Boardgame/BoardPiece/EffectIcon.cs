/*
 * Base for effect icons: stores one effect type and reports whether a given type matches it.
 */
namespace Boardgame.BoardPiece
{
    using DataKeys;
    using Fidelity;
    using UnityEngine;
    using UnityEngine.UI;

    public class EffectIcon : MonoBehaviour
    {
        protected EffectStateType effectStateType;
        public bool IsEffect(EffectStateType type) =>  type == effectStateType;
    }
}
