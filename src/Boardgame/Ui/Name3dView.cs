/*
 * Draws a world-space name plate whose background stretches to fit the text. UpdateName trims the
 * name and can lowercase it. Only if the result differs from the current name does it set the
 * text, measure the preferred width and hand that width to a NamePlateScaler built from the
 * middle, left and right children. Polling remeasures the width when the text carries a
 * LocalizedText, then reports a pending name change once. Init is idempotent and is called from
 * each public entry point, so those calls work even before Awake has run.
 */
using Boardgame.BoardEntities;
using Fidelity.Localization;
using Fidelity.UnityMisc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Boardgame.Ui
{
	public class Name3dView : NameViewBase
	{
		[SerializeField] private int maxNumberOfLetters;
		[SerializeField] private float minWidth;
		[SerializeField]
		private bool lowerCaseOnly = false;

		[SerializeField] private float widthPadding;

		private TextMeshPro nameText;
		private bool isInitialized = false;
		private NamePlateScaler scaler;
		private float preferredWidth;
		private float newPreferredWidth;
		private bool canChangeWidthDueToLanguageChange;

		private void Awake()
		{
			Init();
		}
		private void Init()
		{
			if (!isInitialized)
			{
				var middleTf = this.ComponentOnChild<Transform>("middle");
				var leftTf = this.ComponentOnChild<Transform>("left");
				var rightTf = this.ComponentOnChild<Transform>("right");

				nameText = this.ComponentOnChild<TextMeshPro>("name");
				scaler = new NamePlateScaler(middleTf, leftTf, rightTf, minWidth, widthPadding: widthPadding);

				// Only text driven by LocalizedText can change with the locale, so only then is
				// the width rechecked on each poll.
				canChangeWidthDueToLanguageChange = nameText.gameObject.ComponentOrNull<LocalizedText>() != null;
				isInitialized = true;
			}
		}

		public override void UpdateName(string newName)
		{
			Init();
			// Example: with maxNumberOfLetters 5, an 8-letter name keeps its first 5 letters.
			if (newName.Length > maxNumberOfLetters)
			{
				newName = newName.Substring(0, maxNumberOfLetters);
			}

			if (lowerCaseOnly)
			{
				newName = newName.ToLowerInvariant();
			}

			// Set here and cleared by PollForChange, so a change is reported on the next poll
			// only.
			hasChangedSinceLastPoll = newName != currentName;
			if (hasChangedSinceLastPoll)
			{
				currentName = newName;
				nameText.text = currentName;
				newPreferredWidth = nameText.preferredWidth;
				ScaleNamePlateIfWidthChanged();
			}
		}

		private void ScaleNamePlateIfWidthChanged()
		{
			// Skips rescaling when the width is effectively unchanged. preferredWidth starts at 0,
			// so the first width above zero always rescales.
			if (Mathf.Approximately(preferredWidth, newPreferredWidth))
				return;
			
			preferredWidth = newPreferredWidth;
			scaler.ScaleNamePlate(preferredWidth);
		}

		public override void UpdateNameColor(Color color)
		{
			Init();
			nameText.color = color;
		}

		public override bool PollForChange(PieceAndTurnController pieceAndTurnController)
		{
			// Recalculate width in case the new locale uses a different font, which has different letter widths
			if (canChangeWidthDueToLanguageChange)
			{
				newPreferredWidth = nameText.preferredWidth;
				ScaleNamePlateIfWidthChanged();
			}

			if (hasChangedSinceLastPoll)
			{
				hasChangedSinceLastPoll = false;
				return true;
			}

			return false;
		}
	}
}
