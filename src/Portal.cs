/*
 * Spawns a pair of portals, one near the attacker and one near the target tile, then links them so
 * each refers to the other. Spawn tiles are chosen at build time against a shared transient board
 * state. Linking runs as a later node after the spawn sequence and scans the board for portals
 * with no associated piece yet. Static helpers play a portal's interaction sound and restart its
 * particle effect when a portal is used.
 */
using System.Collections.Generic;
using Boardgame;
using Boardgame.Board;
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.GameplayEffects;
using Boardgame.Sequence;
using Fidelity.UnityMisc;
using Prototyping;
using UnityEngine;
using Utils;

public class Portal : GameplaySequence
{
	internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
	{
		var mainSequence = new SequentialSequence();
		var transientBoardState = TransientBoardState.CreateTransientBoardState(gameContext.boardModel, gameContext.pieceAndTurnController);
		var spawnSettings = new List<PieceSpawnSettings>(2);
		for (int i = 0; i < 2; i++)
		{
			var baseTile = i == 0 ? abilityContext.attacker.piece.gridPos : new TileRect(abilityContext.targetTile);
			// Each iteration seeds a fresh generator with the same randomSeed, so both spawns draw
			// from identical sequences.
			var random = new SystemRandom(abilityContext.randomSeed);

			var pieceSpawnSettings = new PieceSpawnSettings(DataKeys.BoardPieceId.Portal, Team.None);

			pieceSpawnSettings.SetRandomRotation(random);
			// The transient state is passed by ref and shared by both iterations; the free tile is
			// searched up to 5 tiles from the base tile.
			pieceSpawnSettings.FindFreeSpawnTile(baseTile, gameContext.gameDataAPI, ref transientBoardState, gameContext.boardModel, maxDistance: 5);
			pieceSpawnSettings.SetSpawnParticleEffect(Ability.spawnVFX);
			pieceSpawnSettings.AddEffectState(DataKeys.EffectStateType.Portal);
			pieceSpawnSettings.SetNetworkId(NetworkIDController.GenerateLocalNetworkID());

			spawnSettings.Add(pieceSpawnSettings);
		}

		mainSequence.AddSequence(PieceAndTurnController.GetSpawnPiecesSequence(gameContext, spawnSettings, 0f));

		mainSequence.AddSequence(new LambdaSequenceNode(() =>
		{
			var portalIds = new List<int>();
			// Treats every unlinked portal on the board as new; a count other than two is logged,
			// and fewer than two links nothing.
			foreach (var piece in gameContext.pieceAndTurnController.Pieces(
				         PieceAndTurnController.SearchPiece.NonTurnQueue, false))
			{
				if (piece.boardPieceId == DataKeys.BoardPieceId.Portal && !piece.pieceAI.memory.HasAssociatedPiece)
				{
					portalIds.Add(piece.networkID);
				}
			}

			if (portalIds.Count != 2)
			{
				RG.LogWarn($"Unset Portal count not 2 (but rather {portalIds.Count})");
			}

			if (portalIds.Count < 2)
			{
				return;
			}

			// A second pass is needed because both unlinked ids must be known before either portal
			// can be given its partner.
			foreach (var piece in gameContext.pieceAndTurnController.Pieces(
				         PieceAndTurnController.SearchPiece.NonTurnQueue, false))
			{
				if (piece.boardPieceId == DataKeys.BoardPieceId.Portal && !piece.pieceAI.memory.HasAssociatedPiece)
				{
					// Needs at least two unlinked ids; with three or more the extras are all
					// linked to the first two.
					var other = portalIds[0] == piece.networkID ? portalIds[1] : portalIds[0];
					piece.pieceAI.memory.SetAssociatedPieces(new[] { other });
				}
			}
		}));

		return mainSequence;
	}

	public static void OnUsePortal(Piece portal, Piece otherPortal)
	{
		// The sound plays only at the entered portal, while the particle effect restarts at both
		// ends.
		TriggerPortalSfx(portal);
		TriggerPortalVfx(portal);
		TriggerPortalVfx(otherPortal);
	}

	public static void TriggerPortalSfx(Piece portal)
	{
		var portalObject = portal.GameObject;
		// A missing GameObject still lets the sound play, with a null transform, and a missing
		// config plays no sound.
		var transform = portalObject != null ? portalObject.transform : null;
		var config = portal.GetPieceConfig();
		if (config != null)
		{
			config.soundTriggers.onInteractedWith.Play(transform);
		}
	}

	public static void TriggerPortalVfx(Piece portal)
	{
		var vfx = Find.ChildByName(portal.GameObject.transform, "WobbleHolder/PwarlockPortal").GetComponent<ParticleSystem>();
		// Stopping first makes Play restart the effect from the beginning even if it is still
		// playing.
		vfx.Stop();
		vfx.Play();
	}
}
