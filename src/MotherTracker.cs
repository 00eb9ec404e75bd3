/*
 * Turns game events into named telemetry events: each public Track method checks whether this
 * client should report the event, builds it with Track, adds parameter groups through the chained
 * extension builders, and submits it. Start sets up the tracking service and routes unhandled
 * exceptions into TrackErrorOccurred. Almost every method reads the static gameContext, so
 * SetGameContext must run before any tracking call. Shared static state such as publicGame,
 * prevTotalLevelDurationSeconds and motherTrackerData is written by some calls and read by later
 * ones. For pieces, the master client reports non-player pieces and each owner reports its own
 * heroes, so one event is not sent by every client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Boardgame;
using Boardgame.AIDirector;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.BoardgameActions;
using Boardgame.Data;
using Boardgame.Modding;
using DataKeys;
using static Dice;
using Fidelity.VersionInfo;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Fidelity.Telemetry;
using TrackingEvent = Fidelity.Telemetry.Tracking.TrackingEvent;

public static partial class MotherTracker
{
    /// <summary>
    /// Faction labels returned by GetAttackerFaction and sent as attacker_faction.
    /// </summary>
    private static class MotherTrackerStrings
    {
        public const string GAME_MODE_FACTION_PLAYER = "Player";
        public const string GAME_MODE_FACTION_ENEMY = "Enemy";
        public const string GAME_MODE_FACTION_UNKNOWN = "Unknown";
    }
    public enum CardAction
    {
        Use,
        Pick,
        Trash
    }

    /// <summary>
    /// Where a card action came from; only Shop, Chest and Energy pick a rarity in TrackCardPlay,
    /// and every other value reports rarity 0.
    /// </summary>
    public enum Context
    {
        Shop,
        Energy,
        Chest,
        None,
        EnemyDrop,
        MerchantTrade,
        Tombstone,
        CancelUseAbility,
        BeggarTrade,
        Grapple,
        VillagerReward,
    }

    /// <summary>
    /// Sent as the "result" parameter by the end-of-level and end-of-game events.
    /// </summary>
    public enum EndOfGameContext
    {
        Victory,
        Defeated,
        LeaveGame,
        OnApplicationQuit,
        Disconnect,
        Kicked,
        SaveGame
    }

    public enum ShopAction
    {
        Shuffle,
        Ready,
        Enter
    }

    public enum StartOrigin
    {
        Demeo,
        Bowser
    }

    /// <summary>
    /// Read only when TrackStartGame submits, so callers set startType before that call.
    /// </summary>
    public enum StartType
    {
        QuickPlay,
        HostGame,
        Reconnect,
        JoinGame,
        Skirmish,
        PlayAgain,
        LoadFromSave,
        PVP
    }
    
    /// <summary>
    /// Set by SetGameContext; Track, the builders and most Track methods dereference it without a
    /// check.
    /// </summary>
    private static GameContext gameContext;

    /// <summary>
    /// Baseline in seconds for level duration; TrackStartGame sets it to the session start time and
    /// TrackEndOfLevel moves it forward after each level.
    /// </summary>
    private static int prevTotalLevelDurationSeconds = 0;
    /// <summary>
    /// TrackCardPlay lowers this by one per card event and stops at 0.
    /// </summary>
    public static int chestContextCount = 0;

    /// <summary>
    /// Snapshot of board statistics written outside this class; floorIndex and roundIndex go into
    /// every gameplay event, and the rest is read only by TrackEndOfTurnState.
    /// </summary>
    public struct AITrackerData2
    {
        public int roundIndex;
        public int powerIndexOnBoard;
        public int enemyPiecesOnBoard;
        public int playerPiecesOnboard;
        public int floorIndex;
        public int averagePlayerHealth;
        public int playersGold;
    }

    public static AITrackerData2 motherTrackerData;
    /// <summary>
    /// Filled from the room's visibility in TrackStartGame and reported as the privacy parameter
    /// afterwards.
    /// </summary>
    private static bool publicGame;
    public static StartType startType;
    /// <summary>
    /// TrackStartGame and TrackStartPVPGame put this back to its first value after submitting, so a
    /// different origin applies only to the next start event.
    /// </summary>
    public static StartOrigin startOrigin = StartOrigin.Demeo;

    /// <summary>
    /// The count and limit pairs cap how many error and frame-time events go out; with both limits
    /// at 1, once a report is counted, later calls return early.
    /// </summary>
    private static int errorTrackCount = 0;
    private static int errorTrackLimit = 1;
    private static int frametimeTrackCount = 0;
    private static int frametimeTrackLimit = 1;

    /// <summary>
    /// Returns before any setup during brain tests, so the dispatcher, the tracking service and the
    /// log hook all stay inactive there.
    /// </summary>
    public static void Start()
    {
        if (MotherbrainGlobalVars.isRunningBrainTests)
        {
            return;
        }

        // The dispatcher is created before the log hook is attached because OnLogMessageReceived
        // uses MainThreadDispatcher.Instance.
        MainThreadDispatcher.CreateInstance();
        
        SimpleTracking.Start(new SimpleTracking.Settings
        {
            productName = GetProductName(),
            platform = GetPlatform(),
            authServiceBaseUrl = "https://api.game-service.example/authTokens",
        });
        
        // The threaded log callback fires for log messages from any thread, not only the main one.
        Application.logMessageReceivedThreaded += OnLogMessageReceived;
    }

    private static void OnLogMessageReceived(string condition, string stacktrace, LogType type)
    {
        // Only exceptions are reported; errors, warnings and plain logs are ignored.
        if (type != LogType.Exception)
        {
            return;
        }

        // Capture local copies to avoid closure issues
        var capturedCondition = condition;
        var capturedStacktrace = stacktrace;
        // The log callback can run off the main thread, but TrackErrorOccurred reads Unity time
        // and game state, so the report is queued to run on the main thread.
        MainThreadDispatcher.Instance.Dispatch(() =>
            TrackErrorOccurred(capturedCondition, capturedStacktrace, "UnhandledException"));
    }

    /// <summary>
    /// Base event builder: starts the named event and adds account, mod and AR fields. The account
    /// id is skipped without a player data controller, but arController is dereferenced
    /// unconditionally.
    /// </summary>
    private static TrackingEvent Track(string eventName)
    {
        var trackingEvent = Fidelity.Telemetry.Tracking.Track(eventName);

        if (gameContext.playerDataController != null)
            trackingEvent.AddParameter("playfab_id",gameContext.playerDataController.GetAccountID());
        trackingEvent.AddParameter("is_modded", ModdingAPI.GetInstalledMods().Count > 0);
        trackingEvent.AddParameter("is_ar", gameContext.arController.IsAREnabled());

        return trackingEvent;
    }

    private static bool ShouldTrackEvent(Piece piece)
    {
        if (!ShouldTrackEvent())
        {
            return false;
        }

        // Non-player pieces, and a null piece, are reported only by the master client, so enemy
        // and NPC events are sent once per room.
        bool shouldTrackEvent = PhotonNetwork.IsMasterClient;

        if (piece != null && piece.IsPlayer())
        {
            // A player piece is reported only by the client that owns it, whoever the master is.
            shouldTrackEvent = gameContext.pieceAndTurnController.PieceBelongsToMe(piece.networkID);
        }

        return shouldTrackEvent;
    }

    /// <summary>
    /// Same ownership rule as ShouldTrackEvent(piece), but for a hit that involves two pieces.
    /// </summary>
    private static bool ShouldTrackEventByTargetAndAttacker(Piece targetUnit, Piece attackerUnit)
    {
        if (!ShouldTrackEvent())
        {
            return false;
        }

        var shouldTrackEvent = PhotonNetwork.IsMasterClient;

        if (targetUnit != null && targetUnit.IsPlayer())
        {
            // this assumes that if a game has a local player, then every non player unit is enemy
            shouldTrackEvent = gameContext.pieceAndTurnController.PieceBelongsToMe(targetUnit.networkID);
        }

        // The attacker check runs last, so it wins when both are heroes. Example: my hero hits
        // another player's hero; the target check gives false and the attacker check gives true,
        // so only my client reports it. In the reverse case the target check gives true and the
        // attacker check gives false.
        if (attackerUnit != null && attackerUnit.IsPlayer())
        {
            // this assumes that if a game has a local player, then every non player unit is enemy
            shouldTrackEvent = gameContext.pieceAndTurnController.PieceBelongsToMe(attackerUnit.networkID);
        }

        return shouldTrackEvent;
    }

    /// <summary>
    /// Every tracking gate passes through here, so nothing is sent during brain tests.
    /// </summary>
    private static bool ShouldTrackEvent()
    {
        return !MotherbrainGlobalVars.isRunningBrainTests;
    }

    #region Helper

    /// <summary>
    /// Counts heroes in the PVP session whose pieces are not dead; players on any team other than
    /// One or Two are skipped.
    /// </summary>
    private static (int teamOne, int teamTwo) CountAliveHeroes()
    {
        var aliveTeamOne = 0;
        var aliveTeamTwo = 0;

        // Nested loops: every piece of every player in the session is visited once.
        foreach (var playerInfo in gameContext.gameStateMachine.RoomSession.PvpSession.GetPlayersInSession())
        foreach (var pieceInfo in playerInfo.pieces)
        {
            if (gameContext.pieceAndTurnController.GetPieceIsDead(pieceInfo.networkId))
            {
                continue;
            }

            if (playerInfo.team == Team.One)
                aliveTeamOne++;
            else if (playerInfo.team == Team.Two)
                aliveTeamTwo++;
        }

        return (aliveTeamOne, aliveTeamTwo);
    }

    /// <summary>
    /// Returns the board piece id of the first session piece whose hero id matches, or the None id
    /// as a string when none matches.
    /// </summary>
    private static string GetBoardPieceIdFromHeroId(int heroId)
    {
        foreach (var playerInfo in gameContext.gameStateMachine.RoomSession.PvpSession.GetPlayersInSession())
        foreach (var pieceInfo in playerInfo.pieces)
        {
            if (gameContext.gameStateMachine.RoomSession.PvpSession.GetHeroId(pieceInfo.networkId) == heroId)
            {
                return pieceInfo.pieceId.ToString();
            }
        }

        return DataKeys.BoardPieceId.None.ToString();
    }

    private static int GetPvpScore(Team team)
    {
        // Without a room session or PVP session both teams score 0.
        if (gameContext.gameStateMachine.RoomSession?.PvpSession == null)
        {
            return 0;
        }

        if (team == Team.One)
        {
            return gameContext.gameStateMachine.RoomSession.PvpSession.GameStats.TeamOneScore;
        }

        if (team == Team.Two)
        {
            return gameContext.gameStateMachine.RoomSession.PvpSession.GameStats.TeamTwoScore;
        }

        // Any team other than One or Two also gives 0.
        return 0;
    }

    private static int GetUnitCountInTeam(Team team)
    {
        return gameContext.pieceAndTurnController.GetTeamPieces(team).Count;
    }
    
    /// <summary>
    /// Returns the first spawn zone whose tile rectangle holds the position, or null when the tile
    /// is in no zone.
    /// </summary>
    private static SpawnZone GetZone(IntPoint2D pos)
    {
        foreach (var spawnZone in gameContext.aiDirector2.SpawnZones)
        {
            if (spawnZone.TileRect.ContainsTile(pos))
            {
                return spawnZone;
            }
        }

        return null;
    }
    
    private static SpawnZoneTag GetZoneCategory(IntPoint2D pos)
    {
        var zone = GetZone(pos);
        // A position outside every zone reports Undefined.
        return zone?.spawnZoneTag ?? SpawnZoneTag.Undefined;
    }

    /// <summary>
    /// A null attacker gives the Unknown label. Outside PVP, a hero gives Player, a Team.Two piece
    /// gives Enemy, and anything else, such as a Team.One ally or a Team.None piece, gives Unknown.
    /// </summary>
    private static string GetAttackerFaction(Piece attackerUnit)
    {
        var attackerIsAPlayer = false;
        var attackerIsAnEnemy = false;

        if (attackerUnit != null)
        {
            attackerIsAPlayer = attackerUnit.IsPlayer();
            attackerIsAnEnemy = attackerUnit.Team == Team.Two;

            // since enemy units are marked as VillianX where x == team 1...3
            // we have over rule the "attackerIsAnEnemy" and mark it as false when it's pvp, otherwise it will cause issues
            // when calculating the damage dealt for team one (units from team one will get marked as enemy.)
            if (GameHub.GetGameMode == GameHub.GameMode.PVP)
            {
                // In PVP every non-hero piece counts as an enemy, whatever its team.
                attackerIsAnEnemy = !attackerIsAPlayer;
            }
        }

        return attackerIsAPlayer ? MotherTrackerStrings.GAME_MODE_FACTION_PLAYER :
                attackerIsAnEnemy ? MotherTrackerStrings.GAME_MODE_FACTION_ENEMY : MotherTrackerStrings.GAME_MODE_FACTION_UNKNOWN;
    }

    /// <summary>
    /// Needs a non-null piece. A piece counts as downed when it is flagged downed, or when it can
    /// be downed and its down timer is 0.
    /// </summary>
    private static string GetDefeatType(Piece defeatedUnit)
    {
        var defeatedIsDowned =
            defeatedUnit.IsDowned() || (defeatedUnit.IsDownable() && defeatedUnit.GetDownTimer() == 0);
        var defeatedIsDead = defeatedUnit.IsDead();

        // Downed and dead gives "defeated", downed alone gives "downed", dead alone gives
        // "killed", and neither gives "unit_not_dead".
        return defeatedIsDowned && defeatedIsDead ? "defeated" :
            defeatedIsDowned ? "downed" :
            defeatedIsDead ? "killed" :
            "unit_not_dead";
    }

    /// <summary>
    /// Reported as the alignment of a defeated unit.
    /// </summary>
    private enum Alignment
    {
        NPC,
        Enemy,
        Player,
        PlayerAllied
    }

    private static Alignment GetAlignment(Piece unit)
    {
        if (unit.IsPlayer())
        {
            return Alignment.Player;
        }

        // In PVP every non-hero piece is an enemy, so the team switch below is not reached.
        if (GameHub.GetGameMode == GameHub.GameMode.PVP)
        {
            return Alignment.Enemy;
        }

        // Outside PVP any team other than None, One or Two throws instead of picking a default.
        return unit.Team switch
        {
            Team.None => Alignment.NPC,
            Team.One => Alignment.PlayerAllied,
            Team.Two => Alignment.Enemy,
            _ => throw new ArgumentOutOfRangeException()
        };
    }

    #endregion

    #region Game Context Tracking

    /// <summary>
    /// Has to be called before any Track method or builder that reads gameContext.
    /// </summary>
    public static void SetGameContext(GameContext context)
    {
        gameContext = context;
    }

    private static string GetLevelName()
    {
        var levelSequence = gameContext.levelManager.GetLevelSequence();
        // When there is no level sequence, or it has not started or has already ended, a fixed
        // marker string is reported instead of a level name.
        if (levelSequence == null || levelSequence.HasEnded || !levelSequence.HasStarted)
        {
            return "Not In Sequence!";
        }

        return gameContext.levelManager.GetCurrentLevel();
    }

    private static int GetCurrentRound()
    {
        return gameContext.pieceAndTurnController.CurrentRound;
    }

    private static string GetGameType()
    {
        return GameHub.GameType.ToString();
    }

    /// <summary>
    /// Reports only Skirmish or Multiplayer; this is separate from the PVP mode check done through
    /// GameHub.GetGameMode.
    /// </summary>
    private static string GetGameMode()
    {
        return GameHub.GameModeSkirmish ? "Skirmish" : "Multiplayer";
    }

    private static string GetPrivacyMode()
    {
        return publicGame ? "Public" : "Private";
    }

    private static int GetEarnedXP()
    {
        return gameContext.playerDataController.GetAccumulatedExperience();
    }

    private static string GetPlatform()
    {
        // On non-VR desktop a fixed desktop label replaces the selected platform name.
        if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
        {
            return "Desktop_NonVR_Steam";
        }
        
        return MotherbrainGlobalVars.SelectedPlatform.ToString();
    }

    /// <summary>
    /// PVP builds report under a separate product name; this is read once, when Start configures
    /// the tracking service.
    /// </summary>
    private static string GetProductName() => MotherbrainGlobalVars.IsRunningPVP ?
        "motherbrain_pvp" : "motherbrain";

    #endregion

    #region TrackingEvent Builders

    /// <summary>
    /// Adds nothing outside PVP or before a PVP session exists, so non-PVP events carry none of
    /// these fields.
    /// </summary>
    private static TrackingEvent AddCommonPvpParameters(this TrackingEvent ev)
    {
        if (GameHub.GetGameMode != GameHub.GameMode.PVP || gameContext.gameStateMachine.RoomSession?.PvpSession==null)
        {
            return ev;
        }
        // The alive-hero counts are computed once and used both for the hero fields and for the
        // non-hero unit counts.
        var (aliveTeamOne, aliveTeamTwo) = CountAliveHeroes();

        // Unit counts are the team's pieces minus its alive heroes. Example: Team One has 5 pieces
        // and 2 alive heroes, so units_team_1 is 3.
        ev.AddParameter("units_team_1", GetUnitCountInTeam(Team.One) - aliveTeamOne)
            .AddParameter("units_team_2", GetUnitCountInTeam(Team.Two) - aliveTeamTwo)
            .AddParameter("alive_heroes_1", aliveTeamOne)
            .AddParameter("alive_heroes_2", aliveTeamTwo)
            .AddParameter("score_1", GetPvpScore(Team.One))
            .AddParameter("score_2", GetPvpScore(Team.Two))
            .AddParameter("team_lead", (int)gameContext.gameStateMachine.RoomSession.PvpSession.GameStats.TeamInLead)
            .AddParameter("limit_arena_pattern", BoardgameActionLimitArena.GetPatternForCurrentGame().GetType().Name.Replace("LimitArenaPattern", ""))
            .AddParameter("session_id", gameContext.gameStateMachine.RoomSession.PvpSession.SessionId)
            ;

        return ev;
    }

    /// <summary>
    /// Adds the shared PVP fields and, when both a piece and a PVP session exist, that piece's hero
    /// id.
    /// </summary>
    private static TrackingEvent AddPvpParameters(this TrackingEvent ev, Piece piece)
    {
        if (GameHub.GetGameMode != GameHub.GameMode.PVP)
        {
            return ev;
        }

        ev.AddCommonPvpParameters();
        
        // Without a piece, or before a PVP session exists, no hero_id is added.
        if (piece==null || gameContext.gameStateMachine.RoomSession?.PvpSession == null)
            return ev;
        
        ev.AddParameter("hero_id", gameContext.gameStateMachine.RoomSession.PvpSession.GetHeroId(piece.networkID));

        return ev;
    }

    /// <summary>
    /// A null piece adds no piece fields; the event is still built and submitted.
    /// </summary>
    private static TrackingEvent AddPieceData(this TrackingEvent ev, Piece piece)
    {
        // Without a piece, no piece fields are added.
        if (piece == null)
            return ev;

        return ev.AddParameter("piece_unit", piece.boardPieceId.ToString())
            .AddParameter("piece_id", piece.networkID)
            .AddParameter("piece_team", (int)piece.Team)
            .AddParameter("piece_is_player", piece.IsPlayer())
            .AddParameter("piece_class", piece.characterClass.ToString())
            .AddParameter("piece_health", piece.GetHealth())
            .AddParameter("piece_max_health", piece.GetMaxHealth())
            .AddParameter("piece_position", piece.gridPos.min.x + "," + piece.gridPos.min.y);
    }

    /// <summary>
    /// The two name parameters let a caller swap which name gets the current round and which gets
    /// the cumulative count; end-of-game events pass floor_turn_number and turn_number.
    /// </summary>
    private static TrackingEvent AddGameplayParameters(this TrackingEvent ev, string turnNumber = "turn_number", string totalTurnNumber = "total_turn_number")
    {
        var playerRank = 0;

        // Rank falls back to 0 without a player data controller, though other fields below still
        // read gameContext unconditionally.
        if (gameContext.playerDataController != null)
            playerRank = gameContext.playerDataController.GetSavedRank();
            
        return ev.AddParameter("game_id", GameHub.GameID)
            .AddParameter("game_type", GetGameType())
            .AddParameter("game_mode", GetGameMode())
            .AddParameter("player_rank", playerRank)
            .AddParameter("floor_number", motherTrackerData.floorIndex)
            .AddParameter("privacy", GetPrivacyMode())
            .AddParameter("control_type", GameHub.ControlType.ToString())
            .AddParameter(turnNumber, GetCurrentRound())
            .AddParameter("round_index", motherTrackerData.roundIndex)
            .AddParameter(totalTurnNumber, GameHub.GetPreviousTotalTurnNumber() + GetCurrentRound())
            .AddParameter("level_name", GetLevelName())
            .AddParameter("total_joined_players", GameHub.GetJoinedPlayers())
            .AddParameter("total_disconnected_players", GameHub.GetDisconnectedPlayers())
            .AddParameter("current_turn", gameContext.pieceAndTurnController.CurrentTurn)
            .AddParameter("config_override", gameContext.configOverrideController.AppliedConfigId);
    }

    /// <summary>
    /// A null damage adds no damage fields; otherwise the value is unwrapped once and its flags are
    /// copied out.
    /// </summary>
    private static TrackingEvent AddDamageParameters(this TrackingEvent ev, Damage? damage)
    {
        if(damage == null)
            return ev;

        var damageValue = (Damage)damage;
        return ev.AddParameter("ability", damageValue.AbilityKey.ToString())
            .AddParameter("amount_requested", damageValue.Amount)
            .AddParameter("damage_tags", string.Join(",", damageValue.Tags))
            .AddParameter("damage_critical", damageValue.IsCritical)
            .AddParameter("damage_fail", damageValue.IsCritFail)
            .AddParameter("damage_stealthed", damageValue.IsStealthed)
            .AddParameter("damage_backstab", damageValue.IsBackStab)
            .AddParameter("damage_disease", damageValue.IsDisease)
            .AddParameter("damage_acid", damageValue.IsAcid);
    }

    /// <summary>
    /// A null target still adds every target field, with None, -1, false, 0 and team 0 as defaults,
    /// so the event shape does not change.
    /// </summary>
    private static TrackingEvent AddTargetUnitParameters(this TrackingEvent ev, Piece piece)
    {
        var boardPieceId = DataKeys.BoardPieceId.None;
        var networkId = -1;
        var isPlayer = false;
        var isDowned = false;
        var maxHealth = 0;
        var team = 0;
        
        if (piece != null)
        {
            boardPieceId = piece.boardPieceId;
            networkId = piece.networkID;
            isPlayer = piece.IsPlayer();
            // Downed state here comes from the Downed effect state, not from IsDowned as in
            // GetDefeatType.
            isDowned = piece.HasEffectState(EffectStateType.Downed);
            maxHealth = piece.GetMaxHealth();
            team = (int)piece.Team;
        }

        return ev.AddParameter("target_unit", boardPieceId.ToString())
            .AddParameter("target_id", networkId)
            .AddParameter("target_team", team)
            .AddParameter("target_is_player", isPlayer)
            .AddParameter("target_is_downed", isDowned)
            .AddParameter("target_max_health", maxHealth);
    }

    /// <summary>
    /// A null attacker reports None, -1 and Team.None; its faction is still computed and comes out
    /// as Unknown.
    /// </summary>
    private static TrackingEvent AddAttackerUnitParameters(this TrackingEvent ev, Piece piece)
    {
        var boardPieceId = DataKeys.BoardPieceId.None;
        var remoteId = -1;
        var team = Team.None;

        if (piece != null)
        {
            team = piece.Team;
            boardPieceId = piece.boardPieceId;
            remoteId = piece.networkID;
        }

        return ev.AddParameter("attacker_unit", boardPieceId.ToString())
            .AddParameter("attacker_id", remoteId)
            .AddParameter("attacker_team", (int)team)
            .AddParameter("attacker_faction", GetAttackerFaction(piece));
    }

    #endregion

    #region Tracking Events

    /// <summary>
    /// Gating uses both pieces so that hits between two heroes are reported only by the attacker's
    /// owner.
    /// </summary>
    public static void TrackDamageDealt(Piece attackerUnit, bool attackerIsWeakened, Piece targetUnit, int amountBefore, int amountDealt, bool damageWeak, Damage damage)
    {
        if (!ShouldTrackEventByTargetAndAttacker(targetUnit, attackerUnit))
        {
            return;
        }

        bool attackerIsAPlayer = false;
        
        if (attackerUnit != null)
        {
            attackerIsAPlayer = attackerUnit.IsPlayer();
        }
        
        // The piece fields describe the attacker when it is a hero and the target otherwise, so a
        // hit on a hero is logged with that hero's data.
        Piece trackPlayerPiece = attackerIsAPlayer ? attackerUnit : targetUnit;

        // The PVP hero id comes from the attacker, while the piece fields may describe the target.
        Track("damage_dealt")
                .AddGameplayParameters()
                .AddPvpParameters(attackerUnit)
                .AddPieceData(trackPlayerPiece)
                .AddAttackerUnitParameters(attackerUnit)
                .AddTargetUnitParameters(targetUnit)
                .AddDamageParameters(damage)
                .AddParameter("attacker_is_weakened", attackerIsWeakened)
                .AddParameter("amount_before", amountBefore)
                .AddParameter("amount_dealt", amountDealt)
                .AddParameter("damage_weak", damageWeak)
                .Submit();
    }
    
    public static void TrackErrorOccurred(string message, string stackTrace, string source, string details = "")
    {
        if (!ShouldTrackEvent())
        {
            return;
        }
        
        // Stops once the limit is reached; the count rises before the submit, so a failed submit
        // still uses up a slot.
        if (errorTrackCount >= errorTrackLimit) 
        {
            return;
        }
        errorTrackCount += 1;
        
        // Any exception from building or submitting is swallowed, so a failed report never reaches
        // the caller or the log callback that queued it.
        try
        {
            Track("error_occurred")
                .AddGameplayParameters()
                .AddCommonPvpParameters()
                .AddParameter("message", message)
                .AddParameter("stack_trace", stackTrace)
                .AddParameter("source", source)
                .AddParameter("details", details)
                .AddParameter("count", errorTrackCount)
                .Submit();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Carries no gameplay or PVP fields, only the frame time, the time since startup and the
    /// running count.
    /// </summary>
    public static void TrackLargeFrameTime(double frameTime, double timeSinceStartup)
    {
        if (!ShouldTrackEvent())
        {
            return;
        }
        
        if (frametimeTrackCount >= frametimeTrackLimit)
        {
            return;
        }
        frametimeTrackCount += 1;
        
        try
        {
            Track("large_frame_time")
                .AddParameter("frame_time", frameTime)
                .AddParameter("total_time", timeSinceStartup)
                .AddParameter("count", frametimeTrackCount)
                .Submit();
        }
        catch (Exception)
        {
            // A failed submit gives its slot back, so a later large frame can still be reported.
            frametimeTrackCount -= 1;
        }
    }

    public static void TrackPickHero(DataKeys.BoardPieceId heroName, PlayerId playerId, Piece piece)
    {
        // Only the local player's own hero picks are sent.
        if (!ShouldTrackEvent() || playerId != PlayerHub.MyPlayerID)
        {
            return;
        }

        Track("pick_hero")
                .AddGameplayParameters()
                .AddPvpParameters(piece)
                .AddPieceData(piece)
                .AddParameter("hero_name", heroName.ToString())
                .Submit();
    }

    public static void TrackUnitSpawned(Piece unit)
    {
        if (!ShouldTrackEvent(unit))
        {
            return;
        }

        Track("unit_spawned")
                .AddGameplayParameters()
                .AddPvpParameters(unit)
                .AddPieceData(unit)
                .Submit();
    }

    public static void TrackUnitDefeated(Piece defeatedUnit, DataKeys.BoardPieceId defeatedBy, Piece attackerUnit, Damage? damage)
    {
        // ShouldTrackEvent accepts a null piece, but the fields below dereference defeatedUnit, so
        // callers must pass a non-null unit.
        if (!ShouldTrackEvent(defeatedUnit))
        {
            return;
        }

        // Without damage the ability key is reported as Invalid.
        var abilityKey = DataKeys.AbilityKey.Invalid;
        if(damage != null)
           abilityKey = ((Damage)damage).AbilityKey;
        
        Track("unit_defeated")
                .AddGameplayParameters()
                .AddPvpParameters(defeatedUnit)
                .AddPieceData(defeatedUnit)
                .AddAttackerUnitParameters(attackerUnit)
                .AddTargetUnitParameters(defeatedUnit)
                .AddDamageParameters(damage)
                .AddParameter("defeated_unit", defeatedUnit.boardPieceId.ToString())
                .AddParameter("defeat_type", GetDefeatType(defeatedUnit))
                .AddParameter("defeated_by", defeatedBy.ToString())
                .AddParameter("using_ability_or_effect", abilityKey.ToString())
                .AddParameter("alignment", GetAlignment(defeatedUnit).ToString())
                .Submit();
    }

    public static void TrackInteract(Interactable.Type interactableType, int pieceId, IntPoint2D targetPosition)
    {
        // Looks the piece up by id among all pieces, so the ownership check works from just the
        // network id.
        var piece = gameContext.pieceAndTurnController.GetPiece(pieceId, PieceAndTurnController.SearchPiece.All);
        if (!ShouldTrackEvent(piece))
        {
            return;
        }

        // Game duration is whole seconds of Unity time minus the session start. Example: Time.time
        // 130.7 truncates to 130, minus a start of 40 gives 90.
        Track("interact")
                .AddGameplayParameters()
                .AddPvpParameters(piece)
                .AddPieceData(piece)
                .AddParameter("interactable_type", interactableType.ToString())
                .AddParameter("total_game_duration_seconds", (int)Time.time - gameContext.playerDataController.playSessionData.startTime)
                .AddParameter("target_position", targetPosition.x + "," + targetPosition.y)
                .Submit();
    }

    public static void TrackCardPlay(DataKeys.AbilityKey card, DataKeys.BoardPieceId playerClass, Piece sourcePiece, CardAction cardAction, Context context, int coinChange, IntPoint2D targetPosition = default(IntPoint2D))
    {
        if (!ShouldTrackEvent(sourcePiece))
        {
            return;
        }
        
        var cardsinHand = 0;
        if (sourcePiece != null)
        {
            // The Select does not change the count, so this is the number of items in the piece's
            // inventory.
            cardsinHand = sourcePiece.inventory.Items.Select(i => i.abilityKey).Count();
        }

        var cardRarity = 0;
        // Rarity comes from the card config entry that matches the context: shop, chest or class
        // rarity; other contexts send 0.
        if (context == Context.Shop)
        {
            cardRarity = gameContext.playerDataController.GetCardConfigByAbilityKey(card).ShopRarity;
        }
        else if (context == Context.Chest)
        {
            cardRarity = gameContext.playerDataController.GetCardConfigByAbilityKey(card).ChestRarity;
        }
        else if (context == Context.Energy)
        {
            cardRarity = gameContext.playerDataController.GetCardConfigByAbilityKey(card).ClassRarity;
        }
        
        // Clamped at 0. Example: 2 becomes 1, and 0 stays 0.
        chestContextCount = Math.Max(chestContextCount - 1, 0);
        
        Track("card_play")
                .AddGameplayParameters()
                .AddPvpParameters(sourcePiece)
                .AddPieceData(sourcePiece)
                .AddParameter("action", cardAction.ToString())
                .AddParameter("card", card.ToString())
                .AddParameter("player_class", playerClass.ToString())
                .AddParameter("context", context.ToString())
                .AddParameter("cards_in_hand", cardsinHand)
                .AddParameter("coin_change", coinChange)
                .AddParameter("target_position", targetPosition.x + "," + targetPosition.y)
                .AddParameter("rarity", cardRarity)
                .Submit();
    }

    public static void TrackBuyUnit(Piece boughtPiece, Piece buyerPiece, int coinChange, PieceAndTurnController pieceAndTurnController)
    {
        // Gated by the buyer's ownership, while the piece fields and the id describe the bought
        // piece, which must be non-null for the id line.
        if (!ShouldTrackEvent(buyerPiece))
        {
            return;
        }

        Track("buy_unit")
                .AddGameplayParameters()
                .AddPvpParameters(buyerPiece)
                .AddPieceData(boughtPiece)
                .AddParameter("id", boughtPiece.boardPieceId.ToString())
                .AddParameter("coin_change", coinChange)
                .Submit();
    }

    public static void TrackStartGame()
    {
        if (!ShouldTrackEvent())
        {
            return;
        }

        // Level duration is measured from the session start until the first TrackEndOfLevel moves
        // this baseline forward.
        prevTotalLevelDurationSeconds = gameContext.playerDataController.playSessionData.startTime;
        // Read before the gameplay fields are built, so this event and all later ones carry the
        // privacy of the current room.
        publicGame = gameContext.networkController.GetRoomVisibile();

        Track("start_game")
            .AddGameplayParameters()
            .AddCommonPvpParameters()
            .AddParameter("start_type", startType.ToString())
            .AddParameter("start_origin", startOrigin.ToString())
            .Submit();

        startOrigin = StartOrigin.Demeo;
    }


    public static void TrackStartPVPGame()
    {
        if (!ShouldTrackEvent())
        {
            return;
        }

        // Reports the board piece chosen for each of the hero ids 1 to 4; a hero id with no
        // matching piece reports the None id.
        var loadout = Track("all_shopping_done")
            .AddGameplayParameters()
            .AddCommonPvpParameters()
            .AddParameter("hero_1", GetBoardPieceIdFromHeroId(1))
            .AddParameter("hero_2", GetBoardPieceIdFromHeroId(2))
            .AddParameter("hero_3", GetBoardPieceIdFromHeroId(3))
            .AddParameter("hero_4", GetBoardPieceIdFromHeroId(4))
            ;
        loadout.Submit();

        startOrigin = StartOrigin.Demeo;
    }
    
    public static void TrackEndOfLevel(EndOfGameContext endOfGameContext)
    {
        if (!ShouldTrackEvent())
        {
            return;
        }

        // Unity time is truncated to whole seconds here and stored as the new baseline after
        // submitting.
        var totalLevelDurationSeconds = (int)Time.time;

        Track("end_of_level")
                .AddGameplayParameters()
                .AddCommonPvpParameters()
                .AddParameter("result", endOfGameContext.ToString())
                .AddParameter("xp_earned", GetEarnedXP())
                .AddParameter("total_game_duration_seconds", GameHub.GetGameDurationInSeconds())
                .AddParameter("total_level_duration_seconds", totalLevelDurationSeconds - prevTotalLevelDurationSeconds)
                .Submit();

        prevTotalLevelDurationSeconds = totalLevelDurationSeconds;
    }

    public static void TrackEndOfGame(int deadPlayerPieces, int alivePlayerPieces, EndOfGameContext endOfGameContext, DisconnectCause disconnectCause)
    {
        if (!ShouldTrackEvent())
        {
            return;
        }

        // The names are swapped here, so turn_number carries the cumulative count and
        // floor_turn_number the current round.
        Track("end_of_game")
                .AddGameplayParameters("floor_turn_number", "turn_number")
                .AddCommonPvpParameters()
                .AddParameter("final_level_name", GetLevelName())
                .AddParameter("result", endOfGameContext.ToString())
                .AddParameter("disconnect_cause", disconnectCause.ToString())
                .AddParameter("dead_player_pieces", deadPlayerPieces)
                .AddParameter("alive_player_pieces", alivePlayerPieces)
                .AddParameter("total_player_pieces", deadPlayerPieces + alivePlayerPieces)
                .AddParameter("player_game_duration_seconds", (int)Time.time - gameContext.playerDataController.playSessionData.startTime)
                .AddParameter("total_game_duration_seconds", GameHub.GetGameDurationInSeconds())
                .Submit();
    }
    
    public static void TrackPvpEndOfGame(Team team, bool reasonRanOutOfRounds, DisconnectCause disconnectCause, EndOfGameContext endOfGameContext)
    {
        if (!ShouldTrackEvent())
        {
            return;
        }

        // Uses the same event name as TrackEndOfGame but adds team and victory cause instead of
        // piece counts.
        Track("end_of_game")
                .AddGameplayParameters("floor_turn_number", "turn_number")
                .AddCommonPvpParameters()
                .AddParameter("final_level_name", GetLevelName())
                .AddParameter("team", (int) team)
                .AddParameter("result", endOfGameContext.ToString())
                .AddParameter("victory_cause", reasonRanOutOfRounds ? "Score" : "Elimination")
                .AddParameter("disconnect_cause", disconnectCause.ToString())
                .AddParameter("player_game_duration_seconds", (int)Time.time - gameContext.playerDataController.playSessionData.startTime)
                .AddParameter("total_game_duration_seconds", GameHub.GetGameDurationInSeconds())
                .Submit();
    }

    public static void TrackEndOfTurnState()
    {
        if (!ShouldTrackEvent())
        {
            return;
        }
        // Only the master client sends the turn state, so one snapshot goes out per turn for the
        // room.
        if (!PhotonNetwork.IsMasterClient)
        {
            return;
        }

        // Board values come from whatever was last written into motherTrackerData.
        Track("end_of_turn_state")
                .AddGameplayParameters("turn_number", "total_turn_number")
                .AddCommonPvpParameters()
                .AddParameter("power_index_on_board", motherTrackerData.powerIndexOnBoard)
                .AddParameter("players_on_board", motherTrackerData.playerPiecesOnboard)
                .AddParameter("enemies_on_board", motherTrackerData.enemyPiecesOnBoard)
                .AddParameter("avg_player_health", motherTrackerData.averagePlayerHealth)
                .AddParameter("players_gold", motherTrackerData.playersGold)
                .Submit();
    }

    public static void TrackRankUp(int newRank, DataKeys.BoardPieceId playerClass)
    {
        if (!ShouldTrackEvent())
        {
            return;
        }

        // Sent without the gameplay or PVP fields; only game id, class, XP and playtime values are
        // attached.
        Track("rank_up")
            .AddParameter("game_id", GameHub.GameID)
            .AddParameter("player_class", playerClass.ToString())
            .AddParameter("xp_earned", GetEarnedXP())
            .AddParameter("new_rank", newRank)
            .AddParameter("playtime_minutes_since_last_rank", gameContext.playerDataController.GetPlaytimeMinutesSinceLastLevel())
            .AddParameter("total_play_time_minutes", gameContext.playerDataController.GetTotalPlaytimeMinutes())
            .Submit();
    }

    /// <summary>
    /// Takes any enum and reports its name as the cosmetic key.
    /// </summary>
    public static void TrackCosmetics(Enum e, DataKeys.CosmeticType cosmeticType)
    {
        if (!ShouldTrackEvent()) return;
        Track("cosmetics")
            .AddParameter("type", cosmeticType.ToString())
            .AddParameter("cosmetic_data_key", e.ToString())
            .AddParameter("rank", gameContext.playerDataController.GetSavedRank())
            .Submit();
    }

    public static void TrackFlickeringIssue()
    {
        if (!ShouldTrackEvent())
        {
            return;
        }

        // Falls back to a fixed marker when reading the version throws, so the event is still
        // sent.
        string version = "Version Not Set";
        try
        {
           version =  VersionInformation.Version;
        }
        catch { }

        Track("flickering_issue")
            .AddParameter("flicker_version", version)
            .Submit();
    }

    public static void TrackDieRoll(Outcome outcome)
    {
        if (!ShouldTrackEvent())
        {
            return;
        }

        // Uses whichever piece currently has the turn; if that is null the piece fields are left
        // out.
        Track("die_roll")
                .AddGameplayParameters()
                .AddPvpParameters(gameContext.pieceAndTurnController.CurrentPiece)
                .AddPieceData(gameContext.pieceAndTurnController.CurrentPiece)
                .AddParameter("result", outcome.ToString())
                .Submit();
    }
    
    /// <summary>
    /// Every list is joined with commas; an empty list gives an empty string, and a null list
    /// throws inside string.Join.
    /// </summary>
    public static void TrackShopAction(ShopAction type, int shufflesUsed, Piece currentPiece,
        List<DataKeys.BoardPieceId> lockedUnits, List<DataKeys.BoardPieceId> unlockedUnits, List<DataKeys.BoardPieceId> boughtUnits, List<DataKeys.BoardPieceId> newUnits, List<DataKeys.BoardPieceId> allMyUnits, int goldSpentOnUnits,
        List<DataKeys.AbilityKey> lockedCards, List<DataKeys.AbilityKey> unlockedCards, List<DataKeys.AbilityKey> boughtCards, List<DataKeys.AbilityKey> newCards, int goldSpentOnCards)
    {
        if (!ShouldTrackEvent())
        {
            return;
        }

        // Gated only on the test flag, not on piece ownership, so the caller decides which client
        // reports shop actions.
        Track("shop_select")
                .AddGameplayParameters()
                .AddPvpParameters(currentPiece)
                .AddPieceData(currentPiece)
                .AddParameter("select_type", type.ToString())
                .AddParameter("cards_locked", string.Join(",", lockedCards))
                .AddParameter("cards_unlocked", string.Join(",", unlockedCards))
                .AddParameter("cards_bought", string.Join(",", boughtCards))
                .AddParameter("cards_new", string.Join(",", newCards))
                .AddParameter("gold_spent_cards", goldSpentOnCards)
                .AddParameter("units_locked", string.Join(",", lockedUnits))
                .AddParameter("units_unlocked", string.Join(",", unlockedUnits))
                .AddParameter("units_bought", string.Join(",", boughtUnits))
                .AddParameter("units_new", string.Join(",", newUnits))
                .AddParameter("gold_spent_units", goldSpentOnUnits)
                .AddParameter("total_units_bought", string.Join(",", allMyUnits))
                .AddParameter("shuffles_used", shufflesUsed)
                .Submit();
    }

    public static void TrackPlayerPieceMove(Piece piece, IntPoint2D targetTile)
    {
        if (!ShouldTrackEvent(piece))
        {
            return;
        }

        Track("player_move")
                .AddGameplayParameters()
                .AddPvpParameters(piece)
                .AddPieceData(piece)
                .AddParameter("target", targetTile.x + "," + targetTile.y)
                .Submit();
    }

    public static void TrackRevive(Piece revivedPiece, Piece sourcePiece, AbilityKey sourceAbility)
    {
        if (!ShouldTrackEvent(revivedPiece))
        {
            return;
        }

        // Gated by the revived piece's ownership; the source fields fall back to 0, "0" and
        // Team.None when there is no source piece.
        Track("hero_revived")
                .AddGameplayParameters()
                .AddPvpParameters(revivedPiece)
                .AddPieceData(revivedPiece)
                .AddParameter("ability", sourceAbility.ToString())
                .AddParameter("source_hero_id",
                    sourcePiece != null ? gameContext.gameStateMachine.RoomSession?.PvpSession?.GetHeroId(sourcePiece.networkID) ?? 0 : 0)
                .AddParameter("source_piece_id", sourcePiece == null ? "0" : sourcePiece.boardPieceId.ToString())
                .AddParameter("source_team", (int)(sourcePiece == null ? Team.None : sourcePiece.Team))
                .Submit();
    }

    public static void TrackEndOfTurn(Piece piece)
    {
        if (!ShouldTrackEvent(piece))
        {
            return;
        }

        var timeLeft = 0;
        // Remaining turn time is read only in PVP and truncated to whole seconds; other modes
        // report 0.
        if (GameHub.GetGameMode == GameHub.GameMode.PVP)
        {
            timeLeft = (int)gameContext.turnTimerController.TimeLeft;
        }

        Track("end_of_turn")
                .AddGameplayParameters()
                .AddPvpParameters(piece)
                .AddPieceData(piece)
                .AddParameter("time_left", timeLeft)
                .Submit();
    }

    public enum SpecialEvent
    {
        DesertBossRevealed,
        DesertBossClueTriggered
    }

    public static void TrackSpecialEvent(SpecialEvent specialEvent)
    {
        if (!ShouldTrackEvent())
        {
            return;
        }

        // Like TrackDieRoll, attaches the piece whose turn it is.
        Track("special_event")
                .AddGameplayParameters()
                .AddPvpParameters(gameContext.pieceAndTurnController.CurrentPiece)
                .AddPieceData(gameContext.pieceAndTurnController.CurrentPiece)
                .AddParameter("action", specialEvent.ToString())
                .Submit();
    }

    public static void TrackPhotonNetworkDisconnect(DisconnectCause cause)
    {
        if (!ShouldTrackEvent())
        {
            return;
        }

        // Carries only the base fields and the cause, so it needs no level or turn state.
        Track("photon_network_disconnect")
            .AddParameter("disconnect_cause", cause.ToString())
            .Submit();
    }

    //Track in-game wishlist button
    public static void TrackAddToWishlist()
    {
        if (!ShouldTrackEvent()) return;
        // No gameplay fields, only the base fields added by Track.
        Track("add_to_wishlist")
            .Submit();
    }

    //Track press of the Open Steam Link button
    public static void TrackOpenSteamLinkPC()
    {
        if (!ShouldTrackEvent()) return;
        // No gameplay fields, only the base fields added by Track.
        Track("open_steam_link_pcedition")
            .Submit();
    }

    //Track various time markings through startup for VR
    public static void TrackStartupTime(string tag, float seconds)
    {
        if (!ShouldTrackEvent())
            return;

        // Sends the tag and seconds given by the caller, plus the applied config override id.
        Track("startup_time")
            .AddParameter("config_override", gameContext.configOverrideController.AppliedConfigId)
            .AddParameter("tag", tag)
            .AddParameter("seconds", seconds)
            .Submit();
    }

    public static void TrackARToggle(bool enabled)
    {
        // Checks the test flag directly, which matches what ShouldTrackEvent returns.
        if(MotherbrainGlobalVars.isRunningBrainTests)
            return;

        Track("ar_toggle")
            .AddParameter("enabled", enabled)
            .Submit();
    }

    public static void TrackARSettingChanged(bool enabled)
    {
        if(MotherbrainGlobalVars.isRunningBrainTests)
            return;

        Track("ar_setting_changed")
            .AddParameter("enabled", enabled)
            .Submit();
    }
    
    public static void TrackAchievementUnlocked(Boardgame.Achievements.AchievementDefinition achievementDefinition)
    {
        if(MotherbrainGlobalVars.isRunningBrainTests)
            return;

        // Reports only the achievement's generic id.
        Track("achievement_unlocked")
            .AddParameter("achievement_generic_id", achievementDefinition.GenericId)
            .Submit();
    }

    #endregion
}
