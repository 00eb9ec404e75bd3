/*
 * A UI tile that pushes one title string ID and one sprite to every localizer and image it holds,
 * reading each current value back from the first array element. The setters skip the loop when the
 * value is unchanged, and RefreshTitle asks every localizer to refresh.
 */
using UnityEngine;
using UnityEngine.UI;


namespace Boardgame.NonVR.Ui.Cosmetics
{
	public class NonVrCosmeticTileBase : MonoBehaviour
	{
		public string DescriptionText { get; set; }
		public Sprite NormalImageSprite
		{
			get => normalImages[0].sprite;
			set
			{
				if (value != this.NormalImageSprite)
				{
					for (int i = 0, length = this.normalImages.Length; i < length; ++i)
					{
						this.normalImages[i].sprite = value;
					}
				}
			}
		}
		public string TitleText
		{
			get => this.localizers[0].StringID;
			set
			{
				if (value != this.TitleText)
				{
					for (int i = 0, length = this.localizers.Length; i < length; ++i)
					{
						this.localizers[i].ShowString(value);
					}
				}
			}
		}
		public void RefreshTitle()
		{
			for (int i = 0, length = this.localizers.Length; i < length; ++i)
			{
				this.localizers[i].Refresh();
			}
		}

		[SerializeField]
		protected Fidelity.Localization.LocalizedText[] localizers;
		[SerializeField]
		private Image[] normalImages;
	}
}
