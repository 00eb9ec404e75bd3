/*
 * Fixes a non-player piece's name at construction, from the override if one is given or else from
 * the piece's localized name. It then pushes a registry color and the name into the view. The name
 * is not refreshed afterwards.
 */
using Boardgame.BoardEntities;
using Boardgame.BoardPiece;
using UnityEngine;

namespace Boardgame.Ui
{
	public class NonPlayerPieceNameController : IPieceNameController
	{
		private readonly string pieceName;
		private readonly NameViewBase nameView;

		public NonPlayerPieceNameController(Piece piece, NameViewBase nameView, string overrideName = "")
		{
			// Only the empty string counts as having no override.
			if (overrideName != "")
			{
				pieceName = overrideName;
			}
			else
			{
				pieceName = PieceDataUtil.GetLocalizedPieceName(piece);
			}
			
			this.nameView = nameView;

			var color = CommonRegistry.Instance.colorConfigs.GetColorForNonPlayerPieceName(piece);
			nameView.UpdateNameColor(color);
			nameView.UpdateName(pieceName);
		}

		public void SetNameColor(Color newColor)
		{
			nameView.UpdateNameColor(newColor);
		}

		public NameViewBase GetNameView()
		{
			return nameView;
		}
		
		public string GetPieceName()
		{
			return this.pieceName;
		}
	}
}
