/*
 * Makes a set of ToggleButtonVisualisation members behave as a radio group. OnEnable subscribes to
 * the optional reset button and to each member's Clicked event and marks each member as grouped.
 * If no members are assigned, it collects them from the children. A click untoggles every other
 * member, a reset re-Inits each member to its default state, and OnDisable removes the
 * subscriptions.
 */
using UnityEngine;

namespace Boardgame.Ui
{
    public class ToggleButtonsGroup : MonoBehaviour
    {
        [SerializeField] private ToggleButtonVisualisation[] buttons;
        [SerializeField] private ToggleResetButton resetButton;

        private void OnEnable()
        {
            if (resetButton != null)
            {
                resetButton.Clicked += OnReset;
            }

            if (buttons == null || buttons.Length == 0)
            {
                // The true argument includes inactive children, so hidden buttons join the group
                // too.
                buttons = GetComponentsInChildren<ToggleButtonVisualisation>(true);
                if (buttons == null)
                {
                    return;
                }
            }

            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i].Clicked += OnClicked;
                buttons[i].SetAsPartOfTheGroup();
            }
        }

        private void OnDisable()
        {
            if (resetButton != null)
            {
                resetButton.Clicked -= OnReset;
            }

            // Without unsubscribing here, each re-enable would add another handler and run
            // OnClicked once per subscription.
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i].Clicked -= OnClicked;
            }
        }

        private void OnClicked(ToggleButtonVisualisation toggleButton)
        {
            for (int i = 0; i < buttons.Length; i++)
            {
                // The clicked member is left alone: it has already flipped itself, and while on
                // its collider is disabled.
                if (buttons[i] != toggleButton)
                {
                    buttons[i].UnToggle();
                }
            }
        }

        private void OnReset(ToggleResetButton clickedResetButton)
        {
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i].Init();
            }
        }
    }
}
