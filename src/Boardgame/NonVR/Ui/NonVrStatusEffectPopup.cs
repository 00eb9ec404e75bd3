/*
 * Hover popup for a non-VR status effect. It starts hidden on wake and is filled from an icon's
 * data through separate setters for position, icon, title, description and value.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DataKeys;

namespace Boardgame.NonVR.Ui
{
	public class NonVrStatusEffectPopup : MonoBehaviour
	{
		[Header("Icon")]
		[SerializeField] private Image iconImage;
		[SerializeField] private TMP_Text overlayText;

		[Header("Information")]
		[SerializeField] private TMP_Text titleText;
		[SerializeField] private TMP_Text descriptionText;

		[Header("Value")]
		[SerializeField] private GameObject valueHolder; //root gameobject holding the display <for statuses that display value>
		[SerializeField] private TMP_Text valueText;
		[SerializeField] private GameObject durationIcon;
		[SerializeField] private GameObject attackIcon;

		private void Awake() => SetVisible(false);

		public void SetVisible(bool visible) => gameObject.SetActive(visible);
		public void SetPosition(Vector3 position) => transform.position = position;
		public void SetIcon(Sprite iconImageSprite) => iconImage.sprite = iconImageSprite;
		/// <summary>
		/// Mark of Verga shows "+N" over the icon with the attack symbol, and its value block
		/// appears only when N is above zero. Other effects show the plain duration with the
		/// duration symbol, and the block is hidden when the duration is 0 or less, or 999 or more.
		/// For example, 3 shows "3" and 999 shows nothing.
		/// </summary>
		public void SetDuration(NonVrStatusEffectIcon effect)
		{
			var attackDisplay = effect.Effect == EffectStateType.MarkOfVerga;

			bool showDurationText = effect.Duration > 0;
			var displayDuration = effect.Duration.ToString();
			if (attackDisplay)
			{
				displayDuration = $"+{displayDuration}";
			}
			else
			{
				bool isFinite = effect.Duration < 999;
				showDurationText &= isFinite;
			}

			valueText.text = displayDuration;
			overlayText.text = displayDuration;
			overlayText.gameObject.SetActive(attackDisplay);
			durationIcon.SetActive(!attackDisplay);
			attackIcon.SetActive(attackDisplay);
			valueHolder.SetActive(showDurationText);
		}
		public void SetTitle(string title) => titleText.text = title;
		public void SetDescription(string description) => descriptionText.text = description;
	}
}
