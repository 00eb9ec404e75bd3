namespace Boardgame.NonVR.CharacterControl
{
	/// <summary>
	/// None is the default; SnapToMoveTo enables snapping.
	/// </summary>
	public enum CharacterSnappingType
	{
		None,
		SnapToMoveTo, // The original data driven behaviour
	}
}
