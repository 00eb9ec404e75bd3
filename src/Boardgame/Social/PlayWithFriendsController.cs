using System.Linq;
using Boardgame.Networking;

namespace Boardgame.Social
{
	/// <summary>
	/// Keeps the latest join request from the social providers. A request with a group id is turned
	/// into a room code, which room creation then uses instead of a random one so the whole group
	/// meets in the same room.
	/// </summary>
	public class PlayWithFriendsController
	{
		public enum Destination
		{
			Tutorial,
			TheBlackSarcophagus,
			RealmOfTheRatKing,
			RootsOfEvil,
			Desert,
			ReignOfMadness,
			QuickPlay
		}

		public SocialHub socialHub;

		private GameContext gameContext;
		private JoinParameters pendingJoin;
		private string roomCode;

		public void Init(GameContext gameContext)
		{
			this.gameContext = gameContext;
		}

		public void OnJoinReceived(ISocialProvider provider, JoinParameters joinParameters)
		{
			SocialHub.Log($"Join received: destination {joinParameters.destination}, group \"{joinParameters.groupId}\", multiplayer {joinParameters.IsMultiplayer}");
			pendingJoin = joinParameters;
			roomCode = null;
			if (!string.IsNullOrEmpty(joinParameters.groupId))
			{
				socialHub.StringToRoomCode.GetRoomCodeFromString(joinParameters.groupId, code =>
				{
					// A newer join replaces this one; its code is not used then.
					if (pendingJoin == joinParameters)
					{
						roomCode = code;
					}
				});
			}
		}

		/// <summary>
		/// isLoadingIntoGame is true when the pending join leads straight into an adventure rather than
		/// into quick play matchmaking.
		/// </summary>
		public bool HasAwaitingJoinIntent(out bool isLoadingIntoGame)
		{
			isLoadingIntoGame = pendingJoin != null && pendingJoin.destination != Destination.QuickPlay;
			return pendingJoin != null;
		}

		/// <summary>
		/// True while a friends room code is known; it is given out in roomCode.
		/// </summary>
		public bool CheckState(out string roomCode)
		{
			roomCode = this.roomCode;
			return !string.IsNullOrEmpty(roomCode);
		}

		/// <summary>
		/// The pending join's adventure: a new level sequence of the destination's game type (the game's
		/// activity mapping, PS5ActivityManager) for the join's control type.
		/// </summary>
		public LevelSequence GetPendingJoinLevelSequence()
		{
			var gameType = PS5ActivityManager.GameTypeToActivityID.First(pair => PS5ActivityManager.ActivityIDToDestination[pair.Value] == pendingJoin.destination).Key;
			var levelSequence = gameContext.levelSequenceConfiguration.GetNewLevelSequence(-1, gameType, pendingJoin.controlType);
			levelSequence.SetIsSinglePlayerExperience(-1);
			return levelSequence;
		}

		public void OnDispose()
		{
			pendingJoin = null;
			roomCode = null;
			gameContext = null;
		}
	}
}
