/*
 * Queues everything that follows a piece landing on a new tile: the position update, tile effects,
 * pickups, any interactable there, proximity mine and grappling hook checks, and a WizardBoss
 * step. The piece is looked up by id at construction. The steps are added in PopulateOnStart in
 * the order they run.
 */
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.GameplayEffects;
using Boardgame.Sequence;

namespace Boardgame
{
	public class UpdatePiecePositionSequence : SequentialSequence
	{
		private Boardgame.BoardEntities.Piece piece;
		private Data.IntPoint2D newPosition;
		private int randomSeed;

		private GameContext gameContext;

		public UpdatePiecePositionSequence(int pieceId, Data.IntPoint2D newPosition, int randomSeed, GameContext gameContext)
		{
			this.piece = gameContext.pieceAndTurnController.GetPiece(pieceId, PieceAndTurnController.SearchPiece.All);
			this.newPosition = newPosition;
			this.randomSeed = randomSeed;

			this.gameContext = gameContext;
		}

		protected override void PopulateOnStart()
		{
			base.PopulateOnStart();

			// If no piece was found, nothing is added here, so the sequence holds only what the
			// base class populates.
			if (piece == null)
				return;

			Prototyping.RG.Log("--- UpdatePiecePositionSequence for piece " + this.piece?.ToString() + " to pos -> " + this.newPosition);

			AddSequence(new LambdaSequenceNode(delegate
			{
				gameContext.pieceAndTurnController.SetPiecePosition(this.piece.networkID, this.newPosition);
			}));

			// Tile effects and pickup run after the position lambda, so they act once the piece is
			// recorded on the new tile.
			AddSequence(new ApplyTileEffects(piece, newPosition, gameContext.pieceAndTurnController, gameContext.boardModel, gameContext.overkillController));

			AddSequence(new PickupSequence(gameContext, piece, newPosition, randomSeed, gameContext.pieceAndTurnController));

			Interactable interactable = gameContext.pieceAndTurnController.GetInteractableAtPosition(newPosition);
			if (interactable != null)
			{
				// Lazy, so the interaction's sequence is built only when it is reached, after the
				// move, tile effects and pickup have run.
				AddSequence(new LazySequenceNode(delegate (SequentialSequence seq)
				{
					seq.AddSequence(interactable.OnInteraction(this.piece.networkID, newPosition, gameContext, randomSeed));
				}));
			}

			AddSequence(new LambdaSequenceNode(delegate
			{
				float waitTime;
				BoardEntities.BoardPieceBehaviourHelpers.ProximityMineHelper.OnPieceMoved(gameContext.pieceAndTurnController, gameContext.boardModel, this.newPosition, out waitTime);
				if (waitTime > 0)
				{
					// Added while this lambda runs, after PopulateOnStart has queued every step,
					// so the wait lands behind them, including the WizardBoss step.
					AddSequence(new WaitSequenceNode(waitTime));
				}

				GameplayEffects.GrapplingTotem.TryRemoveHookFromPieceIfTooFar(gameContext.pieceAndTurnController, this.piece);
			}));

			if (this.piece.boardPieceId == DataKeys.BoardPieceId.WizardBoss && !this.piece.HasEffectState(DataKeys.EffectStateType.Invisible) && !this.piece.HasEffectState(DataKeys.EffectStateType.WizardDoppelganger))
			{
				AddSequence(new LambdaSequenceNode(delegate
				{
					BoardEntities.AI.RalmaBehaviour.RalmaPoint(gameContext.boardModel.tileSet, gameContext.pieceAndTurnController, gameContext.boardModel.GetTileEffectsModel());
				}));
			}
		}
	}
}
