/*
 * Fills one info box from a status effect's visual data: the icon, an upper-cased label, either a
 * duration or a plus-prefixed overlay, and a description that shows only when expanded. IsExpanded
 * records the last Expand or Collapse call so a caller can act only when the state changes.
 */
using Fidelity.Localization;
using TMPro;
using UnityEngine;

namespace Boardgame.Ui
{
	public class StatusEffectInfoBoxView : MonoBehaviour
	{
		[SerializeField]
		private GameObject iconHolder;

		[SerializeField]
		private SpriteRenderer iconSprite;

		[SerializeField]
		private TextMeshPro labelText;

		[SerializeField]
		private GameObject durationHolder;

		[SerializeField]
		private TextMeshPro durationText;

		[SerializeField]
		private TMP_Text overlayText;

		[SerializeField]
		private GameObject descriptionHolder;

		[SerializeField]
		private TextMeshPro descriptionText;

		public bool IsExpanded { get; private set; }

        public void UpdateInfo(VisualStatusEffectData data)
		{
			if (!data.HasImageIcon)
            {
                iconHolder.SetActive(false);
            }
            else
            {
                iconSprite.sprite = data.image;
                iconHolder.SetActive(true);
            }
			
			// A null label becomes empty text.
			labelText.SetText(data.label?.ToUpperInvariant() ?? string.Empty);

			if (data.effect == DataKeys.EffectStateType.MarkOfVerga)
			{
				overlayText.text = "+" + data.duration;
				overlayText.gameObject.SetActive(true);
				durationHolder.SetActive(false);
			}
			else
			{
				overlayText.gameObject.SetActive(false);

				var duration = data.duration;

				// Durations outside 1 to 998 hide the duration holder.
				if (duration > 0 && duration < 999)
				{
					durationHolder.SetActive(true);
					durationText.SetText(data.duration.ToString());
				}
				else
				{
					durationHolder.SetActive(false);
				}
			}

			descriptionText.SetText(data.description);
		}

		public void Collapse()
		{
			IsExpanded = false;
			descriptionHolder.SetActive(false);
		}

		public void Expand()
		{
			IsExpanded = true;
			descriptionHolder.SetActive(true);
		}

		public void SetLocalPosition(Vector3 pos)
		{
			transform.localPosition = pos;
		}
		
		public void Hide()
		{
			gameObject.SetActive(false);
		}

		public void Show()
		{
			gameObject.SetActive(true);
		}
	}
}
