namespace Boardgame.Social
{
	/// <summary>
	/// A join request received from a platform social provider: the group and game to join and where
	/// the join leads.
	/// </summary>
	public class JoinParameters
	{
		public string groupId;
		public string gameId;
		public PlayWithFriendsController.Destination destination;
		public bool IsMultiplayer;
		public LevelSequence.ControlType controlType;
	}
}
