/*
 * Master-client event, allowed out of turn, that removes a player from the game in a chosen mode.
 * The player id and the mode travel as two ints after the base fields. CreateBoardgameAction
 * passes them to BoardgameActionKickPlayer without a random seed.
 */
using System.IO;
using Boardgame.BoardgameActions;
using Boardgame.Networking;

namespace Boardgame.SerializableEvents
{
	public class SerializableEventKickPlayer : SerializableEvent
	{
		public PlayerId playerToKickID;
		/// <summary>
		/// Private and without an initializer, so the parameterless form holds the enum's default
		/// until ReadFrom sets it.
		/// </summary>
		KickPlayerMode kickMode;

		public override bool IsAllowedOutOfTurn
		{
			get { return true; }
		}

		public override bool OnlyAllowedToBeSentByMasterClient
		{
			get { return true; }
		}

		public SerializableEventKickPlayer() : base( Type.KickPlayer, -1 ) { }

		public SerializableEventKickPlayer( PlayerId playerToKickID, KickPlayerMode kickMode ) : base( Type.KickPlayer, -1 )
		{
			this.playerToKickID = playerToKickID;
			this.kickMode = kickMode;
		}


		public override void WriteTo( BinaryWriter binaryWriter )
		{
			base.WriteTo( binaryWriter );
			binaryWriter.Write( playerToKickID.Value );
			binaryWriter.Write( (int)kickMode );
		}


		public override void ReadFrom( BinaryReader binaryReader )
		{
			base.ReadFrom( binaryReader );
			playerToKickID = new PlayerId( binaryReader.ReadInt32() );
			kickMode = (KickPlayerMode)binaryReader.ReadInt32();
		}


		public override BoardgameAction CreateBoardgameAction()
		{
			return new BoardgameActionKickPlayer( gameContext, playerToKickID, kickMode );
		}
	}
}
