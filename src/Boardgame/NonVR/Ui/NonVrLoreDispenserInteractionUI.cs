/*
 * Shows the lore dispenser dialogue in non-VR, with one layout for the player who started the
 * interaction and another for everyone watching. Init must run before OnInteractionStarted,
 * because it caches the background image and wires the exit button to the cancel action that
 * TryAccept and TryClose trigger.
 */
using Fidelity.Localization;
using System;
using DataKeys;
using UnityEngine;
using UnityEngine.UI;

namespace Boardgame.NonVR.Ui
{
	public class NonVrLoreDispenserInteractionUI : LoreDispenserInteractionUIBase
	{
		private Image fadeBG;
		[SerializeField] private RectTransform interactorAnchor;
		[SerializeField] private RectTransform nonInteractorAnchor;
		[SerializeField] private RectTransform root;

		[SerializeField] private NonVrButton exitButton;
		[SerializeField] private LocalizedText nameLabel;
		[SerializeField] private LocalizedText subtitleLabel;
		[SerializeField] private LocalizedText dialogue;

		public override void Init(GameContext gameContext, Action cancelInteraction)
		{
			fadeBG = gameObject.GetComponent<Image>();
			exitButton.clickCallback += cancelInteraction;
		}

		public override void OnInteractionStarted(int textVariant, LoreDispenser loreDispenser, PlayerId currentTradingPlayerId)
		{
			// Only the interacting player gets the fading background and the exit button; other
			// players see the text with no way to close it.
			bool isInteractor = PlayerHub.MyPlayerID == currentTradingPlayerId;

			fadeBG.enabled = isInteractor;
			exitButton.gameObject.SetActive(isInteractor);

			// Copies the full layout of the chosen anchor rect, so the root takes that anchor's
			// place and size on screen.
			root.anchoredPosition = isInteractor ? interactorAnchor.anchoredPosition : nonInteractorAnchor.anchoredPosition;
			root.anchorMin = isInteractor ? interactorAnchor.anchorMin : nonInteractorAnchor.anchorMin;
			root.anchorMax = isInteractor ? interactorAnchor.anchorMax : nonInteractorAnchor.anchorMax;
			root.pivot = isInteractor ? interactorAnchor.pivot : nonInteractorAnchor.pivot;
			root.sizeDelta = isInteractor ? interactorAnchor.sizeDelta : nonInteractorAnchor.sizeDelta;
			root.localScale = isInteractor ? interactorAnchor.localScale : nonInteractorAnchor.localScale;

			// Text is set only for this one piece id; for other dispensers the labels keep their
			// previous content. textVariant is appended to the key, so variant 2 gives a key
			// ending in LoreDump02.
			if (loreDispenser.MyPiece.boardPieceId == BoardPieceId.LoreDispenserBlackSarcophagusCleepto)
			{
				dialogue.ShowString("Ui/levelLoreDispenser/CryptCleepto/LoreDump0" + textVariant);
				nameLabel.ShowString("Ui/levelLoreDispenser/CryptCleeptoName");
				subtitleLabel.ShowString("Ui/levelLoreDispenser/CryptCleeptoSubTitle");
			}
			
			gameObject.SetActive(true);
			SetAcceptButtonHighlight(NonVrInput.IsGamepad);
		}

		public override void Hide(bool playAnimation = true)
		{
			gameObject.SetActive(false);
		}

		public override void OnVRCameraTilted(float tiltAngle)
		{
		}

		public override bool TryAccept()
		{
			return TryClose();
		}

		public override bool TryClose()
		{
			exitButton.clickCallback?.Invoke();
			return true;
		}

		public override void SetAcceptButtonHighlight(bool isHighlighted)
		{
			exitButton.animator.SetBool("Selected", isHighlighted);
		}
	}
}
