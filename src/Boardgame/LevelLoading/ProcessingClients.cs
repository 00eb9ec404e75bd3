/*
 * Tracks which players still have to report success or failure for a processing step.
 * OnClientCompleted records each answer once. UpdateAndCheckCompleted is polled every frame. It
 * drops players who have disconnected, and after 20 seconds of unscaled time it counts every
 * player who has not answered as failed. The lists of players that completed or failed are read
 * afterwards, and DidAllPlayersSucceed compares the successes with the starting count.
 */
using System.Collections.Generic;
using Prototyping;
using UnityEngine;

namespace Boardgame.LevelLoading
{
	public class ProcessingClients
	{
		private const string LOG_TAG = "LevelLoading.ProcessingClients";
		/// <summary>
		/// Seconds, counted down by unscaled delta time, so the time scale does not slow the
		/// timeout.
		/// </summary>
		private float timeout = 20;

		/// <summary>
		/// This is the caller's list itself; removing disconnected players below also changes it
		/// for the caller.
		/// </summary>
		private List<int> processingPlayerIds;
		private List<int> successfulResponses;
		private List<int> failedResponses;

		private bool completed;
		private int initialNumberOfClients;
		GameStateMachine gameStateMachine;

		public ProcessingClients(List<int> processingPlayerIds, GameStateMachine gameStateMachine)
		{
			this.gameStateMachine = gameStateMachine;
			this.processingPlayerIds = processingPlayerIds;
			successfulResponses = new List<int>(processingPlayerIds.Count);
			failedResponses = new List<int>(processingPlayerIds.Count);
			// With no players to wait for, the first update returns true at once.
			completed = processingPlayerIds.Count == 0;
			initialNumberOfClients = processingPlayerIds.Count;
			RG.Log(LOG_TAG, $"Waiting for response from the following clients: {string.Join(", ", processingPlayerIds)}");
		}

		public void OnClientCompleted(int playerId, bool success)
		{
			// Ids outside the tracked list are ignored silently; a second answer from the same id
			// is logged and dropped.
			if (processingPlayerIds.Contains(playerId))
			{
				if (successfulResponses.Contains(playerId) || failedResponses.Contains(playerId))
				{
					Debug.LogError("ProcessingClients: recieved duplicate player id response! " + playerId);
					return;
				}
				RG.Log(LOG_TAG, $"OnClientCompleted {playerId}, success: {success}");

				if (success)
					successfulResponses.Add(playerId);
				else
					failedResponses.Add(playerId);
				completed = CheckIsCompleted();
			}
		}

		private bool CheckIsCompleted()
		{
			// Each tracked id has exactly one recorded answer, so the sum equals the tracked count
			// only when every player has answered.
			bool retVal = successfulResponses.Count + failedResponses.Count == processingPlayerIds.Count;
			if (retVal)
				RG.Log(LOG_TAG, $"Processing clients completed!");
			return retVal;
		}

		/// <summary>
		/// Call every frame untill true is returned. Will check for timeout, client disconnect and completed.
		/// </summary>
		/// <param name="currentlyConnectedClients"></param>
		/// <returns></returns>
		public bool UpdateAndCheckCompleted(List<int> currentlyConnectedClients)
		{
			if (completed) // this was checked once before and was completed
				return true;

			bool hasDisconnectedClients = false;
			// Walks backwards because matching entries are removed during the loop.
			for (int i = processingPlayerIds.Count - 1; i >= 0; i--)
			{
				if (!currentlyConnectedClients.Contains(processingPlayerIds[i]))
				{
					hasDisconnectedClients = true;
					int playerId = processingPlayerIds[i];
					processingPlayerIds.Remove(playerId);
					successfulResponses.Remove(playerId);
					failedResponses.Remove(playerId);
					RG.Log(LOG_TAG, $"Client disconnected while waiting for response: {playerId}");
				}
			}

			if (hasDisconnectedClients)
			{
				completed = CheckIsCompleted();
				if (completed)
					return true;
			}

			// After the timeout every later call returns true again. Ids already marked failed are
			// not added twice.
			timeout -= Time.unscaledDeltaTime;
			if (timeout <= 0) // we do timeout
			{
				RG.Log(LOG_TAG, "TIMEOUT!!!");

				// Example: tracking 1, 2 and 3 with only 1 answered successfully, the timeout adds
				// 2 and 3 to the failed list.
				for (int i = 0; i < processingPlayerIds.Count; i++)
				{
					int playerId = processingPlayerIds[i];
					if (!successfulResponses.Contains(playerId) && !failedResponses.Contains(playerId))
						failedResponses.Add(playerId);
				}
				return true;
			}
			return false;
		}

		public List<int> GetPlayersCompleted()
		{
			return successfulResponses;
		}

		public List<int> GetPlayersFailed()
		{
			return failedResponses;
		}

		public bool DidAllPlayersSucceed()
		{
			// Compares with the starting count, so if 3 players start, 1 disconnects and the other
			// 2 succeed, this returns false.
			return successfulResponses.Count == initialNumberOfClients;
		}

	}
}
