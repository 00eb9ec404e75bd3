/*
 * Shared base for piece name labels. It holds the current name and a change flag that
 * PollForChange reports once and then clears. Subclasses must implement UpdateName, and color
 * changes are ignored unless overridden.
 */
using Boardgame.BoardEntities;
using Boardgame.BoardPiece;
using UnityEngine;

namespace Boardgame.Ui
{
	public abstract class NameViewBase : PlayerFacingInfo
	{
		public string CurrentName => currentName;
		protected string currentName;

		protected bool hasChangedSinceLastPoll;

		public abstract void UpdateName(string newName);
		public virtual void UpdateNameColor(Color color) { }

		protected override void InitializeView(Piece piece, PieceAndTurnController pieceAndTurnController) { }

		public override bool PollForChange(PieceAndTurnController pieceAndTurnController)
		{
			if (hasChangedSinceLastPoll)
			{
				hasChangedSinceLastPoll = false;
				return true;
			}

			return false;
		}
	}
}
