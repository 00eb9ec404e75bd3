/*
 * Does all its work in the constructor, with two paths. On the kicked player's own client it
 * records the end of the game as a kick, leaves the room and sets the menu flag that matches the
 * kick mode; either ban mode also adds the room to the reconnect controller's banned rooms. On any
 * other client, only a ban issued by the master client has an effect: the kicked player's account
 * ID is stored as banned against the local account.
 */
using System.Linq;
using Boardgame;
using Boardgame.Board;
using Boardgame.BoardEntities;
using Boardgame.BoardgameActions;
using Boardgame.Data;
using Boardgame.LevelLoading;
using Boardgame.Networking;
using Boardgame.Sequence;
using ExitGames.Client.Photon;
using Newtonsoft.Json;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Utils;
using Debug = UnityEngine.Debug;
using Random = System.Random;

namespace Boardgame.BoardgameActions
{ /// <summary>A BoardgameAction that kicks a player from the room.</summary>
	public class BoardgameActionKickPlayer : BoardgameAction
	{
		/// <summary>
		/// Kick a player from the room, banning them when requested
		/// </summary>
		public BoardgameActionKickPlayer(GameContext gameContext, PlayerId playerToKickID, KickPlayerMode kickMode)
		{
			if (playerToKickID == gameContext.networkController.PlayerID)
			{
				MotherTracker.TrackEndOfGame(gameContext.pieceAndTurnController.GetDeadPlayerPieces().Count,
											 gameContext.pieceAndTurnController.GetPlayerPieces().Count,
											 MotherTracker.EndOfGameContext.Kicked, Photon.Realtime.DisconnectCause.None);

				gameContext.gameStateMachine.LeaveRoom(true);

				switch (kickMode)
				{
					case KickPlayerMode.Kick:
						GameHub.showKickedMessageInMenu = true;

						if (MotherbrainGlobalVars.IsRunningOnPlayStation5)
						{
							Ps5ManagerFactory.GetOrCreatePs5Manager().SetErrorMessage(ErrorMessages.Kicked);
						}

						break;
					// Both ban modes share one branch: the current room's name is added to the
					// banned rooms, and on PlayStation 5 the Blocked error message is set instead
					// of the Kicked one.
					case KickPlayerMode.KickAndBanByMasterClient or KickPlayerMode.KickAndBanBySlaveClient:
						gameContext.reconnectController.AddRoomWhereIamBanned(PhotonNetwork.CurrentRoom.Name);
						GameHub.showKickedMessageInMenu = true;

						if (MotherbrainGlobalVars.IsRunningOnPlayStation5)
						{
							Ps5ManagerFactory.GetOrCreatePs5Manager().SetErrorMessage(ErrorMessages.Blocked);
						}

						break;
					case KickPlayerMode.NoTeamChosen:
						GameHub.showNoTeamChosenMessageInMenu = true;
						break;
				}

				// Returning here stops the kicked client from also running the ban bookkeeping
				// below, which is meant for the other clients.
				return;
			}

            // Only a master-client ban is recorded on other clients; a plain kick or a
            // slave-client ban leaves nothing to store here.
            if (kickMode == KickPlayerMode.KickAndBanByMasterClient)
            {
                string accountID = PlayerHub.GetAccountIDForPlayer(playerToKickID);
                gameContext.reconnectController.AddBannedPlayer(gameContext.playerDataController.GetAccountID(), accountID);
            }
		}
	}
}
