using System.IO;
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.BoardgameActions;
using Boardgame.SerializableEvents;

/// <summary>
/// A network event for buying a PVP unit, allowed out of turn from any client. It carries the buyer
/// id, the cost and spawn settings for the buyer team's starting area. On receipt it becomes a
/// BoardGameActionBuyPVPUnit along with the event's RandomSeed.
/// </summary>
public class SerializableEventBuyPVPUnit : SerializableEvent {
    public override bool IsAllowedOutOfTurn => true;
    public override bool OnlyAllowedToBeSentByMasterClient => false;

    private int buyerPieceID;
    public int cost;
    public PieceSpawnSettings spawnSettings;
    public bool ignoreCost;

    public SerializableEventBuyPVPUnit() : base(Type.BuyPVPUnit) {
    }

    public SerializableEventBuyPVPUnit(DataKeys.BoardPieceId unit, int buyerPieceID) : base(Type.BuyPVPUnit, buyerPieceID) {
        this.buyerPieceID = buyerPieceID;
        
        // The buyer is looked up through the shared static gameContext, so the piece must already
        // exist when the event is built.
        Piece buyer = SerializableEvent.gameContext.pieceAndTurnController.GetPiece(buyerPieceID, PieceAndTurnController.SearchPiece.All);
        
        // The team is taken from the buyer, so the unit spawns in its owner's starting area.
        spawnSettings = PieceSpawnSettings.SpawnInStartingArea(boardPieceId: unit, team: buyer.Team).SetDefaultSpawnPoofFX();
    }

    public override void WriteTo(BinaryWriter binaryWriter) {
        base.WriteTo(binaryWriter);
        binaryWriter.Write(buyerPieceID);
        binaryWriter.Write(cost);
        // The spawn settings write and read their own data. They must stay last to match ReadFrom.
        spawnSettings.SerializeTo(binaryWriter);
    }

    public override void ReadFrom(BinaryReader binaryReader) {
        base.ReadFrom(binaryReader);
        buyerPieceID = binaryReader.ReadInt32();
        cost = binaryReader.ReadInt32();
        spawnSettings = PieceSpawnSettings.DeserializeFrom(binaryReader);
    }

    public override BoardgameAction CreateBoardgameAction() {
        return new BoardGameActionBuyPVPUnit(gameContext, buyerPieceID, spawnSettings, cost, RandomSeed);
    }
}
