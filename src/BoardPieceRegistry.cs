/*
 * Keeps the prefab for each BoardPieceId and resolves piece ids from their enum names. Initialize
 * runs once: it copies the given mappings into boardPieces, calls the config provider for each id,
 * checks that each entry has an asset, and then builds two dictionaries. One maps id to prefab and
 * the other maps the id's name to the id. GetPrefab and GetEnumFromString read only those
 * dictionaries, so they need Initialize or ReGenerateLookupTable to have run first. Awake
 * registers the single static Instance and throws if one is already set, and OnDestroy clears it.
 */
using System;
using System.Collections.Generic;
using Boardgame;
using DataKeys;
using UnityEngine;

[Serializable]
public class BoardPieceMap
{
    public BoardPieceId id;
    public GameObject gameObject;
}

/// <summary>
/// A special class to store prefab references to board pieces.
/// Used Instead of a resources loader because due to the it
/// being difficult and impossible to get asset's paths at runtime
/// </summary>
public class BoardPieceRegistry : MonoBehaviour
{
    public static BoardPieceRegistry Instance;
    public BoardPieceMap[] boardPieces;

    private bool isInitialized;
    private Dictionary<BoardPieceId, GameObject> gameObjectLookupTable;
    private Dictionary<string, BoardPieceId> namedMapping;

    private IPieceConfigProvider pieceConfigProvider;

    public void Awake()
    {
        if (Instance != null) throw new Exception("BoardPieceRegistry duplicate instance!");

        Instance = this;
    }

    public void OnDestroy()
    {
        Instance = null;
    }

    public void Initialize(IPieceConfigProvider pieceConfigProvider, BoardPieceMappings boardPieceMappings)
    {
        // The flag is set before any checks, so later calls are ignored even when they pass
        // different mappings.
        if (!isInitialized)
        {
            isInitialized = true;

            this.pieceConfigProvider = pieceConfigProvider;

            boardPieces = new BoardPieceMap[boardPieceMappings.entries.Count];

            // Here i holds the array length for the whole loop and j is the index.
            for (int i = boardPieces?.Length ?? 0, j = 0; j < i; j++)
            {
                BoardPieceMapping mapping = boardPieceMappings.entries[j];
                boardPieces[j] = new BoardPieceMap
                {
                    id = mapping.boardPieceId,
                    gameObject = mapping.asset
                };

                // check that every boardpiece has an entry
                BoardPieceId piece = boardPieces[j].id;
                pieceConfigProvider.GetPieceConfig(piece, GameConfigType.Elven);
                if (boardPieces[j] == null) throw new Exception(string.Format("no boardpiecemap for boardpiece {0}", piece));
                // Because isInitialized is already true, throwing here leaves the lookup tables
                // unbuilt, and later Initialize calls do nothing.
                if (boardPieces[j].gameObject == null) throw new Exception(string.Format("No gameObject mapped for piece {0}", piece));
            }

            CreateLookupTable();
        }
    }

    /// <summary>
    /// Needs to be called when adding and removing boardpieces on the registry at runtime.
    /// </summary>
    public void ReGenerateLookupTable()
    {
        CreateLookupTable();
    }

    private void CreateLookupTable()
    {
        // A null boardPieces array gives two empty tables instead of an exception.
        int length = boardPieces != null ? boardPieces.Length : 0;

        gameObjectLookupTable = new Dictionary<BoardPieceId, GameObject>(length);
        namedMapping = new Dictionary<string, BoardPieceId>(length);

        for (int i = 0; i < length; i++)
        {
            // Dictionary.Add throws on a repeated key, so each id may appear only once in
            // boardPieces.
            gameObjectLookupTable.Add(boardPieces[i].id, boardPieces[i].gameObject);
            // The key is the enum's name, so a piece with the id X is found by the exact,
            // case-sensitive string "X".
            namedMapping.Add(boardPieces[i].id.ToString(), boardPieces[i].id);
        }
    }

    public GameObject GetPrefab(BoardPieceId pieceType)
    {
        // The indexer throws KeyNotFoundException for an id that has no mapping.
        return gameObjectLookupTable[pieceType];
    }

    public BoardPieceId GetEnumFromString(string enumName)
    {
        if (!namedMapping.ContainsKey(enumName)) throw new Exception("The string " + enumName + " is not a valid enum of type BoardPieceId, or is not present in BoardPieceRegistry");
        return namedMapping[enumName];
    }

    /// <summary>
    /// Throws with the id's name when the lookup table has no prefab for it.
    /// </summary>
    private void ValidatePrefab(BoardPieceId id)
    {
        if (!gameObjectLookupTable.ContainsKey(id)) throw new System.Exception("Prefab for boardpiece '" + id.ToString() + "' is missing!");
    }
}
