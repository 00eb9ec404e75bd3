/*
 * Returns loot from the ability's attacker piece to the players. Gold comes first: if the piece
 * holds any, all of it goes to the player that last attacked it, or to a random player when none
 * matches, with a gold notification. Only when the piece holds no gold are its inventory items
 * handed back, each to the player whose network ID matches the item's original owner, followed by
 * a delay.
 */
using System.Collections.Generic;
using Boardgame.BoardEntities;
using static Boardgame.BoardEntities.Inventory;
using Boardgame.Sequence;
using DataKeys;
using UnityEngine;
using Utils;

namespace Boardgame.GameplayEffects
{
	public class DropStolenGoods : GameplaySequence
	{
		[SerializeField]
		private float CardHandOutDelay = 2.5f;

		internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
		{
			SequentialSequence sequentialSequence = new SequentialSequence();
			IRnd rnd = abilityContext.Random;
			var players = gameContext.pieceAndTurnController.GetPlayerPieces();
			Target attacker = abilityContext.attacker;
			int goldAmount = attacker.piece.GetGoldAmount();
			if (goldAmount > 0)
			{
				int lastAttackerPhotonID = attacker.piece.LastAttackerPhotonID;
				Piece killingPiece = null;
				for (int i = 0; i < players.Count; i++)
				{
					if (players[i].networkID == lastAttackerPhotonID)
					{
						killingPiece = players[i];
					}
				}
				if (killingPiece != null)
				{
					sequentialSequence.AddSequence(new LambdaSequenceNode(delegate
					{
						if (killingPiece.IsPlayer())
						{
							killingPiece.AddGold(goldAmount);
							Notification.ShowGoldenTextWithCoinSprite(killingPiece, killingPiece.GameObject, $"+{goldAmount}");
						}
					}));
				}
				else
				{
					sequentialSequence.AddSequence(new LambdaSequenceNode(delegate
					{
						// The player list is fetched again when the node runs, instead of reusing
						// the list read at build time.
						List<Piece> playerPieces = gameContext.pieceAndTurnController.GetPlayerPieces();
						Piece piece = rnd.RandomElement(playerPieces);
						piece.AddGold(goldAmount);
						Notification.ShowGoldenTextWithCoinSprite(piece, piece.GameObject, $"+{goldAmount}");
					}));
				}
			}
			else if (attacker.piece.inventory.Items.Count > 0)
			{
				List<Item> stolenCards = attacker.piece.inventory.Items;
				sequentialSequence.AddSequence(new LambdaSequenceNode(delegate
				{
					for (int i = 0; i < stolenCards.Count; i++)
					{
						for (int j = 0; j < players.Count; j++)
						{
							// Items whose original owner matches no current player go to nobody.
							// The break stops at the first matching player, so each item is given
							// out once.
							if (stolenCards[i].originalOwner == players[j].networkID)
							{
								players[j].TryAddAbilityToInventory(stolenCards[i].abilityKey, true, false, MotherTracker.Context.EnemyDrop);
								break;
							}
						}
					}
				}));
				sequentialSequence.AddSequence(new WaitSequenceNode(CardHandOutDelay));
			}
			return sequentialSequence;
		}
	}
}
