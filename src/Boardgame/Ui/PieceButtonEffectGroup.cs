/*
 * Keeps at most one PieceButtonEffect of the group toggled on. Awake marks each effect as grouped,
 * subscribes to its Selected and Hovered events and untoggles it. When one of those events fires
 * and the matching flag is set, the sender is toggled and every other member is untoggled. Both
 * flags default to false, so unless they are set in the inspector the group only resets its
 * effects in Awake.
 */
using UnityEngine;

namespace Boardgame.Ui
{
    /// <summary>
    ///     Cancels button effects of other selected/un-selected button(s)
    /// </summary>
    public class PieceButtonEffectGroup : MonoBehaviour
    {
        [SerializeField] PieceButtonEffect[] buttonEffects;
        /// <summary>
        /// These flags gate OnSelected and OnHovered respectively. Either one can be enabled alone.
        /// </summary>
        [SerializeField] bool toggleOnClick = false;
        [SerializeField] bool toggleOnHover = false;

        void Awake()
        {
            for (var i = 0; i < buttonEffects.Length; ++i)
            {
                buttonEffects[i].isInGroup = true;
                buttonEffects[i].Selected += OnSelected;
                buttonEffects[i].Hovered += OnHovered;
                buttonEffects[i].UnToggle();
            }
        }

        void OnHovered(PieceButtonEffect buttonEffect)
        {
            if (!toggleOnHover)
                return;
            for (var i = 0; i < buttonEffects.Length; ++i)
            {
                // Members are matched by reference. If the sender isn't in the array, every member
                // ends up untoggled.
                if (buttonEffects[i] == buttonEffect)
                {
                    buttonEffects[i].Toggle();
                }
                else
                {
                    buttonEffects[i].UnToggle();
                }
            }
        }

        void OnSelected(PieceButtonEffect buttonEffect)
        {
            if (!toggleOnClick)
                return;
            for (var i = 0; i < buttonEffects.Length; ++i)
            {
                if (buttonEffects[i] == buttonEffect)
                {
                    buttonEffects[i].Toggle();
                }
                else
                {
                    buttonEffects[i].UnToggle();
                }
            }
        }
    }
}
