/*
 * Tracks every board piece in one of two collections, plus a list of pieces taken out of play. The
 * turn queue holds player, creature and bot pieces. The other collection holds everything else.
 * The class also drives round and turn progression and saves and restores the full game state.
 * Turn flow goes through requests on the serializable event queue that only the master client
 * sends: StartNewRound, then StartNewTurn, then OnNewTurnStarted when the start-turn event is
 * applied, then TryEndTurn and EndCurrentTurn, which loops back into StartNewTurn. SerializeTo
 * writes fields and sub-states in a fixed order, and UpdateFullState must read them back in
 * exactly that order. Lookup methods take a SearchPiece flag set choosing which collections to
 * scan; the turn queue is always checked first.
 */
using Prototyping;
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System;
using Boardgame.Audio;
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.Sequence;
using Boardgame.SerializableEvents;
using Boardgame.TurnOrder;
using Boardgame.Networking;
using Boardgame.OculusUtil;
using Boardgame.BoardPiece;

namespace Boardgame
{
    /// <summary>
    /// Implements IGameStateSerializable through SerializeTo, so its state can be hashed and sent
    /// to other clients.
    /// </summary>
    public class PieceAndTurnController : IGameStateSerializable
    {
        public const string LOG_TAG = "PieceAndTurnController";
        public const string LOG_SERIALIZE = "Serialize";

        public delegate void SimpleCallback();

        public delegate void PieceCallback(int pieceId);

        public static event PieceCallback OnNewTurn;

        public static event SimpleCallback OnTurnEnded;

        public static event SimpleCallback OnGameStarted;

        public static event SimpleCallback OnActionEnded;

        public static event SimpleCallback OnMyPieceAddedToTurnQueue;

        public static event SimpleCallback OnMyPieceRemovedFromTurnQueue;

        public static event SimpleCallback OnMyPieceSpawned;

        public static event SimpleCallback OnNewAdventureFloorLoaded;

        public static event SimpleCallback OnNewShopFloorLoaded;

        //Events and temporal variables 
        public bool GameOver { get; set; }
        /// <summary>
        /// Null when the queue has no current piece, for example before the first turn starts or
        /// after OnLevelUnloaded clears the queue.
        /// </summary>
        public Piece CurrentPiece => turnQueue.HasCurrentPiece() ? turnQueue.GetCurrentPiece() : null;
        /// <summary>
        /// Falls back to -1 when there is no current piece; callers such as OnNewTurnStarted and
        /// UpdateFullState compare against -1 to detect this.
        /// </summary>
        public int CurrentPieceId => CurrentPiece?.networkID ?? -1;


        /// <summary>
        /// The setter is public so the queue type can be swapped; UpdateFullState replaces it with
        /// a fresh TurnQueuePVP or TurnQueue before deserializing into it.
        /// </summary>
        public ITurnQueue turnQueue { private get; set; } = new TurnQueue();
        /// <summary>
        /// Holds pieces that never take turns. Some of them can be disabled through
        /// SetPieceEnabled, and such pieces are skipped unless a caller asks for inactive pieces.
        /// </summary>
        private readonly DisabablePieceList nonTurnQueuePieces = new();
        /// <summary>
        /// Keeps pieces taken out by RemovePieceFromTurnQueue so they can be found by the
        /// FindRemoved methods and put back by AddRemovedPiece; it is serialized along with the
        /// rest of the state.
        /// </summary>
        public List<Piece> PiecesRemovedFromTurn { get; } = new();
        /// <summary>
        /// Network ids of killed pieces, filled by AddPieceToListOfKilled and consulted by
        /// GetPieceIsDead; cleared on level unload.
        /// </summary>
        private readonly List<int> deadPieces = new();

        /// <summary>
        /// Value-type wrapper returned by Pieces() so a foreach compiles against the struct
        /// enumerator below and does not box or allocate, unlike ForEachPiece with a capturing
        /// lambda.
        /// </summary>
        public readonly struct PiecesEnumerable : IEnumerable<Piece>
        {
            private readonly PieceAndTurnController pieceAndTurnController;
            private readonly SearchPiece search;
            private readonly bool includeInactivePieces;

            public PiecesEnumerable(PieceAndTurnController pieceAndTurnController, SearchPiece search, bool includeInactivePieces)
            {
                this.pieceAndTurnController = pieceAndTurnController;
                this.search = search;
                this.includeInactivePieces = includeInactivePieces;
            }

            /// <summary>
            /// The public struct-returning overload is what foreach binds to; the two explicit
            /// interface versions box and exist only for LINQ and other IEnumerable consumers.
            /// </summary>
            public PiecesEnumerator GetEnumerator() => new PiecesEnumerator(pieceAndTurnController, search, includeInactivePieces);
            IEnumerator<Piece> IEnumerable<Piece>.GetEnumerator() => GetEnumerator();
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        }

        /// <summary>
        /// Walks the turn queue first and then the non-turn-queue list, each only if its flag was
        /// requested. It is a mutable struct, so copying it mid-iteration copies its position.
        /// </summary>
        public struct PiecesEnumerator : IEnumerator<Piece>
        {
            /// <summary>
            /// True while the turn-queue enumerator may still yield pieces; MoveNext clears it once
            /// that enumerator is exhausted, which is what hands Current over to the second list.
            /// </summary>
            private bool turnQueueHasData;
            private TurnQueueExt.Enumerator turnQueue;

            private bool nonTurnQueueHasData;
            private List<Piece>.Enumerator nonTurnQueue;

            public PiecesEnumerator(PieceAndTurnController pieceAndTurnController, SearchPiece search, bool includeInactivePieces)
            {
                if (search.HasFlag(SearchPiece.TurnQueue))
                {
                    turnQueue = TurnQueueExt.GetEnumerator(pieceAndTurnController.turnQueue);
                    turnQueueHasData = true;
                }
                else
                {
                    turnQueue = default;
                    turnQueueHasData = false;
                }
                if (search.HasFlag(SearchPiece.NonTurnQueue))
                {
                    // Pieces() includes disabled non-turn pieces, while ActivePieces() omits them;
                    // the turn queue has no such split.
                    if (includeInactivePieces)
                    {
                        nonTurnQueue = pieceAndTurnController.nonTurnQueuePieces.Pieces().GetEnumerator();
                    }
                    else
                    {
                        nonTurnQueue = pieceAndTurnController.nonTurnQueuePieces.ActivePieces().GetEnumerator();
                    }
                    nonTurnQueueHasData = true;
                }
                else
                {
                    nonTurnQueue = default; ;
                    nonTurnQueueHasData = false;
                }
            }

            /// <summary>
            /// Reads from whichever source is still live, in the same priority as MoveNext. Once
            /// both flags are false it returns null.
            /// </summary>
            public Piece Current
            {
                get
                {
                    if (turnQueueHasData)
                    {
                        return turnQueue.Current;
                    }
                    else if (nonTurnQueueHasData)
                    {
                        return nonTurnQueue.Current;
                    }
                    else
                    {
                        return null;
                    }
                }
            }

            /// <summary>
            /// Example with two turn-queue pieces and one other piece: the calls return true, true
            /// (turn queue), then the turn-queue MoveNext fails and the flag drops. The list
            /// enumerator then yields true once more, and the final call returns false.
            /// </summary>
            public bool MoveNext()
            {
                if (turnQueueHasData)
                {
                    turnQueueHasData = turnQueue.MoveNext();
                    if (turnQueueHasData)
                    {
                        return true;
                    }
                }
                if (nonTurnQueueHasData)
                {
                    nonTurnQueueHasData = nonTurnQueue.MoveNext();
                    if (nonTurnQueueHasData)
                    {
                        return true;
                    }
                }
                return false;
            }

            Piece IEnumerator<Piece>.Current => Current;
            object System.Collections.IEnumerator.Current => Current;
            bool System.Collections.IEnumerator.MoveNext() => MoveNext();
            /// <summary>
            /// Reset is unsupported; call Pieces() again to restart.
            /// </summary>
            void System.Collections.IEnumerator.Reset() => throw new NotSupportedException();
            void IDisposable.Dispose() { }
        }

        /// <summary>
        /// By default yields active pieces from both collections; pass includeInactivePieces to
        /// also yield disabled non-turn pieces, as UpdateFullState does so no game object is
        /// missed.
        /// </summary>
        public PiecesEnumerable Pieces(SearchPiece search = SearchPiece.All, bool includeInactivePieces = false)
        {
            return new PiecesEnumerable(this, search, includeInactivePieces);
        }
        
        /// <summary>
        /// Pairs a piece with its owning player; used for dead player pieces and for pieces carried
        /// over to the next level.
        /// </summary>
        public struct PieceAndPlayer
        {
            public PlayerId playerId;
            public Piece piece;
        }

        /// <summary>
        /// Dead pieces that had an owning player. RemovePlayerPieces prunes entries for players who
        /// leave, and MigratePlayerOwnership rewrites them when ownership moves.
        /// </summary>
        private readonly List<PieceAndPlayer> deadPlayerPieces = new List<PieceAndPlayer>();
        
        /** Number of turns that have passed in combat since start of combat/exploration */
        public int CurrentRound { get; private set; }

        /** Id of the current turn that's taking place within current round */
        public int CurrentTurn { get; private set;  }

        public bool GameIsRunning => gameIsRunning;

        /// <summary>
        /// Flags enum, so TurnQueue and NonTurnQueue combine; All asks every lookup to scan both
        /// collections, turn queue first.
        /// </summary>
        [Flags]
        public enum SearchPiece
        {
            None = 0,
            TurnQueue = 1,
            NonTurnQueue = 2,
            All = TurnQueue | NonTurnQueue
        }
        
        /// <summary>
        /// Returns true as soon as any searched collection knows the id; None always yields false.
        /// </summary>
        public bool PieceExist(int pieceId, SearchPiece search = SearchPiece.All)
        {
            if (search.HasFlag(SearchPiece.TurnQueue))
            {
                if (turnQueue.GetPiece(pieceId) != null)
                {
                    return true;
                }
            }

            if (search.HasFlag(SearchPiece.NonTurnQueue))
            {
                if (nonTurnQueuePieces.HasPiece(pieceId))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// When it is this player's turn, returns the piece that is current and still has action
        /// points left. Otherwise it returns the player's first piece, or null if the player has
        /// none.
        /// </summary>
        public Piece GetActivePieceForPlayer(PlayerId playerId)
        {
            List<Piece> pieces = GetPlayerPieces(playerId);

            Piece activePlayerPiece = null;
            if (turnQueue.IsPlayerTurn(playerId))
            {
                activePlayerPiece = pieces.Find(p => IsPiecesTurn(p.networkID));
            }

            return activePlayerPiece ??
                   pieces.FirstOrDefault(); // Get any piece of the player when we can't get active piece (i.e. not their turn)
        }

        public List<Piece> GetPlayerPieces(PlayerId playerId)
        {
            return turnQueue.GetPiecesByPlayerId(playerId);
        }

        /// <summary>
        /// Scans every player slot from 0 to PlayerHub.MaxSlot - 1 and treats ids with Value
        /// greater than 0 as occupied. Each piece of such a player yields one tuple.
        /// </summary>
        public List<(PlayerId, Piece)> GetAllPlayerPieces()
        {
            var piecesByPlayer = new List<(PlayerId, Piece)>();
            // Tuples follow slot order, and within a slot they follow the order the turn queue
            // returns.
            for (int i = 0; i < PlayerHub.MaxSlot; ++i)
            {
                var playerId = PlayerHub.GetPlayerFromSlot(i);
                if (playerId.Value > 0)
                {
                    var pieces = GetPlayerPieces(playerId);
                    for (int j = 0; j < pieces.Count; ++j)
                    {
                        piecesByPlayer.Add((playerId, pieces[j]));
                    }
                    // An empty player is a player that didn't spawn a piece because it is dead
                    if (GameHub.GetGameMode == GameHub.GameMode.PVP && pieces.Count == 0)
                    {
                        // In PVP a player with no piece still gets a (playerId, null) entry, so
                        // callers must handle a null piece.
                        piecesByPlayer.Add((playerId, null));
                    }
                }
            }

            return piecesByPlayer;
        }

        public bool GetPieceIsDead(int pieceId)
        {
            return deadPieces.Contains(pieceId);
        }

        /// <summary>
        /// Only a HeroWarlock owner can have a minion here; any other owner type returns null. The
        /// owner must be in the turn queue, since GetPiece throws when the id is not found.
        /// </summary>
        public Piece GetMinionForPiece(int ownerId)
        {
            // A piece matches when it is a WarlockMinion and its AI memory records this owner as
            // its associated piece.
            bool IsPieceMinionAssociatedWithOwner(Piece piece)
            {
                return piece.boardPieceId == DataKeys.BoardPieceId.WarlockMinion &&
                       piece.pieceAI.memory.HasAssociatedPiece && piece.pieceAI.memory.AssociatedPiece == ownerId;
            }
            
            Piece ownerPiece = GetPiece(ownerId, SearchPiece.TurnQueue);
            if (ownerPiece.boardPieceId != DataKeys.BoardPieceId.HeroWarlock)
            {
                return null;
            }

            // Returns the first matching minion in turn-queue order, so at most one is reported
            // even if several match.
            foreach (Piece piece in Pieces(SearchPiece.TurnQueue))
            {
                if ( IsPieceMinionAssociatedWithOwner(piece))
                {
                    return piece;
                }
            }
            
            return null;
        }
        
        public bool IsMyPieceAndMyTurn(int pieceId) => PieceBelongsToMe(pieceId) && IsPiecesTurn(pieceId);

        /// <summary>
        /// The action point check means a current piece whose points have been spent no longer
        /// counts as having its turn; TryEndTurn zeroes these points.
        /// </summary>
        public bool IsPiecesTurn(int pieceId) => IsCurrentPiece(pieceId) && GetPiece(pieceId).GetActionPoints() > 0;


        /// <summary>
        /// Merges turn-queue matches and non-turn-queue matches, turn-queue pieces first. When only
        /// one side has matches, that side's array is returned as is, without a copy.
        /// </summary>
        public Piece[] GetPieceByType(DataKeys.PieceType type)
        {
            var npcsPieces = turnQueue.GetPieces(p => p.HasPieceType(type));
            var miniPieces = nonTurnQueuePieces.GetPieces(p => p.HasPieceType(type));

            if (npcsPieces.Length == 0 && miniPieces.Length != 0)
            {
                return miniPieces;
            }
            else if (npcsPieces.Length != 0 && miniPieces.Length == 0)
            {
                return npcsPieces;
            }
            else if (npcsPieces.Length != 0 && miniPieces.Length != 0)
            {
                return npcsPieces.Concat(miniPieces).ToArray();
            }

            // Reached when both arrays are empty, so the result is the empty turn-queue array.
            return npcsPieces;
        }

        /// <summary>
        /// Compares the owner of the queue's current piece with this client's player id.
        /// </summary>
        public bool IsMyTurn() => turnQueue.GetCurrentPlayer() == networkController.PlayerID;
        public bool IsPlayersTurn() => turnQueue.IsPlayersTurn();
        public bool IsCurrentPiece(int pieceId) => turnQueue.IsCurrentPiece(pieceId);
        public PlayerId GetCurrentPlayer() => turnQueue.GetCurrentPlayer();
        public bool PieceBelongsToMe(int pieceId) => turnQueue.GetPlayerFromPieceId(pieceId) == networkController.PlayerID;

        /// <summary>
        /// Counts any id whose Value is 0 or more as found; only negative values from the queue
        /// mean the piece has no owner.
        /// </summary>
        public bool TryGetPlayerIdFromPieceId(int pieceId, out PlayerId playerId)
        {
            playerId = turnQueue.GetPlayerFromPieceId(pieceId);
            return playerId.Value > -1;
        }

        /// <summary>
        /// Maps the piece to its owner and then to a PlayerHub slot; playerSlot is -1 on every
        /// failure path.
        /// </summary>
        public bool TryGetPlayerSlotFromPieceId(int pieceId, out int playerSlot)
        {
            if (TryGetPlayerIdFromPieceId(pieceId, out var playerId))
            {
                playerSlot = PlayerHub.GetSlotForPlayer(playerId);
                return playerSlot != -1;
            }
            else
            {
                playerSlot = -1;
                return false;
            }

        }

        /// <summary>
        /// Gives the piece's position among its owner's pieces ordered by PlayerSpawnedIndex.
        /// Example: the owner's pieces have spawn indices 5 and 2, sorting gives [2, 5], and the
        /// piece with index 5 yields 1.
        /// </summary>
        public bool TryGetPlayerPieceIndexFromPieceId(int pieceId, out int playerPieceIndex)
        {
            if (!TryGetPlayerIdFromPieceId(pieceId, out var playerId))
            {
                playerPieceIndex = -1;
                return false;
            }

            List<Piece> playerPieces = GetPlayerPieces(playerId);
            // Sorts the list returned by GetPlayerPieces in place before the index search.
            playerPieces.Sort(ComparePiecesBySpawnOrder);
            
            for (var i = 0; i < playerPieces.Count; i++)
            {
                if (playerPieces[i].networkID == pieceId)
                {
                    playerPieceIndex = i;
                    return true;
                }
            }

            playerPieceIndex = -1;
            return false;
        }

        /// <summary>
        /// Puts null pieces after non-null ones and otherwise orders by ascending
        /// PlayerSpawnedIndex.
        /// </summary>
        private static int ComparePiecesBySpawnOrder(Piece piece1, Piece piece2)
        {
            if (piece1 == null) return piece2 == null ? 0 : 1;
            if (piece2 == null) return -1;
            return piece1.PlayerSpawnedIndex > piece2.PlayerSpawnedIndex ? 1 : -1;
        }

        public List<Piece> GetPlayerPiecesSortedBySpawnOrder(PlayerId playerId)
        {
            List<Piece> playerPieces = GetPlayerPieces(playerId);
            playerPieces.Sort(ComparePiecesBySpawnOrder);
            return playerPieces;
        }

        /// <summary>
        /// Sorts all player pieces by spawn index and looks only at the first four. It returns the
        /// first position whose spawn index is at least the given piece's index. Example: indices
        /// [1, 4, 6] and a piece with index 4 give slot 1; when no entry qualifies the result is 0.
        /// </summary>
        public int GetSkirmishPlayerSlotForPiece(Piece playerPiece)
        {
            List<Piece> playerPieces = GetPlayerPieces();
            playerPieces.Sort((p1, p2) => p1.PlayerSpawnedIndex.CompareTo(p2.PlayerSpawnedIndex));
            int count = Mathf.Min(4, playerPieces.Count);
            for (int i = 0; i < count; ++i)
            {
                if (playerPieces[i].PlayerSpawnedIndex >= playerPiece.PlayerSpawnedIndex)
                {
                    return i;
                }
            }

            return 0;
        }

        /// <summary>
        /// Uses the existing slot when the piece already maps to one. Otherwise a player piece
        /// gets, in offline mode, the count of pieces the local player already owns, or else the
        /// hub slot for playerId.
        /// </summary>
        public int GetProspectivePlayerSlotForPiece(Piece newPiece, PlayerId playerId)
        {
            int playerSlot;
            if (!TryGetPlayerSlotFromPieceId(newPiece.networkID, out playerSlot))
            {
                if (newPiece.IsPlayer())
                {
                    if (networkController.IsOfflineMode)
                    {
                        playerSlot = GetSkirmishPlayerPieces().Count;
                    }
                    else
                    {
                        playerSlot = PlayerHub.GetSlotForPlayer(playerId);
                    }
                }
            }

            // Stays -1 for a non-player piece that has no slot, because
            // TryGetPlayerSlotFromPieceId sets -1 when it fails.
            return playerSlot;
        }

        public PlayerId LocalPlayerId() => networkController.PlayerID;

        /// <summary>
        /// A turn-queue hit wins. The non-turn-queue result is returned directly even when it is
        /// null, so a piece at the position in only that list is still found.
        /// </summary>
        public Piece FindPieceWithPosition(IntPoint2D pos, SearchPiece search = SearchPiece.All)
        {
            if (search.HasFlag(SearchPiece.TurnQueue))
            {
                if (turnQueue.TryFindPieceWithPosition(pos, out var piece))
                {
                    return piece;
                }
            }

            if (search.HasFlag(SearchPiece.NonTurnQueue))
            {
                return nonTurnQueuePieces.GetPieceAtTile(pos);
            }

            return null;
        }

        public Dictionary<IntPoint2D, Piece> GetAllPiecePositions() => turnQueue.GetPiecePositionMap();

        /// <summary>
        /// Returns the first match in turn-queue order before trying the non-turn list. A predicate
        /// with side effects, as in RemovePlayerPieces, sees pieces in that order and stops at the
        /// first true.
        /// </summary>
        public Piece FindFirstPiece(Func<Piece, bool> pred, SearchPiece search = SearchPiece.All)
        {
            if (search.HasFlag(SearchPiece.TurnQueue))
            {
                var piece = turnQueue.FindFirstPiece(pred);
                if (piece != null)
                {
                    return piece;
                }
            }

            if (search.HasFlag(SearchPiece.NonTurnQueue))
            {
                return nonTurnQueuePieces.FindFirst(pred);
            }

            return null;
        }

        /// <summary>
        /// Searches only non-turn-queue pieces. The Interactable component is returned for
        /// interactables and pickups, and Unity's GetComponent gives null when the object lacks
        /// one.
        /// </summary>
        public Interactable GetInteractableAtPosition(IntPoint2D pos)
        {
            var piece = FindPieceWithPosition(pos, SearchPiece.NonTurnQueue);
            if (piece != null)
            {
                if (piece.IsInteractable() || piece.IsPickup())
                {
                    return piece.GameObject.GetComponent<Interactable>();
                }
            }

            return null;
        }

        /// <summary>
        /// Searches only non-turn-queue pieces, so NPCs held in the turn queue are not found by
        /// position here.
        /// </summary>
        public NPC GetNPCAtPosition(IntPoint2D pos)
        {
            var piece = FindPieceWithPosition(pos, SearchPiece.NonTurnQueue);
            if (piece != null)
            {
                if (piece.IsNPC())
                {
                    return piece.MyNPC;
                }
            }

            return null;
        }

        /// <summary>
        /// Array order follows GetPieceByType: turn-queue NPCs first, then the others.
        /// </summary>
        public NPC[] GetAllNPCs()
        {
            var pieces = GetPieceByType(DataKeys.PieceType.NPC);
            var count = pieces.Length;
            var returnArr = new NPC[count];
            for (var i = 0; i < count; ++i)
            {
                returnArr[i] = pieces[i].MyNPC;
            }

            return returnArr;
        }

        public bool TurnQueueInteractingWithNPCs
        {
            get => turnQueue.InteractingWithNPCs;
            set => turnQueue.InteractingWithNPCs = value;
        }

        public int GetNumberOfPlayerPieces() => turnQueue.GetPlayerCount();

        public int GetNumberOfBotPieces() => turnQueue.GetBotsCount();
        
        public int GetNumberOfEnemyPieces() => turnQueue.GetEnemyCount();

        public bool CurrentPieceIsFirstEnemy() => turnQueue.CurrentPieceIsFirstEnemy();

        public List<Piece> GetPlayerPieces() => turnQueue.GetPlayerPieces();

        public List<Piece> GetPlayerPiecesInTeam(Team team)
        {
            return turnQueue.GetPlayerPiecesInTeam(team);
        }
        
        /// <summary>
        /// Collects pieces from both collections for which the turn queue reports the local player
        /// as owner.
        /// </summary>
        public List<Piece> GetSkirmishPlayerPieces()
        {
            return GetPieces(piece => PieceBelongsToMe(piece.networkID)).ToList();
        }

        public List<Piece> GetTeamPieces(Team team)
        {
            return turnQueue.GetTeamPieces(team);
        }

        /// <summary>
        /// Finds all pieces matching the predicate.
        /// </summary>
        public Piece[] GetPieces(Func<Piece, bool> predicate) => GetPieces(SearchPiece.All, predicate);

        /// <summary>
        /// Finds all pieces matching the predicate in the search space.
        /// </summary>
        public Piece[] GetPieces(SearchPiece search, Func<Piece, bool> predicate)
        {
            Piece[] turnPieces = Array.Empty<Piece>();
            Piece[] nonTurnPieces = Array.Empty<Piece>();
            if (search.HasFlag(SearchPiece.TurnQueue))
            {
                turnPieces = turnQueue.GetPieces(predicate);
            }

            if (search.HasFlag(SearchPiece.NonTurnQueue))
            {
                nonTurnPieces = nonTurnQueuePieces.GetPieces(predicate);
            }

            if (turnPieces.Length != 0 && nonTurnPieces.Length != 0)
            {
                Piece[] allPieces = new Piece[turnPieces.Length + nonTurnPieces.Length];
                for (int i = 0; i < turnPieces.Length; i++)
                {
                    allPieces[i] = turnPieces[i];
                }

                for (int i = 0; i < nonTurnPieces.Length; i++)
                {
                    allPieces[i + turnPieces.Length] = nonTurnPieces[i];
                }
                return allPieces;
            }
            else if (turnPieces.Length != 0)
            {
                return turnPieces;
            }
            else if (nonTurnPieces.Length != 0)
            {
                return nonTurnPieces;
            }

            return turnPieces;
        }

        /// <summary>
        /// Returns all the pieces in the turn queue that intersect the specified rectangle.
        /// </summary>
        public Piece[] GetPiecesIntersectingRect(TileRect tileRect) =>
            GetPieces(SearchPiece.TurnQueue, piece => !tileRect.IsDisjoint(piece.gridPos));

        [Obsolete("ForEachPiece allocates if the lambda captures. Use a foreach over PieceAndTurnController.Pieces() instead.")]
        public void ForEachPiece(Action<Piece> action, SearchPiece search = SearchPiece.All)
        {
            if (search.HasFlag(SearchPiece.TurnQueue))
            {
                turnQueue.ForEachPiece(action);
            }

            if (search.HasFlag(SearchPiece.NonTurnQueue))
            {
                nonTurnQueuePieces.ForEachActivePiece(action);
            }
        }

        /// <summary>
        /// On a miss in every searched collection, piece is set to null and false is returned.
        /// </summary>
        public bool TryGetPiece(int pieceId, out Piece piece, SearchPiece search = SearchPiece.All)
        {
            if (search.HasFlag(SearchPiece.TurnQueue))
            {
                piece = turnQueue.GetPiece(pieceId);
                if (piece != null)
                {
                    return true;
                }
            }

            if (search.HasFlag(SearchPiece.NonTurnQueue))
            {
                bool includeInactive = (search & SearchPiece.All) != 0;
                piece = nonTurnQueuePieces.GetPiece(pieceId, includeInactive);
                if (piece != null)
                {
                    return true;
                }
            }

            piece = null;
            return false;
        }

        /// <summary>
        /// Throwing variant of TryGetPiece; callers that may see unknown ids should use TryGetPiece
        /// instead.
        /// </summary>
        public Piece GetPiece(int pieceId, SearchPiece search = SearchPiece.All)
        {
            if (TryGetPiece(pieceId, out var piece, search))
            {
                return piece;
            }

            throw new Exception("Could not retrieve TurnNode " + pieceId);
        }

        public Piece GetPreviousPiece(Piece piece) => turnQueue.GetPreviousPiece(piece);

        /// <summary>
        /// Checks line of sight from each player piece, in both collections, to the single tile,
        /// and stops at the first one that can see it.
        /// </summary>
        public bool CanAnyPlayerSeeTile(IntPoint2D tile)
        {
            var players = GetPieces(piece => piece.IsPlayer());
            foreach (var player in players)
            {
                if (gameContext.boardModel.CanSeeTile(player, player.gridPos, tile))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Searches only the turn queue. The rectangle counts as seen when any player can see any
        /// one of its points; the loop tests every point for every player until the first hit.
        /// </summary>
        public bool CanAnyPlayerSeeTile(TileRect tile)
        {
            var players = GetPieces(SearchPiece.TurnQueue, piece => piece.IsPlayer());
            foreach (var player in players)
            {
                foreach (var point in tile.Points)
                {
                    if (gameContext.boardModel.CanSeeTile(player, player.gridPos, point))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        
        /// <summary>
        /// Allows to hide and show piece from the board. It is work on pieces that do not belong to the turn order. 
        /// <param name="pieceId"> The piece id character </param>
        /// <param name="isEnabled"> Enable or disable the character </param>
        /// </summary>
        public void SetPieceEnabled(int pieceId, bool isEnabled) => nonTurnQueuePieces.SetIsEnabled(pieceId, isEnabled);

        /// <summary>
        /// Highest player spawn index handed out so far; it is serialized with the game state so
        /// ordering survives a reconnect.
        /// </summary>
        private uint playerSpawnCounter;

        /// <summary>
        /// Returns the larger of the counter plus one and the highest PlayerSpawnedIndex in the
        /// turn queue, and stores it as the new counter. Example: counter 3 with queued pieces at
        /// indices 1 and 2 gives 4.
        /// </summary>
        public uint GetPlayerSpawnIndex()
        {
            var spawnCounter = playerSpawnCounter + 1;
            foreach (var piece in Pieces(SearchPiece.TurnQueue))
            {
                spawnCounter = Math.Max(spawnCounter, piece.PlayerSpawnedIndex);
            }

            playerSpawnCounter = spawnCounter;
            return spawnCounter;
        }

        /// <summary>
        /// Keeps turn-queue pieces marked PreserveBetweenLevels, and living pieces whose uncharmed
        /// base team is Team.One and that carry the permanent visual-only confused state. Each is
        /// paired with its owner id from the queue.
        /// </summary>
        public List<PieceAndPlayer> GetPiecesToPreserveNextToLevel()
        {
            var pieces = new List<PieceAndPlayer>(20); /* Some arbitrary estimate */
            foreach (Piece piece in turnQueue)
            {
                bool hasCompanionAssociated =
                    piece.HasPieceType(DataKeys.PieceType.PreserveBetweenLevels);
                bool hasConfusedPermanentVisualOnly = piece.UncharmedBaseTeam == Team.One && !piece.IsDead() &&
                                                      piece.HasEffectState(DataKeys.EffectStateType
                                                          .ConfusedPermanentVisualOnly);
                if (hasCompanionAssociated || hasConfusedPermanentVisualOnly)
                {
                    var playerId = turnQueue.GetPlayerFromPieceId(piece.networkID);
                    pieces.Add(new PieceAndPlayer { piece = piece, playerId = playerId });
                }
            }

            return pieces;
        }

        /// <summary>
        /// Returns a new list, so callers can change it without altering the stored dead-player
        /// records.
        /// </summary>
        public List<PieceAndPlayer> GetDeadPlayerPieces()
        {
            return new List<PieceAndPlayer>(deadPlayerPieces);
        }

        public bool IsPlayerControlled(int pieceId)
        {
            Piece piece = turnQueue.GetPiece(pieceId);
            return piece.IsPlayer();
        }

        public bool HasPickupAtPosition(IntPoint2D pos)
        {
            var piece = FindPieceWithPosition(pos, SearchPiece.NonTurnQueue);
            return piece != null && piece.IsPickup();
        }

        /// <summary>
        /// In skirmish mode any player piece counts, no matter which player id is passed.
        /// </summary>
        public bool PlayerHasPieces(PlayerId playerId)
        {
            if (GameHub.GameModeSkirmish)
            {
                return GetPlayerPieces().Count > 0;
            }

            return GetPlayerPieces(playerId).Count > 0;
        }
        
        public int GetTurnOrderForPiece(int pieceId) => turnQueue.GetTurnOrderForPiece(pieceId); 

        /// <summary>
        /// Reorders first and then reselects the current piece by id, so the current piece stays
        /// the same even though its position in the order may change.
        /// </summary>
        public void RearrangePlayerPieceTurnOrder(int[] pieceIdsInNewOrder, int currentPieceId)
        {
            turnQueue.RearrangePlayerPieces(pieceIdsInNewOrder);
            turnQueue.SetCurrentPiece(currentPieceId);
        }

        /// <summary>
        /// The turn queue must be a TurnQueuePVP, as UpdateFullState creates in PVP mode; otherwise
        /// the cast yields null and the call throws a NullReferenceException.
        /// </summary>
        public void PVPRestartTurnQueue(Team startingTeam)
        {
            (turnQueue as TurnQueuePVP)!.RestartTurnQueue(startingTeam);
        }

        /// <summary>
        /// Counts turn-queue pieces that have an AI whose memory marks them awake; pieces without
        /// AI are skipped. This count drives the enemy speed lookups below.
        /// </summary>
        public int GetNumberOfAwakeCreatures()
        {
            int numberOfAwakeCreatures = 0;
            foreach (var piece in Pieces(SearchPiece.TurnQueue))
            {
                if (piece.pieceAI != null)
                {
                    if (piece.pieceAI.memory.isAwake)
                    {
                        numberOfAwakeCreatures++;
                    }
                }
            }

            return numberOfAwakeCreatures;
        }

        /// <summary>
        /// A piece counts when its team equals enemyTeam and the fog of war shows the minimum
        /// corner tile of its rectangle.
        /// </summary>
        public int GetNumberOfVisibleEnemies(Team enemyTeam)
        {
            int numOfVisibleEnemies = 0;
            foreach (var piece in Pieces(SearchPiece.TurnQueue))
            {
                if (piece.Team == enemyTeam)
                {
                    if (gameContext.boardModel.IsVisibleInFogOfWar(piece.gridPos.min))
                    {
                        numOfVisibleEnemies++;
                    }
                }
            }

            return numOfVisibleEnemies;
        }

        /// <summary>
        /// Only the master client may spawn. The event is validated locally and sent only if valid,
        /// and the return value tells the caller whether it was sent.
        /// </summary>
        public bool SpawnPiece(PieceSpawnSettings spawnSettings)
        {
            if (!networkController.IsMasterClient)
            {
                return false;
            }

            SerializableEvent serializableEvent = SerializableEvent.CreatePieceSpawned(spawnSettings);

            bool validAction = serializableEvent.IsValidAction();

            if (validAction)
            {
                gameContext.serializableEventQueue.SendEventRequest(serializableEvent);
            }

            return validAction;
        }
        
        /// <summary>
        /// Same master-only, validate-then-send flow as SpawnPiece, but with one event covering all
        /// settings and an optional delay between them.
        /// </summary>
        public bool SpawnPieces(List<PieceSpawnSettings> spawnSettings, float delayBetweenSpawnSettings = 0)
        {
            if (!networkController.IsMasterClient)
            {
                return false;
            }

            SerializableEvent serializableEvent = SerializableEvent.CreatePieceSpawned(spawnSettings, delayBetweenSpawnSettings);

            bool validAction = serializableEvent.IsValidAction();

            if (validAction)
            {
                gameContext.serializableEventQueue.SendEventRequest(serializableEvent);
            }

            return validAction;
        }

        /// <summary>
        /// Despawns through a piece-died event built from a one-element id list, under the same
        /// master-only, validate-then-send rule as spawning.
        /// </summary>
        public bool DespawnPiece(Piece piece)
        {
            if (!networkController.IsMasterClient)
            {
                return false;
            }

            List<int> pieces = new List<int>();
            pieces.Add(piece.networkID);

            SerializableEvent serializableEvent =
                SerializableEvent.CreatePieceDied(pieces, false, false, true);

            bool validAction = serializableEvent.IsValidAction();

            if (validAction)
            {
                gameContext.serializableEventQueue.SendEventRequest(serializableEvent);
            }

            return validAction;
        }
        
        /// <summary>
        /// Batches all ids into one piece-died event rather than sending one event per piece.
        /// </summary>
        public bool DespawnPieces(List<Piece> pieces)
        {
            if (!networkController.IsMasterClient)
            {
                return false;
            }

            List<int> ids = new List<int>();
            foreach (Piece piece in pieces)
            {
                ids.Add(piece.networkID);
            }

            SerializableEvent serializableEvent =
                SerializableEvent.CreatePieceDied(ids, false, false, true);

            bool validAction = serializableEvent.IsValidAction();

            if (validAction)
            {
                gameContext.serializableEventQueue.SendEventRequest(serializableEvent);
            }

            return validAction;
        }
        
        /// <summary>
        /// Builds the spawn action without sending anything through the event queue, and needs no
        /// master check. It returns null when the event is invalid.
        /// </summary>
        public static ISequenceNode GetSpawnPiecesSequence(GameContext gameContext, List<PieceSpawnSettings> spawnSettings, float delayBetweenSpawnSettings = 0)
        {
            SerializableEvent serializableEvent = SerializableEvent.CreatePieceSpawned(spawnSettings, delayBetweenSpawnSettings);
            
            if (!serializableEvent.IsValidAction())
            {
                return null;
            }

            return serializableEvent.CreateBoardgameAction();
        }

        /// <summary>
        /// GetPiece throws for an unknown id. Fog of war is recomputed only when the moved piece is
        /// typed to update it.
        /// </summary>
        public void SetPiecePosition(int id, IntPoint2D newPos)
        {
            Piece p = GetPiece(id);
            p.gridPos = p.gridPos.GetMoveTo(newPos);

            if (p.HasPieceType(DataKeys.PieceType.UpdateFogOfWar))
            {
                gameContext.boardModel.UpdateFogOfWar();
            }
        }

        public List<TileRect> GetVisionBlockingPieces()
        {
            var rectList = new List<TileRect>();
            foreach (var piece in GetPieceByType(DataKeys.PieceType.MagicWall))
            {
                rectList.Add(piece.gridPos);
            }

            return rectList;
        }

        public void InvokeOnActionEnded() => OnActionEnded?.Invoke();

        /// <summary>
        /// Runs once per level: the gameIsRunning guard makes repeat calls return early until
        /// OnLevelUnloaded clears it. Listeners are notified before the master client requests the
        /// first round and turn.
        /// </summary>
        public void OnLevelLoaded()
        {
            var boardModel = gameContext.boardModel;
            if (gameIsRunning)
                return;

            gameIsRunning = true;
            NotifyGameStarted();

            var playerPieces = turnQueue.GetPlayerPieces();
            var numberOfPlayerPieces = playerPieces.Count;
            var visited = new Tile[numberOfPlayerPieces];
            var visionRanges = new int[numberOfPlayerPieces];
            for (int i = 0; i < numberOfPlayerPieces; i++)
            {
                visited[i] = gameContext.boardModel.GetTile(playerPieces[i].gridPos.min);
                visionRanges[i] = playerPieces[i].GetVisionRange();
            }

            boardModel.UpdateFogOfWar();

            // We may already have pieces in the turn queue (i.e. in continue session) line so the followers know where to go
            CameraMoveAndScaleControl.instance.AutoTeleportAvatar(); 

            // Only the master client starts the first round and turn; other clients follow the
            // resulting events.
            if (networkController.IsMasterClient)
            {
                Deeplink.SetDeeplinkForGame();
                StartNewRound();
                StartNewTurn();
            }

            // This also occurs in CameraRig_LoadingTeleportRunner
            // We have both as it seems that it is not guaranteed that the FPC will work when we request
            // the automated teleport system instead
            if (CameraMoveAndScaleControl.instance)
                CameraMoveAndScaleControl.instance.AutoTeleportAvatar();

            GameUI.HideAndResetHandTurnIndicator();
        }

        /// <summary>
        /// Clears the turn queue, the non-turn pieces and both dead lists, and sets the round back
        /// to 1 so the next OnLevelLoaded starts fresh.
        /// </summary>
        public void OnLevelUnloaded()
        {
            gameIsRunning = false;
            turnQueue.Clear();
            nonTurnQueuePieces.Clear();
            deadPieces.Clear();
            deadPlayerPieces.Clear();
            CurrentRound = 1;
        }

        /// <summary>
        /// The playtesting flag pins the speed to 33. Otherwise the speed comes from the movement
        /// config, keyed by how many creatures are awake.
        /// </summary>
        public float GetEnemyMoveSpeed()
        {
             if (enableSuperFastEnemies)
            {
                return 33f;
            }
            int numberOfAwakeCreatures = GetNumberOfAwakeCreatures();
            return enemyMovementConfig.GetMoveSpeed(numberOfAwakeCreatures);

        }

        public float GetEnemyTurnSpeed()
        {
             if (enableSuperFastEnemies)
            {
                return 33f;
            }
            return enemyMovementConfig.GetRotationSpeed(GetNumberOfAwakeCreatures());
        }
        
        /// <summary>
        /// Set only in UpdateFullState, so a restore raises OnMyPieceAddedToTurnQueue at most once
        /// per controller.
        /// </summary>
        private bool myPieceIsAdded = false;

        void NotifyGameStarted()
        {
            OnGameStarted?.Invoke();

            RG.Log(LOG_TAG,
                "Start game with turn queue: " + DebugTurnQueue() + ", and current piece " + CurrentPieceId);
        }

        /// <summary>
        /// Skipped on shop levels; NotifyNewShopFloorLoaded handles those, so exactly one of the
        /// two events fires for a given level type.
        /// </summary>
        public void NotifyNewAdventureFloorLoaded()
        {
            if (gameContext.levelManager.GetCurrentLevelObject().levelDefinition.type ==
                LevelDefinition.LevelType.Shop) return;

            OnNewAdventureFloorLoaded?.Invoke();
            RG.Log(LOG_TAG, "New level boot sequence completed");
        }

        public void NotifyNewShopFloorLoaded()
        {
            if (gameContext.levelManager.GetCurrentLevelObject().levelDefinition.type != LevelDefinition.LevelType.Shop)
                return;

            OnNewShopFloorLoaded?.Invoke();
        }

        /// <summary>
        /// Only sends a hero-selection request; the piece is created when that event is handled.
        /// </summary>
        public void RequestPlacePlayerPiece(PlayerId playerId, DataKeys.BoardPieceId boardPieceId)
        {
            var picked = new SerializableEventSelectHero(playerId, boardPieceId);

            gameContext.serializableEventQueue.SendEventRequest(picked);
        }

        public void RequestPlacePlayerPiece(PlayerId playerId, DataKeys.BoardPieceId boardPieceId,
            IntPoint2D spawnTile)
        {
            var picked = new SerializableEventSelectHero(playerId, boardPieceId, spawnTile);
            gameContext.serializableEventQueue.SendEventRequest(picked);
        }

        /// <summary>
        /// A pieceNetworkID of 0 means no id was given, so a new one is allocated from the network
        /// controller. The spawned piece is returned straight from the piece spawner.
        /// </summary>
        public Piece PlacePlayerPiece(PlayerId playerId, IntPoint2D startPos, float startRotY,
            DataKeys.BoardPieceId boardPieceId, Team team, Piece transferPiece, int pieceNetworkID = 0,
            bool resurrected = false, int[] associatedPieces = null)
        {
            PieceSpawnSettings spawnSettings = new PieceSpawnSettings(boardPieceId, team)
                .SetSpawnTile(startPos)
                .SetFixedRotation(startRotY)
                .SetPlayerId(playerId)
                .SetNetworkId(pieceNetworkID == 0 ? networkController.AllocateNetworkID() : pieceNetworkID);

            if (associatedPieces != null)
            {
                spawnSettings.AssociatedPieces = associatedPieces;
            }
            spawnSettings.WasResurrected = resurrected;
            return gameContext.pieceSpawner.SpawnNewPiece(spawnSettings, transferPiece);
        }

        /// <summary>
        /// Sets the local player's rank to 1 and spawns a HeroSorcerer on Team.One. The request
        /// goes to the event queue without a master-client or validity check.
        /// </summary>
        public void SpawnOnboardingPiece(IntPoint2D tile, float rotation)
        {
            PlayerHub.SetRankForPlayer(PlayerHub.MyPlayerID, 1);
            int id = PieceSpawner.AllocateNetworkIdentifier();
            var spawnSettings = new PieceSpawnSettings(DataKeys.BoardPieceId.HeroSorcerer, Team.One)
                .SetSpawnTile(tile)
                .SetFixedRotation(rotation);
            spawnSettings.SetPlayerId(PlayerHub.MyPlayerID);
            spawnSettings.SetNetworkId(id);

            SerializableEvent serializableEvent = SerializableEvent.CreatePieceSpawned(spawnSettings);

            gameContext.serializableEventQueue.SendEventRequest(serializableEvent);
        }

        /// <summary>
        /// Adds the piece to the turn queue with the specified player id
        /// </summary>
        public void AddPiece(PlayerId playerId, Piece piece)
        {
            RG.Log($"AddPiece playerId:{playerId} piece:{piece}");
            // Must be decided before AddPlayer runs, because afterwards HasAnyPlayer would already
            // be true.
            var isFirstPlayer = false;

            // Only want to start the game from the call/response queue
            // otherwise two players could start the game twice by spawning at the same time
            if (piece.IsPlayer())
            {
                // Only the first player piece added while the game runs, outside onboarding and
                // outside PVP, kicks off the first turn.
                if (!turnQueue.HasAnyPlayer() &&
                    gameIsRunning &&
                    !gameContext.levelManager.IsOnboarding &&
                    (GameHub.GetGameMode != GameHub.GameMode.PVP))
                {
                    isFirstPlayer = true;
                    
                }
                // Players, then creatures and bots, go into the turn queue; every other kind of
                // piece goes into the non-turn list.
                turnQueue.AddPlayer(playerId, piece);
            }
            else if (piece.IsCreature() || piece.IsBot())
            {
                turnQueue.AddCreature(piece);
            }
            else
            {
                nonTurnQueuePieces.Add(piece);
            }

            // Fires for any piece owned by the local player, including pieces that land in the
            // non-turn list.
            if (playerId == networkController.PlayerID)
            {
                OnMyPieceAddedToTurnQueue?.Invoke();
            }

            // The turn starts last, after the piece is in the queue, so StartNewTurn finds a
            // player and a current piece.
            if (isFirstPlayer)
                StartNewTurn();
        }

        /// <summary>
        /// Removes every turn-queue piece of a leaving player and drops that player's dead-piece
        /// records. If one of the removed pieces carried the key, the key moves to another piece or
        /// the exit is unlocked.
        /// </summary>
        public void RemovePlayerPieces(PlayerId playerID)
        {
            bool playerHasKey = false;

            foreach (var playerPiece in GetPlayerPieces(playerID))
            {
                // This changes the turn queue, since technically it's deterministic we only
                // need to propagate the remove piece event when this is not the master client
                RG.Log(LOG_TAG, "Player Left: " + playerID + ", am I master client? " +
                                networkController.IsMasterClient + ", piece: " + playerPiece.networkID);

                if (playerPiece.HasEffectState(DataKeys.EffectStateType.Key))
                {
                    playerHasKey = true;
                }

                OnPieceRemoved(playerPiece.networkID);
            }

            // Clean up dead pieces associated with the player
            for (int i = deadPlayerPieces.Count - 1; i >= 0; i--)
            {
                if (deadPlayerPieces[i].playerId == playerID)
                {
                    deadPlayerPieces.RemoveAt(i);
                }
            }
            

            if (playerHasKey)
            {
                Piece keyholderBackup = null;
                // The predicate records the first living, non-downed piece as a fallback and
                // returns true for a living player piece owned by someone else. Example: order
                // [enemy A, player B of the leaver, player C of another player] makes A the
                // fallback and gives the key to C.
                var foundPlayer = FindFirstPiece(piece =>
                {
                    // Can't hand to pieces that are dead or downed but may be in the turn queue
                    if (piece.IsDead() || piece.IsDowned())
                    {
                        return false;
                    }

                    if (keyholderBackup == null)
                    {
                        keyholderBackup = piece;
                    }

                    if (!piece.IsPlayer())
                    {
                        return false;
                    }

                    if (TryGetPlayerIdFromPieceId(piece.networkID, out var plId))
                    {
                        if (plId == playerID)
                        {
                            // The leaver's own piece is not a valid fallback, so it is cleared and
                            // a later eligible piece can take its place.
                            if (keyholderBackup == piece)
                            {
                                keyholderBackup = null;
                            }

                            // Find new key holder
                            return false;
                        }

                        return true;
                    }

                    return false;
                }, SearchPiece.TurnQueue);

                if (foundPlayer != null)
                {
                    RG.Log("serEv", "Pass key over to another player: " + foundPlayer?.ToString());

                    foundPlayer.EnableEffectState(DataKeys.EffectStateType.Key);
                }
                else if (keyholderBackup != null)
                {
                    RG.Log("serEv", "!!!!Found no player to give key, pass to any piece: " + keyholderBackup?.ToString());
                    keyholderBackup.EnableEffectState(DataKeys.EffectStateType.Key);
                }
                else
                {
                    /* If we remove the last player and don't have another key holder we should enable the key on the exit */
                    RG.Log("serEv", "!!!!No piece to hand key to, unlock exit instead :-O");
                    // Searches both collections, because the exit may sit in either one.
                    Piece exit = FindFirstPiece(
                        (p) => p.HasPieceType(DataKeys.PieceType.LevelExit),
                        SearchPiece.All);
                    if (exit != null)
                    {
                        exit.DisableEffectState(DataKeys.EffectStateType.Locked);
                    }
                }
            }
        }

        /// <summary>
        /// Resets level state through OnLevelUnloaded and then removes and destroys any player
        /// pieces still reported by the queue.
        /// </summary>
        public void OnLeftRoom()
        {
            OnLevelUnloaded();

            foreach (var piece in turnQueue.GetPlayerPieces()) OnPieceRemoved(piece.networkID);
        }

        /// <summary>
        /// Ownership is read before removal, because afterwards the queue can no longer map the id
        /// to a player. The piece is kept in PiecesRemovedFromTurn so AddRemovedPiece can restore
        /// it later.
        /// </summary>
        public Piece RemovePieceFromTurnQueue(int pieceId)
        {
            bool wasMyPiece = PieceBelongsToMe(pieceId);
            Piece theRemovedPiece = turnQueue.Remove(pieceId);
            if (theRemovedPiece != null)
            {
                PiecesRemovedFromTurn.Add(theRemovedPiece);
                if (wasMyPiece)
                {
                    OnMyPieceRemovedFromTurnQueue?.Invoke();
                }

                return theRemovedPiece;
            }

            theRemovedPiece = nonTurnQueuePieces.Remove(pieceId);
            if (theRemovedPiece != null)
            {
                PiecesRemovedFromTurn.Add(theRemovedPiece);
                return theRemovedPiece;
            }
            else
            {
                // Throws when the id is in neither collection.
                throw new Exception("Failed to find piece in any turnQueue " + pieceId);
            }
        }

        /// <summary>
        /// Goes back through AddPiece with PlayerId(0), so it is routed by piece kind and may start
        /// a turn as a first player would. It is then dropped from the removed list.
        /// </summary>
        public Piece AddRemovedPiece(Piece p)
        {
            AddPiece(new PlayerId(0), p);
            PiecesRemovedFromTurn.Remove(p);

            return p;
        }

        /// <summary>
        /// Scans removed pieces in removal order and returns the first match, or null.
        /// </summary>
        public Piece FindFirstRemovedPiece(Func<Piece, bool> pred)
        {
            foreach (var piece in PiecesRemovedFromTurn)
            {
                if (pred(piece))
                    return piece;
            }

            return null;
        }

        /// <summary>
        /// Matches on the minimum corner of each removed piece's rectangle; BoardPieceId.None
        /// accepts any type.
        /// </summary>
        public Piece FindRemovedPiece(IntPoint2D position, DataKeys.BoardPieceId searchId = DataKeys.BoardPieceId.None)
        {
            foreach (var piece in PiecesRemovedFromTurn)
            {
                if (piece.gridPos.min == position)
                {
                    if (searchId == DataKeys.BoardPieceId.None || searchId == piece.boardPieceId)
                    {
                        return piece;
                    }
                }
            }

            return null;
        }

        public Piece FindRemovedPiece(DataKeys.BoardPieceId searchId)
        {
            foreach (var piece in PiecesRemovedFromTurn)
            {
                if (searchId == piece.boardPieceId)
                {
                    return piece;
                }
            }

            return null;
        }

        /// <summary>
        /// Matches on network id; a non-None searchId additionally requires the board piece type to
        /// match.
        /// </summary>
        public Piece FindRemovedPieceByID(int pieceId, DataKeys.BoardPieceId searchId = DataKeys.BoardPieceId.None)
        {
            foreach (var piece in PiecesRemovedFromTurn)
            {
                if (piece.networkID == pieceId)
                {
                    if (searchId == DataKeys.BoardPieceId.None || searchId == piece.boardPieceId)
                    {
                        return piece;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Removes the piece from every collection and destroys its object, without ending the turn
        /// even if it was current.
        /// </summary>
        public void DestroyPiece(Piece piece)
        {
            int id = piece.networkID;
            turnQueue.Remove(id);
            nonTurnQueuePieces.Remove(id);
            PiecesRemovedFromTurn.Remove(piece);
            piece.DestroyGameObject();
        }

        /// <summary>
        /// The id is always recorded. A player pairing is recorded only when playerId is not
        /// PlayerId.Invalid.
        /// </summary>
        public void AddPieceToListOfKilled(Piece piece, PlayerId playerId)
        {
            deadPieces.Add(piece.networkID);
            if (playerId != PlayerId.Invalid)
            {
                deadPlayerPieces.Add(new PieceAndPlayer { piece = piece, playerId = playerId });
            }
        }

        /// <summary>
        /// Turn-queue pieces are notified, may end the turn, and then have their object destroyed.
        /// Non-turn pieces are only removed and destroyed.
        /// </summary>
        public void OnPieceRemoved(int pieceId)
        {
            // Read before Remove, because afterwards the current piece can no longer be compared.
            // GetCurrentPiece is only called when the current index is valid.
            var wasCurrentPiece = turnQueue.GetCurrentIndex() > -1 && turnQueue.GetCurrentPiece().networkID == pieceId;

            Piece turnPiece = turnQueue.Remove(pieceId);
            if (turnPiece != null)
            {
                turnPiece.OnPieceRemovedFromGame();
                // If we are removing the current piece something has gone wrong in the logic somewhere (the server should not do this)
                if (wasCurrentPiece)
                {
                    // Ends the turn before destroying the object, so OnTurnEnded listeners and
                    // StartNewTurn run while the object still exists.
                    EndCurrentTurn();
                }

                turnPiece.DestroyGameObject();
                return;
            }

            // Dead pieces may no longer be in the turn queue, so search all
            Piece miniPiece = nonTurnQueuePieces.Remove(pieceId);
            miniPiece?.DestroyGameObject();
        }

        /// <summary>
        /// Master client only, and only once some player exists; the round counter itself changes
        /// later, when OnNewTurnStarted receives the new round value.
        /// </summary>
        public void StartNewRound()
        {
            if (!networkController.IsMasterClient || !turnQueue.HasAnyPlayer()) 
            {
                return;
            }
            RG.Log(LOG_TAG,
                "StartRound - Round: " + CurrentRound + ", Turn: " + CurrentTurn + ", Piece: " + CurrentPieceId);

            var serializableEventStartRound = new SerializableEventStartRound();
            gameContext.serializableEventQueue.SendEventRequest(serializableEventStartRound);
        }
        
        public bool TurnsHasStarted => turnQueue.HasCurrentPiece();
        
        public void StartNewTurn()
        {
            // The session time is updated before any guard, so every call refreshes it, even one
            // that then returns early.
            GameHub.UpdateTimeOfSession();

            if (GameOver)
            {
                return;
            }

            if (!networkController.IsMasterClient)
            {
                return;
            }

            if (!turnQueue.HasAnyPlayer())
            {
                return;
            }

            // Player order may only be rearranged at a round boundary: before any turn, or when
            // the current piece is the last in order.
            if (!turnQueue.HasCurrentPiece() || turnQueue.CurrentPieceIsLastInTurnOrder())
            {
                UpdatePlayerTurnQueue();
            }

            // Read after the possible rearrangement, so it reflects the final order for this
            // boundary.
            bool roundStarts = turnQueue.CurrentPieceIsLastInTurnOrder();
            var nextId = turnQueue.GetNextPiece().networkID;

            if (GameHub.GetGameMode == GameHub.GameMode.PVP)
            {
                // In PVP, cards are handed out at the start of a round when the round just
                // finishing is even. Example: finishing round 2 hands out cards, and the next turn
                // carries round 3.
                if (roundStarts)
                {
                    if ((CurrentRound % 2) == 0)
                    {
                        // A failure while handing out cards is logged and does not stop the new
                        // turn from starting.
                        try
                        {
                            PvpGiveCardToPlayers();
                        }
                        catch (Exception e)
                        {
                            Debug.LogError("Unable to give card to player: " + e.Message);
                        }
                    }
                }
            }

            // This matters to the snapshot system. Don't refactor it to be inside the if statement below.
            var roundForTurn = CurrentRound;
            // The start-turn event carries the round number the new turn belongs to. Example:
            // CurrentRound 3 with the last piece current sends round 4.
            if (roundStarts)
            {
                roundForTurn += 1;
            }

            RG.Log(LOG_TAG, "StartTurn - Round: " + CurrentRound + ", Turn: " + CurrentTurn + ", Piece: " + CurrentPieceId);
            var serializableEventStartTurn = SerializableEvent.CreateStartTurn(CurrentPieceId, roundForTurn);
            gameContext.serializableEventQueue.SendEventRequest(serializableEventStartTurn);
        }

        /// <summary>
        /// For each connected player's piece, picks a random card from the current config. The card
        /// must be restricted to that piece's class, must not be replenishing, and must be
        /// available in PVP outside the PVP shop.
        /// </summary>
        void PvpGiveCardToPlayers()
        {
            foreach (var playerId in PlayerHub.GetConnectedPlayerIds())
            {
                foreach (var piece in GetPlayerPieces(playerId))
                {

                    List<DataKeys.AbilityKey> availableCards = new List<DataKeys.AbilityKey>();

                    foreach (var configEntry in gameContext.gameDataAPI.CardConfig[MotherbrainGlobalVars.CurrentConfig]
                                 .Values)
                    {
                        if (configEntry.ClassRestriction == piece.boardPieceId)
                        {
                            if (configEntry.Tags.Contains(DataKeys.CardTag.Replenishing)==false && configEntry.AvailableInPVP==true && configEntry.AvailableInPVPShopOnly == false)
                            {
                                availableCards.Add(configEntry.Card);
                            }
                        }
                    }

                    // The integer Random.Range excludes its upper bound, so the index falls in 0
                    // to Count - 1.
                    var cardToGiveTo = UnityEngine.Random.Range(0, availableCards.Count);

                    var serializableEventAddCard = SerializableEvent.CreateAddCardToPiece(
                        availableCards[cardToGiveTo], piece.networkID, false, MotherTracker.Context.None);
                    // Sent as a response event rather than a request, unlike the other sends in
                    // this class.
                    gameContext.serializableEventQueue.SendResponseEvent(serializableEventAddCard);
                }
            }
        }

        /// <summary>
        /// Rearranges the local queue first, then sends the reorder event so other clients apply
        /// the same order.
        /// </summary>
        private void UpdatePlayerTurnQueue()
        {
            if (!networkController.IsMasterClient)
            {
                return;
            }

            var trtQueue = new RearrangePlayerTurnOrder(turnQueue);
            if (trtQueue.updateNeeded)
            {
                turnQueue.RearrangePlayerPieces(trtQueue.newTurnOrder);
                SerializableEventReorderTurnQueue reorderTurnQueue = trtQueue.GetSerializableEvent();
                gameContext.serializableEventQueue.SendEventRequest(reorderTurnQueue);
            }
        }

        /// <summary>
        /// Sets the turn index and the current piece from the spawned piece; throws when the queue
        /// rejects the id.
        /// </summary>
        public void SetCurrentTurnAfterPieceSpawned(int pieceId)
        {
            CurrentTurn = GetTurnOrderForPiece(pieceId);
            if (!turnQueue.SetCurrentPiece(pieceId))
            {
                throw new System.Exception("Could not set " + pieceId + " as current piece");
            }
        }

        /// <summary>
        /// Allows to start PVP visuals without board pieces onto the board, as in ToBoardTransition
        /// </summary>
        public void StartPVPVisuals()
        {
            OnNewTurn?.Invoke(CurrentPieceId);
        }

        /// <summary>
        /// Non-master clients move their queue to the new current piece here; the master client
        /// skips this step. All clients then update the turn index and the round, notify listeners,
        /// and switch animation so only the current piece animates.
        /// </summary>
        public void OnNewTurnStarted(int pieceId, int newRound)
        {
            CurrentTurn = GetTurnOrderForPiece(pieceId);
            CurrentRound = newRound;
            if (!networkController.IsMasterClient)
            {
                if (!turnQueue.SetCurrentPiece(pieceId))
                {
                    throw new System.Exception("Could not set " + pieceId + " as current piece");
                }
            }

            OnNewTurn?.Invoke(CurrentPieceId);
            int currentID = -1;
            // Also refreshes the card hand for the current piece while walking the pieces.
            foreach (var piece in Pieces())
            {
                if (piece.networkID == CurrentPieceId)
                {
                    currentID = piece.networkID;
                    piece.SetAnimationIsActive(true);
                    gameContext.cardHandController.OnInventoryUpdated(currentID);
                }
                else
                {
                    piece.SetAnimationIsActive(false);
                }
            }

            // Run panic card effect if its a player piece
            if (currentID != -1 && GetPiece(currentID) != null &&
                GetPiece(currentID).HasEffectState(DataKeys.EffectStateType.PlayerPanic))
            {
                var gridpos = GetPiece(currentID).gridPos;
                SerializableEventQueue.GetInstance().SendEventRequest(
                    SerializableEvent.CreateUseAbility(currentID, DataKeys.AbilityKey.PanicFlip, gridpos.min,
                        gridpos.min));
            }
        }

        /// <summary>
        /// Throws when it is not the local player's turn. Otherwise it clears tile highlights and
        /// requests the end-turn event for the current piece.
        /// </summary>
        public void EndLocalPlayerTurn()
        {
            if (!turnQueue.IsPlayerTurn(networkController.PlayerID))
            {
                throw new System.Exception("Tried to end local players turn out of turn");
            }

            Piece currentPiece = turnQueue.GetCurrentPiece();
            TileHighlightController.TileHighLight.Clear();
            SerializableEventQueue.GetInstance()
                .SendEventRequest(SerializableEvent.CreateEndTurn(currentPiece.networkID));
        }

        /// <summary>
        /// Ignores ids that are not the current piece. For the current piece, end-of-turn effects
        /// tick and action points are zeroed, so IsPiecesTurn turns false before the turn advances.
        /// </summary>
        public void TryEndTurn(int pieceId)
        {
            if (pieceId == CurrentPieceId)
            {
                RG.Log(LOG_TAG, "Ending turn for piece " + pieceId);

                if (TryGetPiece(pieceId, out var piece))
                {
                    piece.TickEffects(StatusEffectsConfig.TickWhen.EndTurn);
                    piece.SetStatBaseValue(Stats.Type.ActionPoints, 0.0f);
                }

                EndCurrentTurn();
            }
        }
        
        /// <summary>
        /// Order matters here: listeners run first, then the non-PVP defeat check may end the game,
        /// then the master client may close the round, and finally StartNewTurn runs, which itself
        /// does nothing on non-master clients or after game over.
        /// </summary>
        private void EndCurrentTurn()
        {
            RG.Log(LOG_TAG, "End current turn");
            // Execute events that are triggered when a turn ends.
            OnTurnEnded?.Invoke();

            // If all players are downed, the game is over.
            if (GameHub.GetGameMode != GameHub.GameMode.PVP)
            {
                // TrueForAll returns true on an empty list, so having no player pieces also counts
                // as all downed.
                var allPiecesDowned = GetPlayerPieces().TrueForAll(p => p.IsDowned());
                if (turnQueue.GetPlayerCount() == 0 || allPiecesDowned)
                {
                    if (!GameOver)
                    {
                        if (!gameContext.levelManager.IsOnboarding)
                        {
                            MotherbrainAudio.GameFailed();
                            GameOver = true;

                            // In brain tests the game is flagged over without sending the end-game
                            // event.
                            if (MotherbrainGlobalVars.isRunningBrainTests)
                                return;
                            
                            if (networkController.IsMasterClient)
                            {
                                var endGame = SerializableEvent.CreateEndGame(false);
                                SerializableEventQueue.GetInstance().SendEventRequest(endGame);
                            }

                            return;
                        }
                    }
                }
            }

            // Set new "current index".
            if (networkController.IsMasterClient && turnQueue.CurrentPieceIsLastInTurnOrder() && !GameOver)
            {
                var endRound = new SerializableEventEndRound();
                SerializableEventQueue.GetInstance().SendEventRequest(endRound);
                StartNewRound();
            }

            StartNewTurn();
        }

        public void RecoverGameState(byte[] gameState)
        {
            UpdateFullState(gameState);
        }

        /// <summary>
        /// Builds a GameStateBinaryWriter over this controller and returns its bytes.
        /// DebugGetGameStateHash hashes this same output.
        /// </summary>
        public byte[] SerializeGameState()
        {
            RG.Log(LOG_SERIALIZE, "### Start SerializeGameState ###");
            var stream = new GameStateBinaryWriter(this);

            return stream.ToArray();
        }

        /// <summary>
        /// Write order is a contract with UpdateFullState. The scalar header comes first, then
        /// sub-states, queues, removed pieces, tile effects, event queue, reconnect data,
        /// interaction controllers, the local network id and achievements. Adding a field means
        /// adding it at the same position in both methods.
        /// </summary>
        public void SerializeTo(GameStateBinaryWriter binaryWriter)
        {
            int turnOrderCount = turnQueue.GetTotalCount();
            int removedPiecesCount = PiecesRemovedFromTurn.Count;
            binaryWriter.Write(GameOver);
            binaryWriter.Write(gameIsRunning);
            // The two counts are written up front because the reader needs them to know how many
            // turn nodes and removed pieces to read.
            binaryWriter.Write(turnOrderCount);
            binaryWriter.Write(removedPiecesCount);
            binaryWriter.Write(CurrentRound);
            binaryWriter.Write(CurrentTurn);
            binaryWriter.Write(currentLevel);
            binaryWriter.Write(gameContext.dreadModel.DreadModeId);
            binaryWriter.Write(playerSpawnCounter);

            RG.Log(LOG_SERIALIZE,
                $"PTC> number of turnNodes: {turnOrderCount}, number of non-turnNodes: {nonTurnQueuePieces.Count}");
            RG.Log(LOG_SERIALIZE,
                $"PTC> gameIsRunning: {gameIsRunning}, [currentRound: {CurrentRound}], [currentTurn: {CurrentTurn}], currentLevel: {currentLevel}");

            binaryWriter.Serialize(gameContext.levelManager.GetLevelSequence());
            binaryWriter.Serialize(gameContext.aiDirector2);

            // Crawl - CardPowder
            binaryWriter.Serialize(CardPowder);

            binaryWriter.Serialize(turnQueue);
            binaryWriter.Serialize(nonTurnQueuePieces);

            for (int i = 0; i < removedPiecesCount; i++)
            {
                binaryWriter.Serialize(PiecesRemovedFromTurn[i]);
            }

            binaryWriter.Serialize(gameContext.boardModel.GetTileEffectsModel());

            RG.Log(LOG_SERIALIZE, "Serialized turnqueue was --> " + DebugTurnQueue());

            binaryWriter.Serialize(gameContext.serializableEventQueue);
            binaryWriter.Serialize(gameContext.reconnectController);

            RG.Log(LOG_SERIALIZE, "Serialized stream, size: " + binaryWriter.Length);
            RG.Log(LOG_SERIALIZE, "Current piece id: " + CurrentPieceId);

            binaryWriter.Serialize(gameContext.npcController.NPCControllerState);
            binaryWriter.Serialize(gameContext.merchantTradeController.GetMerchantTradeState());
            binaryWriter.Serialize(gameContext.sellswordController.GetSellswordInteractionState());
            binaryWriter.Serialize(gameContext.beggarController.GetBeggarInteractionState());
            binaryWriter.Serialize(gameContext.villagerController.GetVillagerInteractionState());
            binaryWriter.Serialize(gameContext.loreDispenserController.GetLoreDispenserInteractionState());
            binaryWriter.Write(NetworkIDController.getLocalNetworkIdentifier());
            // DemeoProgression Achievements
            gameContext.gameStateMachine.RoomSession.DemeoAchievements.SerializeTo(binaryWriter);
        }

        /// <summary>
        /// Rebuilds state from bytes written by SerializeTo, reading fields in the same order. It
        /// then matches the new pieces against existing game objects by network id, reusing or
        /// creating objects and destroying the ones left over.
        /// </summary>
        private void UpdateFullState(byte[] stream)
        {
            var gameObjectsThatNoLongerExist = new Dictionary<int, GameObject>();
            {
                // Network ids must be unique across both collections, because Dictionary.Add
                // throws on a duplicate key.
                foreach (var piece in Pieces(includeInactivePieces: true))
                {
                    gameObjectsThatNoLongerExist.Add(piece.networkID, piece.GameObject);
                }
            }

            using var binaryReader = new BinaryReader(new MemoryStream(stream));
            GameOver = binaryReader.ReadBoolean();
            gameIsRunning = binaryReader.ReadBoolean();
            var turnOrderCount = binaryReader.ReadInt32();
            var removedPiecesCount = binaryReader.ReadInt32();
            CurrentRound = binaryReader.ReadInt32();
            CurrentTurn = binaryReader.ReadInt32();
            currentLevel = binaryReader.ReadInt32();
            gameContext.dreadModel.DreadModeId = binaryReader.ReadInt32();
            playerSpawnCounter = binaryReader.ReadUInt32();

            var levelSequence = new LevelSequence(binaryReader);
            gameContext.levelManager.SetLevelSequence(levelSequence);

            gameContext.aiDirector2.DeserializeFrom(binaryReader);

            // Crawl - CardPowder
            CardPowder.Deserialize(binaryReader);

            RG.Log(LOG_TAG, "### RECEIVE FULL STATE! ###");
            RG.Log(LOG_TAG, "Number of turn order nodes " + turnOrderCount);

            // The queue type depends on the current game mode, not on anything stored in the
            // stream.
            if (GameHub.GetGameMode == GameHub.GameMode.PVP)
            {
                turnQueue = new TurnQueuePVP();
            }
            else
            {
                turnQueue = new TurnQueue();
            }

            turnQueue.DeserializeFrom(binaryReader, turnOrderCount, gameContext.gameDataAPI);

            nonTurnQueuePieces.DeserializeFrom(binaryReader, gameContext.gameDataAPI);

            PiecesRemovedFromTurn.Clear();
            for (int i = 0; i < removedPiecesCount; i++)
            {
                PiecesRemovedFromTurn.Add(Piece.Deserialize(binaryReader, gameContext.gameDataAPI));
            }

            RG.Log(LOG_TAG, "Number of nonTurnQueuePieces " + nonTurnQueuePieces.Count);

            gameContext.boardModel.GetTileEffectsModel().DeserializeFrom(binaryReader);

            // Now we have deserialized everything we use the "garbage" piece list to check against
            // the pieces that have just been created, in order to reuse them.
            foreach (var piece in Pieces(includeInactivePieces: true))
            {
                // A reused object is attached to the new piece and forced to match its state. Each
                // removal from the dictionary leaves only the objects that have no piece anymore.
                if (gameObjectsThatNoLongerExist.Remove(piece.networkID, out var gameObject))
                {
                    // This is a piece that was already spawned
                    piece.GameObject = gameObject;
                    piece.ForceSyncState(gameContext);
                }
                else
                {
                    gameContext.pieceSpawner.CreateGameObjectFromPiece(piece);
                }
            }

            foreach (var goNoLongerExist in gameObjectsThatNoLongerExist.Values)
            {
                PieceSpawner.Destroy(goNoLongerExist);
            }

            RG.Log(LOG_TAG, "Turn Order: " + DebugTurnQueue());

            gameContext.serializableEventQueue.DeserializeFrom(binaryReader);
            gameContext.reconnectController.DeserializeFrom(binaryReader, gameContext.gameDataAPI);
            gameContext.npcController.DeserializeFrom(binaryReader);
            gameContext.merchantTradeController.DeserializeFrom(binaryReader);
            gameContext.sellswordController.DeserializeFrom(binaryReader);
            gameContext.beggarController.DeserializeFrom(binaryReader);
            gameContext.villagerController.DeserializeFrom(binaryReader);
            gameContext.loreDispenserController.DeserializeFrom(binaryReader);
            NetworkIDController.overrideLocalNetworkIdentifier(binaryReader.ReadInt32());

            // DemeoProgression Achievements
            gameContext.gameStateMachine.RoomSession.DemeoAchievements.DeserializeFrom(binaryReader);

            // Logs an error when bytes remain unread. A stream that is too short instead makes a
            // BinaryReader read throw.
            if (binaryReader.BaseStream.Position != stream.Length)
            {
                Debug.LogError("Deserialization of game state consumed " + binaryReader.BaseStream.Position +
                               " bytes out of " + stream.Length + " available!!!");
            }

            gameContext.boardModel.UpdateFogOfWar();

            // Listeners hear about the current turn only when a current piece exists.
            if (OnNewTurn != null && CurrentPieceId > -1)
                OnNewTurn(CurrentPieceId);

            var current = CurrentPiece;
            if (current != null)
            {
                current.SetAnimationIsActive(true);
            }

            if (!myPieceIsAdded && turnQueue.HasPlayer(PlayerHub.MyPlayerID))
            {
                myPieceIsAdded = true;
                OnMyPieceAddedToTurnQueue?.Invoke();
            }

            // Update heat maps: note - exit and entrance piece may be removed from the game at this point!
            // Search the removed pieces from turn order
            var entrance = FindFirstPiece(p => p.HasPieceType(DataKeys.PieceType.LevelEntrance));
            var exit = FindFirstPiece(p => p.HasPieceType(DataKeys.PieceType.LevelExit)) ??
                       FindFirstPiece(p => p.HasPieceType(DataKeys.PieceType.EndLevelChest));

            var heatmaps = gameContext.boardModel.levelHeatMaps;
            var entryPosition = entrance != null ? entrance.gridPos : TileRect.Invalid;
            var exitPosition = exit != null ? exit.gridPos : TileRect.Invalid;
            heatmaps.UpdateEntryExitHeatmaps(gameContext.boardModel.tileSet, entryPosition, exitPosition);
        }
        
        /// <summary>
        /// MD5 over the serialized state, formatted as lower-case hex with two digits per byte, for
        /// comparing state between clients.
        /// </summary>
        public string DebugGetGameStateHash()
        {
            byte[] gameState = SerializeGameState();
            var md5 = new MD5CryptoServiceProvider();
            var hash = md5.ComputeHash(gameState);
            var readableHash = "";

            foreach (byte b in hash)
            {
                readableHash += Convert.ToString(b, 16).PadLeft(2, '0');
            }

            readableHash = readableHash.PadLeft(32, '0');
            RG.Log(LOG_SERIALIZE, "~~~~~~ HASHED GAME STATE: " + readableHash + "~~~~~~");

            return readableHash;
        }

        /// <summary>
        /// Hashes the output of the writer's second constructor form and returns the hash with a
        /// label instead of logging it.
        /// </summary>
        public string DebugGameState()
        {
            var stream = new GameStateBinaryWriter(this, true);
            byte[] gameState = stream.ToArray();

            var md5 = new MD5CryptoServiceProvider();
            var hash = md5.ComputeHash(gameState);
            var readableHash = "";

            foreach (byte b in hash)
            {
                readableHash += Convert.ToString(b, 16).PadLeft(2, '0');
            }

            return "Game state MD5 hash: " + readableHash;
        }

        public string DebugTurnQueue() => turnQueue.DebugTurnQueue(networkController.PlayerID);

        public string DebugNonTurnQueue() => nonTurnQueuePieces.Debug();

        public int GetCurrentIndexFromTurnQueue() => turnQueue.GetCurrentIndex();

        /// <summary>
        /// An enemy counts as near the exit when all of these hold: it is on Team.Two, a player
        /// holds the key, the exit is visible, its config does not ignore this check, and its
        /// minimum steps to the exit are between 0 and 4. Example: 3 steps counts, while -1,
        /// meaning no path, does not.
        /// </summary>
        public void UpdateEnemiesNearExitEffects()
        {
            const int distance = 4;
            int numberOfEnemies = 0;

            var heatmaps = gameContext.boardModel.levelHeatMaps;

            var playerPieceList = GetPlayerPieces();
            bool hasKeyHolder = false;
            foreach (var p in playerPieceList)
            {
                if (p.HasEffectState(DataKeys.EffectStateType.Key))
                {
                    hasKeyHolder = true;
                }
            }

            // Note: The exit may have been removed from the turn order so we check both lists
            var piece = FindFirstPiece((p) => p.HasPieceType(DataKeys.PieceType.LevelExit));
            // The exit search covers both collections, and a missing exit counts as not visible.
            bool exitIsVisible = piece != null && piece.GetPieceFogOfWar().IsVisible;

            // Iterates every active piece in both collections; the team check inside restricts the
            // effect to Team.Two.
            foreach (var enemy in Pieces())
            {
                bool isClose = (enemy.Team == Team.Two);
                isClose &= hasKeyHolder;
                isClose &= exitIsVisible;

                // Avoid spamming with one minion close to the exit
                if (isClose && enemy.GetPieceConfig().IgnoreDefeatNearExit)
                {
                    isClose = false;
                }

                if (isClose)
                {
                    int len = heatmaps.GetAreaStepsToEntryAndExit(enemy.gridPos).minStepsToExit;
                    isClose = (len != -1) && (len <= distance);
                }

                if (isClose)
                {
                    if (!enemy.HasEffectState(DataKeys.EffectStateType.DefeatNearbyEnemy))
                        enemy.EnableEffectState(DataKeys.EffectStateType.DefeatNearbyEnemy);
                    numberOfEnemies++;
                }
                else if (enemy.HasEffectState(DataKeys.EffectStateType.DefeatNearbyEnemy))
                {
                    enemy.DisableEffectState(DataKeys.EffectStateType.DefeatNearbyEnemy);
                }
            }

            if (piece != null)
            {
                // Update exit status effect
                if (((numberOfEnemies > 0) && hasKeyHolder))
                {
                    if (!piece.HasEffectState(DataKeys.EffectStateType.DefeatNearbyEnemiesExit))
                        piece.EnableEffectState(DataKeys.EffectStateType.DefeatNearbyEnemiesExit);
                    piece.GetStatusEffectsController()
                        .UpdateDuration(DataKeys.EffectStateType.DefeatNearbyEnemiesExit, numberOfEnemies);
                }
                else if (piece.HasEffectState(DataKeys.EffectStateType.DefeatNearbyEnemiesExit))
                {
                    piece.DisableEffectState(DataKeys.EffectStateType.DefeatNearbyEnemiesExit);
                }
            }
        }
        
        public void InvokeMyPieceSpawned(PlayerId playerId)
        {
            if (playerId == networkController.PlayerID)
            {
                OnMyPieceSpawned?.Invoke();
            }
        }
        
        /// <summary>
        /// The current piece's owner is read before migration, so afterwards the code can tell
        /// whether the current turn belonged to the old player.
        /// </summary>
        public void MigratePlayerOwnership(PlayerId fromPlayerId, PlayerId toPlayerId)
        {
            TryGetPlayerIdFromPieceId(CurrentPieceId, out PlayerId currentPlayer);
            RG.Log(LOG_TAG, $"Migrating player pieces. {fromPlayerId} -> {toPlayerId}");

            for (int i = 0; i < deadPlayerPieces.Count; ++i)
            {
                if (deadPlayerPieces[i].playerId == fromPlayerId)
                {
                    // PieceAndPlayer is a struct, so the list element is replaced with a new value
                    // instead of being edited in place.
                    deadPlayerPieces[i] = new PieceAndPlayer
                        {piece = deadPlayerPieces[i].piece, playerId = toPlayerId};
                }
            }

            turnQueue.MigratePlayerOwnership(fromPlayerId, toPlayerId);

            foreach (var piece in Pieces())
            {
                // After migration, miniatures now owned by the local player become grabbable.
                if (piece.GameObject.TryGetComponent<BaseGrabbableMiniature>(out var grabbableMiniature) &&
                    PieceBelongsToMe(piece.networkID))
                {
                    grabbableMiniature.SetIsGrabbable(true);
                }
            }

            // OnNewTurn is raised again so listeners see the current turn under its new owner.
            if (currentPlayer == fromPlayerId && CurrentPieceId != -1)
                OnNewTurn?.Invoke(CurrentPieceId);
        }
        
        public void EnableSuperFastEnemies()
        {
            enableSuperFastEnemies = true;
        }

        private bool enableSuperFastEnemies;
        private int currentLevel = 0;
        private bool gameIsRunning;
        public EnemyMovementConfig enemyMovementConfig { private get; set; }

        public CardPowder CardPowder { get; private set; }

        private GameContext gameContext;
        /// <summary>
        /// Reads through gameContext on each access, so it follows whatever controller the context
        /// holds.
        /// </summary>
        private Networking.INetworkController networkController => gameContext.networkController;
        
        /// <summary>
        /// Starts at round 1, turn 0, matching the values OnLevelUnloaded restores. The fast-enemy
        /// flag is read from playtesting config once, here.
        /// </summary>
        public PieceAndTurnController(GameContext gameContext)
        {
            this.gameContext = gameContext;
            CardPowder = new CardPowder(this);
            CurrentRound = 1;
            CurrentTurn = 0;
            enableSuperFastEnemies = AlmeTo.Config.Bool("Playtesting-EnableSuperFastEnemies", false);
        }
    }
}
