using System.IO;
using Boardgame;
using Boardgame.BoardgameActions;
using Boardgame.SerializableEvents;

/// <summary>
/// A network event for buying a card, allowed out of turn and from any client. It carries the card
/// key, cost, buyer piece id and card slot index. It writes these four after the base data in a
/// fixed order that ReadFrom must follow exactly. On receipt it becomes a BoardgameActionBuyCard.
/// </summary>
public class SerializableEventBuyCard : SerializableEvent
{
    public override bool IsAllowedOutOfTurn => true;
    public override bool OnlyAllowedToBeSentByMasterClient => false;

    private DataKeys.AbilityKey card;
    private int cost;
    private int buyerPieceId;
    private int cardSlotIndex;

    /// <summary>
    /// Sets only the event type. The fields keep their defaults until ReadFrom fills them.
    /// </summary>
    public SerializableEventBuyCard() : base(Type.BuyCard)
    {
    }

    public SerializableEventBuyCard(DataKeys.AbilityKey card, int cost, int buyerPieceId, int cardSlotIndex) : base(Type.BuyCard, buyerPieceId)
    {
        this.card = card;
        this.cost = cost;
        this.buyerPieceId = buyerPieceId;
        this.cardSlotIndex = cardSlotIndex;
    }

    public override void WriteTo(BinaryWriter binaryWriter)
    {
        base.WriteTo(binaryWriter);
        // The card key goes over the wire as an int and is cast back to AbilityKey when read.
        binaryWriter.Write((int)card);
        binaryWriter.Write(cost);
        binaryWriter.Write(buyerPieceId);
        binaryWriter.Write(cardSlotIndex);
    }

    public override void ReadFrom(BinaryReader binaryReader)
    {
        base.ReadFrom(binaryReader);
        card = (DataKeys.AbilityKey) binaryReader.ReadInt32();
        cost = binaryReader.ReadInt32();
        buyerPieceId = binaryReader.ReadInt32();
        cardSlotIndex = binaryReader.ReadInt32();
    }
    
    public override BoardgameAction CreateBoardgameAction()
    {
        return new BoardgameActionBuyCard(gameContext, card, cost, buyerPieceId, cardSlotIndex);
    }
}
