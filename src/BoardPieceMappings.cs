using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Collection of mappings; a lookup by id has to search this list.
/// </summary>
public class BoardPieceMappings : ScriptableObject
{
    // All the boardpieces cached that will be needed
    public List<BoardPieceMapping> entries;
}
