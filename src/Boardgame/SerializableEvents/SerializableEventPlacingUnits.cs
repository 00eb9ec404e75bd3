/*
 * Network event that any player may send, in or out of turn, to report unit placement. It adds the
 * sender's player id to the base payload and becomes a BoardgameActionPlacingUnits that works on
 * the card shop and PVP shop controllers.
 */
using System;
using System.IO;
using Boardgame.BoardgameActions;
using UnityEngine;
using Boardgame.BoardEntities;

namespace Boardgame.SerializableEvents
{
        public class SerializableEventPlacingUnits : SerializableEvent
    {
        
        public PlayerId senderPlayerId;
        public override bool IsAllowedOutOfTurn => true;
        public override bool OnlyAllowedToBeSentByMasterClient => false;

        public SerializableEventPlacingUnits() : base(Type.PlacingUnits, -1) { }

        public SerializableEventPlacingUnits(PlayerId senderPlayerId, int pieceId) : base(Type.PlacingUnits, pieceId) {
            this.senderPlayerId = senderPlayerId;
        }

        public override void WriteTo(BinaryWriter binaryWriter) {
            base.WriteTo(binaryWriter);
            binaryWriter.Write(senderPlayerId.Value);
        }

        /// <summary>
        /// Mirrors WriteTo: after the base fields it reads one 32-bit integer and rebuilds it into
        /// a PlayerId.
        /// </summary>
        public override void ReadFrom(BinaryReader binaryReader) {
            base.ReadFrom(binaryReader);
            senderPlayerId = new(value: binaryReader.ReadInt32());
        }

        public override BoardgameAction CreateBoardgameAction() {
            return new BoardgameActionPlacingUnits(gameContext.cardShopController, gameContext.pvpShopController, senderPlayerId, -1);
        }
    }
}
