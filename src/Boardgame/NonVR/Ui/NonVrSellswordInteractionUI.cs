/*
 * Non-VR panel for hiring a sellsword. Init binds the cancel and finalize actions to the exit and
 * hire buttons. Each OnInteractionStarted lays the panel out for either the local trader or an
 * onlooker, fills the description and cost texts, sets the hire state from the player's gold, and
 * then shows the panel. Gamepad accept and close invoke the same button callbacks that a mouse
 * click would.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Fidelity.Localization;

namespace Boardgame.NonVR.Ui
{
	public class NonVrSellswordInteractionUI : SellswordInteractionUIBase
	{
		#region Members

		private Image fadeBG;

		[SerializeField] private RectTransform interactorAnchor;
		[SerializeField] private RectTransform nonInteractorAnchor;
		[SerializeField] private RectTransform root;

		[SerializeField] private LocalizedText description;
		[SerializeField] private LocalizedText[] costDisplays;

		[SerializeField] private NonVrButton exitButton;
		[SerializeField] private NonVrButton hireButton;

		[SerializeField] private GameObject noGoldLabel;
		[SerializeField] private GameObject hirePromptPositive;
		[SerializeField] private GameObject hirePromptNegative;

		#endregion

		public override void Init(GameContext gameContext, Action cancelInteraction, Action finalizeInteraction)
		{
			fadeBG = gameObject.GetComponent<Image>();

			// The callbacks are added with +=, so calling Init more than once binds each action
			// more than once.
			exitButton.clickCallback += cancelInteraction;
			hireButton.clickCallback += finalizeInteraction;
		}

		public override void OnInteractionStarted(int textVariant, int costToHire, int playerGoldCount, Sellsword sellsword, PlayerId currentTradingPlayerId)
		{
			// Onlookers get the other anchor's layout, with no fade background and no exit button.
			bool isLocalTrading = PlayerHub.MyPlayerID == currentTradingPlayerId;

			fadeBG.enabled = isLocalTrading;
			exitButton.gameObject.SetActive(isLocalTrading);

			// Every layout property of the chosen anchor is copied onto the root, so the two
			// anchor rects act as templates for where the panel sits.
			root.anchoredPosition = isLocalTrading ? interactorAnchor.anchoredPosition : nonInteractorAnchor.anchoredPosition;
			root.anchorMin = isLocalTrading ? interactorAnchor.anchorMin : nonInteractorAnchor.anchorMin;
			root.anchorMax = isLocalTrading ? interactorAnchor.anchorMax : nonInteractorAnchor.anchorMax;
			root.pivot = isLocalTrading ? interactorAnchor.pivot : nonInteractorAnchor.pivot;
			root.sizeDelta = isLocalTrading ? interactorAnchor.sizeDelta : nonInteractorAnchor.sizeDelta;
			root.localScale = isLocalTrading ? interactorAnchor.localScale : nonInteractorAnchor.localScale;

			description.ShowString(SellswordLocalizationKeys.GetDescriptionVariant(textVariant));

			foreach (var costDisplay in costDisplays)
			{
				costDisplay.SetTemplateArgument(0, costToHire);
			}

			// Equal gold and cost counts as affordable; for example, 10 gold with a cost of 10
			// allows hiring.
			var affordable = playerGoldCount >= costToHire;
			ShowWhetherCanHireNPC(affordable);

			gameObject.SetActive(true);

			// The hire button is highlighted only when a gamepad is in use and the hire button is
			// interactable, that is, when hiring is affordable.
			SetAcceptButtonHighlight(NonVrInput.IsGamepad);
		}

		public override void Hide(bool playAnimation = true)
		{
			gameObject.SetActive(false);
		}

		public override void OnVRCameraTilted(float tiltAngle)
		{ /* There are no presenters per se in Non-VR, tilt logic can be put here */ }

		public override bool TryAccept()
		{
			// Accept does nothing when hiring is unaffordable, yet it still reports true.
			if(hireButton.interactable)
			{
				hireButton.clickCallback?.Invoke();
			}
			return true;
		}

		public override bool TryClose()
		{
			exitButton.clickCallback?.Invoke();
			return true;
		}

		public override void SetAcceptButtonHighlight(bool isHighlighted)
		{
			hireButton.animator.SetBool("Selected", isHighlighted && hireButton.interactable);
		}

		/// <summary>
		/// The positive and negative prompts, the disabled animation flag, interactability and the
		/// no-gold label are all driven from the one flag so they stay consistent.
		/// </summary>
		public void ShowWhetherCanHireNPC(bool canHire)
		{
			hirePromptPositive.SetActive(canHire);
			hirePromptNegative.SetActive(!canHire);

			hireButton.SetBool(NonVrButton.Trigger.Disabled, !canHire);
			hireButton.interactable = canHire;

			noGoldLabel.SetActive(!canHire);
		}
	}
}
