using System.IO;
using Boardgame.BoardgameActions;
using Boardgame.SerializableEvents;

/// <summary>
/// Broadcasts the map vote outcome, and only the master client may send it. It writes the winner's
/// account id, the level id and a random flag. It hands the result to the map vote controller and
/// returns null, so no board action follows.
/// </summary>
public class SerializableEventMapVoteResult : SerializableEvent {
    public override bool IsAllowedOutOfTurn { get; } = true;
    public override bool OnlyAllowedToBeSentByMasterClient => true;

    private string winnerAccountID;
    private int levelId;
    private bool wasRandom;

    public SerializableEventMapVoteResult() : base(Type.MapVoteResult) {
    }

    public SerializableEventMapVoteResult(string winnerAccountID, int levelId, bool wasRandom) : this() {
        this.winnerAccountID = winnerAccountID;
        this.levelId = levelId;
        this.wasRandom = wasRandom;
    }

    public override void WriteTo(BinaryWriter binaryWriter) {
        base.WriteTo(binaryWriter);
        // BinaryWriter writes the string with a length prefix and throws on null, so
        // winnerAccountID must be set before sending.
        binaryWriter.Write(winnerAccountID);
        binaryWriter.Write(levelId);
        binaryWriter.Write(wasRandom);
    }

    public override void ReadFrom(BinaryReader binaryReader) {
        base.ReadFrom(binaryReader);
        winnerAccountID = binaryReader.ReadString();
        levelId = binaryReader.ReadInt32();
        wasRandom = binaryReader.ReadBoolean();
    }

    public override BoardgameAction CreateBoardgameAction()
    {
        // The third argument is always false here, whatever wasRandom was read as.
        gameContext.gameStateMachine.RoomSession.MapVoteController.SetVoteResult(winnerAccountID, levelId, false);
        return null;
    }
}
