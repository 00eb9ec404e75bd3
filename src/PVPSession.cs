/*
 * Keeps the state of one PvP session: players keyed by account ID with the pieces they own,
 * per-team win counts, the running score and lead, the team-select ready list and map vote
 * choices. The constructor registers the newest instance for the static damage hook and resets
 * everything with a fresh random session ID. Score changes apply only in PVP mode and are
 * broadcast by the master client through the event queue, while OnSyncGameStats installs stats it
 * is given. SerializeTo and DeserializeFrom write and read all of this in one fixed order.
 */
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.Networking;
using Boardgame.SerializableEvents;
using DataKeys;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class PVPSession
{
    /// <summary>
    /// Set by each constructor call, so the static AddDamageScoreToTeam always targets the most
    /// recently created session.
    /// </summary>
    private static PVPSession s_instance;
    private readonly INetworkController networkController;
    private readonly SerializableEventQueue serializableEventQueue;

    private Dictionary<string, PlayerInfo> playersInSession = new();
    /// <summary>
    /// Index 0 counts Team One wins and index 1 counts Team Two wins; the length stays two, and
    /// DeserializeFrom reads exactly that many values.
    /// </summary>
    private int[] teamWins = new int[2];
    private long sessionId;

    public int selectedLevel = -1;

    //Team select match start
    public List<string> teamSelectPlayersReady = new();

    // Map vote stuff
    public List<(string, int?)> playersMapVoteChoices = new();

    private GameSessionStats gameStats;

    public long SessionId => sessionId;
    public GameSessionStats GameStats => gameStats;

    public PVPSession(INetworkController networkController, SerializableEventQueue serializableEventQueue)
    {
        s_instance = this;
        this.networkController = networkController;
        this.serializableEventQueue = serializableEventQueue;
        StartNewSession();
    }

    /// <summary>
    /// A struct, so copies are independent except for pieces, which is a list reference shared by
    /// every copy; adding to a copy's pieces changes the stored player.
    /// </summary>
    public struct PlayerInfo
    {
        public string playerAccountID;
        public Team team;
        public string nickName;
        public List<PieceInfo> pieces;

        public PlayerInfo(string playerAccountID, Team team, string nickName)
        {
            this.playerAccountID = playerAccountID;
            this.team = team;
            this.nickName = nickName;
            pieces = new List<PieceInfo>();
        }
    }

    public struct GameSessionStats
    {
        public int TeamOneScore { get; set; }
        public int TeamTwoScore { get; set; }
        public Team TeamInLead { get; set; }
    }

    public struct PieceInfo
    {
        public BoardPieceId pieceId;
        public int networkId;
        public int indexInTeam;
    }

    public int PlayerCount => playersInSession.Count;

    /// <summary>
    /// Returns a new list of struct copies, so field edits don't reach the session, but each copy's
    /// pieces list is the same one the session holds.
    /// </summary>
    public List<PlayerInfo> GetPlayersInSession()
    {
        return new List<PlayerInfo>(playersInSession.Values);
    }

    public void AddPlayer(string playerAccountID, Team team, string nickName)
    {
        // Re-adding an existing account replaces the entry with a fresh PlayerInfo, so any pieces
        // already recorded for that player are dropped.
        if (playersInSession.ContainsKey(playerAccountID))
        {
            playersInSession[playerAccountID] = new PlayerInfo(playerAccountID, team, nickName);
        }
        else
        {
            playersInSession.Add(playerAccountID, new PlayerInfo(playerAccountID, team, nickName));
        }
    }

    public void AddAllPlayersFromPlayerHub()
    {
        var playerIds = PlayerHub.GetConnectedPlayerIds();
        foreach (var playerId in playerIds)
        {
            string accountID = PlayerHub.GetAccountIDForPlayer(playerId);
            Team team = PlayerHub.GetPlayerTeam(playerId);
            string nickname = PlayerHub.GetFilteredPlayerNickName(playerId);
            AddPlayer(accountID, team, nickname);
        }
    }

    public void AddPieceToPlayer(string playerAccountID, Piece piece)
    {
        if (playersInSession.TryGetValue(playerAccountID, out var player))
        {
            // indexInTeam is the number of pieces already recorded across all players on the same
            // team, counted before this one is added; e.g. a teammate with one piece and this
            // player with none gives index 1.
            PieceInfo pieceInfo = new PieceInfo
            {
                pieceId = piece.boardPieceId,
                networkId = piece.networkID,
                indexInTeam = playersInSession.Where(kvp => kvp.Value.team == player.team).Sum(kvp => kvp.Value.pieces.Count)
            };
            // player is a copy of the stored struct, but its pieces is the same list, so the
            // dictionary entry sees the new piece without being written back.
            player.pieces.Add(pieceInfo);
        }
        else
        {
            // Players must be added through AddPlayer or AddAllPlayersFromPlayerHub before pieces
            // can be attached to them.
            throw new Exception($"Trying to add a piece to a player that is not present in the current PVP session. ID = {playerAccountID}");
        }
    }

    public int GetHeroId(int pieceNetworkId)
    {
        foreach (var kvp in playersInSession)
        {
            foreach (var pieceInfo in kvp.Value.pieces)
            {
                if (pieceInfo.networkId == pieceNetworkId)
                {
                    // Team One pieces map to 1 plus their index and any other team to 3 plus it;
                    // e.g. a Team Two piece with indexInTeam 1 yields 4.
                    return (kvp.Value.team == Team.One ? 1 : 3) + pieceInfo.indexInTeam;
                }
            }
        }
        // 0 means no recorded piece has that network ID.
        return 0;
    }

    public void ClearPlayers()
    {
        playersInSession.Clear();
        // Resets both scores to zero and TeamInLead to the enum's default value.
        gameStats = new GameSessionStats();

        teamSelectPlayersReady.Clear();
        playersMapVoteChoices.Clear();
    }

    private void StartNewSession()
    {
        ClearPlayers();
        teamWins.Fill(0);
        // Casting through uint makes this a non-negative 32-bit value, so OR-ing it fills only the
        // low half without spreading sign bits into the upper half; e.g. a draw of -1 becomes
        // 4294967295.
        long time = (uint)UnityEngine.Random.Range(int.MinValue, int.MaxValue);
        long randomNumber = UnityEngine.Random.Range(0, int.MaxValue);
        // The upper 32 bits come from randomNumber, which is non-negative and below 2^31, so
        // sessionId is never negative.
        sessionId = (randomNumber << 32) | time;
    }

    public void AddTeamWin(Team team)
    {
        // Any other team value, such as Team.None, records no win.
        if (team == Team.One)
            teamWins[0]++;
        else if (team == Team.Two)
            teamWins[1]++;
    }

    public int GetTeamWins(Team team)
    {
        // Indexes by the enum value minus one, which lines up with AddTeamWin's slots only when
        // Team.One and Team.Two have the values 1 and 2.
        if (team != Team.None)
            return teamWins[(int)team - 1];

        return 0;
    }

    public static void AddDamageScoreToTeam(Team teamTakingDamage, int damage)
    {
        // Does nothing if no PVPSession has been constructed yet.
        s_instance?.AddScoreToTeam(teamTakingDamage, damage);
    }

    public void AddScoreToTeam(Team teamTakingDamage, int damage)
    {
        if (GameHub.GetGameMode != GameHub.GameMode.PVP)
        {
            return;
        }

        // Damage taken by one team is credited to the opposing team; a teamTakingDamage of None
        // changes no score but still reaches the sync.
        if (teamTakingDamage == Team.One)
        {
            gameStats.TeamTwoScore += damage;
        }
        else if (teamTakingDamage == Team.Two)
        {
            gameStats.TeamOneScore += damage;
        }

        // On a tie the previous leader is kept; e.g. once both scores are 10, the lead stays with
        // whichever team held it before.
        if (gameStats.TeamTwoScore > gameStats.TeamOneScore)
        {
            gameStats.TeamInLead = Team.Two;
        }
        else if (gameStats.TeamOneScore > gameStats.TeamTwoScore)
        {
            gameStats.TeamInLead = Team.One;
        }

        SyncGameStats();
    }

    private void SyncGameStats()
    {
        // Only the master client broadcasts; other clients change just their local copy, which
        // OnSyncGameStats replaces wholesale when it is called.
        if (networkController.IsMasterClient)
        {
            serializableEventQueue.SendEventRequest(new SerializableEventSyncGameStats(gameStats));
        }
    }

    public void OnSyncGameStats(GameSessionStats gameStats)
    {
        this.gameStats = gameStats;
    }

    public void SetInitialTeamLead(Team team)
    {
        if (GameHub.GetGameMode != GameHub.GameMode.PVP)
        {
            return;
        }

        // Sets the lead without touching the scores, so this team stays in the lead until the
        // other team's score first exceeds its own.
        gameStats.TeamInLead = team;
        SyncGameStats();
    }

    public enum ScoreSource
    {
        Damage,
        Downed,
        Defeated
    }

    public void SerializeTo(BinaryWriter writer)
    {
        // The write order here must match DeserializeFrom field for field; adding or reordering a
        // field requires changing both methods.
        for (int i = 0; i < teamWins.Length; i++)
        {
            writer.Write(teamWins[i]);
        }

        //Players
        int telemPlayerCount = playersInSession.Count;
        writer.Write(telemPlayerCount);
        foreach (var kvp in playersInSession)
        {
            PlayerInfo playerInfo = kvp.Value;
            writer.Write(playerInfo.playerAccountID);
            writer.Write((int)playerInfo.team);
            writer.Write(playerInfo.nickName);
            writer.Write(playerInfo.pieces.Count);

            foreach (var pieceInfo in playerInfo.pieces)
            {
                writer.Write((int)pieceInfo.pieceId);
                writer.Write(pieceInfo.networkId);
                writer.Write(pieceInfo.indexInTeam);
            }
        }

        writer.Write(gameStats.TeamOneScore);
        writer.Write(gameStats.TeamTwoScore);
        writer.Write((int)gameStats.TeamInLead);

        int telemPlayersReady = teamSelectPlayersReady.Count;
        writer.Write(telemPlayersReady);
        for (int i = 0; i < telemPlayersReady; i++)
        {
            writer.Write(teamSelectPlayersReady[i]);
        }

        int telemPlayerChoices = playersMapVoteChoices.Count;
        writer.Write(telemPlayerChoices);
        for (int i = 0; i < telemPlayerChoices; i++)
        {
            writer.Write(playersMapVoteChoices[i].Item1);
            writer.Write(playersMapVoteChoices[i].Item2.HasValue);
            // The int is written even when there is no vote, as 0, so every entry has the same
            // layout; the flag before it tells the reader to restore null.
            writer.Write(playersMapVoteChoices[i].Item2.GetValueOrDefault());
        }
    }

    public void DeserializeFrom(BinaryReader reader)
    {
        for (int i = 0; i < teamWins.Length; i++)
        {
            teamWins[i] = reader.ReadInt32();
        }

        // Replaces the dictionary rather than clearing it; a duplicate account ID in the stream
        // makes Add throw.
        playersInSession = new Dictionary<string, PlayerInfo>();
        int playerCount = reader.ReadInt32();
        for (int i = 0; i < playerCount; i++)
        {
            string playerAccountID = reader.ReadString();
            Team team = (Team)reader.ReadInt32();
            string nickName = reader.ReadString();
            int pieceCount = reader.ReadInt32();
            List<PieceInfo> pieces = new();
            for (int j = 0; j < pieceCount; j++)
            {
                pieces.Add(new PieceInfo
                {
                    pieceId = (BoardPieceId)reader.ReadInt32(),
                    networkId = reader.ReadInt32(),
                    indexInTeam = reader.ReadInt32()
                });
            }
            // The object initializer swaps the empty list created by the constructor for the
            // pieces just read.
            PlayerInfo playerInfo = new(playerAccountID, team, nickName)
            {
                pieces = pieces
            };
            playersInSession.Add(playerAccountID, playerInfo);
        }

        gameStats.TeamOneScore = reader.ReadInt32();
        gameStats.TeamTwoScore = reader.ReadInt32();
        gameStats.TeamInLead = (Team)reader.ReadInt32();

        int playersReadyCount = reader.ReadInt32();
        teamSelectPlayersReady.Clear();
        for (int i = 0; i < playersReadyCount; i++)
        {
            teamSelectPlayersReady.Add(reader.ReadString());
        }

        int playerChoicesCount = reader.ReadInt32();
        playersMapVoteChoices.Clear();
        for (int i = 0; i < playerChoicesCount; i++)
        {
            string id = reader.ReadString();
            bool hasVote = reader.ReadBoolean();
            int voteValue = reader.ReadInt32();
            playersMapVoteChoices.Add((id, hasVote ? voteValue : null));
        }
    }
}
