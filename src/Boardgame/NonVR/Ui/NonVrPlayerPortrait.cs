/*
 * Draws one portrait from a PortraitSetting. The art config turns the setting's portrait type into
 * a sprite, and its color tints every image in playerColorImages plus the optional playerColor
 * image.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Boardgame.NonVR.Ui
{
	public class NonVrPlayerPortrait : MonoBehaviour
	{
		[SerializeField] private UnityEngine.UI.Image playerColor;
		[SerializeField] private UnityEngine.UI.Image[] playerColorImages;
		[SerializeField] private UnityEngine.UI.Image characterPortrait;
		[SerializeField] private GameObject notChosen;
		[SerializeField] private GameObject playerCheck;

		public void SetCheckmarkVisible(bool visible)
		{
			playerCheck.SetActive(visible);
		}

		private void SetColor(Color color)
		{
			foreach (var image in playerColorImages)
			{
				image.color = color;
			}

			if (playerColor != null)
				playerColor.color = color;
		}

		public void SetPortrait(PortraitSetting portraitSetting, CosmeticsArtConfig cosmeticsArtConfig)
		{
			SetPortraitType(portraitSetting.portrait, cosmeticsArtConfig);
			SetColor(portraitSetting.color);
		}

		public void SetPortraitType(CosmeticsArtConfig.PortraitType portraitType, CosmeticsArtConfig artConfig)
		{
			var portraitSprite = artConfig.GetProfilePictureForPortraitType(portraitType);

			SetPortraitPictureSprite(portraitSprite);
		}

		/// <summary>
		/// A null sprite shows the notChosen marker and leaves the previous sprite in place. Any
		/// other sprite hides the marker and replaces the picture.
		/// </summary>
		public void SetPortraitPictureSprite(Sprite portraitPictureSprite)
		{
			if (notChosen != null)
				notChosen.SetActive(portraitPictureSprite == null);

			if (portraitPictureSprite != null)
				this.characterPortrait.sprite = portraitPictureSprite;
		}
	}
}
