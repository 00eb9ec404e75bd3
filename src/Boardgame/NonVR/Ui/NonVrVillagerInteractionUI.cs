/*
 * Non-VR dialog for a villager interaction. Init binds cancel and finalize to the exit and accept
 * buttons. OnInteractionStarted positions the panel for the local trader or an onlooker by copying
 * one of two anchor rects, picks the dialogue and name keys from the villager's piece id, and then
 * activates the panel.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Fidelity.Localization;

namespace Boardgame.NonVR.Ui
{
	public class NonVrVillagerInteractionUI : VillagerInteractionUIBase
	{
		#region Members

		private Image fadeBG;

		[SerializeField] private RectTransform interactorAnchor;
		[SerializeField] private RectTransform nonInteractorAnchor;
		[SerializeField] private RectTransform root;

		[SerializeField] private NonVrButton acceptButton;
		[SerializeField] private NonVrButton exitButton;

		[SerializeField] private LocalizedText nameLabel;
		[SerializeField] private LocalizedText dialogue;

		#endregion

		public override void Init(GameContext gameContext, Action cancelInteraction, Action finalizeInteraction)
		{
			fadeBG = gameObject.GetComponent<Image>();

			// The callbacks are added with +=, so repeated Init calls bind each action again.
			exitButton.clickCallback += cancelInteraction;
			acceptButton.clickCallback += finalizeInteraction;
		}

		public override void OnInteractionStarted(int textVariant, Villager villager, PlayerId currentTradingPlayerId)
		{
			bool isLocalTrading = PlayerHub.MyPlayerID == currentTradingPlayerId;

			fadeBG.enabled = isLocalTrading;
			exitButton.gameObject.SetActive(isLocalTrading);

			root.anchoredPosition = isLocalTrading ? interactorAnchor.anchoredPosition : nonInteractorAnchor.anchoredPosition;
			root.anchorMin = isLocalTrading ? interactorAnchor.anchorMin : nonInteractorAnchor.anchorMin;
			root.anchorMax = isLocalTrading ? interactorAnchor.anchorMax : nonInteractorAnchor.anchorMax;
			root.pivot = isLocalTrading ? interactorAnchor.pivot : nonInteractorAnchor.pivot;
			root.sizeDelta = isLocalTrading ? interactorAnchor.sizeDelta : nonInteractorAnchor.sizeDelta;
			root.localScale = isLocalTrading ? interactorAnchor.localScale : nonInteractorAnchor.localScale;

			// Only the two town villager ids set any text; any other id leaves the labels showing
			// their previous strings. The variant number is appended after a literal 0, so variant
			// 2 gives a key ending in "TakeThis02".
			switch (villager.MyPiece.boardPieceId)
			{
				case DataKeys.BoardPieceId.VillagerFemaleTown:
					dialogue.ShowString("Ui/levelVillager/Female/GreetingInfoTakeThis0" + textVariant);
					nameLabel.ShowString("Ui/levelVillager/villagerFemaleName");
					break;
				case DataKeys.BoardPieceId.VillagerMaleTown:
					dialogue.ShowString("Ui/levelVillager/Male/GreetingInfoTakeThis0" + textVariant);
					nameLabel.ShowString("Ui/levelVillager/villagerMaleName");
					break;
			}

			gameObject.SetActive(true);

			SetAcceptButtonHighlight(NonVrInput.IsGamepad);
		}

		public override void Hide(bool playAnimation = true)
		{
			gameObject.SetActive(false);
		}

		public override void OnVRCameraTilted(float tiltAngle)
		{ /* There are no presenters per se in Non-VR, tilt logic can be put here */ }

		/// <summary>
		/// Unlike the sellsword panel, accept has no affordability check and always invokes the
		/// finalize callback if one is bound.
		/// </summary>
		public override bool TryAccept()
		{
			acceptButton.clickCallback?.Invoke();
			return true;
		}

		public override bool TryClose()
		{
			exitButton.clickCallback?.Invoke();
			return true;
		}

		public override void SetAcceptButtonHighlight(bool isHighlighted)
		{
			// The highlight ignores interactability, so under gamepad input the accept button is
			// always shown selected.
			acceptButton.animator.SetBool("Selected", isHighlighted);
		}
	}
}
