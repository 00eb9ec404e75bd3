using System.IO;
using Boardgame;
using Boardgame.BoardgameActions;
using Boardgame.SerializableEvents;

/// <summary>
/// Tells others, out of turn and from any client, that a player has finished shopping. It sends the
/// sender's player id as an int after the base data. It becomes a BoardgameActionFinishedShopping
/// handled by the PVP shop controller.
/// </summary>
public class SerializableEventFinishedShopping : SerializableEvent
{
    public override bool IsAllowedOutOfTurn => true;
    public override bool OnlyAllowedToBeSentByMasterClient => false;

    public PlayerId senderPlayerId;

    public SerializableEventFinishedShopping() : base(Type.FinishedShopping) {}

    public SerializableEventFinishedShopping(PlayerId senderPlayerId, int pieceId) : base(Type.FinishedShopping, pieceId)
    {
        this.senderPlayerId = senderPlayerId;
    }

    public override void WriteTo(BinaryWriter binaryWriter) {
        base.WriteTo(binaryWriter);
        binaryWriter.Write(senderPlayerId.Value);
    }

    public override void ReadFrom(BinaryReader binaryReader) {
        base.ReadFrom(binaryReader);
        // Rebuilds the id from the int that WriteTo stored from Value.
        senderPlayerId = new PlayerId(binaryReader.ReadInt32());
    }

    public override BoardgameAction CreateBoardgameAction() {
        return new BoardgameActionFinishedShopping(gameContext.pvpShopController, senderPlayerId);
    }
}
