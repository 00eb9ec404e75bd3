/*
 * Makes the caster's minion charge along the ability's bounce segments, damaging valid pieces and
 * collecting pickups it passes, then landing near the target tile. BuildSequence may charge the
 * minion an out-of-turn action point, picks a landing tile and returns a container in three parts:
 * a wait of executionDelay, a parallel block, and a node that sets the chase target or stay tile.
 * The parallel block holds the movement built by MoveInALine, the charge sound, and one timed hit
 * per piece from HitEnemiesInLine. The shared hitDelay, passed by ref, lines hits up with the
 * movement, and hitPieces stops double hits.
 */
namespace Boardgame.GameplayEffects
{
	using Boardgame.BoardEntities;
	using Boardgame.BoardEntities.Abilities;
	using Boardgame.BoardgameActions;
	using Boardgame.Data;
	using Boardgame.PrefabRegistries;
	using Boardgame.Sequence;
	using DataKeys;
	using Prototyping;
	using System.Collections.Generic;
	using UnityEngine;

	public class MinionCharge : GameplaySequence
	{
		public float executionDelay = 1.25f;
		public float chargeSpeed = 10f;
		public float rotateTowardTargetTime = 0.3f;
		public float postRotatePause = 0.15f;
		public float endOfMovePause = 0.3f;
		public bool consumesMinionActionPoints = true;
		[SerializeField] private SoundTriggerCollection onCharge;

		internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
		{
			_ = abilityContext;
			// A missing minion is logged and yields null, so nothing plays.
			var minion = abilityContext.pieceAndTurnController.GetMinionForPiece(abilityContext.attacker.piece.networkID);
			if (minion == null)
			{
				RG.LogWarn($"MinionCharge cannot find minion!");
				return null;
			}

			if (consumesMinionActionPoints)
			{
				// The out-of-turn counter rises by one even past the per-turn budget; for example,
				// 2 per turn with 2 already used gives 3 and only a log line.
				int numAPConsumed = minion.pieceAI.memory.ActionPointsConsumedOutOfTurn;
				++numAPConsumed;
				minion.pieceAI.memory.SetActionPointsConsumedOutOfTurn(numAPConsumed);
				if (numAPConsumed > minion.ActionPointsPerTurn)
					Debug.Log($"Minion commanded to overuse action points: used {numAPConsumed}, has {minion.ActionPointsPerTurn}");
			}

			// find a valid spot near our target tile to move to
			var targetLocation = abilityContext.targetTile;
			var validTargetLocation = targetLocation;
			var targetRect = new TileRect(targetLocation);
			// The landing tile is the target itself when free, otherwise the closest free tile
			// GetClosestFreeTileTo finds, otherwise the minion's own tile. Segments still run to
			// targetLocation, and the last segment adds a move from there to the landing tile.
			if (!abilityContext.boardModel.CanPieceMoveToPosition(targetRect, null, false))
			{
				// target tile is occupied, find a nearby free tile
				if (abilityContext.boardModel.GetClosestFreeTileTo(targetRect, 2, out var closestValidPosition))
					validTargetLocation = closestValidPosition;
				else
					validTargetLocation = minion.gridPos.min;
			}

			if (targetLocation == IntPoint2D.Invalid)
				return null;

			// Earlier chase or stay orders are cleared now; the new order is set by the
			// container's last node.
			MinionHelper.ClearChaseAndStayTargets(minion);

			var minionGO = minion.GameObject;
			var container = new SequentialSequence().AddSequence(new WaitSequenceNode(executionDelay));

			var parallelSequence = new ParallelSequence();

			var hitPieces = new List<Piece>();
			// With n bounces, the segment whose index equals n is treated as the final line where
			// the landing happens; bounce actions follow each segment whose index is below n.
			var numSegments = abilityContext.bounces.Length;
			var currentFaceDirection = minionGO.transform.forward;
			float hitDelay = 0f;
			var innerSequence = new SequentialSequence();
			for (int i = 0; i < abilityContext.NumBounceSegments; ++i)
			{
				var (segmentStart, segmentEnd) = abilityContext.GetBounceSegmentTiles(minion.gridPos.min, targetLocation, i);
				currentFaceDirection = MoveInALine(
					innerSequence,
					parallelSequence,
					gameContext,
					abilityContext,
					hitPieces,
					minion,
					minionGO,
					segmentStart,
					segmentEnd,
					validTargetLocation,
					currentFaceDirection,
					i == 0,
					i == numSegments,
					ref hitDelay
				);

				if (i < abilityContext.bounces.Length)
					innerSequence.AddSequence(abilityContext.bounces[i].TriggerBounceActions());
			}
			parallelSequence.AddSequence(innerSequence);

			// - playsound
			parallelSequence.AddSequence(new LambdaSequenceNode(() => {
				onCharge.Play(minion.GetPieceInternalAssets().midTransform, abilityContext.randomSeed);
			}));

			container.AddSequence(parallelSequence);
			// This lookup happens while building, before the charge runs. A piece on the target
			// tile becomes the chase target; an empty tile makes the minion stay there until the
			// round after the current one.
			var pieceToChase = abilityContext.pieceAndTurnController.FindPieceWithPosition(targetLocation, PieceAndTurnController.SearchPiece.All);
			container.AddSequence(pieceToChase != null
				? new Sequence.LambdaSequenceNode(() => MinionHelper.SetChaseTarget(minion, pieceToChase))
				: new Sequence.LambdaSequenceNode(() => MinionHelper.SetStayTile(minion, targetLocation, abilityContext.pieceAndTurnController.CurrentRound + 1))
			);

			return container;
		}

		private Vector3 MoveInALine(Sequence.SequenceContainer moveSeq, ParallelSequence parallelSequence, GameContext gameContext, AbilityContext abilityContext, List<Piece> hitPieces, Piece minion, GameObject minionGO, IntPoint2D lineStart, IntPoint2D lineEnd, IntPoint2D finalLocation, Vector3 faceDirection, bool isFirstLine, bool isFinalLine, ref float hitDelay)
		{
			// Shared by the acquire and release lambdas of one segment, so each segment frees the
			// VFX it took.
			PooledGameObject chargeVfx = default;

			var boardModel = gameContext.boardModel;
			// This is the time for the whole segment, distance over speed: 5 tiles at chargeSpeed
			// 10 take 0.5 s, or 0.25 s on the first segment where the speed is doubled.
			float secondsPerTile = IntPoint2D.Distance(lineStart, lineEnd) / (isFirstLine
				? chargeSpeed * 2 // at the start, he has to charge up so much slower
				: chargeSpeed
			);

			var lineDirection = (new Vector3(lineEnd.x, 0f, lineEnd.y) - new Vector3(lineStart.x, 0f, lineStart.y)).normalized;

			var angle = Vector3.SignedAngle(faceDirection, lineDirection, Vector3.up);

			// The first segment turns the minion over rotateTowardTargetTime and then pauses, and
			// hit timing starts after both; later segments snap to the segment start and turn
			// almost instantly.
			if (isFirstLine)
			{
				moveSeq.AddSequence(new TweenSequenceNode(
					LeanTween.rotateAround(minionGO, Vector3.up, angle, rotateTowardTargetTime)
				));

				moveSeq.AddSequence(new WaitSequenceNode(postRotatePause));
				hitDelay = rotateTowardTargetTime + postRotatePause;
			}
			else
			{
				moveSeq.AddSequence(new TweenSequenceNode(
					LeanTween.moveLocal(minionGO, boardModel.GetLocalPosForTile(lineStart), Mathf.Epsilon)
				));

				moveSeq.AddSequence(new TweenSequenceNode(
					LeanTween.rotateAround(minionGO, Vector3.up, angle, float.Epsilon)
				));
			}

			if (isFinalLine)
			{
				moveSeq.AddSequence(new LambdaSequenceNode(() =>
				{
					chargeVfx = GameObjectPool.Instance.AquireGameObject(VFXRegistry.Instance.GetVFX(VFXId.warlockMinionCharge), parent: minion.GetPieceInternalAssets().midTransform);
				}));

				// When the landing tile differs from the segment end, the minion moves to the end
				// and turns at once. It then eases with overshoot to the landing tile over
				// distance / chargeSpeed.
				if (lineEnd != finalLocation)
				{
					float overshootMoveTime = IntPoint2D.Distance(lineEnd, finalLocation) / chargeSpeed;
					var overshootLineDirection = (new Vector3(finalLocation.x, 0f, finalLocation.y) - new Vector3(lineEnd.x, 0f, lineEnd.y)).normalized;
					angle = Vector3.SignedAngle(lineDirection, overshootLineDirection, Vector3.up);
					moveSeq.AddSequence(new TweenSequenceNode(
						LeanTween.moveLocal(minionGO, boardModel.GetLocalPosForTile(lineEnd), secondsPerTile)
					));
					moveSeq.AddSequence(new TweenSequenceNode(
						LeanTween.rotateAround(minionGO, Vector3.up, angle, Mathf.Epsilon)
					));
					moveSeq.AddSequence(new TweenSequenceNode(
						LeanTween.moveLocal(minionGO, boardModel.GetLocalPosForTile(finalLocation), overshootMoveTime)
							.setEaseOutBack() // overshoot
					));
				}
				else
				{
					moveSeq.AddSequence(new TweenSequenceNode(
						LeanTween.moveLocal(minionGO, boardModel.GetLocalPosForTile(lineEnd), secondsPerTile)
							.setEaseOutBack() // overshoot
					));
				}

				// - move on the board
				moveSeq.AddSequence(new BoardgameActionOnMoved(gameContext, randomSeed: abilityContext.randomSeed, minion.networkID, finalLocation));

				moveSeq.AddSequence(new LambdaSequenceNode(() =>
				{
					GameObjectPool.Instance.ReleaseGameObject(chargeVfx);
				}));

				moveSeq.AddSequence(new WaitSequenceNode(endOfMovePause));
			}
			else
			{
				moveSeq.AddSequence(new LambdaSequenceNode(() =>
				{
					chargeVfx = GameObjectPool.Instance.AquireGameObject(VFXRegistry.Instance.GetVFX(VFXId.warlockMinionCharge), parent: minion.GetPieceInternalAssets().midTransform);
				}));
				moveSeq.AddSequence(new TweenSequenceNode(
					LeanTween.moveLocal(minionGO, boardModel.GetLocalPosForTile(lineEnd), secondsPerTile)
				));
				moveSeq.AddSequence(new LambdaSequenceNode(() =>
				{
					GameObjectPool.Instance.ReleaseGameObject(chargeVfx);
				}));
			}

			// Hits on this segment are offset by the time movement along it starts; hitDelay then
			// grows by this segment's duration for the next segment.
			float lastMoveDelay = hitDelay;
			HitEnemiesInLine(lineStart, lineEnd, parallelSequence, minion, secondsPerTile, lastMoveDelay, gameContext, abilityContext, hitPieces);

			hitDelay += secondsPerTile;

			return lineDirection;
		}

		private void HitEnemiesInLine(IntPoint2D start, IntPoint2D end, ParallelSequence parallelSequence, Piece minion, float slideTime, float delay, GameContext gameContext, AbilityContext abilityContext, List<Piece> hitPieces)
		{
			// These are the tiles along the segment; target is the vector from the first tile to
			// the last.
			var tiles = IntPoint2D.Bresenhams(start, end);
			var lastTile = tiles[^1];
			var target = new Vector2(lastTile.x, lastTile.y) - new Vector2(tiles[0].x, tiles[0].y);
			var ability = AbilityFactory.GetAbility(abilityContext.damage.AbilityKey);

			// - touch segment straight starting from 1, because all hits effects will be triggered anyway by the next segment but the last. This is to avoid dealing double damage in some cases.
			for (int nextTile = 1; nextTile < tiles.Length; ++nextTile)
			{
				var entityInTile = gameContext.pieceAndTurnController.FindPieceWithPosition(tiles[nextTile], PieceAndTurnController.SearchPiece.All);
				// Empty tiles and pieces already hit on earlier segments are skipped, so each
				// piece is hit at most once per charge.
				if (entityInTile == null || hitPieces.Contains(entityInTile))
					continue;

				// - only damage enemies
				if (!ability.IsValidEffect(entityInTile, minion.Team))
					continue;

				var touch = (new Vector2(entityInTile.gridPos.min.x, entityInTile.gridPos.min.y) - new Vector2(tiles[0].x, tiles[0].y));

				// The piece's projected fraction along the segment scales the slide time. For a
				// segment from (0,0) to (4,0) with a piece at (2,0), the dot product 8 over 16
				// gives 0.5, so the hit lands 0.2 s into a 0.4 s slide, plus delay.
				var touchTime = Vector2.Dot(target, touch) / target.sqrMagnitude * slideTime;

				var palallelSequence = new SequentialSequence().AddSequence(new WaitSequenceNode(touchTime + delay));
				// Pickups that pass the validity check are collected by the minion instead of
				// taking damage.
				if (entityInTile.IsPickup())
					palallelSequence.AddSequence(new PickupSequence(gameContext, minion, entityInTile.gridPos.min, abilityContext.randomSeed, abilityContext.pieceAndTurnController));
				else
					palallelSequence.AddSequence(MakeDealDamageSequence(abilityContext, gameContext, entityInTile, minion));

				parallelSequence.AddSequence(palallelSequence);
				hitPieces.Add(entityInTile);
			}
		}

		private ISequenceNode MakeDealDamageSequence(AbilityContext abilityContext, GameContext gameContext, Piece pieceToDamage, Piece minion)
		{
			// The node is built here, but the damage applies only when the node runs, at the
			// piece's touch time.
			return new Sequence.LambdaSequenceNode(() =>
			{
				// Charge damage uses the ability amount and comes from the minion.
				Damage.DealDamage(pieceToDamage,
					damage: new Damage(abilityContext.damage.Amount),
					targetTile: pieceToDamage.gridPos.min,
					pieceAndTurnController: gameContext.pieceAndTurnController,
					boardModel: gameContext.boardModel,
					overkillController: gameContext.overkillController,
					attacker: minion);
			});
		}
	}
}
