/*
 * Holds a piece's name and its name view. On construction it sets the view's color from the shared
 * color config, keyed by player slot and piece index, then writes the name into the view.
 */
using UnityEngine;

namespace Boardgame.Ui
{
	public class PlayerPieceNameController : IPieceNameController
	{
		private readonly NameViewBase nameView;
		private string pieceName;

		public PlayerPieceNameController(NameViewBase nameView, int playerSlot, int playerPieceIndex, string pieceName)
		{
			this.nameView = nameView;
			this.pieceName = pieceName;
			UpdateViewWithPieceName(playerSlot, playerPieceIndex);
		}

		private void UpdateViewWithPieceName(int playerSlot, int playerPieceIndex)
		{
			Color nameColor = CommonRegistry.Instance.colorConfigs.GetColorForPlayerPieceName(playerSlot, playerPieceIndex);
			nameView.UpdateNameColor(nameColor);
			nameView.UpdateName(pieceName);
		}

		public NameViewBase GetNameView()
		{
			return nameView;
		}

		public string GetPieceName()
		{
			return pieceName;
		}
	}
}
