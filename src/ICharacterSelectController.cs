using Boardgame.Data;
using DataKeys;
using UnityEngine;

/// <summary>
/// All the functionality needed for the character-select screen.
/// </summary>
public interface ICharacterSelectController
{
    /// <summary>
    /// Sets the chosen hero for the character-select screen.
    /// </summary>
    void SelectCharacter(BoardPieceId piece);
    /// <summary>
    /// heroSelectionOrder defaults to 0; dreadModeId and the spawn tile place and configure the
    /// selection.
    /// </summary>
    void ShowCharacterSelect(IntPoint2D spawnTile, float rotation, int dreadModeId, Transform levelSpawnRoot, int heroSelectionOrder = 0);
    /// <summary>
    /// Pass true to skip animated transitions and apply the party display at once.
    /// </summary>
    void RefreshPartyDisplay(bool forceInstantUpdate = false);
}
