/*
 * Controls a non-VR merchant trade slot that shows the requested card and grows while a valid card
 * is dragged over it. Dragging sets the active state, Tick then switches between active and hover
 * scale as the cursor enters or leaves the target rect, and OnNoValidCardHeld restores the default
 * look.
 */
using System;
using DataKeys;
using Fidelity.VectorExtensions;
using Prototyping;
using UnityEngine;

namespace Boardgame.NonVR.Ui
{
	public class NonVrMerchantTradeCardSlot : INonVrTradeCardSlot
	{
		[SerializeField] private Card2DGUI requestedCard;
		[SerializeField] private GameObject defaultGroup;
		[SerializeField] private GameObject tradingGroup;
		[SerializeField] private RectTransform tradingTargetRect;
		
		private readonly Vector3 initialScale = new Vector3(0.62f, 0.62f, 0.62f);
		/// <summary>
		/// Starts true so that the OnNoValidCardHeld call in Initialize actually resets the groups
		/// and the scale.
		/// </summary>
		private bool inCardHeldState = true;
		private bool hovering;
		 
		private const float activeScaleFactor = 1.075f; 
		private const float hoverScaleFactor = 1.15f;

		/// <summary>
		/// With an initial scale of 0.62, the active scale is 0.62 × 1.075 ≈ 0.667 and the hover
		/// scale is 0.62 × 1.15 = 0.713.
		/// </summary>
		private Vector3 ActiveScale => initialScale * activeScaleFactor;
		private Vector3 HoverScale => initialScale * hoverScaleFactor;

		public override void Initialize()
		{
			OnNoValidCardHeld();
		}

		public override void SetRequestedCard(Boardgame.Cards.CardUIModel cardUIModel)
		{
			requestedCard.RenderAsAbility(cardUIModel);
		}

		public override void OnValidCardStartDragging()
		{
			inCardHeldState = true;
			transform.localScale = ActiveScale;
			
			// Non-VR mouse inputs
			if (NonVrInput.IsKeyboardMouse)
			{
				defaultGroup.SetActive(false);
				tradingGroup.SetActive(true);
			}
		}

		public override void OnNoValidCardHeld(bool preservePreview = false)
		{
			if (inCardHeldState)
			{
				inCardHeldState = false;
				tradingGroup.SetActive(false);
				defaultGroup.SetActive(true);
				transform.localScale = initialScale;
			}
		}

		public override bool DetectCursorOverSlot(Vector3 screenPosition)
		{
			var cam = RG.ActiveCamera;
			// A null camera treats the rect as a screen-space overlay; the slot counts as hit only
			// while its own GameObject is active.
			if (gameObject.activeSelf && RectTransformUtility.ScreenPointToLocalPointInRectangle(tradingTargetRect, screenPosition.WithZ(cam.nearClipPlane), null, out var localPoint))
			{
				return tradingTargetRect.rect.Contains(localPoint);
			}

			return false;
		}

		public override void Tick()
		{
			if (inCardHeldState)
			{
				var overTarget = DetectCursorOverSlot(NonVrInput.MousePosition);
				// Scale changes only when the cursor enters or leaves the target, not on every
				// frame.
				if (overTarget && !hovering)
				{
					transform.localScale = HoverScale;
					hovering = true;
				}
				else if (!overTarget && hovering)
				{
					transform.localScale = ActiveScale;
					hovering = false;
				}
			}
		}
	}
}
