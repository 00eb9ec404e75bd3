/*
 * Applies a team-chat toggle from a team on the local client. For the local player's own team, it
 * plays audio, switches the voice room and updates the local chat text and HUD icon. For the other
 * team, it hides those members' hands and drawn lines while their team chat is on. In both cases
 * it sets the chat icon for every member of the sender's team.
 */
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.BoardgameActions;
using UnityEngine;

public class BoardgameActionPVPTeamChat : BoardgameAction
{
    public BoardgameActionPVPTeamChat(GameContext gameContext, Team senderTeam, bool useTeamChat, int randomSeed)
    {
        Team myTeam = PlayerHub.GetPlayerTeam(PlayerHub.MyPlayerID);
        // Only logs an error and continues, so a None team is treated as a different team from the
        // sender's unless the sender is also None.
        if (myTeam == Team.None)
        {
            Debug.LogError("SerializableEventToggleTeamChat - my team is team None, this should not happen");
        }
        var isMyTeam = senderTeam == myTeam;
        PlayerId[] teamMembers = PlayerHub.GetPlayersInTeam(senderTeam);
        if (isMyTeam)
        {
            if (useTeamChat)
            {
                MotherbrainAudio.PVPTeamChatOn(randomSeed);
                gameContext.voiceSettings.GoToPrivateChatRoom(myTeam);
            }
            else
            {
                MotherbrainAudio.PVPTeamChatOff(randomSeed);
                gameContext.voiceSettings.GoToDefaultChatRoom();
            }

            GameUI.ChangeTeamChatText(useTeamChat);
            
            int playerSlot = PlayerHub.GetSlotForPlayer(PlayerHub.MyPlayerID);
            GameUI.ActivateAvatarHUDTeamChatIcon(useTeamChat, playerSlot);
        }
        else
        {
            //Toggle the hands for all team members on the other team 
            foreach (var teamMember in teamMembers)
            {
                // Hands are shown again when the other team turns team chat off.
                gameContext.avatarController.ShowHands(PlayerHub.GetSlotForPlayer(teamMember), !useTeamChat);
            }
            gameContext.lineDrawingModule.EnableOtherTeamsLines(!useTeamChat);
        }

        foreach (var teamMember in teamMembers)
        {
            var playerSlot = PlayerHub.GetSlotForPlayer(teamMember);
            GameUI.ActivateAvatarTeamChatIcon(useTeamChat, playerSlot);
        }
    }
}
