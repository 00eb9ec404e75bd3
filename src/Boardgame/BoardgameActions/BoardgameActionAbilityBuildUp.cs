/*
 * Puts a piece into ability build-up, shows a golden notification with the remaining turns and
 * queues a half-second wait.
 */
using Boardgame.BoardEntities;
using Boardgame.Sequence;
using DataKeys;
using Fidelity.Localization;
using Fidelity.Singleton;
using Types;

namespace Boardgame.BoardgameActions;

public class BoardgameActionAbilityBuildUp : BoardgameAction
{
	private const string specialBuildUpLocalizationKey = "Ui/pieceUi/notification/specialBuildUp";

	public BoardgameActionAbilityBuildUp(GameContext gameContext, int pieceId, int randomSeed)
	{
		Piece piece = gameContext.pieceAndTurnController.GetPiece(pieceId);
		piece.EnableEffectState(EffectStateType.AbilityBuildUp);
		StatusEffectData configFor = StatusEffectsConfig.GetConfigFor(EffectStateType.AbilityBuildUp);
		// Shows one less than the configured duration, so a 3-turn build-up reads 2 turns.
		string localizedSpecialBuildUpText = GetLocalizedSpecialBuildUpText(configFor.durationTurns - 1);
		Notification.ShowGoldenText(piece, piece.GameObject, localizedSpecialBuildUpText);
		AddSequence(new WaitSequenceNode(0.5f));
	}

	private string GetLocalizedSpecialBuildUpText(int turns)
	{
		return string.Format(Locale.Instance.GetString("Ui/pieceUi/notification/specialBuildUp"), turns);
	}
}
