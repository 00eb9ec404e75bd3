/*
 * Keeps one cached heat map of player piece positions per side and rebuilds it only when a piece
 * has moved, the piece count has changed, or the board size no longer matches. The public method
 * picks the cache pair for the team, and the private one refreshes it in place through ref.
 * Callers therefore get the same HeatMap instance until a rebuild replaces it.
 */
using System.Collections.Generic;
using Boardgame;
using Boardgame.Board.HeatMaps;
using Boardgame.BoardEntities;
using Boardgame.Data;
using UnityEngine;

public class PlayerHeatMapCache
{
    /// <summary>
    /// Starts as a 1x1 map, so the first call on any larger board recreates it.
    /// </summary>
    private static HeatMap playerPositionsHeatMapEnemy = new HeatMap(1, 1);
    private static readonly List<IntPoint2D> cachedPlayerPositionsEnemy = new();

    private static HeatMap playerPositionsHeatMapFriendly = new HeatMap(1, 1);
    private static readonly List<IntPoint2D> cachedPlayerPositionsFriendly = new();

    public static HeatMap GetPlayerHeatmap(PieceAndTurnController pieceAndTurnController, BoardModel boardModel,
        Team team)
    {
        // Team.One uses the friendly cache; every other team shares the enemy cache.
        if (team == Team.One)
        {
            GetPlayerHeatmap(pieceAndTurnController, boardModel, team, ref playerPositionsHeatMapFriendly,
                cachedPlayerPositionsFriendly);
            return playerPositionsHeatMapFriendly;
        }

        GetPlayerHeatmap(pieceAndTurnController, boardModel, team, ref playerPositionsHeatMapEnemy,
            cachedPlayerPositionsEnemy);
        return playerPositionsHeatMapEnemy;
    }

    private static void GetPlayerHeatmap(PieceAndTurnController pieceAndTurnController, BoardModel boardModel,
        Team team, ref HeatMap playerPositionsHeatMap, List<IntPoint2D> cachedPlayerPositions)
    {
        List<Piece> playerPieces = pieceAndTurnController.GetPlayerPieces();

        bool dirty = false;
        if (cachedPlayerPositions.Count != playerPieces.Count)
        {
            dirty = true;
            cachedPlayerPositions.Clear();
            foreach (var playerPiece in playerPieces) cachedPlayerPositions.Add(playerPiece.gridPos.min);
        }
        else
        {
            for (int i = 0; i < playerPieces.Count; i++)
            {
                // The OR accumulates, so one moved piece marks the map dirty while the loop still
                // refreshes every cached entry. Because positions are compared by index, a
                // reordered piece list also counts as a change.
                dirty |= cachedPlayerPositions[i] != playerPieces[i].gridPos.min;
                cachedPlayerPositions[i] = playerPieces[i].gridPos.min;
            }
        }

        if (boardModel.tileSet.Size != playerPositionsHeatMap.Size)
        {
            dirty = true;
            playerPositionsHeatMap = boardModel.CreateHeatMap();
        }

        if (!dirty)
        {
            return;
        }

        HeatMapFactory heatMapFactory = boardModel.levelHeatMaps.HeatMapFactory;
        // The factory must be attached to this map before the hot spots are added and the move map
        // is updated.
        heatMapFactory.AttachTo(playerPositionsHeatMap, HeatMapFactory.PieceLookupType.None);
        for (int i = 0; i < playerPieces.Count; i++)
        {
            heatMapFactory.AddHotSpot(playerPieces[i].gridPos);
        }

        heatMapFactory.UpdateMoveMap(boardModel.tileSet, int.MaxValue, team);
    }
}
