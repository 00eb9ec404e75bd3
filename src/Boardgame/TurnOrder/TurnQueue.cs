/*
 * Holds every piece that takes turns, in turn order, and tracks whose turn it is through an index
 * into that list. When a round starts the list is sorted by the piece config's TurnPriority, then
 * by team. New players go at the end of the leading run of players and player-owned minions. Other
 * creatures go right after their owner or by that same ordering. A dictionary keyed by networkID
 * mirrors the list for direct lookups, and removals step the index back so the next advance lands
 * on the right piece.
 */
using Boardgame.BoardEntities;
using Boardgame.Data;
using System;
using System.Collections.Generic;
using System.IO;

namespace Boardgame.TurnOrder
{
    public class TurnQueue : ITurnQueue, IGameStateSerializable
    {
        public bool InteractingWithNPCs { get; set; }

        /// <summary>
        /// A bubble sort that swaps adjacent nodes only when the left compares greater, so nodes
        /// with equal priority and team keep their current relative order; passes repeat until one
        /// makes no swap.
        /// </summary>
        private void Sort()
        {
            bool isSorted = false;
            while (!isSorted)
            {
                isSorted = true;
                for (int i = 0; i < this.turnNodes.Count - 1; i++)
                {
                    if (TurnQueue.SortCompare(this.turnNodes[i], this.turnNodes[i + 1]) > 0)
                    {
                        TurnNode temp = this.turnNodes[i + 1];
                        this.turnNodes[i + 1] = this.turnNodes[i];
                        this.turnNodes[i] = temp;
                        isSorted = false;
                    }
                }
            }
            return;
        }

        /// <summary>
        /// Orders by the piece config's TurnPriority, then by Team, both ascending; a negative
        /// result means left takes its turn first.
        /// </summary>
        private static int SortCompare(TurnNode left, TurnNode right)
        {
            int compareResult = left.piece.GetPieceConfig().TurnPriority.CompareTo(right.piece.GetPieceConfig().TurnPriority);
            if (compareResult != 0)
            {
                return compareResult;
            }

            return left.piece.Team.CompareTo(right.piece.Team);
        }
		
		public Piece GetPieceByIndex(int i)
		{
			return turnNodes[i].piece;
		}

        /// <summary>
        /// A piece counts as a minion when its AI memory's associated piece ID resolves through
        /// pieceIdMap to a player piece. An owner not in this queue does not count, and a piece
        /// without AI is never a minion.
        /// </summary>
        private bool IsPlayerOrMinion(Piece piece)
        {
            if (piece.IsPlayer())
            {
                return true;
            }

            var ai = piece.pieceAI;
            if (ai == null)
            {
                return false;
            }

            var owner = GetPiece(piece.pieceAI.memory.AssociatedPiece);
            if (owner != null && owner.IsPlayer())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Advances currentIndex, wrapping to 0 and re-sorting when it runs past the end, and skips
        /// dead pieces. At most one step per node is tried, so an empty queue or one where every
        /// piece is dead returns null. For example, with four nodes, current index 2 and node 3
        /// dead, it steps to 3, skips it, sorts, wraps to 0 and returns node 0.
        /// </summary>
        public Piece GetNextPiece()
        {
            // Index -1 means no turn has started, so the first call sorts before stepping to index
            // 0.
            if(this.currentIndex == -1)
                this.Sort();

            int numNode = this.GetTotalCount();
            int countTurn = numNode;
            while (countTurn-- > 0)
            {
                this.currentIndex++;
                if (this.currentIndex >= numNode)
                {
                    this.currentIndex = 0;
                    this.Sort();
                }

                var nextNode = this.GetCurrentPiece();
                if (!nextNode.IsDead())
                {
                    return nextNode;
                }
            }

			return null;
		}

        /// <summary>
        /// Jumps straight to the piece without sorting or checking whether it is dead; an absent ID
        /// returns false and keeps the index.
        /// </summary>
        public bool SetCurrentPiece(int pieceId)
        {
            for (int i = 0; i < turnNodes.Count; i++)
            {
                TurnNode node = turnNodes[i];
                if (node.id == pieceId)
                {
                    this.currentIndex = i;
                    return true;
                }
            }

            return false;
        }

        public int GetCurrentIndex()
        {
            return this.currentIndex;
        }

        public bool HasCurrentPiece()
        {
            return this.currentIndex > -1;
        }

        /// <summary>
        /// Indexes without a bounds check, so it needs HasCurrentPiece to be true and the index to
        /// lie inside turnNodes.
        /// </summary>
        public Piece GetCurrentPiece()
        {
            return this.turnNodes[this.currentIndex].piece;
        }

        public bool CurrentPieceIsFirstInTurnOrder()
        {
            return this.currentIndex == 0;
        }

        public bool CurrentPieceIsLastInTurnOrder()
        {
            return this.currentIndex == (this.GetTotalCount() - 1);
        }

        /// <summary>
        /// Scans from the end for the last player piece and compares its index with the current
        /// one; false when the queue holds no player.
        /// </summary>
        public bool CurrentPieceIsLastPlayerInTurnOrder()
        {
            for (int i = this.turnNodes.Count - 1; i >= 0; i--)
            {
                if (this.turnNodes[i].piece.IsPlayer())
                {
                    return this.currentIndex == i;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Compares against the first Team.Two piece in turn order; false when there is none.
        /// </summary>
        public bool CurrentPieceIsFirstEnemy()
        {
            for (int i = 0; i < this.turnNodes.Count; i++)
            {
                if (this.turnNodes[i].piece.Team == Team.Two)
                {
                    return i == this.currentIndex;
                }
            }

            return false;
        }

        public bool IsPlayersTurn()
        {
            if (!this.HasCurrentPiece()) return false;
            return this.GetCurrentPiece().IsPlayer();
        }
        
        /// <summary>
        /// Inserts at the first node that is neither a player nor a player-owned minion, so with
        /// [P1, minion of P1, E1] the new player lands at index 2, before E1. The list is not
        /// re-sorted and currentIndex is not moved.
        /// </summary>
        public void AddPlayer(PlayerId playerId, Piece piece)
        {
            TurnNode node = new TurnNode(playerId, piece);
            int index = 0;
            for (; index < this.turnNodes.Count; index++)
            {
                var currentNode = this.turnNodes[index];
                if (!this.IsPlayerOrMinion(currentNode.piece))
                {
                    break;
                }
            }

            this.turnNodes.Insert(index, node);
            // The map is filled before the inventory-changed event is raised, so GetPiece already
            // finds the piece by then.
            this.pieceIdMap[piece.networkID] = piece;
            Piece.InvokeOnInventoryChanged(piece);
        }

        /// <summary>
        /// Stops either right after the node whose ID is the creature's owner, or at the first node
        /// the creature sorts before, whichever comes first; with neither it goes to the end. A
        /// creature without AI uses owner ID -1, so only the ordering applies. The ordering check
        /// runs at each node before the owner is reached, so a node ahead of the owner that sorts
        /// after the creature takes it in front of its owner.
        /// </summary>
        public void AddCreature(Piece piece)
        {
            int ownerId = piece.pieceAI?.memory.AssociatedPiece ?? -1;
            int index = 0;
            TurnNode node = new TurnNode(PlayerId.Invalid, piece);
            for (; index < this.turnNodes.Count; index++)
            {
                var currentNode = this.turnNodes[index];
                var currentPiece = currentNode.piece;
                if (currentPiece.networkID == ownerId)
                {
                    index++;
                    break;
                }
                
                if (SortCompare(node, currentNode) < 0)
                {
                    break;
                }
            }

            this.turnNodes.Insert(index, node);
            this.pieceIdMap[piece.networkID] = piece;
            Piece.InvokeOnInventoryChanged(piece);
        }

        /// <summary>
        /// Removes the first node with the ID from both the list and pieceIdMap. If that node was
        /// the current one or came before it, the index steps back one, so the next advance lands
        /// on the piece that followed. With current 3, removing index 1 gives 2, still the same
        /// piece; removing index 3 gives 2, so the next advance reaches the node that had been at
        /// 4.
        /// </summary>
        public Piece Remove(int pieceId)
        {
            for (int i = 0; i < this.turnNodes.Count; i++)
            {
                var node = this.turnNodes[i];
                if (node.id == pieceId)
                {
                    bool removingTheCurrentPiece = i == this.currentIndex;
                    Piece result = node.piece;
                    this.turnNodes.RemoveAt(i);
                    this.pieceIdMap.Remove(pieceId);

                    if (removingTheCurrentPiece || i < this.currentIndex)
                    {
                        this.currentIndex = this.GetPreviousIndex();
                    }
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Works from the count after removal; stepping back from 0 wraps to the last index, so the
        /// next advance wraps to 0 and re-sorts. When the list is now empty the result is -1, which
        /// reads as no current turn.
        /// </summary>
        private int GetPreviousIndex()
        {
            int previousIndex = this.currentIndex - 1;
            if (previousIndex < 0)
                previousIndex = this.GetTotalCount() - 1;
            if (previousIndex >= this.GetTotalCount())
                previousIndex = 0;
            return previousIndex;
        }

        public Piece[] RemoveByPlayerId(PlayerId playerId)
        {
            var results = new List<Piece>();
            foreach (var node in this.turnNodes)
            {
                if (node.player == playerId)
                {
                    results.Add(node.piece);
                }   
            }

            // Pieces are gathered first and removed in this second loop, since Remove changes
            // turnNodes and would break the foreach above.
            for (int i = 0; i < results.Count; i++)
            {
                this.Remove(results[i].networkID);
            }
            return results.ToArray();
        }

        public void Clear()
        {
            this.turnNodes.Clear();
            this.pieceIdMap.Clear();
            // -1 marks that no turn is in progress, so the next GetNextPiece sorts and starts from
            // the first node.
            this.currentIndex = -1;
        }

        public string DebugTurnQueue(PlayerId playerId)
        {
            if (this.GetTotalCount() == 0)
            {
                return "Queue is 0 length";
            }

            string queue = string.Format("Num pieces: {0}, queue: ", this.GetTotalCount());
            for (int i = 0; i < this.turnNodes.Count; i++)
            {
                TurnNode node = this.turnNodes[i];
                if (node.player == playerId)
                {
                    queue += "(you)";
                }

                if (i == this.currentIndex)
                {
                    queue += "(current)";
                }

                if (node.piece.IsPlayer())
                {
                    queue += "P";
                }
                else if (node.piece.Team == Team.One)
                {
					queue += "B";
                }
                else if (node.piece.Team == Team.Two)
                {
					queue += "E";
                }

                queue += node.piece.networkID + "(" + node.piece.Team + ") - ";
            }

            return queue;
        }

        /// <summary>
        /// Looks up pieceIdMap directly instead of scanning the list; unknown IDs give null.
        /// </summary>
        public Piece GetPiece(int pieceId)
        {
            this.pieceIdMap.TryGetValue(pieceId, out var result);
            return result;
        }

        /// <summary>
        /// Returns the first node in turn order whose grid area covers the tile, which for a
        /// multi-tile piece need not be its min corner.
        /// </summary>
        public bool TryFindPieceWithPosition(IntPoint2D tilePos, out Piece piece)
        {
            foreach (var node in this.turnNodes)
            {
                if (node.piece.gridPos.ContainsTile(tilePos))
                {
                    piece = node.piece;
                    return true;
                }
            }

            piece = null;
            return false;
        }

        /// <summary>
        /// Keys each piece by its grid area's min tile only; when two pieces share that tile the
        /// earlier one in turn order is kept.
        /// </summary>
        public Dictionary<IntPoint2D, Piece> GetPiecePositionMap()
        {
            var positionMap = new Dictionary<IntPoint2D, Piece>(this.turnNodes.Count, new IntPoint2DComparer());

            foreach (var node in this.turnNodes)
            {
                if (!positionMap.ContainsKey(node.piece.gridPos.min))
                    positionMap.Add(node.piece.gridPos.min, node.piece);
            }

            return positionMap;
        }

        /// <summary>
        /// Creatures added through AddCreature carry PlayerId.Invalid, the same result as an
        /// unknown ID.
        /// </summary>
        public PlayerId GetPlayerFromPieceId(int pieceId)
        {
            foreach (TurnNode node in this.turnNodes)
            {
                if (node.piece.networkID == pieceId)
                {
                    return node.player;
                }
            }

            return PlayerId.Invalid;
        }


        public List<Piece> GetPiecesByPlayerId(PlayerId playerId)
        {
            var result = new List<Piece>();
            foreach (var node in this.turnNodes)
            {
                if (node.player == playerId)
                    result.Add(node.piece);
            }

            return result;
        }

        public int GetTurnOrderForPiece(int pieceId)
        {
            for (int i = 0; i < this.turnNodes.Count; i++)
            {
                TurnNode node = this.turnNodes[i];
                if (node.id == pieceId)
                {
                    return i;
                }
            }
            
            return -1;
        }

        /// <summary>
        /// Guards both the no-turn index and an index past the end, logging the latter, and returns
        /// PlayerId.Invalid in either case.
        /// </summary>
        public PlayerId GetCurrentPlayer()
        {
            if (this.currentIndex == -1)
            {
                return PlayerId.Invalid;
            }

            if (this.currentIndex >= this.turnNodes.Count)
            {
                Prototyping.RG.LogError(this.GetType().Name, $"currentIndex is set to [{this.currentIndex}] but turnNodes size is [{this.turnNodes.Count}]");
                return PlayerId.Invalid;
            }
            TurnNode node = this.turnNodes[this.currentIndex];
            return node.player;
        }

        public bool IsCurrentPiece(int pieceId)
        {
            if (this.currentIndex == -1)
                return false;
            Piece piece = this.GetCurrentPiece();
            if (piece == null)
                return false;
            return piece.networkID == pieceId;
        }

        public bool IsPlayerTurn(PlayerId playerId)
        {
            return this.GetCurrentPlayer() == playerId;
        }

        public Piece[] GetPieces(Func<Piece, bool> predicate)
        {
            var result = new List<Piece>();
            for (int i = 0, count = this.GetTotalCount(); i < count; i++)
            {
                var piece = turnNodes[i].piece;
                if (predicate(piece))
                    result.Add(piece);
            }

            return result.ToArray();
        }

        public Piece FindFirstPiece(Func<Piece, bool> pred)
        {
            for (int i = 0, count = this.GetTotalCount(); i < count; i++)
            {
                var piece = turnNodes[i].piece;
                if (pred(piece))
                {
                    return piece;
                }
            }
            
            return null;
        }

        public void ForEachPiece(Action<Piece> action)
        {
            foreach (var node in this.turnNodes)
            {
                action(node.piece);
            }
		}

        public int GetPlayerCount()
        {
            int count = 0;
            foreach (var node in this.turnNodes)
            {
                if (node.piece.IsPlayer())
                {
                    ++count;
                }
            }
            return count;
        }

        public int GetTotalCount()
        {
            return this.turnNodes.Count;
        }

        public int GetBotsCount()
        {
            int count = 0;
            foreach (var node in this.turnNodes)
            {
                if (node.piece.IsBot())
                {
                    ++count;
                }
            }
            return count;
        }


        public int GetEnemyCount()
        {
            int count = 0;
            foreach (var node in this.turnNodes)
            {
                if (node.piece.Team == Team.Two)
                {
                    ++count;
                }
            }
            return count;
        }

        public bool HasPlayer(PlayerId playerId)
        {
            foreach (var node in this.turnNodes)
            {
                if (node.player == playerId)
                {
                    return true;
                }
            }

            return false;
        }
        
        public void SerializeTo(GameStateBinaryWriter writer)
        {
            // Writes currentIndex before the nodes; DeserializeFrom reads the index and then the
            // number of nodes its caller passes in, not a count from the stream.
            writer.Write(this.currentIndex);

            writer.Debug("turnNodes");
            writer.Write(this.turnNodes);
        }

        public void DeserializeFrom(BinaryReader reader, int numPiecesToDeserialize, IPieceConfigProvider pieceConfigProvider)
        {
            // Clear empties the list and map and resets the index, which the saved index then
            // overwrites.
            this.Clear();
            this.currentIndex = reader.ReadInt32();

            for (int i = 0; i < numPiecesToDeserialize; i++)
            {
                var node = TurnNode.Deserialize(reader, pieceConfigProvider);
                this.turnNodes.Add(node);
                this.pieceIdMap[node.piece.networkID] = node.piece;
            }
            
            // Inventory events are raised only after every node is loaded, so each piece is
            // already in pieceIdMap; a repeated ID keeps the last piece read.
            foreach (var piece in this.pieceIdMap.Values)
            {
                Piece.InvokeOnInventoryChanged(piece);
            }
        }

        public List<Piece> GetPlayerPieces()
        {
            List<Piece> retVal = new List<Piece>();

            foreach (var turnNode in turnNodes)
            {
                var p = turnNode.piece;
                if (p != null && p.IsPlayer())
                    retVal.Add(p);
            }

            return retVal;
        }
        
        public List<Piece> GetPlayerPiecesInTeam(Team team)
        {
            List<Piece> retVal = new List<Piece>();

            foreach (var turnNode in turnNodes)
            {
                var p = turnNode.piece;
                if (p != null && p.IsPlayer() && p.Team == team)
                    retVal.Add(p);
            }

            return retVal;
        }

        public List<Piece> GetTeamPieces(Team team)
        {
            var retVal = new List<Piece>();

            foreach (var turnNode in turnNodes)
            {
                var p = turnNode.piece;
                if (p != null && p.Team == team)
                    retVal.Add(p);
            }

            return retVal;
        }

        /// <summary>
        /// Starts from the last node so the first node's previous wraps to the last; a piece not in
        /// the queue gives null. Matching uses == on the piece, not networkID.
        /// </summary>
        public Piece GetPreviousPiece(Piece piece)
        {
            Piece previous = null;
            if (this.turnNodes.Count > 0)
            {
                previous = this.turnNodes[this.turnNodes.Count - 1].piece;
            }

            foreach (var node in this.turnNodes)
            {
                Piece n = node.piece;
                if (n == piece)
                {
                    return previous;
                }

                previous = n;
            }
            return null;
        }

        /// <summary>
        /// Collects players and player-owned minions in current order and moves the listed IDs to
        /// the front of that group in the given order; unlisted ones follow in their old order.
        /// Each node is then taken out and re-added, which puts players at the end of the player
        /// block and minions right after their owner. With A, m (minion of A), B and order [B, A],
        /// the result is B, A, m, assuming m does not sort ahead of B. Nodes leave turnNodes but
        /// not pieceIdMap, so owners still resolve.
        /// </summary>
        public void RearrangePlayerPieces(int[] pieceIdsNewOrder)
        {
            var playerNodes = new List<TurnNode>();

            foreach (var node in this.turnNodes)
            {
                if (this.IsPlayerOrMinion(node.piece))
                {
                    playerNodes.Add(node);
                }
            }

            // The pieces must be removed and re-added in the reverse order that they should appear in the queue.
            for (int i = pieceIdsNewOrder.Length - 1; i >= 0; i--)
            {
                var node = playerNodes.Find(t => t.id == pieceIdsNewOrder[i]);

                // An unknown ID is logged and skipped, and the rest of the order is still applied.
                if (node == null)
                {
                    UnityEngine.Debug.LogError($"TurnQueue.RearrangePlayerPieces: pieceIdsNewOrder contained invalid player piece ID {pieceIdsNewOrder[i]}.");
                    continue;
                }

                playerNodes.Remove(node);
                playerNodes.Insert(0, node);
            }

            foreach (var node in playerNodes)
            {
                this.turnNodes.Remove(node);

                if (node.piece.IsPlayer())
                {
                    this.AddPlayer(node.player, node.piece);
                }
                else
                {
                    this.AddCreature(node.piece);
                }
            }
        }

        public bool HasAnyPlayer()
        {
            foreach (var node in this.turnNodes)
            {
                Piece piece = node.piece;
                if (piece != null && piece.IsPlayer())
                {
                    return true;
                }
            }

            return false;
        }

		/// <summary>
		/// Exposes the live backing list, not a copy, so changes made through it bypass pieceIdMap.
		/// </summary>
		public List<TurnNode> TurnList => this.turnNodes;

        public void MigratePlayerOwnership(PlayerId fromPlayerId, PlayerId toPlayerId)
        {
        }

        /// <summary>
        /// Every piece here is also in pieceIdMap under its networkID; adding, removing and loading
        /// update both together.
        /// </summary>
        private readonly List<TurnNode> turnNodes = new List<TurnNode>(50);
        private readonly Dictionary<int, Piece> pieceIdMap = new Dictionary<int, Piece>(60);
        /// <summary>
        /// -1 means no turn has started; any other value is an index into turnNodes.
        /// </summary>
        private int currentIndex = -1;
    }
}
