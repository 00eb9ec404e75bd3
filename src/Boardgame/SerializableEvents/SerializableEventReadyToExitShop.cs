/*
 * Network event a player sends when ready to leave the shop. It carries the sender and a map of
 * ready counts per player, and the map is written as a count followed by id and value pairs. It
 * becomes a BoardgameActionReadyToExitShop on the card shop and PVP shop controllers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Boardgame.BoardgameActions;
using UnityEngine;

namespace Boardgame.SerializableEvents
{
    public class SerializableEventReadyToExitShop : SerializableEvent
	{
		public PlayerId senderPlayerId;
		public override bool IsAllowedOutOfTurn => true;
		public override bool OnlyAllowedToBeSentByMasterClient => false;
		/// <summary>
		/// Created here so that ReadFrom, called on an instance made by the parameterless
		/// constructor, has a map to fill.
		/// </summary>
		public Dictionary<PlayerId, int> playersReadyToExitCount = new();

        public SerializableEventReadyToExitShop() : base(Type.ReadyToExitShop, -1) { }

		public SerializableEventReadyToExitShop(PlayerId senderPlayerId, Dictionary<PlayerId, int> playersReadyToExitCount, int pieceId) : base(Type.ReadyToExitShop, pieceId) {
			this.senderPlayerId = senderPlayerId;
			this.playersReadyToExitCount = playersReadyToExitCount;
		}

        public override void WriteTo(BinaryWriter binaryWriter) {
			base.WriteTo(binaryWriter);
			binaryWriter.Write(senderPlayerId.Value);
			// For example, a map with two entries writes 2, then id, count, id, count, in the
			// map's enumeration order.
			binaryWriter.Write(playersReadyToExitCount.Count);
			foreach (var (player, readyToExitCount) in playersReadyToExitCount) {
				binaryWriter.Write(player.Value);
				binaryWriter.Write(readyToExitCount);
			}
		}


        public override void ReadFrom(BinaryReader binaryReader) {
			base.ReadFrom(binaryReader);
			senderPlayerId = new(value: binaryReader.ReadInt32());
			// Cleared first so a reused instance keeps no entries from an earlier read; if an id
			// repeats in the stream, the last value wins.
			playersReadyToExitCount.Clear();
			int count = binaryReader.ReadInt32();
			for (int i = 0; i < count; i++) {
                var player = new PlayerId(value: binaryReader.ReadInt32());
                var readyToExitCount = binaryReader.ReadInt32();

				playersReadyToExitCount[player] = readyToExitCount;
			}

		}

        public override BoardgameAction CreateBoardgameAction() {
			return new BoardgameActionReadyToExitShop(gameContext.cardShopController, gameContext.pvpShopController, senderPlayerId, -1);
        }
    }
}
