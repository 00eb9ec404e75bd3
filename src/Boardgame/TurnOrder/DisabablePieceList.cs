/*
 * Keeps an ordered set of board pieces, each with an on/off flag, and answers lookups either over
 * every piece or over only the enabled ones. The pieces and their flags sit in two parallel lists
 * that share indices. A third list caches the enabled pieces in the same order. It is rebuilt
 * lazily, only when a read finds it marked dirty after an add, remove, clear, flag change or load.
 * Lookups go by networkID with a linear scan, and the whole state, flags included, can be written
 * to and read back from a game-state stream.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Boardgame.BoardEntities;
using Boardgame.Data;

namespace Boardgame.TurnOrder
{
    public class DisabablePieceList : IGameStateSerializable
    {
        public DisabablePieceList()
        {
            this.nodes = new List<Piece>();
            this.enabled = new List<bool>();
            this.cache = new List<Piece>();
        }

        /// <summary>
        /// Rebuilds the enabled-only list by walking nodes and enabled together; for example nodes
        /// [A,B,C] with flags [true,false,true] gives cache [A,C]. The dirty flag is cleared first,
        /// and when it is already clear the existing cache is reused untouched.
        /// </summary>
        void UpdateCache()
        {
            if (this.cacheDirty)
            {
                this.cacheDirty = false;
                cache.Clear();
                for (int i = 0; i < this.nodes.Count; i++)
                {
                    if (this.enabled[i])
                    {
                        cache.Add(this.nodes[i]);
                    }
                }
            }
        }
        
        /// <summary>
        /// Counts only enabled pieces; disabled ones still in the list are left out, so this can be
        /// smaller than the count Debug reports.
        /// </summary>
        public int Count
        {
            get
            {
                UpdateCache();
                return this.cache.Count;
            }
        }

        public void Add(Piece piece)
        {
            this.cacheDirty = true;
            this.nodes.Add(piece);
            // A new piece starts enabled, and its flag is appended at the same index as the piece
            // so the two lists stay aligned.
            this.enabled.Add(true);
        }

        /// <summary>
        /// Searches every piece, disabled ones included, and removes the first match from both
        /// parallel lists at the same index; returns null and leaves the cache untouched when no
        /// piece has that ID.
        /// </summary>
        public Piece Remove(int pieceId)
        {
            Prototyping.RG.Log("NonTurnQueue.remove(" + pieceId + ")");
            for (int i = 0; i < this.nodes.Count; i++)
            {
                if (this.nodes[i].networkID == pieceId)
                {
                    this.cacheDirty = true;
                    Piece result = this.nodes[i];
                    this.nodes.RemoveAt(i);
                    this.enabled.RemoveAt(i);
                    return result;
                }
            }
            return null;
        }

        public void Clear()
        {
            Prototyping.RG.Log("NonTurnQueue.Clear()");

            this.cacheDirty = true;
            this.nodes.Clear();
            this.enabled.Clear();
            this.cache.Clear();
        }

        /// <summary>
        /// By default only enabled pieces are searched, so a disabled piece yields null unless
        /// includeDisabledPieces is true; the first match in list order wins.
        /// </summary>
        public Piece GetPiece(int pieceId, bool includeDisabledPieces = false)
        {
            var searchedPieces = this.nodes;
            if (!includeDisabledPieces)
            {
                UpdateCache();
                searchedPieces = this.cache;
            }

            for (int i = 0; i < searchedPieces.Count; i++)
            {
                if (searchedPieces[i].networkID == pieceId)
                {
                    return searchedPieces[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Uses the default GetPiece, so a piece that is present but disabled reports false.
        /// </summary>
        public bool HasPiece(int pieceId)
        {
            return this.GetPiece(pieceId) != null;
        }

        /// <summary>
        /// Returns the first enabled piece, in insertion order, whose grid area covers the tile;
        /// disabled pieces are never matched.
        /// </summary>
        public Piece GetPieceAtTile(IntPoint2D tile)
        {
            this.UpdateCache();
            for (int i = 0; i < this.cache.Count; i++)
            {
                if (cache[i].gridPos.ContainsTile(tile))
                {
                    return cache[i];
                }
            }
            
            return null;
        }

        public Piece FindFirst(Func<Piece, bool> pred)
        {
            this.UpdateCache();
            for (int i = 0; i < this.cache.Count; i++)
            {
                if (pred(this.cache[i]))
                {
                    return this.cache[i];
                }
            }
            
            return null;
        }
        
        public Piece[] GetPieces(Func<Piece, bool> pred)
        {
            var pieces = new List<Piece>();
            this.UpdateCache();
            for (int i = 0; i < this.cache.Count; i++)
            {
                if (pred(this.cache[i]))
                {
                    pieces.Add(this.cache[i]);
                }
            }

            return pieces.ToArray();
        }

        [Obsolete("ForEachActivePiece allocates if the lambda captures. Use a foreach over DisabledPieceList.ActivePieces() instead.")]
        public void ForEachActivePiece(Action<Piece> action)
        {
            this.UpdateCache();

            var nodesCount = this.cache.Count;
            
            for (int i = 0; i < nodesCount; i++)
            {
                action(this.cache[i]);
            }
        }

        public string Debug()
        {
            // The header count and the listed pieces cover all pieces, disabled ones included.
            string result = "Number of NonTurnQueue pieces: " + this.nodes.Count + "\n";
            foreach (Piece piece in this.Pieces())
            {
                result += string.Format("   piece {0}, at position {1}, with id {2}\n", piece, piece.gridPos.min, piece.networkID);
            }

            return result;
        }

        [Obsolete("ForEachPiece allocates if the lambda captures. Use a foreach over DisabledPieceList.Pieces() instead.")]
        public void ForEachPiece(Action<Piece> action)
        {
            // Visits every piece, enabled or not, in insertion order.
            for (int count = this.nodes.Count, i = 0; i < count; i++)
            {
                action(this.nodes[i]);
            }
        }

        /// <summary>
        /// An unknown ID returns false, the same answer as for a disabled piece.
        /// </summary>
        public bool GetIsEnabled(int pieceId)
        {
            for (int i = 0; i < this.nodes.Count; i++)
            {
                if (this.nodes[i].networkID == pieceId)
                {
                    return this.enabled[i];
                }
            }

            return false;
        }

        public void SetIsEnabled(int pieceId, bool isEnabled)
        {
            // The cache is marked dirty before the search, so even an ID that is not found forces
            // a rebuild on the next read.
            this.cacheDirty = true;
            for (int i = 0; i < this.nodes.Count; i++)
            {
                if (this.nodes[i].networkID == pieceId)
                {
                    this.enabled[i] = isEnabled;
                    return;
                }
            }
        }

        public void SerializeTo(GameStateBinaryWriter writer)
        {
            Prototyping.RG.Log("Serialize", " >> NonTurnqueue.SerializeTo(), number of items: " + nodes.Count);
            // Writes the count, then for each piece the piece followed by its flag;
            // DeserializeFrom reads back in exactly this order.
            writer.Write(nodes.Count);
            for (int i = 0; i < nodes.Count; i++)
            {
                writer.Debug("static boardpiece " + i);
                writer.Serialize(nodes[i]);
                writer.DebugDescribe("static piece is enabled");
                writer.Write(enabled[i]);
            }
        }

        public void DeserializeFrom(BinaryReader reader, IPieceConfigProvider pieceConfigProvider)
        {
            // Existing contents are dropped before reading, so loading replaces rather than
            // merges.
            this.nodes.Clear();
            this.enabled.Clear();
            this.cache.Clear();

            int count = reader.ReadInt32();
            Prototyping.RG.Log("NonTurnqueue.DeserializeFrom(), number of items: " + count);

            for (int i = 0; i < count; i++)
            {
                nodes.Add(Piece.Deserialize(reader, pieceConfigProvider));
                enabled.Add(reader.ReadBoolean());
                Prototyping.RG.Log(string.Format("NonTurnQueue item {0}/{1}: {2}, enabled: {3}", i, count, nodes[nodes.Count - 1], this.enabled[this.enabled.Count - 1]));
            }
            
            // The cache is rebuilt at once from the loaded flags instead of waiting for the first
            // read.
            this.cacheDirty = true;
            UpdateCache();
        }

        
        /// <summary>
        /// Enumerates the live cache list, not a copy. If the loop body changes the list and then
        /// calls any member that reads the cache, the rebuild alters the list being enumerated and
        /// List's enumerator throws.
        /// </summary>
        public PiecesEnumerable ActivePieces()
        {
            UpdateCache();
            return new PiecesEnumerable(this.cache);
        }

        public PiecesEnumerable Pieces()
        {
            // Enumerates every piece, disabled ones included, straight over the backing list.
            return new PiecesEnumerable(this.nodes);
        }

		/// <summary>
		/// The public GetEnumerator returns List's struct enumerator, so foreach binds to it
		/// without boxing; the interface implementations box and are used only when the value is
		/// treated as an IEnumerable.
		/// </summary>
		public struct PiecesEnumerable : IEnumerable<Piece>
		{
			private readonly List<Piece> list;

			public PiecesEnumerable(List<Piece> list)
			{
				this.list = list;
			}

			public List<Piece>.Enumerator GetEnumerator() => list.GetEnumerator();
			IEnumerator<Piece> IEnumerable<Piece>.GetEnumerator() => GetEnumerator();
			IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
		}

        /// <summary>
        /// nodes and enabled are parallel: index i in one always describes index i in the other, so
        /// every add, remove and load touches both.
        /// </summary>
        private List<Piece> nodes;
        private List<bool> enabled;

        /// <summary>
        /// Holds the enabled pieces in nodes order and is valid only while cacheDirty is false, so
        /// members read it after calling UpdateCache.
        /// </summary>
        private List<Piece> cache;
        private bool cacheDirty;
    }
}
