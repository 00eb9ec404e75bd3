/*
 * Shows a two-state toggle driven through IButtonEffect. OnClicked flips isToggled unless
 * IsInteractable is false, activates either onState or offState, and then raises Clicked. Toggle,
 * UnToggle and Init force a state, with Init applying defaultStateIsOn. After SetAsPartOfTheGroup,
 * SetState also disables the collider while the toggle is on, so an active group member can't be
 * clicked off. The remaining IButtonEffect callbacks are empty.
 */
using Prototyping.Gui;
using UnityEngine;
using UnityEngine.Events;


namespace Boardgame.Ui
{
    [RequireComponent(typeof(ClickableButton))]
    public class ToggleButtonVisualisation : MonoBehaviour, IButtonEffect
    {
        public delegate void ClickedDelegate(ToggleButtonVisualisation toggleButton);

        [SerializeField] GameObject onState;
        [SerializeField] GameObject offState;
        public bool isToggled = false;
        public bool defaultStateIsOn = true;

        public bool IsInteractable { get; set; } = true;

        private bool toggleGroup = false;
        private Collider localCollider;
        public event ClickedDelegate Clicked;

        public void Init()
        {
            SetState(defaultStateIsOn);
        }

        private void OnEnable()
        {
            // The collider is cached here, but SetState fetches it again if it is missing, since
            // Init can run before OnEnable.
            localCollider = GetComponent<Collider>();
        }

        public void OnButtonDisable()
        {
        }

        public void OnClicked(IButtonEffect.ControllerHandedness h)
        {
            if (!IsInteractable)
            {
                return;
            }

            SetState(!isToggled);
            // Clicked fires after the state change, so listeners see the new isToggled value.
            Clicked?.Invoke(this);
        }

        public void OnButtonDown()
        {
        }

        public void OnButtonEnable()
        {
        }

        public void OnButtonHover(IButtonEffect.ControllerHandedness h)
        {
        }

        public void OnButtonOther()
        {
        }

        public void OnButtonRegular()
        {
        }

        private void SetState(bool enabled)
        {
            if (toggleGroup)
            {
                if (localCollider == null)
                {
                    localCollider = GetComponent<Collider>();
                }
                // A grouped toggle that is on stops receiving clicks; turning it off re-enables
                // the collider.
                localCollider.enabled = !enabled;
            }
            
            isToggled = enabled;

            onState.SetActive(enabled);
            offState.SetActive(!enabled);
        }

        public void UnToggle()
        {
            SetState(false);
        }

        public void Toggle()
        {
            SetState(true);
        }

        public void SetAsPartOfTheGroup()
        {
            toggleGroup = true;
        }
    }
}
