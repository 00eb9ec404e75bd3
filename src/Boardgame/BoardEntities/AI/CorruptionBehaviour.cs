/*
 * Grows corruption across the board as a set of moving heads, each a position and a facing, that
 * persists on the behaviour instance between turns. On each call by an awake piece, a random
 * source is created once from the level's creation seed. On the first call, one head is placed at
 * the piece's min corner, or two back to back for LargeCorruption. Each head then draws twice and
 * either advances and spawns a side branch, turns sideways, or goes forward and turns only when
 * blocked. Each tile a head moves onto gets an infinite Corruption layer unless Wizard boss
 * effects cover it or, where checked, a piece stands there. Branches spawned this turn join the
 * heads after the loop, so they first move on the next call.
 */
using System.Collections.Generic;
using Boardgame.Board;
using Boardgame.Data;
using Boardgame.SerializableEvents;
using Boardgame.LevelLoading;
using Boardgame.BoardEntities;
using Utils;

namespace Boardgame.BoardEntities.AI
{
    /// <summary>A behavior specifically created for the corruption type AI in levels.</summary>
    public class CorruptionBehaviour : Behaviour
    {
        public override void PlanNextAction(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel, LevelManager levelManager)
        {
            if (!boardQuery.pieceMemory.isAwake)
            {
                Logger.Log("sleeping");
                return;
            }
            
        //Seed for random nr. generation
            int levelInt = levelManager.GetLevelSequence().CreatedWithSeed;
            // Seeded once from the level's creation seed and kept on this instance, so later
            // turns continue the same draw sequence.
            if (corruptionRng == null)
            {
                corruptionRng = Rnd.Factory(levelInt);
            }
            IRnd rng = corruptionRng;

            // make first node
            if (nodes.Count == 0)
            {   
                // Draws 0 to 3 map to N, S, E and W, each paired with its opposite for the second
                // head of a LargeCorruption.
                int startDir = rng.Range(0, 4);
                Direction d = Direction.N, op = Direction.S;

                switch (startDir)
                {
                    case 0:
                        d = Direction.N;
                        op = Direction.S;
                        break;
                    case 1:
                        d = Direction.S;
                        op = Direction.N;
                        break;
                    case 2:
                        d = Direction.E;
                        op = Direction.W;
                        break;
                    case 3:
                        d = Direction.W;
                        op = Direction.E;
                        break;
                }

                // The start node is only recorded here; no layer is added at the piece's own tile
                // in this step.
                CorruptionNode startNode = new CorruptionNode() { position = boardQuery.piece.gridPos.min, dir = d };
                nodes.Add(startNode);
                if (boardQuery.piece.boardPieceId == DataKeys.BoardPieceId.LargeCorruption)
                {
                    CorruptionNode oppositeStartNode = new CorruptionNode() { position = boardQuery.piece.gridPos.min, dir = op };
                    nodes.Add(oppositeStartNode);
                }
            }

            // creat heatmap for movecalculations
            var heatmap = boardModel.CreateHeatMap();

            // Collects branch candidates during the loop; nodes gains them only after every
            // existing head has moved, so indexing into nodes is not disturbed.
            List<CorruptionNode> newNodes = new List<CorruptionNode>();

            // loop through all branches
            for (int i = 0; i < nodes.Count; i++)
            {
                // Both values are drawn for every head whatever path follows, so each head always
                // consumes these two draws. Branching takes precedence: draws of 0.05 and 0.2
                // branch, 0.5 and 0.2 turn, and 0.5 and 0.6 go straight.
                bool moveWithBranchFactor = rng.Value < branchFactor;
                bool moveWithDirFactor = rng.Value < dirChangeFactor;
                
                // if moveWithBranchFactor, move corruption
                if (moveWithBranchFactor)
                {

                    // CorruptionNode is a struct, so this copy keeps the head's position and
                    // facing from before the move, and the copy is then excluded from the branch
                    // choices below.
                    CorruptionNode newNode = nodes[i];
                    List<CorruptionNode> createNewNodesDirs = new List<CorruptionNode>();
                    createNewNodesDirs.Add(newNode); // add to create new node

                    // Advancing in this case requires the forward tile to be walkable, unoccupied
                    // and free of water.
                    IntPoint2D newPos = getNextPosition(nodes[i]);

                    // next pos free
                    if (boardModel.tileSet.IsTileWalkable(newPos) && pieceAndTurnController.FindPieceWithPosition(newPos) == null)
                    {
                        // not on water
                        if (!boardModel.GetTileEffectState(newPos).IsActive(TileEffect.Water))
                        {
                            // A new struct must be written back through the indexer because
                            // nodes[i] returns a copy; the head advances even when Wizard tiles
                            // stop the layer.
                            nodes[i] = new CorruptionNode { position = newPos, dir = nodes[i].dir };
                            if (!isCoveredByWizardTiles(newPos, boardModel))
                            {
                                boardModel.AddInfiniteTileLayer(TileEffect.Corruption, new TileRect(nodes[i].position));
                            }
                            createNewNodesDirs.Add(nodes[i]);
                        }
                    }
                    else // next pos is not free, move in diff dir
                    {
                        // When the forward tile is blocked, the head takes the first walkable, dry
                        // side tile; a piece there does not stop the turn and only withholds the
                        // layer.
                        List<CorruptionNode> newDirNd = getOtherDirections(nodes[i]);

                        for (int j = 0; j < newDirNd.Count; j++)
                        {
                            if (newDirNd[j].dir != getOpDir(nodes[i].dir))
                            {
                                // dir free
                                if (boardModel.tileSet.IsTileWalkable(newDirNd[j].position))
                                {
                                    // not on water
                                    if (!boardModel.GetTileEffectState(newDirNd[j].position).IsActive(TileEffect.Water))
                                    {
                                        nodes[i] = newDirNd[j];
                                        createNewNodesDirs.Add(nodes[i]);
                                        // This checks the tile just turned onto for Wizard
                                        // coverage.
                                        if (isCoveredByWizardTiles(nodes[i].position, boardModel) || pieceAndTurnController.FindPieceWithPosition(nodes[i].position) != null )
                                        {
                                            break;
                                        }
                                        boardModel.AddInfiniteTileLayer(TileEffect.Corruption, new TileRect(nodes[i].position));
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    List<CorruptionNode> otherDirections;
                    // Side candidates are taken from wherever the head now is, so a branch leaves
                    // sideways from the new position, or from the old one if the head could not
                    // move.
                    otherDirections = getOtherDirections(nodes[i]);

                    for (int t = 0; t < createNewNodesDirs.Count; t++)
                    {
                        // Contains and Remove use the struct's default value equality, so a
                        // candidate matches only when both position and direction are equal.
                        if (otherDirections.Contains(createNewNodesDirs[t]))
                        {
                            otherDirections.Remove(createNewNodesDirs[t]);
                        }
                    }

                    // One remaining candidate is picked at random; its tile is checked only when
                    // branches are added after the loop.
                    int randNode = rng.Range(0, otherDirections.Count);

                    newNodes.Add(otherDirections[randNode]);
                }
                // else if moveWithDirFactor move in a different direction
                else if (moveWithDirFactor)
                {
                    // The head turns to the first side tile that is walkable, unoccupied and dry,
                    // trying E then W for heads facing N or S, and N then S for heads facing E or
                    // W.
                    List<CorruptionNode> otherDirections;
                    otherDirections = getOtherDirections(nodes[i]);

                    bool madeTileCorruptFromDir = false;

                    for (int j = 0; j < otherDirections.Count; j++)
                    {
                        // dir op is not where it already came from
                        if (otherDirections[j].dir != getOpDir(nodes[i].dir))
                        {
                            // dir free
                            if (boardModel.tileSet.IsTileWalkable(otherDirections[j].position) && pieceAndTurnController.FindPieceWithPosition(otherDirections[j].position) == null)
                            {
                                // not on water
                                if (!boardModel.GetTileEffectState(otherDirections[j].position).IsActive(TileEffect.Water))
                                {
                                    nodes[i] = otherDirections[j];
                                    if (!isCoveredByWizardTiles(nodes[i].position, boardModel))
                                    {
                                        boardModel.AddInfiniteTileLayer(TileEffect.Corruption, new TileRect(nodes[i].position));
                                    }
                                    madeTileCorruptFromDir = true;
                                    break;
                                }
                            }
                        }
                    }

                    // If neither side is usable, the head tries to continue forward under the same
                    // three conditions and stays put if that also fails.
                    if (!madeTileCorruptFromDir)
                    {
                        IntPoint2D forwardTile = getNextPosition(nodes[i]);
                        // dir free
                        if (boardModel.tileSet.IsTileWalkable(forwardTile))
                        {
                            // not on water
                            if (!boardModel.GetTileEffectState(forwardTile).IsActive(TileEffect.Water) && pieceAndTurnController.FindPieceWithPosition(forwardTile) == null)
                            {
                                nodes[i] = new CorruptionNode { position = forwardTile, dir = nodes[i].dir };
                                if (!isCoveredByWizardTiles(forwardTile, boardModel))
                                {
                                    boardModel.AddInfiniteTileLayer(TileEffect.Corruption, new TileRect(nodes[i].position));
                                }
                            }
                        }
                    }
                }
                else // no factors, then move forward at all times if possible otherwise turn in diff dir, if not the it is probably trapped
                {
                    // On this default path, a piece on the forward tile does not block the move;
                    // it only prevents the layer from being added.
                    IntPoint2D newPos = getNextPosition(nodes[i]);
                    // next pos free and not on water
                    if (boardModel.tileSet.IsTileWalkable(newPos) && !boardModel.GetTileEffectState(newPos).IsActive(TileEffect.Water))
                    {
                        nodes[i] = new CorruptionNode { position = newPos, dir = nodes[i].dir };
                        if (!isCoveredByWizardTiles(newPos, boardModel) && pieceAndTurnController.FindPieceWithPosition(newPos) == null)
                        {
                            boardModel.AddInfiniteTileLayer(TileEffect.Corruption, new TileRect(nodes[i].position));
                        }
                    }
                    else
                    {
                        // When the forward tile is blocked, the head turns to the first walkable,
                        // dry side tile; if neither qualifies, it stays where it is this turn.
                        List<CorruptionNode> otherDirections = getOtherDirections(nodes[i]);

                        for (int j = 0; j < otherDirections.Count; j++)
                        {
                            // dir free
                            if (boardModel.tileSet.IsTileWalkable(otherDirections[j].position))
                            {
                                // not on water
                                if (!boardModel.GetTileEffectState(otherDirections[j].position).IsActive(TileEffect.Water))
                                {
                                    nodes[i] = otherDirections[j];
                                    // The check uses the sideways tile the head has turned to.
                                    if (!isCoveredByWizardTiles(nodes[i].position, boardModel) && pieceAndTurnController.FindPieceWithPosition(nodes[i].position) == null)
                                    {
                                        boardModel.AddInfiniteTileLayer(TileEffect.Corruption, new TileRect(nodes[i].position));
                                    }
                                    break;
                                }
                            }

                        }
                    }
                }
            }

            // create new bracnhes that moveWithBranchFactor == true created
            for (int i = 0; i < newNodes.Count; i++)
            {
                // Branches on unwalkable or water tiles are dropped rather than added as heads.
                if (!boardModel.tileSet.IsTileWalkable(newNodes[i].position) || boardModel.GetTileEffectState(newNodes[i].position).IsActive(TileEffect.Water))
                {
                    continue;
                }
                nodes.Add(newNodes[i]);
                if (!isCoveredByWizardTiles(newNodes[i].position, boardModel) && pieceAndTurnController.FindPieceWithPosition(newNodes[i].position) == null)
                {
                    boardModel.AddInfiniteTileLayer(TileEffect.Corruption, new TileRect(newNodes[i].position));
                }
            }

            // Set on every call by an awake piece, whether or not any head moved.
            CurrentScore = 10;
        }

        private struct CorruptionNode
        {
            public IntPoint2D position;
            public Direction dir;
        }

        /// <summary>
        /// Unassigned is what getOpDir returns for any input other than the four compass values;
        /// getNextPosition leaves the position unchanged for it, and getOtherDirections returns no
        /// candidates.
        /// </summary>
        private enum Direction
        {
            N,
            S,
            E,
            W,
            Unassigned,
        }

        /// <summary>
        /// North increases y and east increases x; a head at (3, 4) facing N steps to (3, 5), and
        /// facing W to (2, 4).
        /// </summary>
        private IntPoint2D getNextPosition(CorruptionNode node)
        {
            IntPoint2D next = node.position;

            switch (node.dir)
            {
                case Direction.N:
                    next.y++;
                    break;
                case Direction.S:
                    next.y--;
                    break;
                case Direction.E:
                    next.x++;
                    break;
                case Direction.W:
                    next.x--;
                    break;
            }

            return next;
        }

        /// <summary>
        /// Returns the two perpendicular neighbours as nodes already facing away from the head: for
        /// a head at (3, 4) facing N, E at (4, 4) and then W at (2, 4). This order sets which side
        /// a turn tries first.
        /// </summary>
        private List<CorruptionNode> getOtherDirections(CorruptionNode node)
        {
            List<CorruptionNode> returnList = new List<CorruptionNode>();
            CorruptionNode nodeN = new CorruptionNode { dir = Direction.N, position = node.position };
            CorruptionNode nodeS = new CorruptionNode { dir = Direction.S, position = node.position };
            CorruptionNode nodeE = new CorruptionNode { dir = Direction.E, position = node.position };
            CorruptionNode nodeW = new CorruptionNode { dir = Direction.W, position = node.position };

            switch (node.dir)
            {
                case Direction.N:
                    nodeE.position = getNextPosition(nodeE);
                    returnList.Add(nodeE);
                    nodeW.position = getNextPosition(nodeW);
                    returnList.Add(nodeW);
                    break;
                case Direction.S:
                    nodeE.position = getNextPosition(nodeE);
                    returnList.Add(nodeE);
                    nodeW.position = getNextPosition(nodeW);
                    returnList.Add(nodeW);
                    break;
                case Direction.E:
                    nodeN.position = getNextPosition(nodeN);
                    returnList.Add(nodeN);
                    nodeS.position = getNextPosition(nodeS);
                    returnList.Add(nodeS);
                    break;
                case Direction.W:
                    nodeN.position = getNextPosition(nodeN);
                    returnList.Add(nodeN);
                    nodeS.position = getNextPosition(nodeS);
                    returnList.Add(nodeS);
                    break;
            }
            return returnList;
        }

        private Direction getOpDir(Direction d)
        {
            Direction op = Direction.Unassigned;
            switch (d)
            {
                case Direction.N:
                    op = Direction.S;
                    break;
                case Direction.S:
                    op = Direction.N;
                    break;
                case Direction.E:
                    op = Direction.W;
                    break;
                case Direction.W:
                    op = Direction.E;
                    break;
            }
            return op;
        }

        /// <summary>
        /// A tile counts as covered when any one of the three Wizard boss effects is active on it;
        /// every layer added by this behaviour is guarded by this check.
        /// </summary>
        private bool isCoveredByWizardTiles(IntPoint2D tile, BoardModel bm)
        {
            if (bm.GetTileEffectState(tile).IsActive(TileEffect.WizardBossReveal) || bm.GetTileEffectState(tile).IsActive(TileEffect.WizardBossRevealFOW) || bm.GetTileEffectState(tile).IsActive(TileEffect.WizardBossBlank))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Per-head probabilities compared against the two draws each turn: 0.1 to branch, and 0.25
        /// to turn when not branching.
        /// </summary>
        private float dirChangeFactor = 0.25f;
        private float branchFactor = 0.1f;

        /// <summary>
        /// Heads persist on the instance across calls, and this list only grows, since no head is
        /// ever removed.
        /// </summary>
        private List<CorruptionNode> nodes = new List<CorruptionNode>();

        private IRnd corruptionRng;
    }
}
