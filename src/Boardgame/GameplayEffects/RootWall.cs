using Boardgame.BoardEntities;
using Boardgame.BoardEntities.AI;
using Boardgame.Data;
using Boardgame.Sequence;
using System;
using System.Collections.Generic;

namespace Boardgame.GameplayEffects
{
    /// <summary>
    /// Effect that spawns a RootWall at target location. Can and will also push back pieces if there is room to push them back from the roots and there already occupies a piece on the position
    /// </summary>
    public class RootWall : GameplaySequence
    {
        /// <summary>
        /// Offsets in north, south, east, west order; the order decides which free neighbour a
        /// displaced piece goes to first.
        /// </summary>
        Data.IntPoint2D[] NSEW = new Data.IntPoint2D[4] { new Data.IntPoint2D(0, 1), new Data.IntPoint2D(0, -1), new Data.IntPoint2D(1, 0), new Data.IntPoint2D(-1, 0) };

        private int NSEWPointer = 0;

        /// <summary>
        /// Sets the direction and coordinate to the "next" neighbour in sequence
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="nX"></param>
        /// <param name="nY"></param>
        private void NextNeighbour(int x, int y, out int nX, out int nY)
        {
            // The pointer advances before it is read, so a search starts at the entry after the
            // last one used, not always at north.
            ++NSEWPointer;
            if (NSEWPointer >= NSEW.Length)
                NSEWPointer = 0;

            nX = x + NSEW[NSEWPointer].x;
            nY = y + NSEW[NSEWPointer].y;
        }

        /// <summary>
        /// Gets the current neighbour dir
        /// </summary>
        /// <returns></returns>
        private Data.IntPoint2D CurrentNeighbourDir()
        {
            return NSEW[NSEWPointer];
        }

        internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
        {
            // Reset so every build starts the neighbour search from the same state, keeping
            // results the same on every client.
            NSEWPointer = 0;

            // CreateTransientBoardState
            Board.TransientBoardState boardState;
            Board.TileSet tileSet = gameContext.boardModel.tileSet;
            // A scratch copy of the board, used to plan pushes and walls without changing the real
            // board.
            boardState = Board.TransientBoardState.CreateTransientBoardState(tileSet, gameContext.pieceAndTurnController, -1);

            List<Data.IntPoint2D> aoeCoords = new List<Data.IntPoint2D>();
            List<BoardEntities.Piece> piecesToMove = new List<BoardEntities.Piece>();
            abilityContext.areaOfEffect.ForEach((tile, type, dist) =>
            {
                // Store targeted tiles
                aoeCoords.Add(tile);
                // Update board state of hypothetical new state
                BoardEntities.Piece piece = gameContext.pieceAndTurnController.FindPieceWithPosition(tile, PieceAndTurnController.SearchPiece.All);
                if (piece != null)
                    piecesToMove.Add(piece);

                // Every area tile is marked occupied up front, so no piece can be pushed onto
                // another tile of the wall.
                boardState.MarkTileAsOccupied(tile);
            });

            // ***
            // * This sorting is necessary in order to get deterministic placement of moved pieces, this ensures reight scenario from different clients for example
            
            // 1) Sort the coordinates based on x-y coordinates top down

            aoeCoords.Sort((Data.IntPoint2D a, Data.IntPoint2D b) => {
                // Orders by x, then y. Equal points return 1, but the area should not repeat a
                // tile.
                if (a.x != b.x)
                    return a.x < b.x ? -1 : 1;
                else
                    return a.y < b.y ? -1 : 1;
            });

            // Loop based on RootWall placements instead since we need to check pushback regardless
            SequentialSequence sequence = new SequentialSequence();
            for (int i=0,len= aoeCoords.Count; i<len; ++i)
            { 
                Data.IntPoint2D t = aoeCoords[i];
                int x = t.x, y = t.y;

                bool spawnRootWall = true; 
                if (piecesToMove.Count > 0)
                {
                    // The remaining piece whose min corner is on this tile is looked up, whatever
                    // order the pieces were collected in. Pieces whose min corner never matches
                    // stay in the list and are never moved.
                    int pieceIndex = piecesToMove.FindIndex(p => p.gridPos.min.x == x && p.gridPos.min.y == y);
                    if (pieceIndex >= 0)
                    {
                        spawnRootWall = false;

                        BoardEntities.Piece pieceToMove = piecesToMove[pieceIndex];
                        piecesToMove.RemoveAt(pieceIndex);

                        // Tries each of the four directions at most once, going on from where the
                        // neighbour pointer was left.
                        for (int j = 0, NSEWLen = NSEW.Length; j < NSEWLen; ++j)
                        {
                            int nextX, nextY;
                            NextNeighbour(x, y, out nextX, out nextY);

                            // Checks the planned board state, so tiles taken by earlier pushes or
                            // earlier wall tiles count as blocked.
                            if (boardState.CanMoveTo(new Data.IntPoint2D(nextX, nextY), false, false))
                            {
                                Data.IntPoint2D pushDirection = CurrentNeighbourDir();
                                int pushDist = 1;
                                Data.IntPoint2D newPos = GameplaySequence.GetPushBackTile(pushDirection, pieceToMove, pushDist, gameContext.boardModel);
                                // A push that leaves the piece on its own tile means no room, so
                                // the next direction is tried.
                                if (newPos.x != x || newPos.y != y)
                                {
                                    // Reserves the target tile so a later piece in this wall
                                    // cannot be pushed onto the same spot.
                                    boardState.MarkTileAsOccupied(nextX, nextY);

                                    sequence.AddSequence(new LambdaSequenceNode(delegate ()
                                    {
                                        GameplaySequence.TriggerPushback(pushDirection, pieceToMove, pushDist, gameContext.boardModel);
                                    }));

                                    // The wall spawns only after a push is queued; if every
                                    // direction fails, the piece stays and this tile gets no wall.
                                    spawnRootWall = true;
                                    break;
                                }
                            }
                        }
                    }
                }

                // Spawn a rootwall on the tile once any piece sitting there has been pushed away
                if (spawnRootWall)
                {

                    // Local networkid
                    int localNetworkID = NetworkIDController.GenerateLocalNetworkID();

                    List<PieceSpawnSettings> pieceSpawnSettings = new List<PieceSpawnSettings>(1)
                    {
                        new PieceSpawnSettings(DataKeys.BoardPieceId.RootVine, abilityContext.attacker.piece.Team).
                        SetSpawnTile(new Data.IntPoint2D(x, y)).
                        SetSpawnParticleEffect(PieceSpawnSettings.SpawnParticleEffect.DefaultPoof).
                        SetNetworkId(localNetworkID)
                    };
                    Prototyping.RG.Log("spawn", "Spawn rootWall with local networkId " + localNetworkID);

                    // The spawn is queued after the push node, so the tile is cleared before the
                    // vine appears. The 0.3 second wait then spaces out the spawns.
                    sequence.AddSequence(new Boardgame.BoardgameActions.BoardgameActionSpawnPiece(gameContext, gameContext.pieceSpawner, pieceSpawnSettings, 0, 0));
                    sequence.AddSequence(new WaitSequenceNode(0.3f));
                }
            }

            return sequence;
        }

    }
}
