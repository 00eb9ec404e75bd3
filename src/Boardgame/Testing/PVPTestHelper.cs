using Boardgame.BoardEntities;
using Boardgame.Data;
using UnityEngine;

namespace Boardgame.Testing {
	public static class PVPTestHelper {
		/// <summary>
		/// THIS METHOD IS ONLY USED FOR BRAINTESTS, TO NO NETWORK IS AVAILABLE IN THE EDITOR IF WE CAN REMOVE THIS!
		/// </summary>
		public static void SetGlobalPVPValuesForTesting() {
			GameHub.SetGameMode(GameHub.GameMode.PVP);
			PlayerHub.AssignTeamToPlayer(PlayerHub.MyPlayerID, Team.None);
		}

		/// <summary>
		/// THIS METHOD IS ONLY USED FOR BRAINTESTS, TO NO NETWORK IS AVAILABLE IN THE EDITOR IF WE CAN REMOVE THIS!
		/// </summary>
		public static void ResetGlobalPVPValuesForTesting() {
			GameHub.SetGameMode(GameHub.GameMode.Multiplayer);
			PlayerHub.AssignTeamToPlayer(PlayerHub.MyPlayerID, Team.One);
		}
	}
}
