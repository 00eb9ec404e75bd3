/*
 * Static helpers that turn a piece into display strings and a health snapshot: player nicknames
 * with an optional numbering suffix, localized names from piece configs, one-based turn order, and
 * health and armor values. GetPieceName picks the nickname for player pieces outside skirmish mode
 * and the localized config name in every other case.
 */
using Boardgame.BoardEntities;
using DataKeys;
using Fidelity.Localization;
using Fidelity.Singleton;
using UnityEngine;

namespace Boardgame.BoardPiece;

public static class PieceDataUtil
{
	/// <summary>
	/// Snapshot filled by GetHealth; when downed is true, health holds the down timer instead of
	/// hit points.
	/// </summary>
	public struct HealthDescr
	{
		public int health;

		public bool downed;

		public int armor;

		public int downedTimer;

		public int magicArmor;

		public int barkArmor;

		public int maxBarkArmor;
	}

	public static string GetPlayerNickNameFromPiece(Piece piece, PieceAndTurnController pieceAndTurnController)
	{
		if (pieceAndTurnController.TryGetPlayerIdFromPieceId(piece.networkID, out var playerId))
		{
			return PlayerHub.GetFilteredPlayerNickName(playerId) + GetPlayerNickNameSuffix(piece, playerId, pieceAndTurnController);
		}
		// Pieces with no owning player get an empty name.
		return "";
	}

	private static string GetPlayerNickNameSuffix(Piece piece, PlayerId playerId, PieceAndTurnController pieceAndTurnController)
	{
		// In PVP a player alone in a team gets their pieces numbered, so the second piece in their
		// list shows " 2" after the nickname.
		if (GameHub.GetGameMode == GameHub.GameMode.PVP && PlayerHub.GetPlayersInTeam(PlayerHub.GetPlayerTeam(playerId)).Length == 1)
		{
			int pieceIndex = pieceAndTurnController.GetPlayerPieces(playerId).IndexOf(piece);
			if (pieceIndex != -1)
			{
				return " " + (pieceIndex + 1);
			}
		}
		return string.Empty;
	}

	public static string GetLocalizedPieceName(Piece piece)
	{
		PieceConfigData pieceConfig = piece.GetPieceConfig();
		return GetLocalizedPieceNameFromConfig(pieceConfig);
	}

	public static string GetLocalizedPieceNameById(BoardPieceId boardPieceId, IPieceConfigProvider pieceConfigProvider)
	{
		PieceConfigData config = pieceConfigProvider.GetPieceConfig(boardPieceId, MotherbrainGlobalVars.CurrentConfig);
		return GetLocalizedPieceNameFromConfig(config);
	}

	public static string GetLocalizedPieceNameFromConfig(PieceConfigData config)
	{
		if (config == null)
		{
			return "";
		}
		if (!Locale.Instance.TryGetString(config.PieceNameLocalizationKey, out var value))
		{
			// A missing localization key shows the NOLOC marker in place of the name.
			value = "NOLOC ";
		}
		return value;
	}

	public static string GetPieceName(Piece piece, PieceAndTurnController pieceAndTurnController)
	{
		if (!GameHub.GameModeSkirmish && piece.IsPlayer())
		{
			return GetPlayerNickNameFromPiece(piece, pieceAndTurnController);
		}
		return GetLocalizedPieceName(piece);
	}

	public static string GetTurnOrderForPiece(Piece piece, PieceAndTurnController pieceAndTurnController)
	{
		int turnOrderForPiece = pieceAndTurnController.GetTurnOrderForPiece(piece.networkID);
		if (turnOrderForPiece == -1)
		{
			return string.Empty;
		}
		// Converts the zero-based turn order to one-based, so 0 shows "1"; -1 means no turn and
		// gives an empty string.
		return (turnOrderForPiece + 1).ToString();
	}

	public static HealthDescr GetHealth(Piece piece)
	{
		int health = piece.GetHealth();
		int armor = piece.GetArmor();
		int magicArmor = piece.GetMagicArmor();
		int barkArmor = piece.GetStat(Stats.Type.BarkArmor);
		int maxBarkArmor = piece.GetStatMax(Stats.Type.BarkArmor);
		bool downed = false;
		// Only downed player pieces swap their health for the down timer.
		if (piece.IsPlayer() && piece.HasEffectState(EffectStateType.Downed))
		{
			health = piece.GetDownTimer();
			downed = true;
		}
		return new HealthDescr
		{
			health = health,
			downed = downed,
			armor = armor,
			magicArmor = magicArmor,
			barkArmor = barkArmor,
			maxBarkArmor = maxBarkArmor
		};
	}
}
