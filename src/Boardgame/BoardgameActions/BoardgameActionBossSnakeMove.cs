/*
 * Turns one snake-boss command into sequence nodes. Raise and Lower only flip the raised-head
 * flag, while Move sends the piece under the floor, moves it to the target tile and waits for it
 * to surface. The fog visibility of the start and end tiles, read up front, decides which waits
 * are added, so changes on hidden tiles get no wait. A hiding boss that is not untargetable is
 * un-hidden first.
 */
using Animator = UnityEngine.Animator;
using Boardgame.BoardEntities;
using Boardgame.Sequence;
using DataKeys;
using Prototyping;
using UnityEngine;
using Boardgame.Data;
using Boardgame.BoardPiece;

namespace Boardgame.BoardgameActions {
	/// <summary>
	/// Serializable action to move a board piece - e.g. due to its AI, or slide head up and down
	/// </summary>
	public class BoardgameActionBossSnakeMove : BoardgameAction {
		public enum SnakeAction {
			Move,
			Raise,
			Lower
		}

		public BoardgameActionBossSnakeMove(GameContext gameContext, int randomSeed, int pieceId, SnakeAction action, IntPoint2D toTile) {
			Piece piece = gameContext.pieceAndTurnController.GetPiece(pieceId, PieceAndTurnController.SearchPiece.All);
			IntPoint2D fromTile = piece.gridPos.min;
			
			bool visibleFromStartTile = gameContext.boardModel.IsVisibleInFogOfWar(fromTile);
			if (!piece.Untargetable) {
				if (piece.PieceVisualState.HasFlag(PieceVisualStateFlag.SnakeBossHiding)) {
					piece.SetPieceVisualStateFlag(PieceVisualStateFlag.SnakeBossHiding, false);
					if (visibleFromStartTile) { 
						AddSequence(new WaitSequenceNode(2)); 
					}
				}
			}

			bool visibleFromEndTile = gameContext.boardModel.IsVisibleInFogOfWar(toTile);

			if (action == SnakeAction.Raise || action == SnakeAction.Lower) {
				// A piece already in the requested state gets no sequence: raising a raised head
				// returns at once.
				if (piece.PieceVisualState.HasFlag(PieceVisualStateFlag.SnakeBossRaisedHead) == (action == SnakeAction.Raise)) {
					return;
				}
				piece.SetPieceVisualStateFlag(PieceVisualStateFlag.SnakeBossRaisedHead, action == SnakeAction.Raise);
				if (visibleFromStartTile) {
					AddSequence(new WaitSequenceNode(2));
				}
				return;
			}

			GameObject pieceGO = piece.GameObject;
			Vector3 fromPos = gameContext.boardModel.GetLocalPosForTile(fromTile);
			Vector3 toPos = gameContext.boardModel.GetLocalPosForTile(toTile);
			PersistentAnimatorBools animator;
			Animator animatorObj = piece.GetPieceInternalAssets().pieceAnimator;
			// Without an animator the move still happens, but every animation node and wait is
			// skipped.
			if (animatorObj == null) {
				RG.LogWarn($"{piece} is missing animator: will not play boss snake move animations");
				animator = null;
			} else {
				animator = animatorObj.GetComponent<PersistentAnimatorBools>();
			}
			
			if (animator != null) {
				AddSequence(new LambdaSequenceNode(() => {
					InactivateSpawnAnims(piece.boardPieceId, animator);
					// When the start tile is hidden, the animator jumps straight to the
					// under-floor state instead of being waited on.
					if (!visibleFromStartTile) {
						animatorObj.Play("Under Floor");
					}
				}));
			}

			if (visibleFromStartTile && animator != null) {
				AddSequence(new WaitForAnimationStateSequenceNode(animatorObj, "Under Floor"));
			}

			// The world position is set before the board position update, and the piece's current
			// visual state is reapplied after it.
			AddSequence(new LambdaSequenceNode(() => pieceGO.transform.position = toPos));
			AddSequence(new UpdatePiecePositionSequence(pieceId, toTile, randomSeed, gameContext));
			AddSequence(new LambdaSequenceNode(() => piece.SetPieceVisualState(piece.PieceVisualState)));

			if (visibleFromEndTile && animator != null) {
				string[] animsToWait = GetAnimStatesToWaitFor(piece.boardPieceId);
				AddSequence(new WaitForAnimationStateSequenceNode(animatorObj, animsToWait));
			}
		}

		/// <summary>
		/// The tail piece uses a single Spawn bool; any other piece id uses separate high and low
		/// spawn bools.
		/// </summary>
		private void InactivateSpawnAnims(BoardPieceId pieceId, PersistentAnimatorBools animator) {
			if (pieceId == BoardPieceId.SnakeTailBoss) {
				animator.SetBool("Spawn", false);
				return;
			}
			animator.SetBool("SpawnHi", false);
			animator.SetBool("SpawnLow", false);
		}

		/// <summary>
		/// The tail and other snake pieces settle in different idle states, so the states to wait
		/// for depend on the piece id.
		/// </summary>
		private string[] GetAnimStatesToWaitFor(BoardPieceId pieceId) {
			if (pieceId == BoardPieceId.SnakeTailBoss) {
				return new[] { "BosstTail_Idle", "Under Floor" };
			}
			return new[] { "Hi Idle", "Low Idle" };
		}
	}
}
