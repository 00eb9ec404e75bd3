/*
 * Starts a spawn countdown on a piece by enabling the spawn build-up effect state, or the
 * summoning-rift variant for rift pieces, then shows a golden notification with the turn count and
 * queues a half-second wait.
 */
using Boardgame.BoardEntities;
using Boardgame.Sequence;
using DataKeys;
using Fidelity.Localization;
using Fidelity.Singleton;
using Types;

namespace Boardgame.BoardgameActions;

public class BoardGameActionSpawnBuildUp : BoardgameAction
{
	private const string spawnBuildUpLocalizationKey = "Ui/pieceUi/notification/spawnBuildUp";

	public BoardGameActionSpawnBuildUp(GameContext gameContext, int pieceId, int randomSeed, int durationOverride = -1)
	{
		Piece piece = gameContext.pieceAndTurnController.GetPiece(pieceId);
		// The chosen state also selects which status config supplies the displayed duration.
		EffectStateType effectStateType = EffectStateType.SpawnBuildUp;
		if (piece.HasPieceType(PieceType.SummoningRift))
		{
			effectStateType = EffectStateType.SummoningRiftSpawn;
		}
		piece.EnableEffectState(effectStateType, durationOverride);
		StatusEffectData configFor = StatusEffectsConfig.GetConfigFor(effectStateType);
		// A positive durationOverride is shown as is; the default -1 shows the config's
		// durationTurns instead.
		string localizedSpawnBuildUpText = GetLocalizedSpawnBuildUpText((durationOverride > 0) ? durationOverride : configFor.durationTurns);
		Notification.ShowGoldenText(piece, piece.GameObject, localizedSpawnBuildUpText);
		AddSequence(new WaitSequenceNode(0.5f));
	}

	private string GetLocalizedSpawnBuildUpText(int turns)
	{
		return string.Format(Locale.Instance.GetString("Ui/pieceUi/notification/spawnBuildUp"), turns);
	}
}
