/*
 * Wraps a NonVrCosmeticItem as a card with a back and a front. It passes the cosmetic id and the
 * selected and submitted callbacks straight to the item. The back shows either a single or a
 * double category icon, and the front sets the item's image and title id. Revealing the card hides
 * a concealed overlay and copies the state onto the item. The unlock animation restarts from its
 * first frame and plays a sound at the non-VR camera.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Fidelity.Localization;
using UnityEngine.EventSystems;

namespace Boardgame.NonVR.Ui.Cosmetics
{
	public class NonVrCosmeticCard : MonoBehaviour
	{
		[SerializeField]
		private GameObject categoryImageHolderSingle;
		
		[SerializeField]
		private Image categoryImageSingle;
		
		[SerializeField]
		private Image categoryImageDouble;

		[SerializeField]
		protected NonVrCosmeticItem cosmeticItem;

		[SerializeField]
		private GameObject concealedOverlay;
		
		[SerializeField]
		private Animator unlockAnimator;

		private static readonly int UnlockAnimationHash = Animator.StringToHash("NonVRWinScreenCardAnimation");
		
		public Enum Cosmetic { set => cosmeticItem.Cosmetic = value; }

		public NonVrCosmeticItem CosmeticItem => cosmeticItem;

		public bool IsRevealed
		{
			// The overlay's active flag is the only state that is read back; the item's isRevealed
			// is only ever written here.
			get => !concealedOverlay.activeSelf;
			set
			{
				concealedOverlay.SetActive(!value);
				cosmeticItem.isRevealed = value;
			}
		}

		public void TriggerUnlockAnimation()
		{
			// Layer -1 with normalized time 0 restarts the state from its start, even if it is
			// already playing.
			unlockAnimator.Play(UnlockAnimationHash, -1, 0f);
			MotherbrainAudio.OnNonVrCosmeticCardUnlock(NonVRCameraAudio.Transform);
		}
		
		public Action<NonVrCosmeticItem> SelectedCallback { set => cosmeticItem.SelectedCallback = value; }

		public Action<NonVrCosmeticItem> SubmittedCallback { set => cosmeticItem.SubmittedCallback = value; }

		public void SetBackDisplay(Sprite imageSprite, bool isDoubleIcon)
		{
			if(isDoubleIcon)
			{
				categoryImageDouble.sprite = imageSprite;
			}
			else
			{
				categoryImageSingle.sprite = imageSprite;
			}
			
			// Only one back icon is visible at a time; the sprite of the hidden one is left as it
			// was.
			this.categoryImageHolderSingle.SetActive(!isDoubleIcon);
			
			categoryImageDouble.gameObject.SetActive(isDoubleIcon);
		}

		public void SetFrontDisplay(Sprite imageSprite, string titleTextID)
		{
			cosmeticItem.NormalImageSprite = imageSprite;
			cosmeticItem.TitleText = titleTextID;
		}
	}
}
