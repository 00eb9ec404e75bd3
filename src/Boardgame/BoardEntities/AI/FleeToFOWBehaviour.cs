/*
 * Decides when an AI piece should run off to a tile that no player can see, and moves it there.
 * PlanNextAction starts a flight in two cases: the piece has been attacked at least twice while
 * holding a stolen card or stolen gold effect, or its health is at or below a quarter of its
 * maximum while a player can see its tile. It then asks FindFleeToFOWTile for a destination and
 * walks toward it. FindFleeToFOWTile ranks tiles the piece can reach using a heat map seeded at
 * player positions. It keeps the chosen tile in fields across calls, so later turns reuse it until
 * a player can see that tile.
 */
using Boardgame.BoardPiece;
using System.Collections.Generic;
using Boardgame.Board.HeatMaps;
using Boardgame.Data;

namespace Boardgame.BoardEntities.AI
{
    public class FleeToFOWBehaviour : Behaviour
    {
        /// <summary>
        /// Fraction of maximum health at or below which a piece that players can see starts
        /// fleeing.
        /// </summary>
        readonly float HealthToFleeThreshold = 0.25f;
        /// <summary>
        /// This flag and the cached tile belong to this behaviour instance and persist between
        /// planning calls. They are overwritten by each fresh search.
        /// </summary>
        bool hasCachedFleeFOWTarget;
        IntPoint2D cachedFleeFOWTarget = IntPoint2D.Invalid;

        public override void PlanNextAction(Board.BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            bool stayPut = true;
            bool stolePlayerReward = boardQuery.piece.HasEffectState(DataKeys.EffectStateType.StolenCard) || boardQuery.piece.HasEffectState(DataKeys.EffectStateType.StolenGold);
            Piece piece = boardQuery.piece;
            // The health threshold is rounded down. For example, max health 10 gives floor(2.5) =
            // 2, so the piece flees at 2 health or less, and max health 3 gives 0.
            int healthThreshold = (int)System.Math.Floor(piece.GetStatMax(Stats.Type.Health) * HealthToFleeThreshold);

            if (boardQuery.piece.pieceAI.memory.timesAttacked >= 2 & stolePlayerReward)
            {
                Logger.Log("Dealt enough damage. Running away");
                stayPut = false;
            }
            else if (piece.GetStat(Stats.Type.Health) <= healthThreshold && pieceAndTurnController.CanAnyPlayerSeeTile(piece.gridPos))
            {
                Logger.Log("Too low health; running away!");
                stayPut = false;
            }

            // When neither flee condition holds, the method returns before any score is set, so
            // this behaviour does not compete this turn.
            if (stayPut)
            {
                return;
            }

            int range = piece.GetMoveRange();
            bool foundTile = FindFleeToFOWTile(piece.gridPos, range, out IntPoint2D fleetTilePos, boardQuery, pieceAndTurnController, boardModel);

            Logger.LogIntPoint("Got loot and running away", fleetTilePos);

            if (foundTile == false)
            {
                Logger.Log("Could not find valid tile to flee to, staying still");
            }
            else
            {
                // onlyAdjacantToTarget is false, so the move aims onto the chosen tile itself
                // rather than next to it.
                MoveTowardsTile(boardQuery, boardQuery.piece.gridPos, piece.gridPos.GetMoveTo(fleetTilePos), range, out TileRect _, boardModel, onlyAdjacantToTarget: false);
            }

            // The score is set whether or not a tile was found, so a piece that decided to flee
            // still reports the flee score while staying still.
            CurrentScore = BehaviourScores.FleeToFOW;
        }

        // Tries to find a tile the piece can reach that is not visible for players
        public bool FindFleeToFOWTile(TileRect moveFrom, int moveRange, out IntPoint2D targetPos, Board.BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            // The cache is dropped when a player can see the cached tile. An Invalid cache is
            // never reused, so a failed search is run again on the next call.
            if (hasCachedFleeFOWTarget && cachedFleeFOWTarget != IntPoint2D.Invalid && pieceAndTurnController.CanAnyPlayerSeeTile(cachedFleeFOWTarget) == false)
            {
                targetPos = cachedFleeFOWTarget;
                return (targetPos != IntPoint2D.Invalid);
            }

            List<Piece> playerPieces = pieceAndTurnController.GetPlayerPieces();

            BoardModel bm = boardModel;

            HeatMap heatMap = bm.CreateHeatMap();
            var heatMapFactory = bm.levelHeatMaps.HeatMapFactory;
            // Every player piece becomes a hot spot. The heat value of each tile is then read from
            // this map as the base of its flee score.
            heatMapFactory.AttachTo(heatMap, HeatMapFactory.PieceLookupType.AllPieces);

            for (int i = 0, s = playerPieces.Count; i < s; ++i)
            {
                heatMapFactory.AddHotSpot(playerPieces[i].gridPos);
            }

            int maxDistance = int.MaxValue;
            // A distance limit of int.MaxValue lets the move map spread across the whole tile set.
            heatMapFactory.UpdateMoveMap(bm.tileSet, maxDistance, boardQuery.piece.Team, false, true);

            IntPoint2D furthestPos = IntPoint2D.Invalid;
            int currentRound = pieceAndTurnController.CurrentRound;

            // The search covers four times the move range, for example 12 tiles for a range of 3,
            // so the target can lie several turns away.
            MoveSet moveSet = bm.tileSet.GetMoves(boardQuery.piece, boardQuery.piece.gridPos, boardQuery.piece.GetMoveRange() * 4, pieceAndTurnController, boardModel);

            // Because currentHighest starts at 0, only a tile scoring above 0 can be chosen. If no
            // tile does, furthestPos stays Invalid and false is returned. Ties keep the first tile
            // visited.
            int currentHighest = 0;
            moveSet.ForEachMove((tile, action, dist) =>
            {
                int score = heatMap.GetHeatValue(tile);
                if (pieceAndTurnController.CanAnyPlayerSeeTile(tile) == false)
                {
                    // A hidden tile gains 3 and a tile with active effect layers this round loses
                    // 1. For example, heat 5 on a hidden tile scores 8, while heat 5 on a visible
                    // tile with an effect scores 4.
                    score += 3;
                }
                if (bm.GetTileEffectState(tile).HasActiveLayers(currentRound))
                {
                    score--;
                }
                if (score > currentHighest)
                {
                    furthestPos = tile;
                    currentHighest = score;
                }
            });

            hasCachedFleeFOWTarget = true;
            cachedFleeFOWTarget = furthestPos;
            targetPos = cachedFleeFOWTarget;
            return (cachedFleeFOWTarget != IntPoint2D.Invalid);
        }
    }
}
