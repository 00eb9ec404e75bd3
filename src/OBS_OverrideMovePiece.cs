/*
 * Onboarding step that restricts piece movement under one OverrideType rule. It holds the allowed
 * tiles, the state objects to go to on success or failure, and flags for resetting action points
 * and clearing the override on success.
 */
using Onboarding;
using UnityEngine;
using UnityEngine.Serialization;

public class OBS_OverrideMovePiece : OBS_BaseClass
{
    public enum OverrideType
    {
        DontAllow = 0,
        OnlyAllowOnTiles = 1,
        OnlyAllowSelectedTile = 2,
        AttackPieceOnTileWithSpecialDie = 3
    }

    public OverrideType rule;
    public bool resetActionPoints;
    /// <summary>
    /// FormerlySerializedAs lets assets saved under the old name autoClearOverrideOnSuccess load
    /// into this field. Dropping the attribute would make those assets read false.
    /// </summary>
    [FormerlySerializedAs("autoClearOverrideOnSuccess")]
    public bool clearOnSuccess = false;
    public Vector2[] tiles;
    public GameObject[] goOnFail;
    public GameObject goOnSuccess;

    [HideInInspector]
    public string stringGoOnSuccess;
    [HideInInspector]
    public string[] stringGoOnFail;

    public override string Describe()
    {
        return $"OverrideMove {rule},\nonSuccess: {NameFromGO(goOnSuccess)},\nonFail: {NameFromGOArray(goOnFail)}";
    }
}
