/*
 * Undoes an ability use that is waiting for confirmation, and does nothing when nothing is
 * waiting. A dice-roll ability cancels the roll, re-enables grabbing and returns the card. The
 * card comes back by cancelling its replenishing slot, or through a new-card request when it is
 * the local player's piece and turn. Other move types fall back to the controller's previous
 * position. With updatePosition set, the piece's board and world positions move to the resulting
 * tile.
 */
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.Sequence;
using Boardgame.SerializableEvents;
using DataKeys;
using Prototyping;
using System.Linq;

namespace Boardgame.BoardgameActions {
	/// <summary>
	/// serializable action to cancel applying an ability
	/// </summary>
	public class BoardgameActionCancelUseAbility : BoardgameAction {
		public BoardgameActionCancelUseAbility(GameContext gameContext, int pieceId, bool updatePosition, TileRect newPos, int randomSeed) {
			BaseCancelMoveController cancelController = gameContext.cancelMoveController;
			if (cancelController.WaitingForConfirmation) {
				Piece piece = gameContext.pieceAndTurnController.GetPiece(pieceId, PieceAndTurnController.SearchPiece.All);
				var pieceGO = piece.GameObject;
				gameContext.cancelMoveController.ActionCancelled();
				if (cancelController.Type == BaseCancelMoveController.MoveType.DiceRollAbility) {
					AbilityKey ability = gameContext.diceRollingController.UsedAbility;
					gameContext.diceRollingController.CancelDiceRoll(false);
					Grabbable grabbable = pieceGO.GetComponent<Grabbable>();
					if (grabbable != null) {
						grabbable.DisableGrabbing = false;
					}
					MotherbrainAudio.OnDiceAbilityCompleted(pieceGO.transform);
					if (ability != AbilityKey.None) {
						// Only a replenishable slot for this ability that is still replenishing
						// counts; with none, the card is re-added through an event request
						// instead.
						int index = piece.inventory.Items.FindIndex(x => x.abilityKey == ability && x.IsReplenishable && x.IsReplenishing);
						if (index != -1) {
							piece.CancelUseReplenishableAbility(index);
						} else if (gameContext.pieceAndTurnController.IsMyPieceAndMyTurn(pieceId)) {
							// if we got a freebie for using the ability, that means we need to send it back to our inventory
							SerializableEventQueue.GetInstance().SendEventRequest(
								SerializableEvent.CreateAddCardToPiece(ability, pieceId, isReplenishable: false, MotherTracker.Context.CancelUseAbility)
							);
						}
					}
				} else {
					// The caller's newPos is replaced, so for non-dice moves the piece goes back
					// to where it stood before.
					newPos = cancelController.PreviousPosition;
				}
				cancelController.WaitingForConfirmation = false;
				if (updatePosition) {
					AddSequence(new UpdatePiecePositionSequence(pieceId, newPos.min, randomSeed, gameContext));
					AddSequence(SnapToWorldSequenceNode.Create(pieceGO, newPos.GetWorldCenter(gameContext.boardModel)));
				}
			}
		}
	}
}
