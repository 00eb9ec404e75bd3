using System;
using UnityEngine;
using Fidelity.Singleton;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Prototyping.Gui;

namespace Boardgame.NonVR.Ui
{
	/// <summary>
	/// Toggle variant that adds select and submit callbacks. Each callback fires after the base
	/// handling, and only when the toggle is neither flagged disabled nor non-interactable.
	/// </summary>
	public class NonVrToggleCosmetic : NonVrToggle
	{
		public System.Action selectCallback;
		public System.Action submitCallback;

		public override void OnSelect(BaseEventData eventData)
		{
			if (IsDisabled || !interactable)
			{
				return;
			}

			base.OnSelect(eventData);
			selectCallback?.Invoke();
		}

		public override void OnSubmit(BaseEventData eventData)
		{
			if (IsDisabled || !interactable)
			{
				return;
			}

			base.OnSubmit(eventData);
			submitCallback?.Invoke();
		}
	}
}
