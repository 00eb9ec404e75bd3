/*
 * Keeps a static, process-wide record for each player in the room, keyed by PlayerId, which
 * MyPlayerID takes from the Photon actor number. Each record holds slot, team, rank, account and
 * backend ids, platform, nickname, cosmetics and owned board piece types. Init sets the slot
 * capacity and clears the records; AssignSlotToPlayer then creates a record in the lowest free
 * slot, and all lookups are linear searches. Most getters fall back to a default for an unknown
 * player, while several setters and the piece methods dereference the record directly and need the
 * player to hold a slot first. SerializeTo and DeserializeFrom copy the whole registry in a fixed
 * binary layout, so another copy of the game can replace its state with it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Boardgame;
using Boardgame.BoardEntities;
using DataKeys;
using UnityEngine;

public static class PlayerHub
{
    /// <summary>
    /// The slot of a player without a seat (GetSlotForPlayer answers -1); seats are above it.
    /// </summary>
    public const int LOBBY_SLOT_INDEX = -1;

    /// <summary>
    /// Slot capacity; AssignSlotToPlayer hands out slots 0 to maxSlots - 1. Init sets it and
    /// DeserializeFrom overwrites it.
    /// </summary>
    private static int maxSlots;
    /// <summary>
    /// AssignSlotToPlayer keeps at most one record per PlayerId and per slot. List order is
    /// insertion order, which GetPlayersInTeam and the PVP display slots follow.
    /// </summary>
    private static List<PlayerData> playerDatas = new List<PlayerData>();

    public static PlayerId MyPlayerID
    {
        get
        {
            // With no Photon local player, this yields PlayerId.Invalid, value -1.
            if (Photon.Pun.PhotonNetwork.LocalPlayer != null)
                return new PlayerId(Photon.Pun.PhotonNetwork.LocalPlayer.ActorNumber);
                
            return PlayerId.Invalid;
        }
    }
    

    /// <summary>
    /// -1 while the local player has no record.
    /// </summary>
    public static int MyPlayerSlot { get => GetSlotForPlayer(MyPlayerID); }
    
    /// <summary>
    /// Parses the room name as an integer, so a room named "4821" gives 4821; no room, or a name
    /// that is not a number, gives 0.
    /// </summary>
    public static int GetCurrentRoomCode() {
        var room = Photon.Pun.PhotonNetwork.CurrentRoom;
        if (room == null) { return (0); }
        int roomCode;
        if (int.TryParse(room.Name, out roomCode)) { return (roomCode); }
        return (0);
    }

    public static int MaxSlot { get => maxSlots; }

    /// <summary>
    /// Drops every record, so slots must be assigned again after calling it.
    /// </summary>
    public static void Init(int maxSlots)
    {
        PlayerHub.maxSlots = maxSlots;
        playerDatas.Clear();
    }

    public static IReadOnlyList<PlayerData> Players => playerDatas;

    // Should probably only be used in tests :)
    public static void TestManuallyAssignSlotToPlayer(PlayerId playerID, int slotToAssign)
    {
    }

    /// <summary>
    /// Returns the first record with this id, or null; most getters below apply ?. to it to fall
    /// back to a default.
    /// </summary>
    public static PlayerData GetPlayerData(PlayerId playerId)
    {
        foreach (var playerData in playerDatas)
        {
            if (playerData.PlayerId == playerId)
            {
                return playerData;
            }
        }

        return null;
    }
    
    /// <summary>
    /// Null for a free slot, and for -1, since AssignSlotToPlayer never hands that out.
    /// </summary>
    public static PlayerData GetPlayerDataBySlot(int slot)
    {
        foreach (var playerData in playerDatas)
        {
            if (playerData.Slot == slot)
            {
                return playerData;
            }
        }

        return null;
    }

    public static bool IsMasterClient(PlayerId playerID)
    {
        return playerID == new PlayerId(Photon.Pun.PhotonNetwork.MasterClient.ActorNumber);
    }

    /// <summary>
    /// Rank -1 means unset, which CheckIfRankIsSetForPlayer tests.
    /// </summary>
    public class PlayerData
    {
        public PlayerData(PlayerId playerId, int slot, string accountId, Team team)
        {
            this.PlayerId = playerId;
            Slot = slot;
            AccountId = accountId;
            Team = team;
        }

        public PlayerId PlayerId;
        public int Slot;
        public int Rank = -1;
        public string AccountId;

        public string BackendAccountId = "";
        public MotherbrainPlatform Platform;
        public string UnfilteredNickName = "";

        /// <summary>
        /// Built on each read by appending a platform glyph to the unfiltered name; no other text
        /// change happens here.
        /// </summary>
        public string FilteredNickName => FilterNickname(PlayerId, UnfilteredNickName);

        public Team Team;

        public PlayerCosmetics PlayerCosmetics;

        public List<BoardPieceId> PieceTypes = new List<BoardPieceId>();

        private string FilterNickname(PlayerId playerID, string name)
        {
            name = AddPlatformGlyph(playerID, name);
            return name;
        }

        /// <summary>
        /// TextMeshPro sprite tags padded with two spaces on each side, appended after the name.
        /// </summary>
        private const string playStationGlyph = "  <sprite=\"PlatformGlyphs/platforms\" name=\"ps\">  ";
        private const string steamGlyph       = "  <sprite=\"PlatformGlyphs/platforms\" name=\"steam\">  ";
        private const string globalGlyph      = "  <sprite=\"PlatformGlyphs/platforms\" name=\"global\">  ";

        /// <summary>
        /// Reads the platform through PlayerHub by id rather than from this record's Platform
        /// field, so a record not in the list counts as MotherbrainPlatform.None. PlayStation
        /// players get the ps glyph. Otherwise, when this device runs on PS5, every player gets the
        /// global glyph; elsewhere the three Steam platforms get the steam glyph and the rest the
        /// global one. A SteamVR player, for example, shows steam on PC but global on PS5.
        /// </summary>
        private string AddPlatformGlyph(PlayerId playerID, string name)
        {
            var platform = GetPlayerPlatform(playerID);
            if (platform == MotherbrainPlatform.Presto || platform == MotherbrainPlatform.NonVrPlayStation5)
            {
                name += playStationGlyph;
            }
            else
            {
                if (MotherbrainGlobalVars.IsRunningOnPlayStation5)
                {
                    name += globalGlyph;
                }
                else
                {
                    switch (platform)
                    {
                        case MotherbrainPlatform.SteamVR:
                        case MotherbrainPlatform.NonVrSteamWindows:
                        case MotherbrainPlatform.NonVrSteamDeckWindows:
                            name += steamGlyph;
                            break;
                        default:
                            name += globalGlyph;
                            break;
                    }
                }
            }

            return name;
        }
    }

    /// <summary>
    /// The result follows record order, which GetDisplaySlotForPvp uses as the index within a team.
    /// </summary>
    public static PlayerId[] GetPlayersInTeam(Team team)
    {
        List<PlayerId> playersInTeam = new List<PlayerId>();
        foreach (var player in playerDatas)
        {
            if (GetPlayerTeam(player.PlayerId) == team)
            {
                playersInTeam.Add(player.PlayerId);
            }
        }

        return playersInTeam.ToArray();
    }

    public static Team GetPlayerTeam(PlayerId playerID)
    {
        // Team.None when the player has no record.
        return GetPlayerData(playerID)?.Team ?? Team.None;
    }

    public static void AssignTeamToPlayer(PlayerId playerID, Team team)
    {
        var playerData = GetPlayerData(playerID);
        if (playerData != null)
        {
            playerData.Team = team;
        }
    }

    /// <summary>
    /// A player who already has a record keeps it: an error is logged and the old slot returned.
    /// Otherwise the lowest free slot wins; with maxSlots 4 and slots 0 and 2 taken, the player
    /// gets slot 1. The team starts as None in PVP and One in other modes. With every slot taken,
    /// or maxSlots still 0, PlayerHubException is thrown.
    /// </summary>
    public static int AssignSlotToPlayer(PlayerId playerID, string accountID)
    {
        PlayerData playerDataForPlayer = GetPlayerData(playerID);
        if (playerDataForPlayer != null)
        {
            Debug.LogError("Player already has a slot, don't try to assign an new one!");
            return playerDataForPlayer.Slot;
        }

        for (int slot = 0; slot < maxSlots; slot++)
        {
            if (GetPlayerDataBySlot(slot) == null)
            {
                Team team = GameHub.GetGameMode == GameHub.GameMode.PVP ? Team.None : Team.One;

                PlayerData playerData = new PlayerData(playerID, slot, accountID, team);
                playerDatas.Add(playerData);

                return slot;
            }
        }

        throw new PlayerHubException("All player slots are filled!");
    }

    /// <summary>
    /// Returns the freed slot, which the next AssignSlotToPlayer can reuse, or -1 for an unknown
    /// player.
    /// </summary>
    public static int RemovePlayerFromSlot(PlayerId playerID)
    {
        var playerDataForPlayer = GetPlayerData(playerID);
        if (playerDataForPlayer != null)
        {
            playerDatas.Remove(playerDataForPlayer);
            return playerDataForPlayer.Slot;
        }

        return -1;
    }

    public static bool HasSlot(PlayerId playerID)
    {
        return GetSlotForPlayer(playerID) > -1;
    }

    public static int GetSlotForPlayer(PlayerId playerID)
    {
        // -1 for an unknown player, the same value as LOBBY_SLOT_INDEX.
        return GetPlayerData(playerID)?.Slot ?? -1;
    }

    public static int GetRankForPlayer(PlayerId playerID)
    {
        return GetPlayerData(playerID)?.Rank ?? -1;
    }

    public static string GetAccountIDForPlayer(PlayerId playerID)
    {
        return GetPlayerData(playerID)?.AccountId ?? string.Empty;
    }

    public static void SetPlayerCosmeticsForPlayer(PlayerId playerID, PlayerCosmetics playerCosmetic)
    {
        // The player must already have a record, since GetPlayerData returns null otherwise.
        GetPlayerData(playerID).PlayerCosmetics = playerCosmetic;
    }

    public static PlayerCosmetics GetPlayerCosmeticsForPlayer(PlayerId playerID)
    {
        // A default PlayerCosmetics for an unknown player.
        return GetPlayerData(playerID)?.PlayerCosmetics ?? default;
    }


    public static void SetRankForPlayer(PlayerId playerID, int level)
    {
        // Needs an existing record, like the cosmetics setter.
        GetPlayerData(playerID).Rank = level;
    }

    public static bool CheckIfRankIsSetForPlayer(PlayerId playerID)
    {
        // Needs an existing record; Rank -1 is the unset value.
        return GetPlayerData(playerID).Rank != -1;
    }

    public static PlayerId GetPlayerFromSlot(int slot)
    {
        return GetPlayerDataBySlot(slot)?.PlayerId ?? PlayerId.Invalid;
    }

    public static bool PlayerHasSlot(PlayerId playerID)
    {
        return GetPlayerData(playerID) != null;
    }

    public static bool SlotHasPlayer(int slot)
    {
        return GetPlayerDataBySlot(slot) != null;
    }

    public static List<PlayerId> GetConnectedPlayerIds()
    {
        // A fresh list on each call, with players of every team.
        var playerIds = new List<PlayerId>();
        foreach (var playerData in playerDatas)
        {
            playerIds.Add(playerData.PlayerId);
        }

        return playerIds;
    }

    public static int GetNumNonSpectatingPlayers()
    {
        var count = 0;
        foreach (var playerId in GetConnectedPlayerIds())
        {
            // Counts records whose team is not None; in PVP a newly seated player starts with None
            // until AssignTeamToPlayer sets a team.
            if (GetPlayerTeam(playerId) != Team.None)
                count++;
        }

        return count;
    }

    /// <summary>
    /// Layout: maxSlots and the record count, then for each record the id, slot, account id, rank,
    /// backend id, platform, nickname, team, eleven cosmetic values, the piece count and the piece
    /// ids. Enums are written as Int32 and strings with BinaryWriter's length prefix.
    /// DeserializeFrom reads the same order, so the two must change together.
    /// </summary>
    public static void SerializeTo(BinaryWriter writer)
    {
        writer.Write(maxSlots);
        writer.Write(playerDatas.Count);
        foreach (var playerData in playerDatas)
        {
            writer.Write(playerData.PlayerId.Value);
            writer.Write(playerData.Slot);
            writer.Write(playerData.AccountId);
            writer.Write(playerData.Rank);
            writer.Write(playerData.BackendAccountId);
            writer.Write((int) playerData.Platform);
            writer.Write(playerData.UnfilteredNickName);
            writer.Write((int) playerData.Team);
            writer.Write((int) playerData.PlayerCosmetics.guardianCosmetic);
            writer.Write((int) playerData.PlayerCosmetics.hunterCosmetic);
            writer.Write((int) playerData.PlayerCosmetics.assasinCosmetic);
            writer.Write((int) playerData.PlayerCosmetics.sorcererCosmetic);
            writer.Write((int) playerData.PlayerCosmetics.bardCosmetic);
            writer.Write((int) playerData.PlayerCosmetics.warlockCosmetic);
            writer.Write((int) playerData.PlayerCosmetics.drawLineCosmetic);
            writer.Write((int) playerData.PlayerCosmetics.gloveCosmetic);
            writer.Write((int) playerData.PlayerCosmetics.baseplateCosmetic);
            writer.Write((int) playerData.PlayerCosmetics.maskCosmetic);
            writer.Write((int) playerData.PlayerCosmetics.dice12Cosmetic);

            var numPieceTypes = playerData.PieceTypes.Count;
            writer.Write(numPieceTypes);
            foreach (var boardPiece in playerData.PieceTypes)
            {
                writer.Write((int)boardPiece);
            }
        }
    }

    /// <summary>
    /// Returns the bytes SerializeTo wrote, taken from the stream before the using blocks dispose
    /// of it.
    /// </summary>
    public static byte[] Serialize()
    {
        using (var memoryStream = new MemoryStream())
        {
            using (var writer = new BinaryWriter(memoryStream))
            {
                SerializeTo(writer);
                return memoryStream.ToArray();
            }
        }
    }

    /// <summary>
    /// Replaces the whole registry, capacity included, with the contents of data.
    /// </summary>
    public static void Deserialize(byte[] data)
    {
        using (var memoryStream = new MemoryStream(data))
        {
            using (var reader = new BinaryReader(memoryStream))
            {
                DeserializeFrom(reader);
            }
        }
    }

    public static void DeserializeFrom(BinaryReader reader)
    {
        // Capacity and records are replaced outright, not merged, and records are added in stream
        // order with no check for duplicate ids or slots. A truncated stream makes BinaryReader
        // throw EndOfStreamException part-way, leaving only the records read so far.
        maxSlots = reader.ReadInt32();
        var numPlayerDatas = reader.ReadInt32();
        playerDatas.Clear();
        for (int i = 0; i < numPlayerDatas; i++)
        {
            PlayerId playerId = new PlayerId(reader.ReadInt32());
            int slot = reader.ReadInt32();
            string accountId = reader.ReadString();
            int rank = reader.ReadInt32();
            string backendAccountId = reader.ReadString();
            MotherbrainPlatform platform = (MotherbrainPlatform) reader.ReadInt32();
            string unfilteredNickname = reader.ReadString();
            Team team = (Team) reader.ReadInt32();
            // The initializer reads the eleven cosmetic values in member order, matching the order
            // SerializeTo writes them.
            var playerCosmetics = new PlayerCosmetics()
            {
                guardianCosmetic = (GuardianCosmetic) reader.ReadInt32(),
                hunterCosmetic = (HunterCosmetic) reader.ReadInt32(),
                assasinCosmetic = (AssassinCosmetic) reader.ReadInt32(),
                sorcererCosmetic = (SorcererCosmetic) reader.ReadInt32(),
                bardCosmetic = (BardCosmetic) reader.ReadInt32(),
                warlockCosmetic = (WarlockCosmetic) reader.ReadInt32(),
                drawLineCosmetic = (DrawLineCosmetic) reader.ReadInt32(),
                gloveCosmetic = (GloveCosmetic) reader.ReadInt32(),
                baseplateCosmetic = (BaseplateCosmetic) reader.ReadInt32(),
                maskCosmetic = (MaskCosmetic) reader.ReadInt32(),
                dice12Cosmetic = (Dice12Cosmetic) reader.ReadInt32()
            };

            var pieceTypes = new List<BoardPieceId>();
            var numPiecesTypes = reader.ReadInt32();
            for (int j = 0; j < numPiecesTypes; j++)
            {
                var pieceType = (BoardPieceId) reader.ReadInt32();
                pieceTypes.Add(pieceType);
            }

            playerDatas.Add(new PlayerData(playerId, slot, accountId, team)
            {
                Rank = rank,
                BackendAccountId = backendAccountId,
                Platform = platform,
                UnfilteredNickName = unfilteredNickname,
                PlayerCosmetics = playerCosmetics,
                PieceTypes = pieceTypes
            });
        }
    }


    /// <summary>
    /// Ignores PlayerId.Invalid and turns a null or empty name into "Player"; the player must have
    /// a record. An unchanged name returns early. Otherwise GetUniquePlayerCounter's counter is
    /// appended, so with "Ann" and "ANN1" already taken, "ann" becomes "ann2".
    /// </summary>
    public static void SetPlayerNickName(PlayerId playerID, string name)
    {
        if (playerID == PlayerId.Invalid)
            return;
        
        if (string.IsNullOrEmpty(name))
        {
             name = "Player";
        }

        int nickNameLength = name.Length;
        // Update nickname

        var playerData = GetPlayerData(playerID);
        if (playerData.UnfilteredNickName == name)
        {
            Prototyping.RG.Log("PlayerHub", "Old and new nick names are equal. Will not update nickname.");
            return;
        }

        // Ensure unique nickname
        string uniquePlayerIdStr = GetUniquePlayerCounter(name);
        if (!string.IsNullOrEmpty(uniquePlayerIdStr))
            name = name.Insert(nickNameLength, uniquePlayerIdStr);

        playerData.UnfilteredNickName = name;

        Prototyping.RG.Log("PlayerHub", $"Player nickname for PlayerID: '{playerID}' set to: '{name}'");
    }

    public static void SetPlayerPlatform(PlayerId playerID, MotherbrainPlatform platform)
    {
        PlayerData playerData = GetPlayerData(playerID);
        if (playerData != null)
        {
            playerData.Platform = platform;
            Prototyping.RG.Log("PlayerHub", $"Player platform for PlayerID: '{playerID}' set to: '{platform}'");
        }
    }

    public static void SetPlayerBackendId(PlayerId playerID, string backendId)
    {
        PlayerData playerData = GetPlayerData(playerID);
        if (playerData != null)
        {
            playerData.BackendAccountId = backendId;
            Prototyping.RG.Log("PlayerHub", $"Player backend id for PlayerID: '{playerID}' set to: '{backendId}'");
        }
    }

    /// <summary>
    /// Method which checks if nickname is already take
    /// if so it will add a number to end of the nickname
    /// thus getting a unique nickname for the player;
    /// if player is called "Goodwin" and two other players already have
    /// that name, then the new nickname will be "Goodwin3"
    /// </summary>
    private static string GetUniquePlayerCounter(string playerNickName)
    {
        // Names are compared upper-cased with the invariant culture, so matching ignores case; an
        // empty result means the name is free.
        string inputUpper = playerNickName.ToUpperInvariant();
        var playerDatasNicknames = new List<string>();

        foreach (var playerData in playerDatas)
            playerDatasNicknames.Add(playerData.UnfilteredNickName.ToUpperInvariant());

        bool isUnique = !playerDatasNicknames.Contains(inputUpper);

        if (isUnique)
            return "";

        int i = 1;
        // Tries suffixes 1, 2, 3 and so on until one is free; the loop ends because the list of
        // names is finite.
        while (!isUnique)
        {
            isUnique = true;
            string newName = inputUpper + i.ToString();

            if (playerDatasNicknames.Contains(newName))
            {
                isUnique = false;
                i++;
            }
        }

        return i.ToString();
    }

    public static string GetUnfilteredPlayerNickName(PlayerId playerID)
    {
        return GetPlayerData(playerID)?.UnfilteredNickName ?? "";
    }

    public static string GetFilteredPlayerNickName(PlayerId playerID)
    {
        return GetPlayerData(playerID)?.FilteredNickName ?? "";
    }

    public static MotherbrainPlatform GetPlayerPlatform(PlayerId playerID)
    {
        return GetPlayerData(playerID)?.Platform ?? MotherbrainPlatform.None;
    }

    public static string GetPlayerBackendId(PlayerId playerID)
    {
        return GetPlayerData(playerID)?.BackendAccountId ?? "";
    }

    public static int GetNumberOfPlayers()
    {
        return playerDatas.Count;
    }

    public static void AddPlayerBoardPiece(PlayerId playerID, BoardPieceId pieceID)
    {
        GetPlayerData(playerID).PieceTypes.Add(pieceID);
    }

    public static List<BoardPieceId> GetPlayerBoardPieces(PlayerId playerID)
    {
        return GetPlayerData(playerID).PieceTypes;
    }

    public static void RemoveAllPlayerBoardPieces()
    {
        foreach (var playerData in playerDatas)
        {
            playerData.PieceTypes.Clear();
        }
    }

    /// <summary>
    /// Works out to playerSlot * NumHeroesForControlType + boardPieceSlot: with two heroes per
    /// player, slot 1's piece 1 gives 1 + 1 + 1 = 3. In PVP it logs an error but still returns the
    /// value.
    /// </summary>
    public static int GetGroupedDisplaySlotForPlayerPiece(int playerSlot, int boardPieceSlot)
    {
        if (GameHub.GetGameMode == GameHub.GameMode.PVP)
            Debug.LogError("GetGroupedDisplaySlotForPlayerPiece is not supported in PVP");

        int totalNumberOfBoardPiecesInFrontOfCurrentPlayer = playerSlot * (GameHub.NumHeroesForControlType - 1);
        return playerSlot + boardPieceSlot + totalNumberOfBoardPiecesInFrontOfCurrentPlayer;
    }

    /// <summary>
    /// Team One maps to display slots 0 and up, and any other team to 2 and up, by the player's
    /// index within the team; the second player of the other team gets 3. Team.None logs an error
    /// and gives -1.
    /// </summary>
    public static int GetDisplaySlotForPvp(PlayerId playerId)
    {
        var team = GetPlayerTeam(playerId);
        if (team == Team.None)
        {
            Prototyping.RG.LogError($"Unexpected team for player {playerId}. Should not be None.");
            return -1;
        }

        var idx = Array.IndexOf(GetPlayersInTeam(team), playerId);
        return (team == Team.One ? 0 : 2) + idx;
    }

    /// <summary>
    /// Slots divided by heroes per player, rounded; 4 slots with 2 heroes each gives 2.
    /// </summary>
    public static int NumPlayersForControlType => Mathf.RoundToInt(MaxSlot * (1f / GameHub.NumHeroesForControlType));

    /// <summary>
    /// Both players need records, and the ids must differ: with one id, the loop would add to the
    /// list it is enumerating, which List&lt;T&gt; rejects by throwing. The source list is cleared
    /// only after every piece is copied.
    /// </summary>
    public static void MigratePlayerBoardPieces(PlayerId fromPlayerId, PlayerId toPlayerId)
    {
        var fromPlayerPieces = GetPlayerData(fromPlayerId).PieceTypes;
        foreach (var fromPlayerPiece in fromPlayerPieces)
        {
            AddPlayerBoardPiece(toPlayerId, fromPlayerPiece);
        }

        fromPlayerPieces.Clear();
    }

    /// <summary>
    /// 2 for a player alone in the team, otherwise 1; an unknown player is measured against
    /// Team.None.
    /// </summary>
    public static int GetExpectedNumberOfPiecesPerPlayerPVP(PlayerId playerId)
    {
        var team = GetPlayerTeam(playerId);
        return GetPlayersInTeam(team).Length == 1 ? 2 : 1;
    }


    /// <summary>
    /// Sums the owned piece types across every record.
    /// </summary>
    public static int GetNumHeroes()
    {
        int numHeroes = 0;

        foreach (var playerData in playerDatas)
        {
            numHeroes += playerData.PieceTypes.Count;
        }

        return numHeroes;
    }
}

/// <summary>
/// Value-typed wrapper over an int id, compared and hashed by Value alone; PlayerHub builds it from
/// the Photon actor number, with -1 as Invalid.
/// </summary>
public readonly struct PlayerId
{
    public readonly int Value;

    public PlayerId(int value)
    {
        Value = value;
    }

    public static bool operator ==(PlayerId a, PlayerId b)
    {
        return a.Value == b.Value;
    }

    public static bool operator !=(PlayerId a, PlayerId b)
    {
        return !(a == b);
    }

    public bool Equals(PlayerId other)
    {
        return Value == other.Value;
    }

    public override bool Equals(object obj)
    {
        if (obj is PlayerId playerId)
        {
            return Equals(playerId);
        }

        return false;
    }

    public override int GetHashCode()
    {
        return Value;
    }

    public override string ToString()
    {
        // Formats value 3 as "PlayerId{ 3 }"; the doubled braces are literal braces.
        return $"PlayerId{{ {Value} }}";
    }

    public static readonly PlayerId Invalid = new PlayerId(-1);
}

/// <summary>
/// Thrown by AssignSlotToPlayer when no slot from 0 to maxSlots - 1 is free.
/// </summary>
public class PlayerHubException : Exception
{
    public PlayerHubException(string message) : base(message) { }
}
