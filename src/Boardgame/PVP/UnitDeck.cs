/*
 * Keeps a static per-team list of board piece ids that every caller shares. AddUnit appends to a
 * team's list, creating it on first use through GetUnitsByTeam, and Clear drops every team's list.
 */
using System.Collections.Generic;
using DataKeys;
using Boardgame.BoardEntities;

namespace Boardgame.PVP
{
    public static class UnitDeck
    {
        private static Dictionary<Team, List<DataKeys.BoardPieceId>> teamUnits = new Dictionary<Team, List<DataKeys.BoardPieceId>>();

        public static void AddUnit(DataKeys.BoardPieceId unit, Team team)
        {
            // Adding the same id twice stores it twice.
            GetUnitsByTeam(team).Add(unit);
        }

        public static void Clear()
        {
            teamUnits.Clear();
        }

        private static List<DataKeys.BoardPieceId> GetUnitsByTeam(Team team)
        {
            if(!teamUnits.TryGetValue(team, out var teamUnit))
            {
                teamUnit = new List<BoardPieceId>();
                teamUnits.Add(team, teamUnit);
            }
            return teamUnit;
        }
    }
}
