using System.IO;
using Boardgame.BoardgameActions;
using Boardgame.SerializableEvents;

/// <summary>
/// Records one player's map vote, allowed out of turn and from any client. It sends the player id
/// as an int and then the level id. On receipt it passes both straight to the map vote controller
/// and builds no action.
/// </summary>
public class SerializableEventMapVotePlayerChoice : SerializableEvent {
    public override bool IsAllowedOutOfTurn { get; } = true;
    public override bool OnlyAllowedToBeSentByMasterClient => false;

    private PlayerId playerId;
    private int levelId;

    public SerializableEventMapVotePlayerChoice() : base(Type.MapVotePlayerChoice) {
    }

    /// <summary>
    /// Chains to the parameterless constructor, so the event carries only its type and no piece id.
    /// </summary>
    public SerializableEventMapVotePlayerChoice(PlayerId playerId, int levelId) : this() {
        this.playerId = playerId;
        this.levelId = levelId;
    }

    public override void WriteTo(BinaryWriter binaryWriter) {
        base.WriteTo(binaryWriter);
        binaryWriter.Write(playerId.Value);
        binaryWriter.Write(levelId);
    }

    public override void ReadFrom(BinaryReader binaryReader) {
        base.ReadFrom(binaryReader);
        playerId = new PlayerId(binaryReader.ReadInt32());
        levelId = binaryReader.ReadInt32();
    }
        
    public override BoardgameAction CreateBoardgameAction()
    {
        // The vote is applied here when the event is handled, and null means no board action
        // follows.
        gameContext.gameStateMachine.RoomSession.MapVoteController.SetPlayerChosenLevel(playerId, levelId);
        return null;
    }
}
