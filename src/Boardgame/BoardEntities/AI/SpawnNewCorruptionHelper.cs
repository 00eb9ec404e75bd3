/*
 * Turns dense corruption into pieces. A corruption tile gets a SmallCorruption piece for Team.Two,
 * with a locally generated network id, when four conditions hold: it has at least five corrupted
 * neighbours, no piece stands on it, no corruption piece lies within radius 3, and no tile already
 * converted in this pass lies within that radius. Converted tiles are only collected during the
 * scan, and their corruption layer is removed afterwards, so neighbour counts during the scan
 * still include them.
 */
using System;
using System.Collections.Generic;
using Boardgame.Board;
using Boardgame.Data;

namespace Boardgame.BoardEntities.AI
{
    public static class SpawnNewCorruptionHelper
    {
        /// <summary>
        /// Minimum number of corrupted neighbours needed; the test is &gt;=, so exactly five
        /// qualifies.
        /// </summary>
        private const int NeighborsForSpawning = 5;
        /// <summary>
        /// Radius passed to GetAoeTiles when looking for nearby corruption pieces or tiles already
        /// picked in this pass.
        /// </summary>
        private const int CheckRadius = 3;

        public static void SpawnNewCorruption(PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            List<IntPoint2D> removableCorruptions = new List<IntPoint2D>();
            boardModel.ForEachTileEffect((tile, tileEffect) =>
            {
                // The centre tile is matched by equality with TileEffect.Corruption, whereas
                // neighbours below are checked with IsActive on their effect state.
                if (tileEffect == TileEffect.Corruption )
                {
                    // Get neighbors of corruption tile
                    List<IntPoint2D> neighborTiles = boardModel.GetNeighborTiles(tile);

                    // Count number of neighbors that are corruption tiles
                    int neighborCorruptionCount = 0;
                    for (int i = 0; i < neighborTiles.Count; i++)
                    {
                        if (boardModel.GetTileEffectState(neighborTiles[i]).IsActive(TileEffect.Corruption))
                        {
                            neighborCorruptionCount++;
                        }
                    }

                    // Spawn a new corruption tile if the center tile has too many corruption tile neighbors
                    // and there is no Corrupted Land in range.
                    if (neighborCorruptionCount >= NeighborsForSpawning)
                    {
                       
                        // A tile with any piece on it never spawns.
                        if (pieceAndTurnController.FindPieceWithPosition(tile, PieceAndTurnController.SearchPiece.All) == null)
                        {
                            List<IntPoint2D> surroundingTiles = boardModel.GetAoeTiles(tile, CheckRadius);

                            // Check if there are Corrupted Lands in surroundings.
                            bool Override = true;
                            // Stops at the first tile in range that holds a large or small
                            // corruption piece or was already picked in this pass. For example, of
                            // two qualifying tiles two apart, only the one the scan reaches first
                            // spawns.
                            for (int i = 0; i < surroundingTiles.Count; i++)
                            {
                                Piece p = pieceAndTurnController.FindPieceWithPosition(surroundingTiles[i], PieceAndTurnController.SearchPiece.All);
                                if ((p != null) && (p.boardPieceId == DataKeys.BoardPieceId.LargeCorruption || p.boardPieceId == DataKeys.BoardPieceId.SmallCorruption) )
                                {
                                    Override = false;
                                    break;
                                }

                                if (removableCorruptions.Contains(surroundingTiles[i]))
                                {
                                    Override = false;
                                    break;
                                }
                            }

                            if ( Override == true )
                            {
                                removableCorruptions.Add(tile);

                                // Generate network id locally
                                int generatedNetworkId = NetworkIDController.GenerateLocalNetworkID();
                                pieceAndTurnController.SpawnPiece(
                                    new PieceSpawnSettings(
                                        DataKeys.BoardPieceId.SmallCorruption,
                                        Team.Two)
                                    .SetSpawnTile(tile)
                                    .SetNetworkId(generatedNetworkId));
                            }
                        }
                    }
                }
            });

            // Remove corruption tiles
            for (int i = 0; i < removableCorruptions.Count; i++)
            {
                // Removal runs after ForEachTileEffect finishes, so the scan sees an unchanged
                // corruption layer throughout.
                boardModel.RemoveTileLayer(TileEffect.Corruption, removableCorruptions[i]);
            }
        }

    }

}
