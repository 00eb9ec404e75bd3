/*
 * Static helpers for PVP game over and disconnects. CheckIsGameOver decides from piece health
 * whether a team is out. The end-turn and disconnect checks turn that result, or the team head
 * counts, into a game-over event request, and the round-limit check does the same using the
 * session's leading team. Each sending helper first checks the game state and returns early
 * outside the states it allows. The migration helper hands a leaver's pieces and ownership to a
 * teammate.
 */
using Boardgame.BoardEntities;
using Boardgame.Networking;
using Boardgame.SerializableEvents;

namespace Boardgame.PVP
{
    public class PVPHelpers
    {
        /// <summary>
        /// A team is still in if any of its pieces has nonzero health, or has zero health but holds
        /// a HealingPotion. Pieces of any other team are ignored.
        /// </summary>
        public static bool CheckIsGameOver(PieceAndTurnController ptc, out Team winningTeam)
        {
            bool aTeamStillHasPieces = false;
            bool bTeamStillHasPieces = false;

            foreach (var playerPiece in ptc.GetPlayerPieces())
            {
                if (playerPiece.Team == Team.One)
                {
                    if (playerPiece.GetHealth() == 0)
                    {
                        if (playerPiece.inventory.HasAbility(DataKeys.AbilityKey.HealingPotion, true, true))
                        {
                            aTeamStillHasPieces = true;
                        }
                    }
                    else
                    {
                        aTeamStillHasPieces = true;
                    }
                }
                else if (playerPiece.Team == Team.Two)
                {
                    if (playerPiece.GetHealth() == 0)
                    {
                        if (playerPiece.inventory.HasAbility(DataKeys.AbilityKey.HealingPotion, true, true))
                        {
                            bTeamStillHasPieces = true;
                        }
                    }
                    else
                    {
                        bTeamStillHasPieces = true;
                    }
                }
            }

            // Team.One by default; Team.Two when team one is out, which also covers both teams
            // being out.
            winningTeam = Team.One;

            if (!aTeamStillHasPieces)
            {
                winningTeam = Team.Two;
            }

            // E.g. team one's only piece at 0 health without a potion, team two alive: winner Two,
            // returns true.
            return ptc.GetNumberOfPlayerPieces() == 0 || !aTeamStillHasPieces || !bTeamStillHasPieces;
        }

        /// <summary>
        /// Sends a game-over event with the remaining team as winner, only while in the playing
        /// state and not once the game is over.
        /// </summary>
        public static void GameOverCheckEndTurn(PieceAndTurnController pieceAndTurnController,
            SerializableEventQueue eventQueue, GameStates gameState)
        {
            if (gameState != GameStates.PlayingState || pieceAndTurnController.GameOver)
            {
                return;
            }

            if (CheckIsGameOver(pieceAndTurnController, out Team winningTeam))
            {
                // The round-limit flag is false here, unlike in EndGameAfterRoundLimitIsReached.
                eventQueue.SendEventRequest(new SerializableEventPVPGameOver(winningTeam, false));
            }
        }

        public static void GameOverCheckOnOtherPlayerDisconnect(PlayerId disconnectedPlayerId,
            SerializableEventQueue eventQueue, GameStates gameState)
        {
            // Runs only during shopping or play.
            if (gameState != GameStates.PVPShoppingState && gameState != GameStates.PlayingState)
            {
                return;
            }

            int teamOnePlayerCount = PlayerHub.GetPlayersInTeam(Team.One).Length;
            int teamTwoPlayerCount = PlayerHub.GetPlayersInTeam(Team.Two).Length;

            // The leaver is subtracted from their team's count; a player in neither team changes
            // no count.
            if (PlayerHub.GetPlayerTeam(disconnectedPlayerId) == Team.One)
            {
                teamOnePlayerCount--;
            }
            else if (PlayerHub.GetPlayerTeam(disconnectedPlayerId) == Team.Two)
            {
                teamTwoPlayerCount--;
            }

            // E.g. team one with 1 player losing it and team two with 2 gives 0 and 2, so Team.Two
            // wins.
            if (teamOnePlayerCount <= 0 || teamTwoPlayerCount <= 0)
            {
                Team winner = Team.One;
                if (teamOnePlayerCount <= 0)
                {
                    winner = Team.Two;
                }

                eventQueue.SendEventRequest(new SerializableEventPVPGameOver(winner, false));
            }
        }

        /// <summary>
        /// Move the disconnected player's pieces and ownership to another player
        /// in the same team so that the remaining team members can finish the game.
        /// Returns true if a player to migrate to was found; false if no other team member remains.
        /// </summary>
        public static bool TryMigrateDisconnectedPlayerToRemainingTeamMember(PlayerId disconnectedPlayerId,
            PieceAndTurnController pieceAndTurnController, out PlayerId migratedToPlayerId)
        {
            Team team = PlayerHub.GetPlayerTeam(disconnectedPlayerId);
            PlayerId[] teamMembers = PlayerHub.GetPlayersInTeam(team);
            // The first teammate other than the leaver becomes the new owner, following the order
            // GetPlayersInTeam returns.
            PlayerId newOwner = PlayerId.Invalid;
            for (int i = 0; i < teamMembers.Length; i++)
            {
                if (teamMembers[i] != disconnectedPlayerId)
                {
                    newOwner = teamMembers[i];
                    break;
                }
            }

            if (newOwner == PlayerId.Invalid)
            {
                // On failure the out value is PlayerId(0), not PlayerId.Invalid.
                migratedToPlayerId = new PlayerId(0);
                return false;
            }

            // Board pieces move in the hub first, then turn ownership moves in the controller.
            PlayerHub.MigratePlayerBoardPieces(disconnectedPlayerId, newOwner);
            pieceAndTurnController.MigratePlayerOwnership(disconnectedPlayerId, newOwner);
            migratedToPlayerId = newOwner;
            return true;
        }

        public static void EndGameAfterRoundLimitIsReached(SerializableEventQueue eventQueue, GameStates gameState, PVPSession pvpSession)
        {
            if (gameState != GameStates.PlayingState)
            {
                return;
            }

            // The winner is whichever team GameStats reports in the lead, sent with the
            // round-limit flag true.
            Team teamInLead = pvpSession.GameStats.TeamInLead;
            eventQueue.SendEventRequest(new SerializableEventPVPGameOver(teamInLead, true));
        }
    }
}
