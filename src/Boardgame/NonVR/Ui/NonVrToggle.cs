using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Boardgame.NonVR.Ui
{
	/// <summary>
	/// Toggle that drives its animator bools by hand and adds click and hover sounds plus an
	/// optional button effect. When on, it becomes non-interactable so it cannot be switched off by
	/// clicking it again.
	/// </summary>
	public class NonVrToggle : Toggle
	{
		#region Members

		[HideInInspector]
		public int id;

		/// <summary>
		/// The call back action that is called when the button / trigger on the controller is pressed and the click event is sent to the button.
		/// </summary>
		public System.Action clickCallback;

		[SerializeField] public SoundTriggerCollection onClickSound = new SoundTriggerCollection("ButtonClick");
		[SerializeField] public SoundTriggerCollection onHoverSound = new SoundTriggerCollection("ButtonHover");

		private Prototyping.Gui.IButtonEffect buttonEffect = null;
		/// <summary>
		/// Guards SetupButton so the button effect is initialised only once.
		/// </summary>
		private bool initiated = false;

		private bool interactableCheck;
		protected bool isPointerOverButton = false;

		/// <summary>
		/// IsDisabled blocks input separately from interactable, because interactable is turned off
		/// as a side effect while the toggle is on.
		/// </summary>
		public bool IsDisabled { get; set; }

		#endregion

		#region Code
		protected override void Awake()
		{
			base.Awake();
			SetupButton();
			// Runs after SetupButton, so the effect is ready before the first value change.
			onValueChanged.AddListener(OnValueChanged);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			// Forced, so a toggle that is already on looks selected on enable even with no pointer
			// over it.
			ToggleButton(isOn, true);
		}

		private void SetupButton()
		{
			if (initiated)
			{
				return;
			}

			initiated = true;
			buttonEffect = GetComponent<Prototyping.Gui.IButtonEffect>();

			if (buttonEffect != null)
			{
				buttonEffect.Init();
			}
		}
		#endregion

		#region Button interactions

		public override void OnPointerClick(PointerEventData eventData)
		{
			// Events are ignored while the toggle is on, since it is non-interactable then, so
			// clicking an active toggle has no effect.
			if (IsDisabled || !interactable)
			{
				return;
			}

			base.OnPointerClick(eventData);
			onClickSound.Play(Prototyping.RG.ActiveCamera.transform);
			buttonEffect?.OnClicked(Prototyping.Gui.IButtonEffect.ControllerHandedness.NoController);
			// clickCallback runs after the base click has already changed isOn and fired
			// onValueChanged.
			clickCallback?.Invoke();

			AnimateWhenMouseClickedElsewhere();
		}

		/// <summary>
		/// In a disabled button the animator does not continue to tick normally and therefore during OnClicked we will not
		/// get a correct state if a player move their mouse away, therefor we have this secondary method to set it when a click
		/// and release happens elsewhere.
		/// </summary>
		protected virtual void AnimateWhenMouseClickedElsewhere()
		{
			if (!isPointerOverButton)
			{
				animator.SetBool(base.animationTriggers.selectedTrigger, false);
				animator.SetBool(base.animationTriggers.highlightedTrigger, false);
				animator.SetBool(base.animationTriggers.normalTrigger, true);
			}
		}

		public override void OnPointerUp(PointerEventData eventData)
		{
			if (IsDisabled || !interactable)
			{
				return;
			}

			base.OnPointerUp(eventData);

			AnimateWhenMouseReleasedElsewhere();
		}

		/// <summary>
		/// In a disabled button the animator does not continue to tick normally and therefore during OnClicked we will not
		/// get a correct state if a player move their mouse away, therefor we have this secondary method to set it when a click
		/// and release happens elsewhere.
		/// </summary>
		protected virtual void AnimateWhenMouseReleasedElsewhere()
		{
			if (!isPointerOverButton)
			{
				animator.SetBool(base.animationTriggers.selectedTrigger, false);
				animator.SetBool(base.animationTriggers.highlightedTrigger, false);
				animator.SetBool(base.animationTriggers.normalTrigger, true);
			}
			else
			{
				animator.SetBool(base.animationTriggers.normalTrigger, false);
				animator.SetBool(base.animationTriggers.selectedTrigger, true);
			}
		}

		public override void OnPointerDown(PointerEventData eventData)
		{
			if (IsDisabled || !interactable)
			{
				return;
			}

			base.OnPointerDown(eventData);

			// The pressed look shows only when the press starts over this toggle.
			animator.SetBool(base.animationTriggers.pressedTrigger, isPointerOverButton);
		}

		public override void OnPointerEnter(PointerEventData eventData)
		{
			if (IsDisabled || !interactable)
			{
				return;
			}

			base.OnPointerEnter(eventData);
			OnHoverStart();
		}

		public void OnHoverStart()
		{
			if (buttonEffect != null)
			{
				buttonEffect.OnButtonHover(Prototyping.Gui.IButtonEffect.ControllerHandedness.NoController);
			}

			onHoverSound.Play(Prototyping.RG.ActiveCamera.transform);

			// The flag is set before the animator call because the highlight bool reads it.
			isPointerOverButton = true;

			animator.SetBool(base.animationTriggers.highlightedTrigger, isPointerOverButton);
		}

		public override void OnPointerExit(PointerEventData eventData)
		{
			// Exit is not gated by IsDisabled or interactable, so hover state always clears. A
			// toggle that turned on while hovered still drops its highlight.
			base.OnPointerExit(eventData);
			OnHoverEnd();
		}

		public void OnHoverEnd()
		{
			isPointerOverButton = false;

			animator.SetBool(base.animationTriggers.highlightedTrigger, isPointerOverButton);

			buttonEffect?.OnButtonRegular();
		}

		protected virtual void OnValueChanged(bool isToggle)
		{
			ToggleButton(isToggle, false);
		}

		protected virtual void ToggleButton(bool isToggle, bool forceToggle = false)
		{
			if (IsDisabled)
			{
				return;
			}

			// Without force, a value change shows as selected only while the pointer is over the
			// toggle. Changes made from code need force = true to get the selected look.
			if (isToggle && (isPointerOverButton || forceToggle))
			{
				// While on, the toggle locks itself, and the only way back to interactable is a
				// later call with isToggle false.
				interactable = false;
				animator.SetBool(base.animationTriggers.normalTrigger, false);
				animator.SetBool(base.animationTriggers.disabledTrigger, false);
				animator.SetBool(base.animationTriggers.pressedTrigger, false);
				animator.SetBool(base.animationTriggers.selectedTrigger, true);
			}
			else
			{
				// Only a forced reset clears the selected bool. An unforced turn-off keeps
				// whatever look the animator currently has.
				if (forceToggle)
				{
					animator.SetBool(base.animationTriggers.selectedTrigger, false);
				}

				interactable = true;
			}
		}

		public void SetToggle(bool isToggle, bool force = false)
		{
			ToggleButton(isToggle, force);
		}

		#endregion
	}
}
