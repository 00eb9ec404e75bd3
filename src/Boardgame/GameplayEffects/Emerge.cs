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
		/// Snaps the piece to its tile, takes it out of the turn queue, then shrinks it to zero. It
		/// reports done at once, without waiting for the tween.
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
					.setOnUpdate(delegate(float dt)
					{
						Vector3 vector = new Vector3(dt, dt, dt);
						piece.GameObject.transform.localScale = vector;
					});
				isDone = true;
			}

			public override bool IsDone()
			{
				return isDone;
			}
		}

		/// <summary>
		/// With no spawn settings, an existing removed piece is revived: its object is recreated if
		/// needed, it is re-registered, and it is scaled up. With settings, a new piece is spawned
		/// at scale zero.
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
					// For a recreated object, AddRemovedPiece runs before the object exists and
					// before the state sync; for an existing object it runs after the position and
					// scale tweens.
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
					Vector3 localPosForTile2 = gameContext.boardModel.GetLocalPosForTile(piece.gridPos.min);
					gameObject.transform.position = localPosForTile2;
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
			List<PieceSpawnSettings> list = new List<PieceSpawnSettings>();
			List<Piece> list2 = new List<Piece>();
			List<Piece> list3 = new List<Piece>();
			bool flag = false;
			Target attacker = abilityContext.attacker;
			// A scorpion already removed at the attacker's tile is revived rather than spawned
			// again, so each tile keeps one scorpion.
			Piece piece = gameContext.pieceAndTurnController.FindRemovedPiece(attacker.piece.gridPos.min, BoardPieceId.SandScorpion);
			if (piece != null)
			{
				list2.Add(piece);
				// Only an opposing-team last attacker is marked as the frenzy target for 3. The
				// revived scorpion's own last attacker is used only when this did not apply.
				if (attacker.piece.LastAttackerPhotonID != -1)
				{
					Piece piece2 = abilityContext.pieceAndTurnController.GetPiece(attacker.piece.LastAttackerPhotonID, PieceAndTurnController.SearchPiece.All);
					if (piece2 != null && piece2.Team != attacker.piece.Team)
					{
						piece2.effectSink.AddStatusEffect(EffectStateType.ScorpionFrenzyTarget, 3);
						piece.EnableEffectState(EffectStateType.Aggroed);
						flag = true;
					}
				}
				if (piece.LastAttackerPhotonID != -1 && !flag)
				{
					Piece piece3 = abilityContext.pieceAndTurnController.GetPiece(piece.LastAttackerPhotonID, PieceAndTurnController.SearchPiece.All);
					if (piece3 != null && piece3.Team != piece.Team)
					{
						piece3.effectSink.AddStatusEffect(EffectStateType.ScorpionFrenzyTarget, 3);
						piece.EnableEffectState(EffectStateType.Aggroed);
					}
				}
			}
			else
			{
				// Network IDs are generated locally, so all clients must run this build in the
				// same order to agree on IDs.
				int networkID = NetworkIDController.GenerateLocalNetworkID();
				PieceSpawnSettings item = new PieceSpawnSettings(BoardPieceId.SandScorpion, Team.Two).SetSpawnTile(attacker.piece.gridPos.min).SetNetworkId(networkID);
				list.Add(item);
				if (attacker.piece.LastAttackerPhotonID != -1 && abilityContext.pieceAndTurnController.TryGetPiece(attacker.piece.LastAttackerPhotonID, out var result, PieceAndTurnController.SearchPiece.All) && result.Team != attacker.piece.Team)
				{
					result.effectSink.AddStatusEffect(EffectStateType.ScorpionFrenzyTarget, 3);
					// This sets Aggroed on the attacker piece itself, not on the scorpion that is
					// about to spawn.
					attacker.piece.EnableEffectState(EffectStateType.Aggroed);
				}
			}
			for (int i = 0; i < defenders.Length; i++)
			{
				Piece piece4 = defenders[i].piece;
				if (piece4.boardPieceId != BoardPieceId.ScorpionSandPile)
				{
					continue;
				}
				Piece piece5 = gameContext.pieceAndTurnController.FindRemovedPiece(piece4.gridPos.min, BoardPieceId.SandScorpion);
				if (piece5 == null)
				{
					int networkID2 = NetworkIDController.GenerateLocalNetworkID();
					PieceSpawnSettings pieceSpawnSettings = new PieceSpawnSettings(BoardPieceId.SandScorpion, Team.Two).SetSpawnTile(piece4.gridPos.min).SetNetworkId(networkID2);
					// A key held by the sand pile moves to the scorpion that replaces it, so the
					// key is not lost when the pile is killed.
					if (piece4.HasEffectState(EffectStateType.Key))
					{
						piece4.DisableEffectState(EffectStateType.Key);
						pieceSpawnSettings.AddEffectState(EffectStateType.Key);
					}
					list.Add(pieceSpawnSettings);
					list3.Add(piece4);
				}
				else if (piece5.boardPieceId == BoardPieceId.SandScorpion)
				{
					if (piece4.HasEffectState(EffectStateType.Key))
					{
						piece4.DisableEffectState(EffectStateType.Key);
						piece5.EnableEffectState(EffectStateType.Key);
					}
					// Duplicate checks stop the same scorpion from being revived twice, or the
					// same pile from being killed twice, when tiles overlap.
					if (!list2.Contains(piece5))
					{
						list2.Add(piece5);
					}
					if (!list3.Contains(piece4))
					{
						list3.Add(piece4);
					}
				}
			}
			// All kills, revivals and spawns run in parallel; applyBerserk is passed to
			// SpawnSequence, but Tick never reads it.
			for (int j = 0; j < list3.Count; j++)
			{
				parallelSequence.AddSequence(new KillSequence(list3[j], gameContext));
			}
			for (int k = 0; k < list2.Count; k++)
			{
				parallelSequence.AddSequence(new SpawnSequence(list2[k], gameContext.pieceAndTurnController, gameContext, applyBerserk));
			}
			for (int l = 0; l < list.Count; l++)
			{
				parallelSequence.AddSequence(new SpawnSequence(null, gameContext.pieceAndTurnController, gameContext, applyBerserk, list[l]));
			}
			return parallelSequence;
		}
	}
}
