/*
 * Onboarding step that spawns a board piece id on the selected tile, an absolute tile or a tile
 * relative to the player. It can add status effects and replace the default health. Describe
 * prints the tile coordinates whatever the target mode.
 */
using Onboarding;
using UnityEngine;

public class OBS_SpawnPiece : OBS_BaseClass
{
    public enum SpawnOnTile
    {
        SelectedTile = 0,
        AbsoluteTile = 1,
        RelativeToPlayerTile = 2
    }

    public DataKeys.BoardPieceId pieceId;
    public SpawnOnTile targetTile;
    public Vector2 tile;
    public DataKeys.EffectStateType[] spawnWithEffect;
    [Tooltip("Overrides default health value with overridedPieceHealth")]
    public bool overridePieceHealth;
    [Tooltip("Effect only when overridePieceHealth flag is active")]
    public int overridedPieceHealth;

    public override string Describe()
    {
        return $"Spawn {pieceId} on {targetTile}\n with Status Effect: {spawnWithEffect}\n <{tile.x}, {tile.y}>";
    }
}
