/*
 * Keeps reconnect state per session. For each disconnected account it stores the level that
 * account left and its pieces; for each banning account it stores a set of banned account IDs.
 * Both maps are written to and read from the game-state binary stream in one fixed order,
 * disconnected players first and then ban lists, so SerializeTo and DeserializeFrom must change
 * together. PlayerIsBanned prunes ban lists whose owners are gone from PlayerHub.Players before
 * checking. GetRejoinSpawnPosition combines a stored record with the level manager and board model
 * to find a spawn tile for a returning player.
 */
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.LevelLoading;
using Prototyping;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Boardgame.Networking
{
    public class ReconnectController : IGameStateSerializable
    {
        /// <summary>
        /// Neither Clear nor serialization touches this set, so it outlives game-state resets on
        /// this instance.
        /// </summary>
        public HashSet<string> RoomsWhereImBanned { get; private set; } = new HashSet<string>();
        public string myLastKnownRoomCode = string.Empty;

        /// <summary>
        /// A struct, so TryGetDisconnectedPlayer hands out a copy. The piece list inside is still
        /// the same reference, though, so editing it changes the stored record.
        /// </summary>
        [Serializable]
        public struct DisconnectedPlayer : IGameStateSerializable
        {
            public string levelWhenDisconnected;
            public List<Piece> disconnectedPieces;

            /// <summary>
            /// Layout: level name, piece count, then each piece. DeserializeFrom reads these back
            /// in exactly this order. disconnectedPieces must not be null.
            /// </summary>
            public void SerializeTo(GameStateBinaryWriter writer)
            {
                writer.Write(levelWhenDisconnected);
                writer.Write(disconnectedPieces.Count);
                foreach (var piece in disconnectedPieces)
                {
                    writer.Serialize(piece);
                }
            }

            /// <summary>
            /// Mirrors SerializeTo. Pieces are rebuilt with the config provider, so it must match
            /// the one in use when the data was written.
            /// </summary>
            public static DisconnectedPlayer DeserializeFrom(BinaryReader reader, IPieceConfigProvider pieceConfigProvider)
            {
                var disconnectedPlayer = new DisconnectedPlayer();
                disconnectedPlayer.levelWhenDisconnected = reader.ReadString();
                int numDisconnectedPieces = reader.ReadInt32();
                disconnectedPlayer.disconnectedPieces = new List<Piece>();
                for (int i = 0; i < numDisconnectedPieces; i++)
                {
                    disconnectedPlayer.disconnectedPieces.Add(Piece.Deserialize(reader, pieceConfigProvider));
                }
                return disconnectedPlayer;
            }
        }

        /// <summary>
        /// Keyed by the disconnected player's account ID.
        /// </summary>
        Dictionary<string, DisconnectedPlayer> disconnectedPlayers = new Dictionary<string, DisconnectedPlayer>();
        /// <summary>
        /// Keyed by the account doing the banning. Each value holds banned account IDs, compared
        /// ordinally.
        /// </summary>
        Dictionary<string, HashSet<string>> bannedPlayers = new Dictionary<string, HashSet<string>>();

        /// <summary>
        /// A second disconnect of the same account replaces the earlier record, so only the latest
        /// disconnect is kept. The list is stored by reference, not copied.
        /// </summary>
        public void AddDisconnectedPlayer(string playerAccountID, List<Piece> disconnectedPieces, string levelWhenDisconnected)
        {
            var disconnectedPlayer = new DisconnectedPlayer
            {
                disconnectedPieces = disconnectedPieces,
                levelWhenDisconnected = levelWhenDisconnected
            };
            if (disconnectedPlayers.ContainsKey(playerAccountID))
            {
                disconnectedPlayers[playerAccountID] = disconnectedPlayer;
            }
            else
            {
                disconnectedPlayers.Add(playerAccountID, disconnectedPlayer);
            }
        }

        public bool TryGetDisconnectedPlayer(string playerAccountID, out DisconnectedPlayer disconnectedPlayer)
        {
            return disconnectedPlayers.TryGetValue(playerAccountID, out disconnectedPlayer);
        }

        /// <summary>
        /// Removing an account with no record does nothing.
        /// </summary>
        public void RemoveDisconnectedPlayer(string playerAccountID)
        {
            if (disconnectedPlayers.ContainsKey(playerAccountID))
            {
                disconnectedPlayers.Remove(playerAccountID);
            }
        }

        /// <summary>
        /// Creates the banning account's set on its first ban. Repeating a ban leaves the set
        /// unchanged.
        /// </summary>
        public void AddBannedPlayer(string sourcePlayerId, string bannedAccountId)
        {
            if (!bannedPlayers.ContainsKey(sourcePlayerId))
            {
                bannedPlayers.Add(sourcePlayerId, new HashSet<string>(StringComparer.Ordinal));
            }

            if (!bannedPlayers[sourcePlayerId].Contains(bannedAccountId))
            {
                bannedPlayers[sourcePlayerId].Add(bannedAccountId);
            }
        }

        /// <summary>
        /// Drops every ban from this source. An unknown key is ignored.
        /// </summary>
        public void RemovePlayersBanList(string sourcePlayerAccountId)
        {
            bannedPlayers.Remove(sourcePlayerAccountId);
        }

        /// <summary>
        /// Stores a copy of bannedAccountsIds, so later changes to the caller's set do not leak in.
        /// A null set throws at the Count in the log call.
        /// </summary>
        public void SetBannedPlayers(string sourcePlayerId, HashSet<string> bannedAccountsIds)
        {
            if (!bannedPlayers.ContainsKey(sourcePlayerId))
            {
                bannedPlayers.Add(sourcePlayerId, new HashSet<string>(StringComparer.Ordinal));
            }

            RG.Log($"Set {bannedAccountsIds.Count}x blockedUsers from {sourcePlayerId} ");
            bannedPlayers[sourcePlayerId] = new HashSet<string>(bannedAccountsIds);
        }

        /// <summary>
        /// Example: if A bans C and then A leaves, A's list is pruned first, so PlayerIsBanned("C")
        /// returns false. sourceUserAccountId receives the first banning account found, or an empty
        /// string when there is none.
        /// </summary>
        public bool PlayerIsBanned(string accountID, out string sourceUserAccountId)
        {
            // Ban lists of accounts no longer among the players are removed, so bans from
            // players who left no longer count.
            foreach (var sourceAccountId in bannedPlayers.Keys.ToList())
            {
                // Iterating a ToList snapshot is what allows removal inside the loop; removing
                // while enumerating Keys directly would throw InvalidOperationException.
                if (!PlayerHub.Players.Any(player => player.AccountId == sourceAccountId))
                {
                    bannedPlayers.Remove(sourceAccountId);
                }
            }

            // If any player is banning this specific accountID, return true
            foreach (var set in bannedPlayers)
            {
                if (set.Value.Contains(accountID))
                {
                    sourceUserAccountId = set.Key;
                    return true;
                }
            }

            sourceUserAccountId = string.Empty;
            return false;
        }

        /// <summary>
        /// Empties both maps but leaves RoomsWhereImBanned and myLastKnownRoomCode as they are.
        /// </summary>
        public void Clear()
        {
            disconnectedPlayers.Clear();
            bannedPlayers.Clear();
        }

        /// <summary>
        /// Layout: disconnected count, then (account ID, record) pairs; then ban-list count, then
        /// for each owner its ID, its ban count and the banned IDs.
        /// </summary>
        public void SerializeTo(GameStateBinaryWriter writer)
        {
            int numDisconnectedPlayers = disconnectedPlayers.Count;
            writer.Write(numDisconnectedPlayers);
            foreach (var disconnectedPlayerPair in disconnectedPlayers)
            {
                writer.Write(disconnectedPlayerPair.Key);
                disconnectedPlayerPair.Value.SerializeTo(writer);
            }
            writer.Write(bannedPlayers.Count);
            foreach (var banList in bannedPlayers)
            {
                writer.Write(banList.Key);
                int numBans = banList.Value.Count;
                writer.Write(numBans);
                foreach (var bannedPlayer in banList.Value)
                {
                    writer.Write(bannedPlayer);
                }
            }
        }

        /// <summary>
        /// Replaces all contents of both maps. Duplicate keys in the stream throw on Add, and a
        /// truncated stream throws from the BinaryReader. Ordinal comparison is restored for each
        /// ban set.
        /// </summary>
        public void DeserializeFrom(BinaryReader reader, IPieceConfigProvider pieceConfigProvider)
        {
            disconnectedPlayers = new Dictionary<string, DisconnectedPlayer>();
            {
                int numDisconnectedPlayers = reader.ReadInt32();
                for (int i = 0; i < numDisconnectedPlayers; i++)
                {
                    string disconnectedPlayerAccountId = reader.ReadString();
                    var disconnectedPlayer = DisconnectedPlayer.DeserializeFrom(reader, pieceConfigProvider);
                    disconnectedPlayers.Add(disconnectedPlayerAccountId, disconnectedPlayer);
                }
            }

            bannedPlayers.Clear();
            {
                var numBanLists = reader.ReadInt32();
                for (int i = 0; i < numBanLists; i++)
                {
                    var userID = reader.ReadString();
                    bannedPlayers.Add(userID, new HashSet<string>(StringComparer.Ordinal));

                    var numBans = reader.ReadInt32();
                    for (int j = 0; j < numBans; j++)
                    {
                        var bannedUserID = reader.ReadString();
                        bannedPlayers[userID].Add(bannedUserID);
                    }
                }
            }
        }

        /// <summary>
        /// This doesn't really belong in the reconnect controller, but had to be put somewhere until better alternative is thought of.
        /// </summary>
        public IntPoint2D GetRejoinSpawnPosition(string joinPlayerAccountId, int pieceSlot, LevelManager levelManager, BoardModel boardModel)
        {
            // Scene names are compared as strings against the level stored at disconnect.
            var currentLevel = levelManager.currentlyLoadedScene;

            // The bool result is ignored. With no record, the out value is default, with a null
            // level and a null piece list. A loaded scene name that differs from null therefore
            // leads to the level-entry branch.
            TryGetDisconnectedPlayer(joinPlayerAccountId, out DisconnectedPlayer disconnectedPlayer);

            IntPoint2D desiredTile;
            if (currentLevel == disconnectedPlayer.levelWhenDisconnected)
            {
                if (disconnectedPlayer.disconnectedPieces.Count > 0)
                {
                    // pieceSlot must be below the stored piece count. The minimum corner of that
                    // piece's grid rectangle becomes the starting tile.
                    desiredTile = disconnectedPlayer.disconnectedPieces[pieceSlot].gridPos.min;
                }
                else
                {
                    // Player is only rejoining for spectating purposes, since now pieces have been moved / alive
                    return IntPoint2D.Invalid;
                }
            }
            else
            {
                // The player's pieces might have been moved during level loading
                if (levelManager != null)
                {
                    // Rejoining on a different level starts from the level's entry tile instead of
                    // the old piece positions.
                    desiredTile = levelManager.currentLevelSceneReferences.levelEntry.Tile;
                }
                else
                {
                    return IntPoint2D.Invalid;
                }
            }

            // Asks the board for a free spawn rectangle around desiredTile, with int.MaxValue as
            // the limit, and keeps its minimum corner. An Invalid result is logged but still
            // returned to the caller.
            var freeSpawnPoint = boardModel.TryFindFreeSpawnPoint(new TileRect(desiredTile), int.MaxValue).min;
            if (freeSpawnPoint == IntPoint2D.Invalid)
            {
                RG.LogError($"Unable to find a spawnposition for rejoining player {joinPlayerAccountId}. Looked for free spawnpoint at tile {desiredTile}.");
            }
            return freeSpawnPoint;
        }

        /// <summary>
        /// Adding a room that is already listed has no effect.
        /// </summary>
        public void AddRoomWhereIamBanned(string roomName)
        {
            RoomsWhereImBanned.Add(roomName);
        }
    }
}
