using System.IO;
using Boardgame;
using Boardgame.BoardgameActions;
using Boardgame.SerializableEvents;

/// <summary>
/// An event that only the master client may send to trigger the arena limit. It has no payload
/// beyond the base data. It becomes a BoardgameActionLimitArena seeded with RandomSeed.
/// </summary>
public class SerializableEventLimitArena : SerializableEvent
{
    public override bool IsAllowedOutOfTurn => true;
    public override bool OnlyAllowedToBeSentByMasterClient => true;

    public SerializableEventLimitArena(): base(Type.LimitArena)
    {
    }
    
    /// <summary>
    /// Adds no fields of its own. Only the base data is written and read.
    /// </summary>
    public override void WriteTo(BinaryWriter binaryWriter)
    {
        base.WriteTo(binaryWriter);
    }

    public override void ReadFrom(BinaryReader binaryReader)
    {
        base.ReadFrom(binaryReader);
    }

    public override BoardgameAction CreateBoardgameAction()
    {
        return new BoardgameActionLimitArena(gameContext, RandomSeed);
    }
}
