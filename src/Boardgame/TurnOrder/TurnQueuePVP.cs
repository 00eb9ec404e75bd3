/*
 * Keeps turn order for player-versus-player games as a single list of turn nodes, with an index
 * marking the piece whose turn it is. Sort arranges the list: living player pieces first, then
 * living non-player pieces, each group alternating between the starting team and the other team,
 * with dead pieces at the end. GetNextPiece advances the index, re-sorts whenever it wraps back to
 * the start, and skips dead pieces. A network-ID dictionary gives direct piece lookups. Removed
 * nodes are kept in a separate list so ownership lookups and migrations still reach them.
 * Serialization writes the current index followed by the node list, and deserialization rebuilds
 * the list and dictionary in that same order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.Data;

namespace Boardgame.TurnOrder
{
    public class TurnQueuePVP : ITurnQueue, IGameStateSerializable
    {
        /// <summary>
        /// Network ID to piece. AddPlayer, AddCreature and DeserializeFrom keep it in step with
        /// teamAll; Remove and Clear drop entries.
        /// </summary>
        readonly Dictionary<int, Piece> pieceIdMap = new Dictionary<int, Piece>(60);
        List<TurnNode> teamAll = new List<TurnNode>();
        /// <summary>
        /// Holds nodes taken out by Remove, so GetPlayerFromPieceId and MigratePlayerOwnership
        /// still see them. Clear leaves this list untouched.
        /// </summary>
        List<TurnNode> removedNodes = new List<TurnNode>();
        /// <summary>
        /// -1 means no turn has started yet; otherwise it is an index into teamAll.
        /// </summary>
        int currentIndex = -1;

        Team startingTeam;
        public bool InteractingWithNPCs { get; set; }

        /// <summary>
        /// Orders turn queue such that players of opposing teams alternate every turn.
        /// keepPlayerOrder True when order of pieces of each team is already reordered by player choice.
        /// False to avoid that e.g. turn order before and after reordering of pieces is not equal.
        /// </summary>
        /// <param name="keepPlayerOrder"></param>
        private void Sort(bool keepPlayerOrder)
        {
            // lists[0] collects player pieces and lists[1] non-player pieces; within each, [0] is
            // the starting team and [1] the other team.
            var lists = new[]
            {
                new[] { new List<TurnNode>(), new List<TurnNode>() },
                new[] { new List<TurnNode>(), new List<TurnNode>() },
            };

            var deadNodes = new List<TurnNode>();
            foreach (var node in teamAll)
            {
                // Dead nodes are kept but moved behind every living node.
                if (node.piece.IsDead())
                {
                    deadNodes.Add(node);
                    continue;
                }
                var team = node.piece.Team;
                // Every living piece needs a team, or it could not be placed on either side.
                if (team == Team.None) throw new Exception($"Piece {node.piece} has no team.");
                var listIndex = team == this.startingTeam ? 0 : 1;
                // With keepPlayerOrder, all players go into one bucket and their existing relative
                // order is kept. Otherwise they are split by team, so players A1, B1, A2, B2 with
                // team A starting come out A1, B1, A2, B2 whatever their earlier order.
                // Non-players are always split by team.
                if (node.piece.IsPlayer()) lists[0][keepPlayerOrder ? 0 : listIndex].Add(node);
                else lists[1][listIndex].Add(node);
            }

            teamAll.Clear();
            teamAll.AddRange(Interleave(lists[0][0], lists[0][1]));
            teamAll.AddRange(Interleave(lists[1][0], lists[1][1]));
            teamAll.AddRange(deadNodes);
        }

        private static IEnumerable<T> Interleave<T>(List<T> listA, List<T> listB)
        {
            // Alternates A and B, then appends the remainder of the longer list: A = [1,2,3] and B
            // = [x] yields 1, x, 2, 3.
            for (int ai = 0, bi = 0; ai < listA.Count || bi < listB.Count; ai++, bi++)
            {
                if (ai < listA.Count) yield return listA[ai];
                if (bi < listB.Count) yield return listB[bi];
            }
        }

        TurnNode GetTurnNodeByIndex(int i)
        {
            // An index past the end logs an error and returns null instead of throwing.
            if (i >= teamAll.Count)
            {
                string msg = string.Format("Turn node [{0}] doesn't exist, teamAll.Count is [{1}]", i, teamAll.Count);
                Prototyping.RG.LogError(this.GetType().Name, msg);
                return null;
            }
            return teamAll[i];
        }
        public Piece GetPieceByIndex(int i)
        {
            return GetTurnNodeByIndex(i)?.piece;
        }
        public Piece GetNextPiece()
        {
            // Before the first turn, the list is sorted once with the existing player order kept.
            if (this.currentIndex == -1)
            {
                // First turn
                Sort(true);
            }

            var teamPieceCount = GetTotalCount();
            // Stops after one pass over the list, so the method returns null when every piece is
            // dead.
            int tries = teamPieceCount;
            while (tries-- > 0)
            {
                this.currentIndex++;
                // Wrapping past the last node starts a new round at index 0 and re-sorts. With
                // four nodes and the index at 3, the next call moves to 4, wraps to 0, then sorts.
                if (this.currentIndex >= teamPieceCount)
                {
                    this.currentIndex = 0;
                    Sort(true);
                }

                var piece = GetCurrentPiece();
                if (!piece.IsDead()) return piece;
            }

            return null;
        }
        public bool SetCurrentPiece(int pieceId)
        {
            for (int i = 0; i < this.teamAll.Count; i++)
            {
                if (this.teamAll[i].id == pieceId)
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
        public Piece GetCurrentPiece()
        {
            return GetTurnNodeByIndex(this.currentIndex).piece;
        }

        public bool CurrentPieceIsLastInTurnOrder()
        {
            return this.currentIndex == (GetTotalCount() - 1);
        }
        public bool CurrentPieceIsFirstEnemy()
        {
            return false;
        }
        public bool IsPlayersTurn()
        {
            if (!HasCurrentPiece()) return false;
            return GetCurrentPiece().IsPlayer();
        }
        public void AddPlayer(PlayerId playerId, Piece piece)
        {
            // Teamless pieces are rejected here because Sort would throw on them later.
            if (piece.Team == Team.None) throw new Exception("PLAYER HAS NO TEAM. CANNOT ADD TO TURNQUEUE.");
            // The node is appended at the end; its place in the rotation is only decided at the
            // next Sort.
            this.teamAll.Add(new TurnNode(playerId, piece));
            this.pieceIdMap[piece.networkID] = piece;
            Piece.InvokeOnInventoryChanged(piece);
        }
        public void AddCreature(Piece piece)
        {
            if (piece.Team == Team.None) throw new Exception("ENEMY HAS NO TEAM. CANNOT ADD TO TURNQUEUE.");
            this.teamAll.Add(new TurnNode(PlayerId.Invalid, piece));
            this.pieceIdMap[piece.networkID] = piece;
            Piece.InvokeOnInventoryChanged(piece);
        }
        public Piece Remove(int pieceId)
        {
            for (int i = 0; i < this.teamAll.Count; i++)
            {
                if (this.teamAll[i].id == pieceId)
                {
                    bool wasCurrentPiece = i == this.currentIndex;
                    var piece = this.teamAll[i].piece;
                    this.removedNodes.Add(this.teamAll[i]);
                    this.teamAll.RemoveAt(i);
                    this.pieceIdMap.Remove(pieceId);
                    // Removing the current node, or one before it, shifts the index back one, so
                    // the next GetNextPiece lands on the piece that followed. With the index at 3,
                    // removing index 1 moves the old piece 3 to 2 and sets the index to 2.
                    // Removing index 0 while it is current wraps the index to the last node.
                    if (wasCurrentPiece || i < this.currentIndex)
                    {
                        this.currentIndex = GetPreviousIndex();
                    }
                    return piece;
                }
            }
            return null;
        }
        int GetPreviousIndex()
        {
            // Below zero wraps to the last index; at or past the count, the index resets to 0.
            int index = this.currentIndex - 1;
            if (index < 0)
            {
                index = GetTotalCount() - 1;
            }
            if (index >= GetTotalCount())
            {
                index = 0;
            }
            return index;
        }
        public Piece[] RemoveByPlayerId(PlayerId playerId)
        {
            // IDs are collected first and removed afterwards, because Remove shrinks teamAll
            // during the loop.
            var pieces = new List<Piece>();
            for (int i = 0; i < this.teamAll.Count; i++)
            {
                if (this.teamAll[i].player == playerId)
                {
                    pieces.Add(this.teamAll[i].piece);
                }
            }
            for (int i = 0; i < pieces.Count; i++)
            {
                Remove(pieces[i].networkID);
            }
            return pieces.ToArray();
        }
        public void Clear()
        {
            this.teamAll.Clear();
            this.pieceIdMap.Clear();
            this.currentIndex = -1;
        }
        /// <summary>
        /// Lists each node as optional "(you)" and "(current)" markers, a T-prefixed team number
        /// and the network ID. For example, "(current)T1 42 ".
        /// </summary>
        public string DebugTurnQueue(PlayerId playerId)
        {
            if (GetTotalCount() == 0)
            {
                return "Queue is 0 length";
            }
            var str = $"Num pieces: {GetTotalCount()}, queue: ";
            for (int i = 0; i < this.teamAll.Count; i++)
            {
                if (this.teamAll[i].player == playerId)
                {
                    str += "(you)";
                }
                if (i == this.currentIndex)
                {
                    str += "(current)";
                }
                if (this.teamAll[i].piece.Team != Team.None)
                {
                    str += "T" + (int)this.teamAll[i].piece.Team;
                }
                str += this.teamAll[i].piece.networkID + " ";
            }
            return str;
        }
        public Piece GetPiece(int pieceId)
        {
            this.pieceIdMap.TryGetValue(pieceId, out var piece);
            return piece;
        }
        public bool TryFindPieceWithPosition(IntPoint2D tilePos, out Piece piece)
        {
            foreach (var n in this.teamAll)
            {
                // ContainsTile matches any tile a piece covers. Dead pieces are included, and the
                // first match in turn order wins.
                if (n.piece.gridPos.ContainsTile(tilePos))
                {
                    piece = n.piece;
                    return true;
                }
            }
            piece = null;
            return false;
        }
        public Dictionary<IntPoint2D, Piece> GetPiecePositionMap()
        {
            var map = new Dictionary<IntPoint2D, Piece>(teamAll.Count, new IntPoint2DComparer());
            foreach (var n in teamAll)
            {
                // Keyed on each piece's min corner tile only; when two pieces share one, the
                // earlier node in turn order is kept.
                if (!map.ContainsKey(n.piece.gridPos.min))
                {
                    map.Add(n.piece.gridPos.min, n.piece);
                }
            }
            return map;
        }
        public PlayerId GetPlayerFromPieceId(int pieceId)
        {
            for (int i = 0; i < this.teamAll.Count; i++)
            {
                if (this.teamAll[i].piece.networkID == pieceId)
                {
                    return this.teamAll[i].player;
                }
            }
            // Falls back to removed nodes, so the owner of a piece that has already left the queue
            // can still be found.
            for (int i = 0; i < this.removedNodes.Count; i++)
            {
                if (this.removedNodes[i].piece.networkID == pieceId)
                {
                    return this.removedNodes[i].player;
                }
            }
            return PlayerId.Invalid;
        }
        public List<Piece> GetPiecesByPlayerId(PlayerId playerId)
        {
            var pieces = new List<Piece>();
            for (int i = 0; i < this.teamAll.Count; i++)
            {
                if (this.teamAll[i].player == playerId)
                {
                    pieces.Add(this.teamAll[i].piece);
                }
            }
            return pieces;
        }
        public int GetTurnOrderForPiece(int pieceId)
        {
            var totalCount = GetTotalCount();
            for (int i = 0; i < totalCount; i++)
            {
                // The result is the piece's current position in turn order, which changes whenever
                // Sort runs.
                if (GetTurnNodeByIndex(i).id == pieceId)
                {
                    return i;
                }
            }
            return -1;
        }
        public PlayerId GetCurrentPlayer()
        {
            if (this.currentIndex == -1)
            {
                // Can happen when playing a scenario which immediately "dies", eg, loading an error scene.
                return PlayerId.Invalid;
            }
            // An index beyond the list gives Invalid rather than an exception.
            var tn = GetTurnNodeByIndex(this.currentIndex);
            if (tn == null) return PlayerId.Invalid;
            return tn.player;
        }

        public bool IsCurrentPiece(int pieceId)
        {
            if (this.currentIndex == -1)
            {
                return false;
            }
            var piece = GetCurrentPiece();
            if (piece == null) return false;
            return piece.networkID == pieceId;
        }
        public bool IsPlayerTurn(PlayerId playerId)
        {
            return GetCurrentPlayer() == playerId;
        }
        public Piece[] GetPieces(Func<Piece, bool> predicate)
        {
            var pieces = new List<Piece>();
            var n = GetTotalCount();
            for (var i = 0; i < n; i++)
            {
                var piece = GetPieceByIndex(i);
                if (predicate(piece)) pieces.Add(piece);
            }
            return pieces.ToArray();
        }
        public Piece FindFirstPiece(Func<Piece, bool> pred)
        {
            var n = GetTotalCount();
            for (var i = 0; i < n; i++)
            {
                var piece = GetPieceByIndex(i);
                if (pred(piece)) return piece;
            }
            return null;
        }
        public void ForEachPiece(Action<Piece> action)
        {
            foreach (var tn in teamAll)
            {
                action(tn.piece);
            }
        }
        public int GetPlayerCount()
        {
            var playerCount = 0;
            for (int i = 0; i < this.teamAll.Count; i++)
            {
                if (this.teamAll[i].piece != null && this.teamAll[i].piece.IsPlayer())
                {
                    playerCount++;
                }
            }
            return playerCount;
        }
        public int GetTotalCount()
        {
            return this.teamAll.Count;
        }

        public int GetBotsCount()
        {
            return 0;
        }

        public int GetEnemyCount()
        {
            return 0;
        }
        public bool HasPlayer(PlayerId playerId)
        {
            for (int i = 0; i < this.teamAll.Count; i++)
            {
                if (this.teamAll[i].player == playerId) return true;
            }
            return false;
        }

        public void SerializeTo(GameStateBinaryWriter writer)
        {
            // Writes the current index before the nodes; DeserializeFrom reads them back in the
            // same order.
            writer.Write(this.currentIndex);
            writer.Debug("Serializing team1");
            writer.Write(this.teamAll);
        }

        public void DeserializeFrom(BinaryReader reader, int numPiecesToDeserialize, IPieceConfigProvider pieceConfigProvider)
        {
            Clear();
            // The caller supplies the piece count because the stream holds only the index followed
            // by the nodes.
            this.currentIndex = reader.ReadInt32();

            for (int i = 0; i < numPiecesToDeserialize; i++)
            {
                var node = TurnNode.Deserialize(reader, pieceConfigProvider);
                int pieceId = node.piece.networkID;
                this.teamAll.Add(node);
                this.pieceIdMap[pieceId] = node.piece;
                // Fires the same inventory-changed notification as AddPlayer and AddCreature for
                // every restored piece.
                Piece.InvokeOnInventoryChanged(node.piece);
            }
        }
        public List<Piece> GetPlayerPieces()
        {
            var players = new List<Piece>();
            var n = teamAll.Count;
            for (int i = 0; i < n; i++)
            {
                var piece = teamAll[i].piece;
                if (piece == null) continue;
                if (piece.IsPlayer()) players.Add(piece);
            }
            return players;
        }

        public List<Piece> GetPlayerPiecesInTeam(Team team)
        {
            var players = new List<Piece>();
            var n = teamAll.Count;
            for (int i = 0; i < n; i++)
            {
                var piece = teamAll[i].piece;
                if (piece == null) continue;
                if (!piece.IsPlayer()) continue;
                if (piece.Team == team) players.Add(piece);
            }
            return players;
        }

        public List<Piece> GetTeamPieces(Team team)
        {
            var pieces = new List<Piece>();
            foreach (var node in teamAll)
            {
                var piece = node.piece;
                if (piece == null) continue;
                if (piece.Team == team) pieces.Add(piece);
            }
            return pieces;
        }

        public Piece GetPreviousPiece(Piece piece)
        {
            return null;
        }

        public void RearrangePlayerPieces(int[] pieceIdsNewOrder)
        {
        }
        public void RestartTurnQueue(Team startingTeam)
        {
            this.startingTeam = startingTeam;
            // Sorting without keeping player order places the first living player of the starting
            // team, if there is one, at index 0 for the new round.
            this.currentIndex = 0;
            Sort(false);
        }

        public bool HasAnyPlayer()
        {
            for (int i = 0; i < this.teamAll.Count; i++)
            {
                if (this.teamAll[i].piece != null
           && this.teamAll[i].piece.IsPlayer()) return true;
            }
            return false;
        }

        public List<TurnNode> TurnList => this.teamAll;

        public void MigratePlayerOwnership(PlayerId fromPlayerId, PlayerId toPlayerId)
        {
            for (int i = 0; i < this.teamAll.Count; i++)
            {
                if (this.teamAll[i].player == fromPlayerId)
                {
                    this.teamAll[i].player = toPlayerId;
                }
            }
            // Removed nodes are migrated as well, so ownership lookups for pieces already taken
            // out of the queue stay consistent.
            for (int i = 0; i < this.removedNodes.Count; i++)
            {
                if (this.removedNodes[i].player == fromPlayerId)
                {
                    this.removedNodes[i].player = toPlayerId;
                }
            }
        }
    }
}
