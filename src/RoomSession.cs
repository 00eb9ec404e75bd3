/*
 * Groups the game systems that belong to one room and builds them in dependency order. The private
 * constructor makes the systems shared by both modes: fog of war first, then a board model that
 * takes it, then achievements that take the board model. CreateForDemeo stops there, so every
 * PvP-only property stays null. CreateForPVP builds the AI, PvP session, team select, map vote and
 * in-game tutorial controllers on top of the shared systems. Dispose releases only the fog of war.
 */
using Boardgame;
using Boardgame.Achievements;
using Boardgame.Utils;
using Boardgame.LevelLoading;
using Boardgame.Networking;
using Boardgame.PlayerData;
using Boardgame.PVP.MapVote;
using Boardgame.SerializableEvents;

public class RoomSession
{
    public DemeoAchievements DemeoAchievements { get; private set; }
    public BoardModel BoardModel { get; private set; }
    public PlayerAIBehaviourController PlayerAIBehaviourController { get; private set; }
    public PlayerAIController PlayerAIController { get; private set; }
    public TeamSelectController TeamSelectController { get; private set; }
    public MapVoteController MapVoteController { get; private set; }
    public PVPInGameTutorialController PVPInGameTutorialController { get; private set; }
    public PVPSession PvpSession { get; private set; }
    
    public FogOfWar FogOfWar { get; private set; }

    /// <summary>
    /// Private, so every session comes from one of the two factory methods, and those decide which
    /// optional controllers exist.
    /// </summary>
    private RoomSession(AchievementController achievementController,
        PieceAndTurnController pieceAndTurnController,
        LevelManager levelManager,
        GameStateMachine gameStateMachine,
        TileHighlightController tileHighlightController)
    {
        // The order is required: the board model takes the fog of war, and the achievements take
        // the board model, so each must already exist.
        FogOfWar = new FogOfWar(pieceAndTurnController);
        BoardModel = new BoardModel(FogOfWar, pieceAndTurnController, tileHighlightController);
        DemeoAchievements = new DemeoAchievements(achievementController, pieceAndTurnController, levelManager, gameStateMachine, BoardModel);
    }

    /// <summary>
    /// Gives a session with only the shared systems. PlayerAIController, PvpSession,
    /// TeamSelectController, MapVoteController and the other PvP properties are left null, so
    /// callers must not dereference them in this mode.
    /// </summary>
    public static RoomSession CreateForDemeo(AchievementController achievementController,
        PieceAndTurnController pieceAndTurnController,
        LevelManager levelManager,
        GameStateMachine gameStateMachine,
        TileHighlightController tileHighlightController)
    {
        return new RoomSession(achievementController, pieceAndTurnController, levelManager, gameStateMachine, tileHighlightController);
    }

    public static RoomSession CreateForPVP(PVPGameConfiguration config,
        PVPShopController shopController,
        SerializableEventQueue serializableEventQueue,
        PieceAndTurnController pieceAndTurnController,
        IPieceConfigProvider pieceConfigProvider,
        DiceRollingController diceRollingController,
        LevelManager levelManager,
        AchievementController achievementController,
        GameStateMachine gameStateMachine,
        PlayerDataController playerDataController,
        TeamSelectViewBase teamSelectView,
        INetworkController networkController,
        LevelSequenceConfiguration levelSequenceConfiguration,
        MapVoteViewBase mapVoteView,
        TileHighlightController tileHighlightController)
    {
        // The shared systems come first because the AI behaviour and tutorial controllers below
        // take the BoardModel they create.
        var roomSession = new RoomSession(achievementController, pieceAndTurnController, levelManager, gameStateMachine, tileHighlightController);
        // The AI controller is created before the behaviour, team select, map vote and tutorial
        // controllers, because each of them takes it as an argument.
        roomSession.PlayerAIController = new PlayerAIController(serializableEventQueue, playerDataController);
        roomSession.PlayerAIBehaviourController = new PlayerAIBehaviourController(
            roomSession.PlayerAIController,
            shopController,
            serializableEventQueue,
            pieceAndTurnController,
            pieceConfigProvider,
            diceRollingController,
            roomSession.BoardModel,
            levelManager,
            playerDataController,
            config
            );
        // The PvP session must exist before the team select and map vote controllers, which both
        // receive it.
        roomSession.PvpSession = new PVPSession(networkController, serializableEventQueue);
        roomSession.TeamSelectController = new TeamSelectController(teamSelectView, serializableEventQueue, networkController, roomSession.PvpSession, levelManager, levelSequenceConfiguration, roomSession.PlayerAIController);
        roomSession.MapVoteController = new MapVoteController(mapVoteView, roomSession.PvpSession, serializableEventQueue, networkController, levelSequenceConfiguration, roomSession.PlayerAIController);
        roomSession.PVPInGameTutorialController = new PVPInGameTutorialController(roomSession.BoardModel, levelManager, serializableEventQueue, roomSession.PlayerAIController);
        return roomSession;
    }

    /// <summary>
    /// Disposes the fog of war made in the constructor; this method touches none of the other
    /// systems.
    /// </summary>
    public void Dispose()
    {
        FogOfWar.Dispose();
    }
}
