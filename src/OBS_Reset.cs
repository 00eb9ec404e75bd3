/*
 * Onboarding step with one flag for each piece of onboarding state to clear, all true by default,
 * plus a character position. Describe puts a heading line first and then each setting on its own
 * line, ending with Speaking and no trailing newline. Note that Describe prints Character Position
 * before Speaking, which is a different order from the fields.
 */
using Onboarding;
using UnityEngine;

/*
 Action that clears several fields
*/
public class OBS_Reset : OBS_BaseClass
{
    public bool resetArrow = true;
    public bool resetGoal = true;
    public bool resetOverrideMove = true;
    public bool resetOverrideCard = true;
    public bool resetSelectedTile = true;
    public bool resetText = true;
    public bool resetSpeaking = true;
    public Vector2 characterPosition = new Vector2(-1,-1);

    public override string Describe()
    {
        string desc = "Reset State and Goals\n";
        desc += $"Arrow: {resetArrow}\n";
        desc += $"Goal: {resetGoal}\n";
        desc += $"Override Move: {resetOverrideMove}\n";
        desc += $"Override Card: {resetOverrideCard}\n";
        desc += $"Selected Tile: {resetSelectedTile}\n";
        desc += $"Text: {resetText}\n";
        desc += $"Character Position: {characterPosition}\n";
        desc += $"Speaking: {resetSpeaking}";
        return desc;
    }
}
