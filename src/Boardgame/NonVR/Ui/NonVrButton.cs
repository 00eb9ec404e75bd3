/*
 * Extends the Unity UI Button with click and hover sounds, an optional IButtonEffect from the same
 * object, press and hold events, and Animator bool control. Left-button clicks and submit events
 * both go through CallPointerClick, which plays the click sound, notifies the effect and then runs
 * clickCallback. Pointer down records the time and starts a per-frame coroutine that raises
 * holdStarted once the press has lasted 0.25 seconds. Pointer up or exit clears the down flag,
 * which ends that coroutine, and pointer up raises holdEnded if the hold had begun. Selection is
 * opt-in through isSelectable, and selection made by a pointer is dropped a frame later.
 */
using System;
using System.Collections;
using Boardgame.Audio;
using Boardgame.NonVR;
using Prototyping;
using Prototyping.Gui;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

namespace Boardgame.NonVR.Ui
{
    public class NonVrButton : Button, IBasicButton, IClickCallback
    {
        /// <summary>
        /// Names match the Animator bool parameters that SetBool writes.
        /// </summary>
        public enum Trigger
        {
            Normal,
            Highlighted,
            Pressed,
            Selected,
            Disabled,
        }
        
        [HideInInspector] public int id;
        /// <summary>
        /// When false, submit events are ignored entirely, including the base Button handling.
        /// </summary>
        private bool canSubmit = true;
        /// <summary>
        /// Off by default, so OnSelect ignores selection until EnableInteraction sets it.
        /// </summary>
        [HideInInspector] public bool isSelectable = false;
        public SoundTriggerCollection onClickSound = new SoundTriggerCollection("ButtonClick");
        public SoundTriggerCollection onHoverSound = new SoundTriggerCollection("ButtonHover");

        /// <summary>
        /// Raised only for left-button presses on an active, interactable button.
        /// </summary>
        public Action<NonVrButton> onPointerDown;
        public Action<NonVrButton> onPointerUp;
        
        public Action<NonVrButton> holdStarted;
        public Action<NonVrButton> holdEnded;
        
        /// <summary>
        /// Receives true on enter and false on exit, each only while the button is active and
        /// interactable.
        /// </summary>
        public Action<bool> HoverChanged;

        /// <summary>
        /// A single delegate run by CallPointerClick; AssignClickCallback replaces it, while +=
        /// adds to it.
        /// </summary>
        public Action clickCallback { get; set; }

        /// <summary>
        /// Write-only; setting it toggles the whole GameObject, not the Selectable's interactable
        /// flag.
        /// </summary>
        public virtual bool Enable
        {
            set => gameObject.SetActive(value);
        }

        public bool CanSubmit
        {
            get => canSubmit;
            set => canSubmit = value;
        }
        
        public bool CanSelectInUI => isSelectable && isActiveAndEnabled;
        
        protected bool isPointerOverButton = false;
        IButtonEffect buttonEffect;
        bool initiated;

        /// <summary>
        /// Shared between the pointer handlers and the CheckHold coroutine.
        /// </summary>
        bool holdButtonStarted;
        bool isPointerDown;
        private float pointerDownTime;

        protected override void Awake()
        {
            base.Awake();

            SetupButton();
        }

        /// <summary>
        /// Guarded so the effect is looked up and initialised only once, even if this is called
        /// again.
        /// </summary>
        private void SetupButton()
        {
            if (initiated)
                return;

            initiated = true;
            buttonEffect = GetComponent<IButtonEffect>();

            if (buttonEffect != null) buttonEffect.Init();
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            // Base runs first, so Button's own onClick fires before the filters below;
            // clickCallback runs only for left clicks on an active, interactable button.
            base.OnPointerClick(eventData);

            if (!IsActive() || !IsInteractable())
                return;

            if (eventData.button != PointerEventData.InputButton.Left)
                return;

            CallPointerClick();
        }

        public override void OnSubmit(BaseEventData eventData)
        {
            if (canSubmit)
            {
                base.OnSubmit(eventData);

                // Gamepad or keyboard submit reaches the same sound, effect and callback path as a
                // left click.
                CallPointerClick();
            }
        }

        public void CallPointerClick()
        {
            // Sound plays only when the collection has a trigger and the camera audio transform
            // exists; otherwise the click is silent, but clickCallback still runs.
            if (onClickSound.HasTrigger&& NonVRCameraAudio.HasTransform)
            {
                onClickSound.Play(NonVRCameraAudio.Transform);
            }
            // click vfx effect
            if (buttonEffect != null) buttonEffect.OnClicked(IButtonEffect.ControllerHandedness.NoController);

            clickCallback?.Invoke();
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);

            if (!IsActive() || !IsInteractable())
                return;

            // hover vfx effect
            if (buttonEffect != null)
                buttonEffect.OnButtonHover(IButtonEffect.ControllerHandedness.NoController);
            
            if (onHoverSound.HasTrigger&& NonVRCameraAudio.HasTransform)
            {
                onHoverSound.Play(NonVRCameraAudio.Transform);
            }

            isPointerOverButton = true;
            if (animator != null)
            {
                // Sets the Animator bool named by the highlighted trigger configured in
                // animationTriggers.
                animator.SetBool(animationTriggers.highlightedTrigger, isPointerOverButton);
            }

            HoverChanged?.Invoke(true);
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);

            if (!IsActive() || !IsInteractable())
                return;

            // Clearing this stops CheckHold; holdEnded is raised only in OnPointerUp, not here.
            isPointerDown = false;

            // idle vfx
            if (buttonEffect != null) buttonEffect.OnButtonRegular();

            HoverChanged?.Invoke(false);
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            base.OnPointerUp(eventData);

            if (!IsActive() || !IsInteractable())
                return;

            if (eventData.button != PointerEventData.InputButton.Left)
                return;        

            onPointerUp?.Invoke(this);

            // ensure that the visual state is correct even if the pointer ups and downs quicker than the framerate can update
            if (!isPointerOverButton && animator != null)
            {
                animator.SetBool(animationTriggers.selectedTrigger, false);
                animator.SetBool(animationTriggers.normalTrigger, true);
            }

            isPointerDown = false;

            // holdEnded fires only when holdStarted fired for this press, that is, after at least
            // 0.25 seconds down.
            if (holdButtonStarted)
            {
                holdButtonStarted = false;
                holdEnded?.Invoke(this);
            }
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);

            if (!IsActive() || !IsInteractable())
                return;

            if (eventData.button != PointerEventData.InputButton.Left)
                return;

            onPointerDown?.Invoke(this);

            // Uses unscaled real time, so holds still register while Time.timeScale is zero.
            pointerDownTime = Time.realtimeSinceStartup;
            if (animator != null)
            {
                animator.SetBool(animationTriggers.highlightedTrigger, isPointerOverButton);
            }

            isPointerDown = true;

            // Starts a new CheckHold coroutine on every press; each ends once isPointerDown goes
            // false.
            StartCoroutine(CheckHold());
        }

        public override void OnSelect(BaseEventData eventData)
        {
            if (!isSelectable)
                return;

            // Selection made by the pointer is dropped a frame later so the mouse does not leave
            // the button selected; navigation selection uses the base behaviour.
            if (eventData is PointerEventData)
                StartCoroutine(UnselectOnNextFrameCoroutine());
            else
                base.OnSelect(eventData);
        }

        private IEnumerator UnselectOnNextFrameCoroutine()
        {
            // Unselect on the next frame so OnSelect can still be called at least once
            yield return null;

            if (NonVrUiUtils.IsObjectCurrentlySelected(gameObject))
            {
                NonVrUiUtils.ClearCurrentSelectedObject();
            }
        }

        private IEnumerator CheckHold()
        {
            while (isPointerDown)
            {
                // Example: pressed at t=10.0, the first frame at or after t=10.25 raises
                // holdStarted once; later frames skip it because holdButtonStarted is already set.
                if(!holdButtonStarted && Time.realtimeSinceStartup - pointerDownTime >= 0.25f)
                {
                    holdButtonStarted = true;
                    holdStarted?.Invoke(this);
                }

                yield return null;
            }
        }

        public void AssignClickCallback(Action action)
        {
            clickCallback = action;
        }

        public void SetBool(Trigger trigger, bool value)
        {
            // Uses the enum name as the Animator parameter, e.g. Trigger.Pressed sets the bool
            // "Pressed"; this needs an assigned animator.
            animator.SetBool(trigger.ToString(), value);
        }

        /// <summary>
        /// Clears every state bool except Normal.
        /// </summary>
        public void ResetButtonAnimation()
        {
            SetBool(Trigger.Highlighted, false);
            SetBool(Trigger.Pressed, false);
            SetBool(Trigger.Disabled, false);
            SetBool(Trigger.Selected, false);
        }

        /// <summary>
        /// Only toggles isSelectable, which gates OnSelect and CanSelectInUI; clicks and hover are
        /// unaffected.
        /// </summary>
        public void EnableInteraction()
        {
            isSelectable = true;
        }

        public void DisableInteraction()
        {
            isSelectable = false;
        }
    }
}
