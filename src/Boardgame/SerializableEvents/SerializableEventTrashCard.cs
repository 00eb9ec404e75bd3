/*
 * Carries a request for a piece to trash an ability card. After the base header it sends the card
 * key as an int and the trashing piece's id, and turns them into a BoardgameActionTrashCard.
 */
using System.IO;
using Boardgame.BoardgameActions;

namespace Boardgame.SerializableEvents
{
    public class SerializableEventTrashCard : SerializableEvent
    {
        public override bool IsAllowedOutOfTurn {
            get { return true; }
        }

        public override bool OnlyAllowedToBeSentByMasterClient {
            get { return false; }
        }

        DataKeys.AbilityKey card;
        int trasherPieceId;

        public SerializableEventTrashCard() : base(Type.TrashCard, -1) { }

        /// <summary>
        /// The trasher id goes both to the base as the piece id and into its own field, and WriteTo
        /// writes it once more after the card key.
        /// </summary>
        public SerializableEventTrashCard(DataKeys.AbilityKey card, int trasherPieceId) : base(Type.TrashCard, trasherPieceId)
        {
            this.card = card;
            this.trasherPieceId = trasherPieceId;
        }

        public override void WriteTo(BinaryWriter binaryWriter)
        {
            base.WriteTo(binaryWriter);
            binaryWriter.Write((int)card);
            binaryWriter.Write(trasherPieceId);
        }

        public override void ReadFrom(BinaryReader binaryReader)
        {
            base.ReadFrom(binaryReader);
            card = (DataKeys.AbilityKey)binaryReader.ReadInt32();
            trasherPieceId = binaryReader.ReadInt32();
        }

        public override BoardgameAction CreateBoardgameAction() => new BoardgameActionTrashCard(gameContext, card, trasherPieceId);
    }
}
