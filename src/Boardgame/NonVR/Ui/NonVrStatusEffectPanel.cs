using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Boardgame.Ui;
using DataKeys;

namespace Boardgame.NonVR.Ui
{
	/// <summary>
	/// Detail row for one status effect. MarkOfVerga shows an attack bonus, and every other effect
	/// shows the turns left.
	/// </summary>
	public class NonVrStatusEffectPanel : MonoBehaviour
	{
		[Header("Icon")]
		[SerializeField] private Image statusImage;
		[SerializeField] private TMP_Text overlayText;

		[Header("Main")]
		[SerializeField] private TMP_Text statusName;
		[SerializeField] private GameObject background;

		[Header("Value")]
		[SerializeField] private GameObject valueHolder; //root gameobject holding the display <for statuses that display value>
		[SerializeField] private TMP_Text valueText;
		[SerializeField] private GameObject durationIcon;
		[SerializeField] private GameObject attackIcon;

		public void ShowBackground(bool show)
		{
			background.SetActive(show);
		}

		public void SetLabel(string name)
		{
			statusName.text = name;
		}

		public void SetStatusImage(Sprite image)
		{
			statusImage.sprite = image;
		}

		public void SetDuration(VisualStatusEffectData effect)
		{
			var attackDisplay = effect.effect == EffectStateType.MarkOfVerga;

			// Zero or negative values hide the value holder in both modes.
			bool showDurationText = effect.duration > 0;
			var displayDuration = effect.duration.ToString();
			if (attackDisplay)
			{
				displayDuration = $"+{displayDuration}";
			}
			else
			{
				// This flag is true for finite durations. A value of 999 or more
				// is treated as unending, so no number is shown for it.
				bool isFinite = effect.duration < 999;
				showDurationText &= isFinite;
			}

			valueText.text = displayDuration;
			overlayText.text = displayDuration;
			// The overlay on the icon appears only for the attack bonus, and exactly one of the
			// two icons is shown.
			overlayText.gameObject.SetActive(attackDisplay);
			durationIcon.SetActive(!attackDisplay);
			attackIcon.SetActive(attackDisplay);
			valueHolder.SetActive(showDurationText);
		}
	}
}
