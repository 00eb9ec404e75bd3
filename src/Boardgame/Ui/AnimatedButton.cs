/*
 * Drives an Animator from button callbacks by setting named bool parameters. Hovering raises the
 * hover flag only while the button is not selected. Clicking selects the button, which raises the
 * select flag and clears hover. UnSelect clears the select flag, and IsSelected lets a group such
 * as SideAnimatedButtons keep one button selected at a time.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Prototyping.Gui;

namespace Boardgame.Ui
{
    /// <summary>
    /// Class used to manage animations triggered by a button.
    /// Should be used in combination with a <see cref="ClickableButton"/>.
    /// </summary>
    public class AnimatedButton : MonoBehaviour, IButtonEffect
    {
        /// <summary>
        /// Maps each state to the Animator bool parameter name given to SetBool. SetAnimator looks
        /// states up by key, so a state missing from this map would throw KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<ButtonState, string> buttonStates = new Dictionary<ButtonState, string>() { 
            { ButtonState.Idle, "" }, 
            { ButtonState.Hover, "Hover" }, 
            { ButtonState.Select, "Select" } 
        };

        private Animator animator;
        private ClickableButton button;
        private bool isSelected = false;

        public bool IsSelected { get => isSelected; }

        private void Awake()
        {
            animator = GetComponent<Animator>();
            button = GetComponent<ClickableButton>();
        }

        public enum ButtonState
        {
            Idle,
            Select,
            Hover
        }

        private void SetAnimator(ButtonState newState, bool value)
        {
            // Fetches the Animator again in case this method runs before Awake has cached it.
            if (animator == null)
            {
                animator = GetComponent<Animator>();
            }

            animator.SetBool(buttonStates[newState], value);
        }

        public void Init()
        {
        }

        public void OnButtonRegular()
        {
            SetAnimator(ButtonState.Hover, false);
        }

        public void OnButtonHover(IButtonEffect.ControllerHandedness h)
        {
            // A selected button keeps its select animation, and the hover flag is not raised on
            // top of it.
            if (!isSelected)
            {
                SetAnimator(ButtonState.Hover, true);
            }
        }

        public void OnClicked(IButtonEffect.ControllerHandedness h)
        {
            Select();
        }

        public void OnButtonDown()
        {
        }

        public void OnButtonDisable()
        {
        }

        public void OnButtonEnable()
        {
        }

        public void OnButtonOther()
        {
        }

        public void UnSelect()
        {
            SetAnimator(ButtonState.Select, false);
            isSelected = false;
        }

        public void Select()
        {
            SetAnimator(ButtonState.Select, true);
            // Hover is cleared on select so that the two flags are never left set together.
            SetAnimator(ButtonState.Hover, false);
            isSelected = true;
        }
    }
}
