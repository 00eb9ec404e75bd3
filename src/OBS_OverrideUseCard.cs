/*
 * Onboarding step that restricts card use by a rule, a list of tiles or a piece type, and names
 * the success and fail state objects. Describe builds a summary whose first part depends on the
 * rule.
 */
using Onboarding;
using UnityEngine;

public class OBS_OverrideUseCard : OBS_BaseClass
{
    public enum OverrideType
    {
        DontAllow = 0,
        OnlyAllowOnTiles = 1,
        OnlyAllowSelectedTile = 2,
        OnlyAllowPieceType = 3
    }

    public OverrideType rule;
    public Vector2[] tiles;
    public DataKeys.BoardPieceId pieceType;
    public GameObject[] goFailStates;
    public GameObject goSuccessState;

    [HideInInspector]
    public string stringGoSuccessState;
    [HideInInspector]
    public string[] stringGoFailStates;

    public bool clearOnSuccess;
    public bool resetActionPoints;

    public override string Describe()
    {
        // A shared suffix listing the success and fail targets, appended to every rule's text.
        string st = "\nOnSuccess: " + NameFromGO(goSuccessState) + ", OnFail: " + NameFromGOArray(goFailStates);

        if (rule == OverrideType.OnlyAllowPieceType)
        {
            return $"OnlyAllowPieceType {pieceType}" + st;
        }
        else if (rule == OverrideType.OnlyAllowOnTiles)
        {
            // Only the first tile is printed, followed by "...", so this rule needs at least one
            // tile to describe. For example, tiles (3,4),(5,6) print "OnlyAllowOnTiles <3, 4>...".
            return $"OnlyAllowOnTiles <{tiles[0].x}, {tiles[0].y}>..." + st;
        }
        else
        {
            // DontAllow and OnlyAllowSelectedTile print just the rule name.
            return $"{rule}" + st;
        }
    }
}
