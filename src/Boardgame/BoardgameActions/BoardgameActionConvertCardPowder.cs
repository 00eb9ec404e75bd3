/*
 * Applies a synced card-powder value. When newCards is set, it deals cardsPerPiece class cards to
 * each locally owned player piece through add-card event requests, then queues a node that
 * subtracts the dealt cards from the powder. Each piece's random source is seeded with randomSeed
 * minus its network id, so pieces draw from different random streams.
 */
using Boardgame.BoardEntities;
using Boardgame.SerializableEvents;
using DataKeys;
using DG.Tweening;
using UnityEngine;
using Utils;
using Boardgame.Sequence;
namespace Boardgame.BoardgameActions {
	public class BoardgameActionConvertCardPowder : BoardgameAction {
		public BoardgameActionConvertCardPowder(GameContext gameContext, float newCardPowderValue, bool newCards, int cardsPerPiece, int randomSeed) {
			gameContext.pieceAndTurnController.CardPowder.SetSyncedValue(newCardPowderValue);
			if (newCards) {
				foreach (Piece piece in gameContext.pieceAndTurnController.GetPlayerPieces()) {
					if (gameContext.pieceAndTurnController.PieceBelongsToMe(piece.networkID)) {
						IRnd random = Rnd.Factory(randomSeed - piece.networkID);
						CardConfigData[] classCards = gameContext.playerDataController.GetPowderClassCards(piece.boardPieceId);
						// During onboarding the pool is a single Fireball card.
						if (gameContext.levelManager.IsOnboarding) {
							var baseCard = ScriptableObject.CreateInstance<CardConfigData>();
							baseCard.Card = AbilityKey.Fireball;
							classCards = new CardConfigData[] { baseCard };
						}
						random.DeterministicShuffle(ref classCards);
						for (int j = 0; j < cardsPerPiece; j++) {
							// This uniform pick is replaced by the rarity-weighted pick below
							// whenever one of the cards matches.
							AbilityKey card = random.RandomElement(classCards).Card;

							int totalClassRarity = 0;
							foreach (CardConfigData cardConfig in classCards) {
								totalClassRarity += cardConfig.ClassRarity;
							}
							// The draw is weighted by ClassRarity over the shuffled order: with
							// rarities 1 and 3, a point of 0 picks the first card and 1 to 3 picks
							// the second.
							int randomPoint = random.Range(0, totalClassRarity);
							int previousPoint = 0;
							foreach (CardConfigData cardConfig in classCards) {
								if (previousPoint <= randomPoint && randomPoint < previousPoint + cardConfig.ClassRarity) {
									card = cardConfig.Card;
									break;
								} else {
									previousPoint += cardConfig.ClassRarity;
								}
							}
							gameContext.serializableEventQueue.SendEventRequest(
								SerializableEvent.CreateAddCardToPiece(card, piece.networkID, isReplenishable: false, MotherTracker.Context.Energy)
							);
						}
					}
				}
				AddSequence(new LambdaSequenceNode(() => {
					gameContext.pieceAndTurnController.CardPowder.SubtractPowderFromNumCards(cardsPerPiece);
				}));
			}
		}
	}
}
