/*
 * Settings for a tile highlight: whether it marks a fixed tile, the selected tile or the player's
 * piece, plus a text and a Y offset. Describe reports only the mode.
 */
using Onboarding;
using UnityEngine;

public class OBS_HighlightArrow : OBS_BaseClass
{
    public enum HighlightTile
    {
        FixedTile = 0,
        SelectedTile = 1,
        YourPiece = 2
    }

    public HighlightTile action;
    public Vector2 tile;
    public string text;
    public float offsetY;

    public override string Describe()
    {
        return $"Highlight tile: {action}";
    }
}
