/*
 * Shows a player piece's turn number and name, plus a class-and-level line, above the piece, and
 * hides both text fields for non-player pieces. InitializeView writes the config name and the
 * localized class name; PollForChange then rebuilds the text on each call and updates the label
 * only when it differs, always returning false.
 */
using Boardgame.BoardEntities;
using Fidelity.Localization;
using Fidelity.Singleton;
using TMPro;
using UnityEngine;

namespace Boardgame.BoardPiece;

public class NameAndTurn : PlayerFacingInfo
{
	[SerializeField]
	private TextMeshProUGUI textComp;

	[SerializeField]
	private TextMeshProUGUI classAndLevelTextField;

	private string currentText;

	private bool isPlayer;

	private string nameFromConfig;

	private string playerClassName;

	protected override void InitializeView(Piece piece, PieceAndTurnController pieceAndTurnController)
	{
		PieceConfigData pieceConfig = piece.GetPieceConfig();
		nameFromConfig = pieceConfig.name;
		isPlayer = abovePieceInfo.IsPlayer();
		if (!isPlayer)
		{
			textComp.gameObject.SetActive(value: false);
			classAndLevelTextField.gameObject.SetActive(value: false);
			return;
		}
		// The config name is shown until the first poll supplies the turn order and nickname.
		currentText = nameFromConfig;
		textComp.SetText(currentText, syncTextInputBox: true);
		// playerClassName is kept so SetClassAndLevelText can prefix the level with it.
		Locale.Instance.TryGetString(pieceConfig.PieceNameLocalizationKey, out playerClassName);
		classAndLevelTextField.text = playerClassName;
	}

	public override bool PollForChange(PieceAndTurnController pieceAndTurnController)
	{
		if (!isPlayer)
		{
			return false;
		}
		// GetText also refreshes the class-and-level line as a side effect.
		string text = GetText(pieceAndTurnController);
		if (text == currentText)
		{
			return false;
		}
		textComp.SetText(text);
		currentText = text;
		return false;
	}

	private string GetText(PieceAndTurnController pieceAndTurnController)
	{
		// Falls back to the config name when the controller no longer knows the piece.
		if (!pieceAndTurnController.TryGetPiece(pieceId, out var piece))
		{
			return nameFromConfig;
		}
		if (isPlayer)
		{
			SetClassAndLevelText(pieceAndTurnController);
			string turnOrderForPiece = PieceDataUtil.GetTurnOrderForPiece(piece, pieceAndTurnController);
			string pieceName = PieceDataUtil.GetPieceName(piece, pieceAndTurnController);
			// For example, turn order 3 and name X give "3. X"; a piece with no turn order gives
			// ". X".
			return turnOrderForPiece + ". " + pieceName;
		}
		return PieceDataUtil.GetPieceName(piece, pieceAndTurnController);
	}

	private void SetClassAndLevelText(PieceAndTurnController pieceAndTurnController)
	{
		// The level text is written only when the player has a slot and a set rank; otherwise the
		// earlier text stays.
		if (pieceAndTurnController.TryGetPlayerIdFromPieceId(pieceId, out var playerId) && PlayerHub.HasSlot(playerId) && PlayerHub.CheckIfRankIsSetForPlayer(playerId))
		{
			int rankForPlayer = PlayerHub.GetRankForPlayer(playerId);
			classAndLevelTextField.text = $"{playerClassName}, Level: {rankForPlayer}";
		}
	}
}
