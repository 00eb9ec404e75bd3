using System.Collections.Generic;
using System.Linq;
using Boardgame.Board;
using Boardgame.Data;
using Boardgame.SerializableEvents;
using UnityEngine;

namespace Boardgame.BoardEntities.AI
{
    /// <summary>
    /// A wounded, awake piece dives into water far from every player once Tsunami is ready.
    /// </summary>
    public class WaterDiveRetreatBehavior : Behaviour
    {
        /// <summary>
        /// Used to enable the behavior ['retreatWhenUnder50%'] - starts at 50% HP ratio.
        /// </summary>
        private float retreatWhenUnderHpThreshold = .5f;

        /// <summary>
        /// Used for checking if this ability is ready to be used, if the behavior is enabled. [Water Dive]
        /// </summary>
        private DataKeys.AbilityKey abilityThatNeedsToBeReady = DataKeys.AbilityKey.Tsunami;

        /// <summary>
        /// Used for checking if any given player is close enough to this piece to activate the ability.
        /// </summary>
        private int retreatIfClosestPlayerIsWithinDistance = 6;

        /// <summary>
        /// When we activate our ability, water tiles closest will be at-least
        /// this amount from the closest player. [Tiles based]
        /// </summary>
        private int retreatToADistanceAtLeastWithDistance = 8;

        public override void PlanNextAction(Board.BoardQuery boardQuery,
            PieceAndTurnController pieceAndTurnController,
            BoardModel boardModel)
        {
            if (!boardQuery.pieceMemory.isAwake)
            {
                return;
            }

            // Cast to float so that, for example, 4/10 gives 0.4 instead of 0; exactly 50% does
            // not trigger a retreat.
            if ((float) boardQuery.piece.GetHealth() /
                (float) boardQuery.piece.GetMaxHealth() >= retreatWhenUnderHpThreshold)
            {
                Logger.Log($"Abort, too healthy");
                return;
            }

            if (!CanUseAbility(boardQuery.piece, abilityThatNeedsToBeReady))
            {
                Logger.LogAbility($"Abort, because ability is not ready.", abilityThatNeedsToBeReady);
                return;
            }

            // Get all players, as in void MoveToClosestPlayer(Piece)
            var players = pieceAndTurnController.GetPlayerPieces();
            
            // Get the closest player, if its no close enough for this particular piece, define conditional results.
            if (players.Min((playerPiece) => IntPoint2D.ChessboardDistance(playerPiece.gridPos.min, boardQuery.piece.gridPos.min)) >
                retreatIfClosestPlayerIsWithinDistance)
            {
                Logger.Log($"Abort, players too far away");
                return;
            }

            // Select only tiles with water, that are valid to be visited [Ready to be visited] && calculate the distance, if its not far enough, filter it out.
            var potentialWaterTiles = GetValidTilesWithWater(boardModel).Where(tile =>
                    MinDistanceToPieces(tile, players) >= retreatToADistanceAtLeastWithDistance)
                .ToArray();

            //If there's no water tiles that are valid, log
            if (potentialWaterTiles.Length == 0)
            {
                Logger.Log($"Abort, no water tiles far enough away.");
                return;
            }
            
            // The plan's seeded rnd, so every plan of this turn picks the same tile.
            var tile = potentialWaterTiles[boardQuery.rnd.Range(0, potentialWaterTiles.Length)];

            events.Add(SerializableEvent.CreateUseAbility(boardQuery.PieceId,
                DataKeys.AbilityKey.WaterDive,
                tile,
                boardQuery.piece.gridPos.min
            ));

            CurrentScore = 1f;
        }

        private static int MinDistanceToPieces(IntPoint2D tile, IReadOnlyList<Piece> pieces) =>
            pieces.Min((piece) => IntPoint2D.ChessboardDistance(piece.gridPos.min, tile));

        private List<IntPoint2D> GetValidTilesWithWater(BoardModel boardModel)
        {
            var validTiles = new List<IntPoint2D>();
            boardModel.ForEachTileEffect((tile, tileEffect) =>
            {
                // The tile must be water, enterable, and visible in fog of war.
                if (tileEffect == TileEffect.Water &&
                    boardModel.CanPieceMoveToPosition(new TileRect(tile)) &&
                    boardModel.IsVisibleInFogOfWar(new TileRect(tile)))
                {
                    validTiles.Add(tile);
                }
            });
            return validTiles;
        }
    }
}
