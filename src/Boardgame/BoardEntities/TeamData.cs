/*
 * Static team helpers: fixed PVE team assignments, team colors taken from the PVP configuration,
 * and resolving which team an ability affects from the user's team and its TeamMode.
 */
using System;
using Boardgame.BoardEntities.Abilities;
using UnityEngine;

namespace Boardgame.BoardEntities
{
    public static class TeamData
    {
        public const Team PVE_PLAYER_TEAM = Team.One;
        public const Team PVE_ENEMY_TEAM = Team.Two;
        public const Team TEAMLESS = Team.None;


        public static Color GetColor(Team team)
        {
            switch (team)
            {
                case Team.One:
                    return PVPGameConfiguration.Instance.Team1Color;
                case Team.Two:
                    return PVPGameConfiguration.Instance.Team2Color;
                // Team.None and any unlisted value are shown in magenta.
                case Team.None:
                    return Color.magenta;

                default:
                    return Color.magenta;
            }
        }

        public static Team GetOtherTeam(Team team)
        {
            // Only None throws; One maps to Two, and every other value, Two included, maps to One.
            switch (team)
            {
                case Team.None:
                    throw new ArgumentException($"Team {team} is not a valid team when trying to fetch opposite team! " +
                        $"Has the player in question been properly assigned a team?");
                case Team.One:
                    return Team.Two;
                default:
                    return Team.One;
            }
        }

        public static Team GetAbilityTeamFromTeamMode(Team abilityUserTeam, Ability.TeamMode teamMode)
        {
            switch (teamMode)
            {
                case Ability.TeamMode.MyTeam: return abilityUserTeam;
                // Goes through GetOtherTeam, so an OpponentTeam ability used by a teamless piece
                // throws ArgumentException.
                case Ability.TeamMode.OpponentTeam: return GetOtherTeam(abilityUserTeam);
                case Ability.TeamMode.Teamless: return Team.None;
                default: throw new InvalidOperationException("Unhandled TeamMode");
            }
        }

        /// <summary>
        /// Lists only the two PVE teams; Team.None is not included.
        /// </summary>
        public static readonly Team[] ALL_TEAMS = new Team[]
        {
            TeamData.PVE_PLAYER_TEAM, TeamData.PVE_ENEMY_TEAM
        };
    }
}
