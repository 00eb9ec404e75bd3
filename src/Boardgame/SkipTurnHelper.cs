/*
 * Coroutine that ends the local player's turn once a skip input is held for three seconds of real
 * time, showing a countdown meanwhile, then calls callWhenFinished.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Boardgame
{
	public static class SkipTurnHelper
	{
		public static IEnumerator HandleSkipTurnInputCoroutine(
			Boardgame.Ui.IEndTurnView endTurnView,
			PieceAndTurnController pieceAndTurnController,
			NPCController npcController,
			Func<bool> skipPredicate,
			Action callWhenFinished)
		{
			if (pieceAndTurnController.IsMyTurn() == false)
			{
				callWhenFinished?.Invoke();
				yield break;
			}

            endTurnView.ShowCountdown();
			float startTime = Time.realtimeSinceStartup;
			float elapsedTime;
			do
			{
				elapsedTime = Time.realtimeSinceStartup - startTime;

				if (endTurnView.IsShowing)
				{
					endTurnView.UpdateCountdown(elapsedTime / 3f);
				}
				yield return null;
			}
			while (elapsedTime < 3f && skipPredicate.Invoke() && !npcController.InteractionActive);
			// Example: released at 1.2 seconds, the loop exits with elapsed 1.2 and the turn
			// stays; an NPC interaction cancels the same way.
			if (elapsedTime >= 3f && !npcController.InteractionActive)
			{
				pieceAndTurnController.EndLocalPlayerTurn();
			}

            endTurnView.HideCountdown();
			callWhenFinished?.Invoke();
		}
	}
}
