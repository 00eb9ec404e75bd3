/*
 * Gives the configured card, a healing potion by default, to one player piece when the ability's
 * attacker piece dies, then waits CardHandOutDelay. The first choice is the player whose network
 * ID equals the dying piece's last attacker. Next comes the player linked to that last attacker in
 * its AI memory, then the piece whose turn it is if it is a player. Last is a random player among
 * those with the most free card slots. If none of these is found, the returned sequence is empty.
 */
using System.Linq;
using Boardgame.BoardEntities;
using Boardgame.Sequence;
using DataKeys;
using UnityEngine;
using Utils;

namespace Boardgame.GameplayEffects
{
	public class DropCardOnDeath : AbilitySequenceBuilder
	{
		[SerializeField]
		private float CardHandOutDelay = 2.5f;

		[SerializeField]
		private AbilityKey cardDrop = AbilityKey.HealingPotion;

		internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
		{
			SequentialSequence sequentialSequence = new SequentialSequence();
			IRnd rnd = abilityContext.Random;
			int lastAttackerPhotonID = abilityContext.attacker.piece.LastAttackerPhotonID;
			Piece killingPiece = null;
			var playerPieces = gameContext.pieceAndTurnController.GetPlayerPieces();
			// The loop has no break, so if several player pieces share the ID, the last one wins.
			for (int i = 0; i < playerPieces.Count; i++)
			{
				if (playerPieces[i].networkID == lastAttackerPhotonID)
				{
					killingPiece = playerPieces[i];
				}
			}
			if (killingPiece != null)
			{
				sequentialSequence.AddSequence(new LambdaSequenceNode(delegate
				{
					killingPiece.TryAddAbilityToInventory(cardDrop, true, false, MotherTracker.Context.EnemyDrop);
				}));
				sequentialSequence.AddSequence(new WaitSequenceNode(CardHandOutDelay));
			}
			else
			{
				// This lookup searches all pieces, not only players, so a non-player last attacker
				// is found here and checked for an associated player piece.
				gameContext.pieceAndTurnController.TryGetPiece(lastAttackerPhotonID, out var lastAttacker, PieceAndTurnController.SearchPiece.All);
				if (lastAttacker != null && lastAttacker.pieceAI.memory.HasAssociatedPiece && gameContext.pieceAndTurnController.GetPiece(lastAttacker.pieceAI.memory.AssociatedPiece, PieceAndTurnController.SearchPiece.All).IsPlayer())
				{
					killingPiece = gameContext.pieceAndTurnController.GetPiece(lastAttacker.pieceAI.memory.AssociatedPiece, PieceAndTurnController.SearchPiece.All);
				}
				else
				{
					// The piece whose turn it is counts only if it is a player piece.
					killingPiece = gameContext.pieceAndTurnController.GetPiece(gameContext.pieceAndTurnController.CurrentPieceId, PieceAndTurnController.SearchPiece.All);
					if (killingPiece == null || !killingPiece.IsPlayer())
					{
						// Ties stay together. With free slots of 2, 3 and 3, the max is 3 and the
						// random pick is between the two pieces that have 3.
						int maxFreeCardSlots = playerPieces.Max((Piece piece) => piece.inventory.FreeCardsSlots);
						Piece[] piecesWithMostFreeSlots = playerPieces.Where((Piece piece) => piece.inventory.FreeCardsSlots == maxFreeCardSlots).ToArray();
						if (piecesWithMostFreeSlots.Length != 0)
						{
							killingPiece = rnd.RandomElement(piecesWithMostFreeSlots);
						}
					}
				}
				if (killingPiece != null)
				{
					sequentialSequence.AddSequence(new LambdaSequenceNode(delegate
					{
						killingPiece.TryAddAbilityToInventory(cardDrop, true, false, MotherTracker.Context.EnemyDrop);
					}));
					sequentialSequence.AddSequence(new WaitSequenceNode(CardHandOutDelay));
				}
			}
			return sequentialSequence;
		}
	}
}
