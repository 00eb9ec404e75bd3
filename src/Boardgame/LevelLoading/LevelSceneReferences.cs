/*
 * Collects references from a loaded level scene for use during level setup. ParseFromLevel finds
 * the LevelAssets and Environment children and the scene's LevelConfig, and gathers all
 * PlaceholderObjects under the level assets. It also builds a StaticBoardPieceData for every
 * AssembleBoardPiece under both roots, indexed by the piece's static hash. Later calls read that
 * state to set up player entries, iterate or look up static pieces, and destroy the placeholders.
 * Clear resets it for the next level.
 */
using System.Collections.Generic;
using Boardgame.BoardPiece;
using Boardgame.Data;
using UnityEngine;
using Utils;

namespace Boardgame.LevelLoading
{
	public class LevelSceneReferences
	{
		private const string TAG = "LevelManager.LoadedLevelStuff";

		public string levelName;
		public GameObject levelAssets;
		public GameObject staticAssets;
		public LevelConfig levelConfig;
		public BoardPieceLevelEntry.LevelEntries levelEntry;

		/// <summary>
		/// Maps a static piece hash to its index in staticBoardPieces.
		/// </summary>
		Dictionary<int, int> staticBoardPieceLookupTable = new Dictionary<int, int>();

		PlaceholderObject[] placeholderObjects;
		StaticBoardPieceData[] staticBoardPieces;

		public Transform LevelSpawnRoot => levelAssets.transform;

		public struct LevelEntry
		{
			public IntPoint2D gridPos;
			public float rotY;
		}

		public void Clear()
		{
			levelName = "";
			levelAssets = null;
			levelConfig = null;
			levelEntry = null;
			placeholderObjects = null;
			staticBoardPieces = null;
			// Must run before ParseFromLevel reuses this object, because Dictionary.Add throws on
			// a hash that is already present.
			staticBoardPieceLookupTable.Clear();
		}

		public void ParseFromLevel(string loadedSceneName, GameObject anyGo)
		{
			levelName = loadedSceneName;
			levelAssets = Fidelity.UnityMisc.Find.ChildByName(TAG, anyGo, "/LevelAssets");
			staticAssets = Fidelity.UnityMisc.Find.ChildByName(TAG, anyGo, "/Environment");
			levelConfig = Object.FindObjectOfType<LevelConfig>();

			// The true argument includes inactive objects, both here and in the static piece
			// search below.
			placeholderObjects = levelAssets.GetComponentsInChildren<PlaceholderObject>(true);

			// Level asset pieces come first, then environment pieces; this order fixes the array
			// indices and the ForEachStaticBoardPiece order.
			AssembleBoardPiece[] assemblers = ArrayMerge.Merge(
				levelAssets.GetComponentsInChildren<AssembleBoardPiece>(true),
				staticAssets.GetComponentsInChildren<AssembleBoardPiece>(true));
			staticBoardPieces = new StaticBoardPieceData[assemblers.Length];

			for (int i = 0; i < assemblers.Length; i++)
			{
				StaticBoardPieceData data = CreateStaticBoardPieceData(assemblers[i]);
				staticBoardPieces[i] = data;
				// Each static hash must be unique across both roots, or Add throws
				// ArgumentException.
				staticBoardPieceLookupTable.Add(data.hash, i);
			}
		}

		public struct StaticBoardPieceData
		{
			public int hash;
			public DataKeys.BoardPieceId boardPieceId;
			public GameObject gameObject;
			public AssembleBoardPiece assembleScript;
		}

		public StaticBoardPieceData CreateStaticBoardPieceData(AssembleBoardPiece abp)
		{
			GameObject go = abp.gameObject;
			// Every GameObject with an AssembleBoardPiece must also carry a StaticBoardPiece, or
			// the next line throws NullReferenceException.
			var staticBp = go.GetComponent<StaticBoardPiece>();
			int hash = staticBp.StaticBoardpieceHash;
			DataKeys.BoardPieceId boardPieceId = staticBp.PieceID;
			return new StaticBoardPieceData()
			{
				hash = hash,
				assembleScript = abp,
				gameObject = go,
				boardPieceId = boardPieceId
			};
		}

		public void SetupLevelEntries(BoardModel boardModel)
		{
			// In PVP mode this returns without touching levelEntry.
			if (GameHub.GetGameMode == GameHub.GameMode.PVP) return;

			var root = levelAssets;
			var testTags = root.GetComponentsInChildren<TestTag>(true);
			// If any TestTag exists under the level assets, entries come only from the player
			// tags, using their local position and Y rotation; other tags are ignored.
			if (testTags.Length > 0)
			{
				levelEntry = new BoardPieceLevelEntry.LevelEntries(boardModel);

				for (int i = 0; i < testTags.Length; i++)
				{
					if (testTags[i].IsPlayer())
					{
						levelEntry.AddEntry(testTags[i].transform.localPosition, testTags[i].transform.localRotation.eulerAngles.y, testTags[i].GetZeroBasedPlayerIndex(), 0f);
					}
				}
			}
			else
			{//design entry in boardpiece, share same code as expedition mode
				var entries = root.GetComponentsInChildren<BoardPieceLevelEntry>(true);
				// Only the first BoardPieceLevelEntry is used; if there is none, indexing throws
				// IndexOutOfRangeException.
				levelEntry = entries[0].GetLevelEntriesAndUpdateBoardModel(boardModel);
			}
		}

		public void DestroyPlaceholderObjectsAndRoomZones()
		{
			// Only placeholder GameObjects are destroyed; Unity destroys them at the end of the
			// frame, and the array still holds the references afterwards.
			for (int i = 0; i < placeholderObjects.Length; i++)
				Object.Destroy(placeholderObjects[i].gameObject);
		}

		public PlaceholderObject[] GetPlaceholderObjects()
		{
			return placeholderObjects;
		}

		public void ForEachStaticBoardPiece(System.Action<DataKeys.BoardPieceId, AssembleBoardPiece, GameObject> pred)
		{
			for (int i = 0; i < staticBoardPieces.Length; i++)
				pred(staticBoardPieces[i].boardPieceId, staticBoardPieces[i].assembleScript, staticBoardPieces[i].gameObject);
		}

		public void GetStaticBoardpieceFromHash(int pieceStaticPieceHash, out GameObject go, out DataKeys.BoardPieceId boardPieceId, out AssembleBoardPiece assemble)
		{
			// A hash that ParseFromLevel did not register throws KeyNotFoundException.
			int index = staticBoardPieceLookupTable[pieceStaticPieceHash];
			go = staticBoardPieces[index].gameObject;
			boardPieceId = staticBoardPieces[index].boardPieceId;
			assemble = staticBoardPieces[index].assembleScript;
		}
	}

}
