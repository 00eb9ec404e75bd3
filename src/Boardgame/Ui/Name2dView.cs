/*
 * Screen-space name label that writes each new name straight to its text and never reports a
 * change when polled.
 */
using Fidelity;
using TMPro;
using UnityEngine;

namespace Boardgame.Ui
{
	public class Name2dView : NameViewBase
	{
		[SerializeField] private TextMeshProUGUI textComp;
		
		public override bool PollForChange(PieceAndTurnController pieceAndTurnController)
		{
			return false;
		}

		public override void UpdateName(string newName)
		{
			currentName = newName;
			UpdateText();
		}

		private void UpdateText()
		{
			// A null name shows as empty text.
			textComp.SetText(currentName ?? "", true);
		}
	}
}
