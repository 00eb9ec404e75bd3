/*
 * Lets an enemy that has the heal ability retreat from the players and drink a health potion at
 * the spot it retreats to. The flee tile is chosen by scoring every tile reachable within twice
 * the move range against a heat map seeded at all player positions. The chosen tile is cached and
 * reused while no player can see it. Healing happens only when health is at or below three
 * quarters and a potion stat remains; otherwise no events are queued and the score is not changed.
 */
using System;
using Boardgame.Board;
using Boardgame.Board.HeatMaps;
using Boardgame.Data;
using Boardgame.SerializableEvents;

namespace Boardgame.BoardEntities.AI
{
    public class FleeAndHealBehaviour : Behaviour
    {
        /// <summary>
        /// Fraction of max health at or below which the piece heals: 30 of 40 gives 0.75 and heals,
        /// 31 of 40 does not.
        /// </summary>
        private float healThreshold = 0.75f;

        private IntPoint2D cachedFleeFOWTarget = IntPoint2D.Invalid;
        private bool hasCachedFleeFOWTarget = false;

        public override void PlanNextAction(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            if (!CanUseAbility(boardQuery.piece, DataKeys.AbilityKey.EnemyHeal)) return;

            Piece piece = boardQuery.piece;
            int moveRange = piece.GetMoveRange();
            bool couldFind = FindFleeToFOWTile(piece.gridPos, moveRange, out IntPoint2D targetPos, boardQuery, pieceAndTurnController, boardModel);

            Logger.LogIntPoint("Feeling to ", targetPos);
            if (!couldFind)
            {
                Logger.Log("Could not find valid tile to flee to, staying still");
                return;
            }

            if (ShouldHeal(boardQuery.piece))
            {
                int healthPotions = boardQuery.piece.GetStat(Stats.Type.HealthPotion, 0);

                if (healthPotions > 0)
                {
                    // The move gets double the normal range, the same range the flee search
                    // scanned, and the heal is cast on and from the tile the move ends on.
                    MoveResult result = MoveTowardsTile(boardQuery, boardQuery.piece.gridPos, piece.gridPos.GetMoveTo(targetPos), piece.GetMoveRange() * 2, out TileRect moveTo, boardModel);

                    // The potion count is reduced directly on the stat at the moment the heal is
                    // planned.
                    boardQuery.piece.SetStatAbsoluteValue(Stats.Type.HealthPotion, healthPotions - 1);

                    events.Add(SerializableEvent.CreateUseAbility(boardQuery.piece.networkID, DataKeys.AbilityKey.EnemyHeal, moveTo.min, moveTo.min));
                    events.Add(SerializableEvent.CreateEndTurn(boardQuery.piece.networkID));

                    this.CurrentScore = 15;
                }
            }
        }

        private bool ShouldHeal(Piece piece)
        {

            int health = piece.GetStat(Stats.Type.Health, 0);
            int healthMax = piece.GetStatMax(Stats.Type.Health, 0);

            return health / (float)healthMax <= healThreshold;
        }

        public bool FindFleeToFOWTile(TileRect moveFrom, int moveRange, out IntPoint2D targetPos, Board.BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            // A cached tile is reused only while no player can see it; once it is seen, a fresh
            // search replaces it.
            if (this.hasCachedFleeFOWTarget)
            {
                if (!pieceAndTurnController.CanAnyPlayerSeeTile(this.cachedFleeFOWTarget))
                {
                    targetPos = this.cachedFleeFOWTarget;
                    return targetPos != IntPoint2D.Invalid;
                }
            }

            var players = pieceAndTurnController.GetPlayerPieces();

            BoardModel bm = boardModel;
            // A new heat map is made for each search, while the factory is the level's shared one,
            // reattached to this map.
            HeatMap closestHeatMap = bm.CreateHeatMap();
            HeatMapFactory heatMapFactory = bm.levelHeatMaps.HeatMapFactory;

            heatMapFactory.AttachTo(closestHeatMap, HeatMapFactory.PieceLookupType.AllPieces);

            for (int i = 0, size = players.Count; i < size; i++)
            {
                heatMapFactory.AddHotSpot(players[i].gridPos);
            }

            int avoidDist = int.MaxValue;

            // The step map grows with distance from players; avoidDist of int.MaxValue leaves the
            // spread unbounded.
            heatMapFactory.UpdateMoveMap(bm.tileSet, avoidDist, boardQuery.piece.Team);

            IntPoint2D furthestPos = IntPoint2D.Invalid;

            bool endsUpOnTileEffect = false;
            int currentRound = pieceAndTurnController.CurrentRound;

            MoveSet set = bm.tileSet.GetMoves(boardQuery.piece, boardQuery.piece.gridPos, boardQuery.piece.GetMoveRange() * 2, pieceAndTurnController, bm);

            // Starting at 0 means only tiles with positive priority can be chosen; if none
            // qualifies the result is Invalid and the method returns false. On ties, the first
            // tile visited is kept.
            int currentHighest = 0;
            set.ForEachMove((tile, action, dist) =>
            {
                int movePriority = closestHeatMap.GetHeatValue(tile);

                // move away from tile effects if you could end up on top of them
                if (bm.GetTileEffectState(tile).HasActiveLayers(currentRound))
                {
                    // A tile with heat 6 and an active tile effect scores 5, so it loses to a
                    // plain tile of heat 6 and ties with a plain tile of heat 5.
                    movePriority -= 1;
                }

                if (movePriority > currentHighest)
                {
                    endsUpOnTileEffect = bm.GetTileEffectState(tile).HasActiveLayers(currentRound);
                    furthestPos = tile;
                    currentHighest = movePriority;
                }
            });

            // Only a valid result is cached, and it is reused while no player can see it.
            this.hasCachedFleeFOWTarget = furthestPos != IntPoint2D.Invalid;
            this.cachedFleeFOWTarget = furthestPos;

            targetPos = this.cachedFleeFOWTarget;
            return this.cachedFleeFOWTarget != IntPoint2D.Invalid;
        }
    }
}
