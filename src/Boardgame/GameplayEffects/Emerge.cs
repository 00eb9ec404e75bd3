/*
 * Turns sand piles back into sand scorpions when the ability resolves. At the ability attacker's
 * tile it either revives a removed scorpion or spawns a new Team.Two one, and it does the same at
 * each defending sand pile's tile. The last enemy attacker is marked as a frenzy target.
 * Build-time lists collect the piles to remove, the removed scorpions to revive and the spawn
 * settings for new scorpions. Each entry becomes its own node in one parallel sequence, and every
 * node finishes on its first Tick while its scale tween keeps running.
 */
using System.Collections.Generic;
using Boardgame.BoardEntities;
using Boardgame.Sequence;
using DataKeys;
using UnityEngine;

namespace Boardgame.GameplayEffects
{
	public class Emerge : GameplaySequence
	{
		/// <summary>
		/// Takes a piece off the board and out of the turn order. The piece is snapped to its tile,
		/// removed from the turn queue, and shrunk from scale 1 to 0 over 0.6 s after a 0.3 s
		/// delay. IsDone becomes true after the first Tick, so the sequence does not wait for the
		/// shrink.
		/// </summary>
		public class KillSequence : SequenceNode
		{
			private bool isDone;

			private readonly Piece piece;

			private GameContext gameContext;

			public KillSequence(Piece piece, GameContext gameContext)
			{
				this.piece = piece;
				this.gameContext = gameContext;
			}

			public override void Tick()
			{
				Vector3 localPosForTile = gameContext.boardModel.GetLocalPosForTile(piece.gridPos.min);
				piece.GameObject.transform.position = localPosForTile;
				gameContext.pieceAndTurnController.RemovePieceFromTurnQueue(piece.networkID);
				LeanTween.value(1f, 0f, 0.6f).setDelay(0.3f).setEase(LeanTweenType.easeInBack)
					.setOnUpdate(delegate(float scaleFactor)
					{
						Vector3 scaleVector = new Vector3(scaleFactor, scaleFactor, scaleFactor);
						piece.GameObject.transform.localScale = scaleVector;
					});
				isDone = true;
			}

			public override bool IsDone()
			{
				return isDone;
			}
		}

		/// <summary>
		/// Brings a scorpion onto the board. With no spawn settings it revives the given removed
		/// piece and adds it back to the controller. With settings it spawns a new piece at scale
		/// 0. Either way the piece is placed at its tile's local position and grown to scale 1 over
		/// 1 s with easeOutBack, and the node is done after one Tick.
		/// </summary>
		public class SpawnSequence : SequenceNode
		{
			private bool isDone;

			private readonly Piece pieceToHeal;

			private readonly PieceAndTurnController pieceAndTurnController;

			private readonly PieceSpawnSettings pss;

			private GameContext gameContext;

			private readonly bool applyBerserk;

			private readonly Piece aggroTarget;

			public SpawnSequence(Piece pieceToHeal, PieceAndTurnController pieceAndTurnController, GameContext gameContext, bool applyBerserk = false, PieceSpawnSettings pss = null, Piece aggroTarget = null)
			{
				this.pieceToHeal = pieceToHeal;
				this.pieceAndTurnController = pieceAndTurnController;
				this.pss = pss;
				this.gameContext = gameContext;
				this.applyBerserk = applyBerserk;
				this.aggroTarget = aggroTarget;
			}

			public override void Tick()
			{
				if (pss == null)
				{
					Vector3 localPosForTile = gameContext.boardModel.GetLocalPosForTile(pieceToHeal.gridPos.min);
					// A removed piece may have no GameObject. In that case one is created and the
					// piece's state is synced before the position is written to it.
					if (pieceToHeal.GameObject == null)
					{
						pieceAndTurnController.AddRemovedPiece(pieceToHeal);
						gameContext.pieceSpawner.CreateGameObjectFromPiece(pieceToHeal);
						pieceToHeal.ForceSyncState(gameContext);
						pieceToHeal.GameObject.transform.position = localPosForTile;
						LeanTween.scale(pieceToHeal.GameObject, Vector3.one, 1f).setEase(LeanTweenType.easeOutBack);
					}
					else
					{
						pieceToHeal.GameObject.transform.position = localPosForTile;
						LeanTween.scale(pieceToHeal.GameObject, Vector3.one, 1f).setEase(LeanTweenType.easeOutBack);
						pieceAndTurnController.AddRemovedPiece(pieceToHeal);
					}
				}
				else
				{
					Piece piece = gameContext.pieceSpawner.SpawnNewPiece(pss, null);
					GameObject gameObject = piece.GameObject;
					Vector3 localPosForTile = gameContext.boardModel.GetLocalPosForTile(piece.gridPos.min);
					gameObject.transform.position = localPosForTile;
					// Starting at zero scale makes the tween grow the piece in. The revive branch
					// does not reset scale and tweens from whatever scale the object currently
					// has.
					gameObject.transform.localScale = new Vector3(0f, 0f, 0f);
					LeanTween.scale(gameObject, Vector3.one, 1f).setEase(LeanTweenType.easeOutBack);
				}
				isDone = true;
			}

			public override bool IsDone()
			{
				return isDone;
			}
		}

		public bool applyBerserk;

		internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
		{
			ParallelSequence parallelSequence = new ParallelSequence();
			Target[] defenders = abilityContext.defenders;
			List<PieceSpawnSettings> newScorpionSettings = new List<PieceSpawnSettings>();
			List<Piece> revivedScorpions = new List<Piece>();
			List<Piece> sandPilesToKill = new List<Piece>();
			bool markedLastAttacker = false;
			Target attacker = abilityContext.attacker;
			// A removed scorpion found at the attacker's tile min is revived instead of spawning a
			// new one.
			Piece revivedScorpion = gameContext.pieceAndTurnController.FindRemovedPiece(attacker.piece.gridPos.min, BoardPieceId.SandScorpion);
			if (revivedScorpion != null)
			{
				revivedScorpions.Add(revivedScorpion);
				// A value of -1 counts as no recorded last attacker and skips the lookup.
				if (attacker.piece.LastAttackerPhotonID != -1)
				{
					Piece lastAttacker = abilityContext.pieceAndTurnController.GetPiece(attacker.piece.LastAttackerPhotonID, PieceAndTurnController.SearchPiece.All);
					if (lastAttacker != null && lastAttacker.Team != attacker.piece.Team)
					{
						// Only an attacker from another team is marked. It gets the status with a
						// value of 3, and the revived scorpion is set to Aggroed.
						lastAttacker.effectSink.AddStatusEffect(EffectStateType.ScorpionFrenzyTarget, 3);
						revivedScorpion.EnableEffectState(EffectStateType.Aggroed);
						markedLastAttacker = true;
					}
				}
				// If the dying piece's attacker was not marked, the revived scorpion's own last
				// attacker is tried the same way.
				if (revivedScorpion.LastAttackerPhotonID != -1 && !markedLastAttacker)
				{
					Piece scorpionLastAttacker = abilityContext.pieceAndTurnController.GetPiece(revivedScorpion.LastAttackerPhotonID, PieceAndTurnController.SearchPiece.All);
					if (scorpionLastAttacker != null && scorpionLastAttacker.Team != revivedScorpion.Team)
					{
						scorpionLastAttacker.effectSink.AddStatusEffect(EffectStateType.ScorpionFrenzyTarget, 3);
						revivedScorpion.EnableEffectState(EffectStateType.Aggroed);
					}
				}
			}
			else
			{
				int networkID = NetworkIDController.GenerateLocalNetworkID();
				// New spawns use a locally generated network ID and join Team.Two.
				PieceSpawnSettings scorpionSpawnSettings = new PieceSpawnSettings(BoardPieceId.SandScorpion, Team.Two).SetSpawnTile(attacker.piece.gridPos.min).SetNetworkId(networkID);
				newScorpionSettings.Add(scorpionSpawnSettings);
				if (attacker.piece.LastAttackerPhotonID != -1 && abilityContext.pieceAndTurnController.TryGetPiece(attacker.piece.LastAttackerPhotonID, out var lastAttacker, PieceAndTurnController.SearchPiece.All) && lastAttacker.Team != attacker.piece.Team)
				{
					lastAttacker.effectSink.AddStatusEffect(EffectStateType.ScorpionFrenzyTarget, 3);
					// In this branch Aggroed is set on the attacker piece, because at this point
					// the new scorpion exists only as spawn settings.
					attacker.piece.EnableEffectState(EffectStateType.Aggroed);
				}
			}
			for (int i = 0; i < defenders.Length; i++)
			{
				Piece sandPile = defenders[i].piece;
				if (sandPile.boardPieceId != BoardPieceId.ScorpionSandPile)
				{
					continue;
				}
				Piece removedScorpion = gameContext.pieceAndTurnController.FindRemovedPiece(sandPile.gridPos.min, BoardPieceId.SandScorpion);
				if (removedScorpion == null)
				{
					int networkID = NetworkIDController.GenerateLocalNetworkID();
					PieceSpawnSettings pieceSpawnSettings = new PieceSpawnSettings(BoardPieceId.SandScorpion, Team.Two).SetSpawnTile(sandPile.gridPos.min).SetNetworkId(networkID);
					// The Key state moves from the pile to the new scorpion's spawn settings, so
					// it carries over when the scorpion spawns.
					if (sandPile.HasEffectState(EffectStateType.Key))
					{
						sandPile.DisableEffectState(EffectStateType.Key);
						pieceSpawnSettings.AddEffectState(EffectStateType.Key);
					}
					newScorpionSettings.Add(pieceSpawnSettings);
					sandPilesToKill.Add(sandPile);
				}
				else if (removedScorpion.boardPieceId == BoardPieceId.SandScorpion)
				{
					if (sandPile.HasEffectState(EffectStateType.Key))
					{
						sandPile.DisableEffectState(EffectStateType.Key);
						removedScorpion.EnableEffectState(EffectStateType.Key);
					}
					// These Contains checks stop a scorpion found at both the attacker's tile and
					// a pile's tile from being revived twice.
					if (!revivedScorpions.Contains(removedScorpion))
					{
						revivedScorpions.Add(removedScorpion);
					}
					if (!sandPilesToKill.Contains(sandPile))
					{
						sandPilesToKill.Add(sandPile);
					}
				}
			}
			// Kill, revive and spawn nodes all share one ParallelSequence, so the piles shrink
			// while the scorpions grow.
			for (int j = 0; j < sandPilesToKill.Count; j++)
			{
				parallelSequence.AddSequence(new KillSequence(sandPilesToKill[j], gameContext));
			}
			for (int k = 0; k < revivedScorpions.Count; k++)
			{
				parallelSequence.AddSequence(new SpawnSequence(revivedScorpions[k], gameContext.pieceAndTurnController, gameContext, applyBerserk));
			}
			for (int l = 0; l < newScorpionSettings.Count; l++)
			{
				// Passing settings makes Tick take its spawn branch, and the null piece is not
				// read there.
				parallelSequence.AddSequence(new SpawnSequence(null, gameContext.pieceAndTurnController, gameContext, applyBerserk, newScorpionSettings[l]));
			}
			return parallelSequence;
		}
	}
}
