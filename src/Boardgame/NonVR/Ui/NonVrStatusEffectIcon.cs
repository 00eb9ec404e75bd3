/*
 * Holds one status effect's data for a non-VR icon. A "+N" value is shown only for Mark of Verga;
 * for every other effect the value text is hidden. Setting Duration refreshes the text at once.
 */
using UnityEngine;
using UnityEngine.UI;
using Boardgame.Ui;
using DataKeys;
using TMPro;

namespace Boardgame.NonVR.Ui
{
	public class NonVrStatusEffectIcon : MonoBehaviour
	{
		#region Members

		public EffectStateType Effect { get; private set; }
		public int Duration
		{
			get => duration;
			set
			{
				duration = value;
				UpdateDisplayedDuration();
			}
		}
		public string Title { get; private set; }
		public string Description { get; private set; }

		public Sprite IconImageSprite => iconImage.sprite;

		[SerializeField] private Image iconImage;
		[SerializeField] private TMP_Text valueText;

		private int duration;
		#endregion

		#region Code

		public void SetFromVisualStatusEffectData(VisualStatusEffectData visualStatusEffectData)
		{
			// Effect must be set before Duration, because the Duration setter already reads Effect
			// when it refreshes the text.
			Effect = visualStatusEffectData.effect;
			Duration = visualStatusEffectData.duration;
			Title = visualStatusEffectData.label;
			Description = visualStatusEffectData.description;
			iconImage.sprite = visualStatusEffectData.image;

			UpdateDisplayedDuration();
		}

		private void UpdateDisplayedDuration()
		{
			var valueTextActive = Effect == EffectStateType.MarkOfVerga;
			if (valueTextActive)
			{
				valueText.text = $"+{Duration}";
			}

			valueText.gameObject.SetActive(valueTextActive);
		}

		/// <summary>
		/// Hit testing uses only the icon image's area.
		/// </summary>
		public bool ContainsScreenPoint(Vector3 screenPoint, Camera camera) => GraphicUtils.ContainsScreenPoint(iconImage, screenPoint, camera);
		#endregion
	}
}
