/*
 * Non-VR reconnect dialog that maps the base menu's callback properties directly onto its two
 * buttons' click callbacks and shows itself by switching the global canvas state. While enabled,
 * it subscribes to the input singleton's navigation-style events: one puts the default selection
 * back and the other clears the current selection. OnDisable removes the same handlers, so a
 * disabled menu gets no further events.
 */
using UnityEngine;

using Fidelity.Singleton;

namespace Boardgame.NonVR.Ui
{
	public class NonVrReconnectMenu : ReconnectMenu
	{
		#region Members

		[SerializeField]
		private Boardgame.NonVR.Ui.NonVrButton nonVrReconnectButton;

		[SerializeField]
		private Boardgame.NonVR.Ui.NonVrButton nonVrLeaveGameButton;

		[SerializeField]
		private Boardgame.NonVR.Ui.DefaultSelection defaultSelector;

		#endregion

		#region Code

		public override void Show()
		{
			GlobalCanvasSystem.SetState(NonVrCanvasState.Reconnect);
		}

		/// <summary>
		/// Hide does nothing here; this call does not take the menu off screen.
		/// </summary>
		public override void Hide()
		{
		}

		private void OnEnable()
		{
			SingleInstanceBehavior<NonVrInput>.Instance.NavigationStyleResetsSelection += ResetSelection;
			SingleInstanceBehavior<NonVrInput>.Instance.NavigationStyleClearsSelection += ClearSelection;

			// Gamepad navigation needs a selected element, so if the menu appears while a gamepad
			// is active, the default selection is applied at once.
			if (NonVrInput.IsGamepad)
			{
				ResetSelection();
			}
		}

		private void OnDisable()
		{
			SingleInstanceBehavior<NonVrInput>.Instance.NavigationStyleResetsSelection -= ResetSelection;
			SingleInstanceBehavior<NonVrInput>.Instance.NavigationStyleClearsSelection -= ClearSelection;
		}

		public override System.Action GetReconnectClickCallback
		{
			get => nonVrReconnectButton.clickCallback;
			set => nonVrReconnectButton.clickCallback = value;
		}

		public override System.Action GetLeaveGameClickCallback
		{
			get => nonVrLeaveGameButton.clickCallback;
			set => nonVrLeaveGameButton.clickCallback = value;
		}

		public override GameObject GetReconnectButton => nonVrReconnectButton.gameObject;
		/// <summary>
		/// The disabled flag is inverted into the button's interactable state.
		/// </summary>
		public override void SetDisabledStateOnReconnectButton(bool disabled) => nonVrReconnectButton.interactable = !disabled;

		public override void TryReselectReconnectButton()
		{
			if (NonVrInput.IsGamepad)
			{
				// The reconnect button is reselected only under gamepad input, and the helper is
				// given this view so it can check that the view is active.
				NonVrUiUtils.SetCurrentSelectedObjectIfViewActive(this, GetReconnectButton);
			}
		}

		private void ResetSelection()
		{
			if (isActiveAndEnabled)
			{
				defaultSelector.ApplyDefaultSelectable(false);
			}
		}

		private void ClearSelection()
		{
			NonVrUiUtils.ClearCurrentSelectedObjectIfViewActive(this);
		}

		#endregion
	}
}
