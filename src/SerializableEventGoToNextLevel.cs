using System.IO;
using Boardgame;
using Boardgame.BoardgameActions;
using Boardgame.SerializableEvents;

/// <summary>
/// An event, allowed out of turn from any client, that moves the game to the next level. It sends
/// the load mode and a custom level index after the base data. It becomes a
/// BoardGameActionGoToNextLevel seeded with RandomSeed.
/// </summary>
public class SerializableEventGoToNextLevel : SerializableEvent
{
    public override bool IsAllowedOutOfTurn => true;
    public override bool OnlyAllowedToBeSentByMasterClient => false;

    public bool unitTest;
    private BoardGameActionGoToNextLevel.LoadMode loadMode;


    /// <summary>
    /// -1 is the default when no custom level is given, both here and in the constructor.
    /// </summary>
    private int customLevelIndex = -1;

    public SerializableEventGoToNextLevel() : base(Type.GoToNextLevel) { }
    public SerializableEventGoToNextLevel(int senderPieceID, BoardGameActionGoToNextLevel.LoadMode loadMode, int customLevelIndex = -1) :
        base(Type.GoToNextLevel, senderPieceID)
    {
        this.loadMode = loadMode;
        this.customLevelIndex = customLevelIndex;
    }

    public override void WriteTo(BinaryWriter binaryWriter) {
        base.WriteTo(binaryWriter);
        // The load mode is sent as an int and cast back on read. The order here must match
        // ReadFrom.
        binaryWriter.Write((int)loadMode);
        binaryWriter.Write(customLevelIndex);
    }
    public override void ReadFrom(BinaryReader binaryReader) {
        base.ReadFrom(binaryReader);
        loadMode = (BoardGameActionGoToNextLevel.LoadMode)binaryReader.ReadInt32();
        customLevelIndex = binaryReader.ReadInt32();
    }
    
    public override BoardgameAction CreateBoardgameAction()
    {
        return new BoardGameActionGoToNextLevel(gameContext, RandomSeed, unitTest, loadMode, customLevelIndex);
    }

    /// <summary>
    /// Returns a fixed name, with no field values.
    /// </summary>
    public override string ToString()
    {
        return "SerializableEventGoToNextLevel";
    }
}
