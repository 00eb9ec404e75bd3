/*
 * Shows a gold amount as TextMeshPro text prefixed with the inline sprite at index 0, and only
 * rewrites the text when the amount changes.
 */
using TMPro;
using UnityEngine;

namespace Boardgame.NonVR.Ui
{
	public class NonVrGoldView : MonoBehaviour
	{
		[SerializeField] private TMP_Text goldAmountText;
		/// <summary>
		/// Starts at -1 so that the first assignment of any non-negative amount passes the equality
		/// check and writes the text.
		/// </summary>
		private int goldAmount = -1;

		public int GoldAmount
		{
			get => goldAmount;
			set
			{
				if(value == goldAmount) return;

				goldAmount = value;
				goldAmountText.text = GetGoldAmountString(goldAmount);
			}
		}

		private static string GetGoldAmountString(int goldAmount)
		{
			return "<sprite=0> " + goldAmount;
		}
	}
}
