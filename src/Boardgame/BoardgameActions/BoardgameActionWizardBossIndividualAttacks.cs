/*
 * Builds the wizard boss shuffle attack as one sequenced action. Each wizard boss lifts into a
 * hovering square formation and circles with a wobble. It then fires WizardBossZap at a shuffled
 * target and flies to its own tile on a ring around a center. The constructor sets everything up
 * front and draws every random choice from one generator seeded with randomSeed. Each wizard gets
 * its own sequential chain, all chains run in parallel, and a final step stops the lift and spin
 * audio started on the first wizard.
 */
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.AI;
using Boardgame.Data;
using Boardgame.Board;
using Boardgame.GameplayEffects;
using Boardgame.Sequence;
using Data.GameData;
using static Dice;
using System;
using System.Collections.Generic;
using UnityEngine;
using Utils;

namespace Boardgame.BoardgameActions
{
	public class BoardgameActionWizardBossIndividualAttacks : BoardgameAction
	{
		/// <summary>
		/// Berserk is read from the first non-doppelganger wizard boss. Any other state gets the
		/// normal set.
		/// </summary>
		public ShuffleParams GetShuffleParams(Piece wiz)
		{
			// Could extend this to support other states in the future if needed by just switching this to a Dictionary.
			if(wiz.HasEffectState(DataKeys.EffectStateType.Berserk))
			{
				return BerserkShuffleParams;
			}
			return NormalShuffleParams;
		}

		/// <summary>
		/// Lift and spin take a transform and a random int; their Stop counterparts are later
		/// called with the same transform.
		/// </summary>
		public struct ShuffleParams
		{
			public float SquareRadius;
			public float HoverHeight;
			public float DestinationRingRadius;
			public float WobbleAnimationLength;
			public Action<Transform, int> lift;
			public Action<Transform> liftStop;
			public Action<Transform, int> spin;
			public Action<Transform> spinStop;
		}
		public ShuffleParams NormalShuffleParams = new ShuffleParams()
		{
			SquareRadius = 3f,
			HoverHeight = 5f,
			DestinationRingRadius = 3f,
			WobbleAnimationLength = 5f,
			lift = MotherbrainAudio.IndividualAttacksLiftNormal,
			liftStop = MotherbrainAudio.IndividualAttacksLiftNormalStop,
			spin = MotherbrainAudio.IndividualAttacksSpinNormal,
			spinStop = MotherbrainAudio.IndividualAttacksSpinNormalStop
		};

		/// <summary>
		/// Same distances as the normal preset; only the audio callbacks differ.
		/// </summary>
		public ShuffleParams BerserkShuffleParams = new ShuffleParams()
		{
			SquareRadius = 3f,
			HoverHeight = 5f,
			DestinationRingRadius = 3f,
			WobbleAnimationLength = 5f,
			lift = MotherbrainAudio.IndividualAttacksLiftBerserk,
			liftStop = MotherbrainAudio.IndividualAttacksLiftBerserkStop,
			spin = MotherbrainAudio.IndividualAttacksSpinBerserk,
			spinStop = MotherbrainAudio.IndividualAttacksSpinBerserkStop
		};

		public BoardgameActionWizardBossIndividualAttacks(GameContext gameContext, int randomSeed)
		{
			var random = global::Utils.Rnd.Factory(randomSeed);

			// This is where we go don't look, this is a bit hacky
			// We need the value of the effectstate before it might have gotten removed, so search for one that is not the doppelganger
			Piece firstWiz = gameContext.pieceAndTurnController.FindFirstPiece(piece => piece.boardPieceId == DataKeys.BoardPieceId.WizardBoss && !piece.HasEffectState(DataKeys.EffectStateType.WizardDoppelganger), PieceAndTurnController.SearchPiece.All);
			ShuffleParams shuffleParams = GetShuffleParams(firstWiz);

			// Find a wizard boss to find the available attack targets, the first of which will be the "closest" visible one.
			List<Piece> attackTargets = null;
			foreach (var wizBoss in gameContext.pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All))
			{
				// Only the first wizard boss whose query returns at least one visible target
				// supplies the list. Once attackTargets is set, later bosses are skipped.
				if (attackTargets == null && wizBoss.boardPieceId == DataKeys.BoardPieceId.WizardBoss)
				{
					BoardQuery query = gameContext.boardModel.CreateBoardQuery(wizBoss.networkID, gameContext.pieceAndTurnController, gameContext.boardModel, random);
					var targets = query.GetVisiblePriorityAttackTargets();
					if (targets.Count > 0)
						attackTargets = targets;
				}
			}
			// With no visible target for any wizard boss, the action gets no sequences at all.
			if (attackTargets == null)
				return;

			random.DeterministicShuffle(ref attackTargets);

			var wizards = gameContext.pieceAndTurnController.GetPieces(p => p.boardPieceId == DataKeys.BoardPieceId.WizardBoss);

			// Discard extra targets
			if (attackTargets.Count > wizards.Length)
				attackTargets.RemoveRange(wizards.Length, attackTargets.Count - wizards.Length);

			// Rotates the whole formation by this fraction of one slot, so slot positions vary
			// between shuffles.
			var thetaShift = random.Range(0f, 1f);

			var (center, count) = WizardBossShuffle.GetCenterAndCount(gameContext.pieceAndTurnController);

			// Get targets for hover positions
			var shuffleCenter = gameContext.boardModel.tileSet.GetLocalPosForTile(center) + Vector3.up * shuffleParams.HoverHeight;

			// Spaces wizards evenly by angle, then divides by the larger of |x| and |z| to push
			// each point onto a square of half-width SquareRadius. With radius 3, theta 0 gives
			// (3,0,0) and theta 45° gives (3,0,3). The rotation turns the square by -90° of yaw
			// per second plus sine wobbles, and shuffleCenter raises it HoverHeight above the
			// center tile.
			Vector3 GetHoverPos(int wizardIndex, float time)
			{
				// Get position of targets in a square shape
				float theta = (wizardIndex + thetaShift) / wizards.Length * Mathf.PI * 2;
				Vector3 ringCoords = new Vector3(Mathf.Cos(theta), 0, Mathf.Sin(theta));
				float div = Mathf.Max(Mathf.Abs(ringCoords.x), Mathf.Abs(ringCoords.z));
				ringCoords *= shuffleParams.SquareRadius / div;

				// Apply wobble
				return Quaternion.Euler(
					Mathf.Sin(time / 1.4f) * 10,
					Mathf.Sin(time / 1.7f) * 10 - time * 90,
					Mathf.Sin(time / 2) * 40) * ringCoords + shuffleCenter;
			}

			// Reorders wizards in place so that slot i holds its nearest wizard. The loop below
			// relies on wizards[i] matching hover slot i.
			SortWizards(gameContext.boardModel, wizards, i => GetHoverPos(i, 0));
			// Landing tiles; each wizard takes one through FindAndRemoveClosestPoint.
			List<Data.IntPoint2D> ringDest = WizardBossShuffle.GenerateRing(gameContext, random, center, new Vector2(), shuffleParams.DestinationRingRadius, count);

			// Nice dramatic perspective camera shot... hopefully
			NonVRCameraHighlight.RunCameraHighlight(shuffleCenter, 5.0f, 40, 12f);

			ParallelSequence seq = new ParallelSequence();

			// Set only when the first wizard's audio steps actually run, so the final step stops
			// only what was started.
			Transform liftTf = null;
			Transform spinTf = null;

			for (int wiz = 0; wiz < wizards.Length; wiz++)
			{
				// A for variable is shared by all iterations, so Hover, which runs later, needs
				// its own copy to keep its slot.
				int wizzyIndexCopy = wiz;
				SequentialSequence allSeq = new SequentialSequence();

				Piece piece = wizards[wiz];
				var trail = piece.GetPieceInternalAssets().trail;
				var go = piece.GameObject;

				allSeq.AddSequence(WizardBossBehaviour.SetGrabEnabled(piece, false, gameContext));

				allSeq.AddSequence(WizardBossBehaviour.ForceUndockInfoPanel(piece, gameContext));

				// Audio is attached to the first wizard only, so one lift sound and one spin sound
				// play for the whole group.
				if (wiz == 0)
				{
					allSeq.AddSequence(new LambdaSequenceNode(() =>
					{
						liftTf = go.transform;
						shuffleParams.lift(go.transform, random.Next());
					}));
				}
				// The lift target is the time-0 hover point, which is where Hover starts, so the
				// motion does not jump.
				allSeq.AddSequence(WizardBossShuffle.LiftWizard(piece, GetHoverPos(wiz, 0), 1f));

				allSeq.AddSequence(new WaitSequenceNode(0.25f));

				allSeq.AddSequence(new LambdaSequenceNode(() =>
				{
					trail.gameObject.SetActive(true);
					trail.Play();
				}));

				if (wiz == 0)
				{
					allSeq.AddSequence(new LambdaSequenceNode(() =>
					{
						spinTf = go.transform;
						shuffleParams.spin(go.transform, random.Next());
					}));
				}

				// Staggers the zaps. With 3 wizards and a length of 5, the wizards wait about
				// 1.67, 3.33 and 5 seconds.
				float wobbleModifier = (wiz + 1.0f) / wizards.Length;
				float animationLength = wobbleModifier * shuffleParams.WobbleAnimationLength;

				ParallelSequence gatherSeq = new ParallelSequence();
				// Hover loops until the attack lambda clears running. lastPosition keeps the final
				// hover point, which is used to pick the landing tile.
				bool running = true;
				Vector3 lastPosition = new Vector3(0, 0, 0);

				IEnumerator<ISequenceNode> Hover()
				{
					// Elapsed real time since Hover began drives the wobble, so time starts at 0
					// for each wizard.
					var time = Time.realtimeSinceStartup;
					while (running)
					{
						var diff = Time.realtimeSinceStartup - time;
						go.transform.localPosition = lastPosition = GetHoverPos(wizzyIndexCopy, diff);
						yield return null;
					}
				}
				gatherSeq.AddSequence(new EnumerableSequenceNode(Hover));

				var target = attackTargets[wiz % attackTargets.Count];

				SequentialSequence attackSeq = new SequentialSequence();
				// postSeq starts empty and is filled by the attack lambda at run time. It sits
				// after gatherSeq in allSeq, so it runs only once the lambda has filled it and
				// stopped the hover.
				var postSeq = new SequentialSequence();
				attackSeq.AddSequence(new WaitSequenceNode(animationLength));

				Outcome outcome = Outcome.Hit;
				var targetPos = target.gridPos.min;

				float hitChance = -1f;
				// Scans the hit-chance config for this wizard's WizardBossZap. hitChance stays -1
				// when nothing matches.
				gameContext.gameDataAPI.FindEnemyHitChance(MotherbrainGlobalVars.CurrentConfig, (dto) => {
					if(GameDataExtension.GetHitChance(dto, piece.boardPieceId, DataKeys.AbilityKey.WizardBossZap))
					{
						hitChance = dto.HitChance;
					}
					return false;
				});


				// A configured hit chance of 0.75 gives a miss chance of 0.25. Without a
				// configured chance, -1 is passed on.
				float missChance = hitChance >= 0 ? 1 - hitChance : -1f;
				if (random.PassRandomChance(RndCat.EnemyMiss,missChance))
				{
					outcome = Outcome.Miss;
					// On a miss the zap is redirected to a tile chosen by the critical-fail logic,
					// which draws random.Value only in this case.
					targetPos = BoardEntities.BoardPieceBehaviourHelper.CriticalFailController.GetFailedTile(piece.networkID, targetPos, piece.gridPos.min, DataKeys.AbilityKey.WizardBossZap, random.Value, gameContext.pieceAndTurnController, gameContext.boardModel);
				}

				attackSeq.AddSequence(new BoardgameActionUseAbility(gameContext, piece.networkID, DataKeys.AbilityKey.WizardBossZap, targetPos, piece.gridPos.min, outcome, randomSeed));
				attackSeq.AddSequence(new LambdaSequenceNode(() =>
				{
					trail.Stop();

					// Removing the chosen tile keeps two wizards from landing on the same one.
					var dest = FindAndRemoveClosestPoint(gameContext.boardModel, ringDest, lastPosition);
					postSeq.AddSequence(new TweenSequenceNode(LeanTween.moveLocal(go, gameContext.boardModel.GetLocalPosForTile(dest), 1.0f)));
					postSeq.AddSequence(new LambdaSequenceNode(() =>
					{
						// The piece's grid position changes only after the tween lands, and
						// grabbing is re-enabled last.
						piece.gridPos = piece.gridPos.GetMoveTo(dest);
						GameplaySequence.OnPieceUpdatedPosition(piece.networkID, dest);
						trail.gameObject.SetActive(false);

					}));
					postSeq.AddSequence(WizardBossBehaviour.SetGrabEnabled(piece, true, gameContext));
					running = false;
				}));

				gatherSeq.AddSequence(attackSeq);
				allSeq.AddSequence(gatherSeq);
				allSeq.AddSequence(postSeq);
				seq.AddSequence(allSeq);
			}

			AddSequence(seq);

			// Runs after every wizard chain finishes. The null checks cover the case where no
			// wizard chain ran.
			AddSequence(new LambdaSequenceNode(() =>
			{
				if (spinTf != null)
					shuffleParams.spinStop(spinTf);
				if (liftTf != null)
					shuffleParams.liftStop(liftTf);
			}));
		}

		/// <summary>
		/// Greedy matching: slot 0 takes the wizard whose tile is nearest, slot 1 the nearest of
		/// the rest, and so on. Ties keep the earlier wizard, because only strictly smaller
		/// distances replace the pick.
		/// </summary>
		private static void SortWizards(BoardModel boardModel, Piece[] wizards, Func<int, Vector3> position)
		{
			List<Piece> unsortedWizards = new List<Piece>(wizards);
			for (int i = 0; i < wizards.Length; i++)
			{
				var pos = position(i);

				// Sort by closest
				float closest = float.MaxValue;
				int index = -1;
				for (int j = 0; j < unsortedWizards.Count; j++)
				{
					float dist = Vector3.Distance(boardModel.GetLocalPosForTile(unsortedWizards[j].gridPos.min), pos);
					if (dist < closest)
					{
						index = j;
						closest = dist;
					}
				}
				wizards[i] = unsortedWizards[index];
				unsortedWizards.RemoveAt(index);
			}
		}

		// Returns the closest point in the provided list, removes and returns it.
		private static Data.IntPoint2D FindAndRemoveClosestPoint(BoardModel boardModel, List<Data.IntPoint2D> tiles, Vector3 position)
		{
			// As in SortWizards, a tie keeps the earliest tile in the list.
			float closest = float.MaxValue;
			int index = -1;
			for (int j = 0; j < tiles.Count; j++)
			{
				float dist = Vector3.Distance(boardModel.GetLocalPosForTile(tiles[j]), position);
				if (dist < closest)
				{
					index = j;
					closest = dist;
				}
			}
			var point = tiles[index];
			tiles.RemoveAt(index);
			return point;
		}
	}
}
