/*
 * Tracks one networked testing request and maps test tags to piece ids. A TestingRequest records
 * the actor number of every Photon player at construction, along with a random id and a real-time
 * start stamp. As OnResult records each value, that player is removed from the pending list. When
 * no player remains, the callback receives all results once and is then cleared. Once HasTimedOut
 * reports more than four seconds, ExecuteTimeOut can add a failed result for each pending player
 * and invoke the callback. TestTagMapping is a static dictionary from tags to piece network ids,
 * shared by every test until Clear is called.
 */
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace Boardgame.Testing.Impl
{

	public class TestingRequest
	{
		public int requestId
		{
			get;
			private set;
		}
		public float requestTime
		{
			get;
			private set;
		}

		public RequestCallback callback;

		public const float TIMEOUT_SECONDS = 4.0f;
		
		private List<int> playerIds;
		private List<Result> results;
		
		public TestingRequest(RequestCallback callback)
		{
			this.callback = callback;
			// Random.Range with int bounds excludes the upper bound, so ids fall in
			// 0..int.MaxValue-1. Ids are not checked for uniqueness across requests.
			requestId = Random.Range(0, int.MaxValue);
			// Real time is used so that the timeout is not affected by Time.timeScale.
			requestTime = Time.realtimeSinceStartup;

			var playerList = PhotonNetwork.PlayerList;
			playerIds = new List<int>(playerList.Length);
			for (int i = 0; i < playerList.Length; i++)
			{
				playerIds.Add(playerList[i].ActorNumber);
			}

			results = new List<Result>(playerList.Length);
		}


		public bool HasTimedOut()
		{
			return Time.realtimeSinceStartup - requestTime > TIMEOUT_SECONDS;
		}
		/// <summary>
		/// The callback receives the results already collected plus one failed entry per player
		/// still pending. With invokeCallback false, nothing is reported. In both cases the pending
		/// list and the callback are cleared, so a late OnResult cannot fire the callback again.
		/// </summary>
		public void ExecuteTimeOut(bool invokeCallback = true)
		{
			if (callback != null && invokeCallback)
			{
				for (int i = 0; i < playerIds.Count; i++)
				{
					var result = new Result
					{
						playerId = playerIds[i],
						failed = true
					};

					results.Add(result);
				}

				callback(new Results(results.ToArray()));
			}
			
			playerIds.Clear();
			callback = null;
		}
		

		/// <summary>
		/// A result is stored even for an id that is not pending, because List.Remove drops only
		/// the first match and ignores a missing id. Example: with actors 1 and 2 pending, a result
		/// from 1 leaves 2 pending, and a result from 2 then fires the callback with both.
		/// </summary>
		public void OnResult(int playerId, float value)
		{
			var result = new Result
			{
				failed = false,
				playerId = playerId,
				value = value
			};

			results.Add(result);
			
			playerIds.Remove(playerId);
			if (Completed() && callback != null)
			{
				callback(new Results(results.ToArray()));
				callback = null;
			}
		}


		/// <summary>
		/// Also true after ExecuteTimeOut clears the list, and from construction onward if the room
		/// had no players.
		/// </summary>
		public bool Completed()
		{
			return playerIds.Count == 0;
		}
		
		
	}

	public static class TestTagMapping
	{
		private static Dictionary<TestTag.Tag, int> mapping = new Dictionary<TestTag.Tag, int>();

		/// <summary>
		/// An id of -1 or below counts as missing and throws. GetPieceIdFromTag already throws for
		/// an unmapped tag.
		/// </summary>
		public static BoardEntities.Piece GetPieceFromTag(TestTag.Tag tag)
		{
			int pieceId = GetPieceIdFromTag(tag);
			if (pieceId > -1)
			{
				return BrainTest.gameContext.pieceAndTurnController.GetPiece(pieceId, PieceAndTurnController.SearchPiece.All);
			}
			throw new BrainTestException("Could not retrieve pieceId from tag " + tag.ToString());
		}

		public static int GetPieceIdFromTag(TestTag.Tag tag)
		{
			// CurrentPiece resolves to the piece that currently holds the turn rather than to a
			// stored mapping. ReplacePhotonId relies on this by using it as its not-found marker.
			if (tag == TestTag.Tag.CurrentPiece)
			{
				return BrainTest.gameContext.pieceAndTurnController.CurrentPieceId;
			}

			if (mapping.TryGetValue(tag, out int n))
			{
				return n;
			}

			throw new BrainTestException("Could not retrieve pieceId from tag " + tag.ToString());
		}

		
		
		// Finds the test tag, returns the 3D position for it
		public static Vector3 GetPositionFromTag(TestTag.Tag tag)
		{
			// Searches every TestTag in the scene and uses the first one whose tag matches. The
			// position is lowered by half a unit.
			TestTag[] tagObjects = GameObject.FindObjectsOfType<TestTag>();
			for (int i = 0; i < tagObjects.Length; i++)
			{
				if (tagObjects[i].tag == tag)
				{
					Vector3 pos = tagObjects[i].gameObject.transform.position;

					// Make piece spawn in middle of tile, dont want hp bar to be cut off
					pos.y -= .5f;

					return pos;
				}
			}
			throw new System.Exception("Could not get position for tag " + tag.ToString() + ", could not find it");
		}

		/// <summary>
		/// Moves the tag mapped to oldId onto newId and returns false when no tag maps to oldId. If
		/// several tags share oldId, only the first one enumerated is changed.
		/// </summary>
		public static bool ReplacePhotonId(int oldId, int newId)
		{
			TestTag.Tag tag = TestTag.Tag.CurrentPiece;
			foreach (var kvp in mapping)
			{
				if (kvp.Value == oldId)
				{
					tag = kvp.Key;
					break;
				}
			}

			if(tag != TestTag.Tag.CurrentPiece)
			{
				mapping[tag] = newId;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Reverse lookup by linear scan, returning null when no tag maps to the id.
		/// </summary>
		public static TestTag.Tag? GetTagFromPieceId(int networkId)
		{
			foreach (var kvp in mapping)
			{
				if (kvp.Value == networkId)
				{
					return kvp.Key;
				}
			}
			return null;
		}
		
		public static void AddMapping(TestTag.Tag tag, int pieceId)
		{
			// The indexer overwrites any earlier id for the same tag instead of throwing.
			mapping[tag] = pieceId;
		}
		

		public static void Clear()
		{
			mapping.Clear();
		}
	}


}
