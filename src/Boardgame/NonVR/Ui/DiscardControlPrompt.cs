/*
 * Shows a discard prompt that switches from its normal look to a held look while the cards trash
 * input is held. While held, it fills a progress bar with the action's progress on every RG tick.
 * The started event begins the held state, and both canceled and ended end it. Enabling or
 * disabling the component resets the prompt to the normal look.
 */
namespace Boardgame.NonVR.Ui
{
    using Fidelity;
    using UnityEngine;

    public class DiscardControlPrompt : MonoBehaviour
    {
        [SerializeField]
        private GameObject normalObject;

        [SerializeField]
        private GameObject heldObject;

        [SerializeField]
        private ProgressBar progressBar;

        public void OnEnable()
        {
            Fidelity.Singleton.SingleInstanceBehavior<NonVrInput>.Instance.InputSystem.Cards.trash.started += discardStarted;
            Fidelity.Singleton.SingleInstanceBehavior<NonVrInput>.Instance.InputSystem.Cards.trash.canceled += endDiscard;
            Fidelity.Singleton.SingleInstanceBehavior<NonVrInput>.Instance.InputSystem.Cards.trash.ended += endDiscard;
            IsDiscarding = false;
        }
        public void OnDisable()
        {
            Fidelity.Singleton.SingleInstanceBehavior<NonVrInput>.Instance.InputSystem.Cards.trash.started -= discardStarted;
            Fidelity.Singleton.SingleInstanceBehavior<NonVrInput>.Instance.InputSystem.Cards.trash.canceled -= endDiscard;
            Fidelity.Singleton.SingleInstanceBehavior<NonVrInput>.Instance.InputSystem.Cards.trash.ended -= endDiscard;
            // Resetting here also removes the tick listener if the input was still held when the
            // component was disabled.
            IsDiscarding = false;
        }

        public bool IsDiscarding
        {
            // The state is stored in the held object's active flag, so it reflects whatever that
            // object's scene state is.
            get => heldObject.activeSelf;
            set
            {
                
                // Skipping unchanged values keeps the tick subscription balanced: TickProgressBar
                // is never added twice, and it is never removed when it was not added.
                if (value == IsDiscarding)
                {
                    return;
                }
                normalObject.SetActive(!value);
                heldObject.SetActive(value);
                if (value)
                {
                    Prototyping.RG.OnTickListener += TickProgressBar;
                }
                else
                {
                    Prototyping.RG.OnTickListener -= TickProgressBar;
                }
            }
        }
        private void TickProgressBar()
        {
            progressBar.SetProportion(Fidelity.Singleton.SingleInstanceBehavior<NonVrInput>.Instance.InputSystem.Cards.trash.Progress);
        }

        private void discardStarted()
        {
            IsDiscarding = true;
        }

        private void endDiscard()
        {
            IsDiscarding = false;
        }
    }
}
