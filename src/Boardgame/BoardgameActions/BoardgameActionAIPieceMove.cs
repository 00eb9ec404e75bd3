/*
 * Builds the sequence that animates an AI-controlled piece along a path of tile coordinates, then
 * commits its board position and checks for panic reactions. The path arrives as flat x,y pairs.
 * The nested node turns each pair into a move step with precomputed positions, facing, rotation
 * time, fog visibility and trail rolls, all drawn from one random source seeded by the caller.
 * Each Tick works on the current step. It jumps to the step's end when the piece and both tiles
 * are hidden in fog; otherwise it first rotates in place and then slides between tiles. Finishing
 * a step spawns that step's trail effects.
 */
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.Sequence;
using Fidelity.UnityMisc;
using Photon.Pun;
using Prototyping;
using System;
using System.Collections.Generic;
using UnityEngine;
using Utils;

namespace Boardgame.BoardgameActions {
	/// <summary>
	/// Serializable action to move a board piece - e.g. due to its AI
	/// </summary>
	public class BoardgameActionAIPieceMove : BoardgameAction {
		private const string LOG_CAT = "BoardgameActionAIPieceMove";

		/// <summary>
		/// Sequence node for animating piece along a predefined path.
		/// </summary>
		private class PieceMoveAISequenceNode : SequenceNode {
			public PieceMoveAISequenceNode(GameContext context, int pieceId, int[] tileCoordPairs, IRnd random, bool forceTeleport = false) {
				gameContext = context;
				piece = context.pieceAndTurnController.GetPiece(pieceId, PieceAndTurnController.SearchPiece.All);
				gameObject = piece.GameObject;
				pieceConfig = piece.GetPieceConfig();
				pieceFogOfWar = Find.ComponentOrNull<BoardPiece.PieceFogOfWar>(gameObject);
				randomInstance = random;
				float acidSlimeTrailChance = pieceConfig.AcidSlimeTrailChance;
				float waterTrailChance = pieceConfig.WaterTrailChance;
				BoardModel boardModel = gameContext.boardModel;
				var moveSpeedInRadiansForAction = gameContext.pieceAndTurnController.GetEnemyTurnSpeed();
				float moveSpeedInDegreesPerSecond = moveSpeedInRadiansForAction * Mathf.Rad2Deg;
				// Pairs are read two at a time, and each step starts where the previous pair
				// ended; the first step starts at the piece's current tile. For pairs (3,4),(3,5)
				// the steps are current tile to (3,4), then (3,4) to (3,5). An odd trailing value
				// is ignored by the Length - 1 bound.
				for (int i = 0; i < tileCoordPairs.Length - 1; i += 2) {
					MoveStep step = new MoveStep();
					IntPoint2D fromTileCoords = i == 0 ? piece.gridPos.min : new IntPoint2D(tileCoordPairs[i - 2], tileCoordPairs[i - 1]);
					IntPoint2D toTileCoords = new IntPoint2D(tileCoordPairs[i], tileCoordPairs[i + 1]);
					step.from = boardModel.GetLocalPosForTile(fromTileCoords);
					step.to = boardModel.GetLocalPosForTile(toTileCoords);
					// Both trail rolls are made for every step in path order, so a given seed and
					// path always yield the same trail.
					step.spawnAcidAtTile = randomInstance.Value < acidSlimeTrailChance;
					step.spawnWaterAtTile = randomInstance.Value < waterTrailChance;
					Vector3 dirVec = step.to - step.from;
					dirVec.y = 0;
					dirVec.Normalize();
					step.targetFwd = dirVec;
					// Each step's start facing is the previous step's target facing, so rotations
					// chain along the path without reading the transform mid-move.
					step.startFwd = i == 0 ? gameObject.transform.forward : steps[steps.Count - 1].targetFwd;
					step.needsRotation = !step.targetFwd.AlmostEquals(step.startFwd, 0.01f);
					var deltaAngle = Vector3.Angle(step.startFwd, step.targetFwd);
					// The turn rate is converted to degrees so the duration is angle over rate: a
					// 90 degree turn at 180 degrees per second takes 0.5 s.
					step.rotationDurationSeconds = deltaAngle / moveSpeedInDegreesPerSecond;
					step.bothTilesHidden = !gameContext.boardModel.IsVisibleInFogOfWar(fromTileCoords) && !gameContext.boardModel.IsVisibleInFogOfWar(toTileCoords);
					steps.Add(step);
				}
				RG.Log(LOG_CAT, $"Piece with id {pieceId} will move {steps.Count} steps.");
				currentStep = 0;
				moveDelta = 0;
				// A first step that already faces the right way starts with rotation finished, so
				// movement begins on the first tick.
				rotationDelta = steps.Count > 0 && steps[0].needsRotation ? 0 : 1;

				moveSpeed = gameContext.pieceAndTurnController.GetEnemyMoveSpeed();
				// With fewer than two values the end tile stays at the piece's current tile.
				endTile = tileCoordPairs.Length < 2 ? piece.gridPos.min
					: new IntPoint2D(tileCoordPairs[tileCoordPairs.Length - 2], tileCoordPairs[tileCoordPairs.Length - 1]);
			}

			/// <summary>
			/// Order matters: step selection may advance and spawn effects, the fog shortcut may
			/// finish a step without animation, and movement runs only once rotation has reached 1.
			/// </summary>
			public override void Tick() {
				if (!TryGetStepToProcess(out MoveStep step)) {
					OnMoveCompleted();
					isDone = true;
					return;
				}
				if(SkipToEndOfStepIfHiddenInFow(step)) {
					return;
				}
				if(InterpolatePieceRotation()) {
					return;
				}
				InterpolatePieceMovement();
			}

			public override bool IsDone() {
				return isDone;
			}

			bool TryGetStepToProcess(out MoveStep step) {
				// if we've finished all path steps then return false
				if (currentStep >= steps.Count) {
					step = new MoveStep();
					return false;
				}

				step = steps[currentStep];
				// A finished step is noticed on the tick after moveDelta reaches 1, so trail
				// effects use the transform's position then, which is the step's destination.
				if (moveDelta >= 1) {
					// ok - we have completed this step - tick to next
					currentStep++;
					moveDelta = 0;
					rotationDelta = 0;
					// ok we need to determine whether to have spawned any acid blobs on this step
					if (step.spawnAcidAtTile) {
						IntPoint2D myTile = gameContext.boardModel.GetTileCoordinatesAtLocalPos(gameObject.transform.position);
						gameContext.boardModel.AddTileLayer(Board.TileEffect.Acid, new TileRect(myTile));
					}
	
					// and now maybe some water!
					if (step.spawnWaterAtTile) {
						IntPoint2D myTile = gameContext.boardModel.GetTileCoordinatesAtLocalPos(gameObject.transform.position);
						if (gameContext.boardModel.GetTileEffectState(myTile).IsActive(Board.TileEffect.Corruption)) {
							gameContext.boardModel.RemoveTileLayer(Board.TileEffect.Corruption, myTile);
						}
						gameContext.boardModel.AddTileLayer(Board.TileEffect.Water, new TileRect(myTile));
					}

					// Separately from the per-step roll, a piece with WaterTrailTiles wets its own
					// tile plus WaterTrailTiles - 1 random neighbours on every step, and
					// neighbours may repeat. With 3, the current tile and two random picks get
					// water. Corruption is removed first wherever water is added.
					if (pieceConfig.WaterTrailTiles > 0) {
						IntPoint2D myTile = gameContext.boardModel.GetTileCoordinatesAtLocalPos(gameObject.transform.position);
						IntPoint2D[] neighbouringTiles = myTile.GetNeighbouringTiles();

						if (gameContext.boardModel.GetTileEffectState(myTile).IsActive(Board.TileEffect.Corruption)) {
							gameContext.boardModel.RemoveTileLayer(Board.TileEffect.Corruption, myTile);
						}
						gameContext.boardModel.AddTileLayer(Board.TileEffect.Water, new TileRect(myTile));
						for (int tileIndex = 0; tileIndex < pieceConfig.WaterTrailTiles - 1; tileIndex++) {
							IntPoint2D nextTile = neighbouringTiles[randomInstance.Range(0, neighbouringTiles.Length)];
							if (gameContext.boardModel.GetTileEffectState(nextTile).IsActive(Board.TileEffect.Corruption)) {
								gameContext.boardModel.RemoveTileLayer(Board.TileEffect.Corruption, nextTile);
							}
							gameContext.boardModel.AddTileLayer(Board.TileEffect.Water, new TileRect(nextTile));
						}
					}
					// load new one if possible
					if (currentStep >= steps.Count) {
						return false;
					}

					step = steps[currentStep];
					rotationDelta = step.needsRotation 
						? 0 
						: 1;
				}

				// if we get here then we have a valid step to work on so return it
				return true;
			}

			/// <summary>
			/// This applies only when neither end of the step is visible and the piece's fog
			/// component reports it hidden or is absent. The piece then snaps to the step's end,
			/// and the next tick advances to the following step.
			/// </summary>
			bool SkipToEndOfStepIfHiddenInFow(MoveStep step) {
				bool pieceVisibleNow = pieceFogOfWar != null && pieceFogOfWar.IsFullyOrPartiallyVisible;
				if (step.bothTilesHidden && !pieceVisibleNow) {
					// skip to end of step early - board now hidden
					rotationDelta = 1;
					moveDelta = 1;
					gameObject.transform.forward = step.targetFwd;
					gameObject.transform.position = step.to;
					return true;
				}
				return false;
			}

			bool InterpolatePieceRotation() {
				// so we need to interpolate the dude from his current step start to end positions
				// first rotate on the spot if we need to
				if (rotationDelta < 1) {
					// Progress per frame is deltaTime over the step's rotation duration, clamped
					// to 1: a 0.5 s turn at 60 fps adds about 0.033 each tick.
					float deltaChange = (1 / steps[currentStep].rotationDurationSeconds) * Time.deltaTime;
					rotationDelta = Mathf.Min(rotationDelta + deltaChange, 1);
					gameObject.transform.forward = Vector3.Slerp(steps[currentStep].startFwd, steps[currentStep].targetFwd, rotationDelta);
					return true;
				}
				return false;
			}

			bool InterpolatePieceMovement() {
				// moveSpeed is in steps per second, so at 2 a step takes half a second; the clamp
				// makes the last frame land exactly on the step's end.
				moveDelta = Mathf.Min(moveDelta + Time.deltaTime * moveSpeed, 1);
				if (moveDelta <= 1) {
					// now the actual movement
					gameObject.transform.position = Vector3.Lerp(steps[currentStep].from, steps[currentStep].to, moveDelta);
					piece.CheckFogOfWarState(gameContext.boardModel);
					return true;
				}
				return false;
			}

			/// <summary>
			/// Clearing steps makes later calls find no step to process; the drop sound takes one
			/// more value from the same random source.
			/// </summary>
			void OnMoveCompleted() {
				steps.Clear();
				currentStep = 0;
				MotherbrainAudio.OnPieceDropped(piece, randomInstance.Next());
			}

			private bool isDone;

			private struct MoveStep {
				public Vector3 from;
				public Vector3 to;
				public Vector3 startFwd;
				public Vector3 targetFwd;
				public float rotationDurationSeconds;
				public bool bothTilesHidden;
				public bool needsRotation;
				public bool spawnAcidAtTile;
				public bool spawnWaterAtTile;
			}

			private readonly List<MoveStep> steps = new List<MoveStep>();

			private GameContext gameContext;

			private GameObject gameObject;

			private Piece piece;

			private PieceConfigData pieceConfig;

			private BoardPiece.PieceFogOfWar pieceFogOfWar;

			private IntPoint2D endTile;

			private float moveSpeed;

			private int currentStep;
			private float rotationDelta;
			private float moveDelta;

			private IRnd randomInstance;
		}

		/// <summary>
		/// Paths with fewer than two values add no sequences at all. Otherwise the animation runs
		/// first, then the tracked position is set to the last pair, and then panic is checked.
		/// </summary>
		public BoardgameActionAIPieceMove(GameContext gameContext, int pieceId, int[] tileCoordPairs, int randomSeed, bool forceTeleport = false) {
			if (tileCoordPairs.Length >= 2) {
				AddSequence(new PieceMoveAISequenceNode(gameContext, pieceId, tileCoordPairs, Rnd.Factory(randomSeed), forceTeleport));
				IntPoint2D endTile = new IntPoint2D(tileCoordPairs[tileCoordPairs.Length - 2], tileCoordPairs[tileCoordPairs.Length - 1]);
				AddSequence(new UpdatePiecePositionSequence(pieceId, endTile, randomSeed, gameContext));
				// Panic is checked inside a node so it runs after the move and position update;
				// any panic sequence it returns is appended behind it.
				AddSequence(new LambdaSequenceNode(() => {
					// first see if things should now begin to panic because they can see this dude be fearless as fuck!
					ISequenceNode panicSequence = BoardEntities.BoardPieceBehaviourHelpers.PanicHelper.CreatePanickingPiecesSequenceIfMovedPlayerIsFearless(gameContext,
						gameContext.pieceAndTurnController.GetPiece(pieceId, PieceAndTurnController.SearchPiece.All),
						randomSeed,
						gameContext.pieceAndTurnController,
						gameContext.boardModel);
					if (panicSequence != null) {
						AddSequence(panicSequence);
					}
				}));
			}
		}
	}
}
