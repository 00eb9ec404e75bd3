/*
 * Builds a rich-text info panel for a piece from a PieceStatsViewModel. Stats go one per line,
 * then immunities and abilities each on one comma-separated line. Each section appears under a
 * colored title, and only if it has entries. After the text is set, the background is rescaled
 * only when the text's preferred height changed. The height marker and text are then placed from
 * the new background height.
 */
using System.Text;
using Boardgame.BoardEntities;
using Boardgame.BoardPiece;
using DataKeys;
using Fidelity.Localization;
using Fidelity.Singleton;
using TMPro;
using UnityEngine;

namespace Boardgame.Ui
{
	public class PieceStatsView : MonoBehaviour
	{
		[SerializeField] private TextMeshPro statsText;
		[SerializeField] private Transform statsTextTf;
		[SerializeField] private Transform heightMarker;
		[SerializeField] private Transform bgScalerTf;
		[SerializeField] private Color titleTextColor = Color.white;
		[SerializeField] private PieceStatsViewBackgroundSettings bgSettings;

		private int statCount = 0;
		private int immunitiesCount = 0;
		private int abilitiesCount = 0;
		private readonly StringBuilder sb = new StringBuilder();
		/// <summary>
		/// Built once from titleTextColor on first use and reused after that.
		/// </summary>
		private string formattedColoredText = null;

		private const string abilitiesTitleLocalizationKey = "Ui/pieceUi/info/abilitiesTitle";

		private float statsTextHeight = 0;
		private float bgHeight = 0;

		public const string commaSeparator = ", ";

		public void UpdateView(PieceStatsViewModel model)
		{
			statCount = model.pieceStats.Count;
			sb.Clear();
			// With no stats, both the title and the spacing line are skipped.
			if (statCount > 0)
			{
				var statsTitle = CreateColoredTitleText(StatTypeLocalization.GetStatsTitle());
				sb.AppendLine(statsTitle);
				
				for (int i = 0; i < statCount; i++)
				{
					sb.AppendLine(model.pieceStats[i]);
				}
				// Blank lines separate sections; the abilities section ends without one.
				sb.AppendLine(); //for spacing
			}
			
			immunitiesCount = model.immunities.Count;
			if (immunitiesCount > 0)
			{
				var immunitiesTitle = CreateColoredTitleText(StatusEffectsConfig.GetLocalizedImmunitiesString());
				sb.AppendLine(immunitiesTitle);
				
				for (int i = 0; i < immunitiesCount; i++)
				{
					//append a comma and space to the end to put them on the same line. the last one gets a new line
					if (i == immunitiesCount - 1)
						sb.AppendLine(model.immunities[i]);
					else
						sb.Append(model.immunities[i] + commaSeparator);
				}
				sb.AppendLine(); //for spacing
			}
			
			abilitiesCount = model.abilities.Count;
			if (abilitiesCount > 0)
			{
				var abilitiesTitle = CreateColoredAbilitiesTitle();
				sb.AppendLine(abilitiesTitle);
				
				for (int i = 0; i < abilitiesCount; i++)
				{
					//append a comma and space to the end to put them on the same line. the last one gets a new line
					if (i == abilitiesCount - 1)
						sb.AppendLine(model.abilities[i]);
					else
						sb.Append(model.abilities[i] + commaSeparator);
				}
			}
			
			statsText.SetText(sb.ToString(), true);
			
			if (NeedsRescaling())
				RescaleBackground();
		}

		private string CreateColoredTitleText(string text)
		{
			if (formattedColoredText == null)
			{
				var colorString = ColorUtility.ToHtmlStringRGBA(titleTextColor);
				// Example: white gives "<color=#FFFFFFFF>{0}</color>".
				formattedColoredText = "<color=#" + colorString + ">{0}</color>";
			}
			return string.Format(formattedColoredText, text);
		}
		
		private string CreateColoredAbilitiesTitle()
		{
			var abilitiesTitle = Singleton<Locale>.Instance.GetString(abilitiesTitleLocalizationKey);
			return CreateColoredTitleText(abilitiesTitle);
		}

		public bool NeedsRescaling()
		{
			// Compares against the last height applied. Since it starts at 0, the first non-empty
			// text rescales.
			return !Mathf.Approximately(statsTextHeight, statsText.preferredHeight);
		}

		public void RescaleBackground()
		{
			statsTextHeight = statsText.preferredHeight;
			// Example with the default settings: text height 2 gives 2 + 1.5 + 0.4 = 3.9, clamped
			// up to 5. Text height 20 gives 21.9, clamped down to 15.
			bgHeight =  Mathf.Clamp(statsTextHeight + bgSettings.bottomPadding + bgSettings.topPadding,
				bgSettings.minHeight, bgSettings.maxHeight);
			
			bgScalerTf.localScale = new Vector3(bgScalerTf.localScale.x, bgHeight, bgScalerTf.localScale.z);
			// The marker sits topMargin above the background's y scale, and the text hangs
			// topPadding below the marker.
			heightMarker.localPosition = new Vector3(heightMarker.localPosition.x,
				bgScalerTf.localPosition.y + bgHeight + bgSettings.topMargin, heightMarker.localPosition.z);
			statsTextTf.localPosition = new Vector3(statsTextTf.localPosition.x,
				heightMarker.localPosition.y - bgSettings.topPadding, statsTextTf.localPosition.z);
		}

		public void Show()
		{
			gameObject.SetActive(true);
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}

		public Vector3 GetHeightMarkerPos()
		{
			return heightMarker.position;
		}
	}
}
