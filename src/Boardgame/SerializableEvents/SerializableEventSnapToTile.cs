/*
 * Snaps a grabbable miniature, found by network ID, onto its tile; any client may send it, out of
 * turn. The ID is passed as the base piece ID and is also serialized as a field of its own.
 */
using System.IO;
using Boardgame.BoardgameActions;
using Prototyping;

namespace Boardgame.SerializableEvents
{
	public class SerializableEventSnapToTile : SerializableEvent
	{
		private int networkID;

		public SerializableEventSnapToTile() : base(Type.SnapToTile)
		{
		}

		public SerializableEventSnapToTile(int networkID) : base(Type.SnapToTile, networkID)
		{
			this.networkID = networkID;
		}

		public override void ReadFrom(BinaryReader binaryReader)
		{
			base.ReadFrom(binaryReader);

			networkID = binaryReader.ReadInt32();
		}

		public override void WriteTo(BinaryWriter binaryWriter)
		{
			base.WriteTo(binaryWriter);

			binaryWriter.Write(networkID);
		}

		public override bool IsAllowedOutOfTurn => true;
		public override bool OnlyAllowedToBeSentByMasterClient => false;

		public override BoardgameAction CreateBoardgameAction()
		{
			// Acts immediately and returns null. An ID with no grabbable, or a grabbable without a
			// miniature, does nothing.
			Grabbable.grabbables.TryGetValue(networkID, out var grabbable);
			if (grabbable != null && grabbable.grabbableMiniature != null)
			{
				grabbable.grabbableMiniature.SnapToTile();
			}
			return null;
		}
	}
}
