/*
 * Network event that any client may send out of turn to put a player on a team. It carries the
 * player id and the team. When converted, it assigns the team through PlayerHub and refreshes the
 * team-select UI if the team has room, and it returns null in every case.
 */
using System;
using System.IO;
using Boardgame.BoardEntities;
using Boardgame.BoardgameActions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Boardgame.SerializableEvents
{
    public class SerializableEventSetPlayerTeam : SerializableEvent
    {
        private PlayerId playerID;
        private Team playerTeam;
        
        public override bool IsAllowedOutOfTurn => true;
        public override bool OnlyAllowedToBeSentByMasterClient => false;

        public SerializableEventSetPlayerTeam() : base(Type.SetPlayerTeam, -1) { }
        
        public SerializableEventSetPlayerTeam(PlayerId playerID, Team playerTeam) : base(Type.SetPlayerTeam, -1) {
			this.playerID = playerID;
			this.playerTeam = playerTeam;
		}

		public override void WriteTo(BinaryWriter binaryWriter) {
			base.WriteTo(binaryWriter);
			binaryWriter.Write(playerID.Value);
			binaryWriter.Write((int) playerTeam);
		}
		
		public override void ReadFrom(BinaryReader binaryReader) {
			base.ReadFrom(binaryReader);
			playerID = new PlayerId(value: binaryReader.ReadInt32());
			playerTeam = (Team) binaryReader.ReadInt32();
		}

		public override BoardgameAction CreateBoardgameAction() {
            Debug.Log($"SETTING PLAYER {playerID} TEAM TO {playerTeam}");

            int playersInTeam = PlayerHub.GetPlayersInTeam(playerTeam).Length;
            // Team.None is always accepted. Any other team must hold fewer players than the
            // configured cap: with MaxPlayersPerTeam at 2, a team that already has 2 players
            // rejects the request and nothing changes.
            if(playerTeam == Team.None || playersInTeam < PVPGameConfiguration.Instance.MaxPlayersPerTeam) {
                Debug.Log("YES!!");
                Debug.Log($"SETTING PLAYER {playerID} TEAM TO {playerTeam}");
				PlayerHub.AssignTeamToPlayer(playerID, playerTeam);

				// Update the UI
				gameContext.gameStateMachine.RoomSession.TeamSelectController.UpdateState();
			}
            return null;
		}

    }
}
