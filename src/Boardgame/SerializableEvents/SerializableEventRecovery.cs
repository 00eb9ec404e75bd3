/*
 * A recovery event with no data beyond the base fields, sent only by the master client and
 * accepted out of turn. WriteTo and ReadFrom only call the base, and each receiver creates a
 * recovery action seeded with the event's RandomSeed.
 */
using System.IO;
using Boardgame.BoardgameActions;
using Boardgame.BoardPiece;
using DataKeys;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Boardgame.SerializableEvents
{
	public class SerializableEventRecovery : SerializableEvent
	{
		public override bool IsAllowedOutOfTurn => true;
		public override bool OnlyAllowedToBeSentByMasterClient => true;

		public SerializableEventRecovery() : base(Type.Recovery)
		{
		}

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
			return new BoardGameActionRecovery(gameContext, RandomSeed);
		}
	}
}
