/*
 * Records a player's hero pick along with a team and a Photon ID; any client may send it, out of
 * turn. Hero, player ID, Photon ID and team are written as four ints after the base fields and
 * read back in that order before the select-hero action is built.
 */
using System.IO;
using Boardgame.BoardEntities;
using Boardgame.BoardgameActions;
using Boardgame.Data;
using DataKeys;

namespace Boardgame.SerializableEvents
{
	public class SerializableEventSelectHero : SerializableEvent
	{
		public BoardPieceId hero;
		public PlayerId playerId;
		public int photonId;
		public Team team;

		public override bool IsAllowedOutOfTurn => true;
		public override bool OnlyAllowedToBeSentByMasterClient => false;

		public SerializableEventSelectHero() : base(Type.SelectHero)
		{
		}

		public SerializableEventSelectHero(PlayerId playerId, BoardPieceId hero) : this(playerId, hero, IntPoint2D.Invalid)
		{
		}

		/// <summary>
		/// Only hero and player ID are set here; spawnTile and rotationY are not stored, and
		/// photonId and team stay at their defaults unless the public fields are assigned before
		/// sending.
		/// </summary>
		public SerializableEventSelectHero(PlayerId playerId, BoardPieceId hero, IntPoint2D spawnTile, float rotationY = -1) : base(Type.SelectHero)
		{
			this.hero = hero;
			this.playerId = playerId;
		}

		public override void WriteTo(BinaryWriter binaryWriter)
		{
			base.WriteTo(binaryWriter);
			binaryWriter.Write((int)hero);
			binaryWriter.Write(playerId.Value);
			binaryWriter.Write(photonId);
			binaryWriter.Write((int)team);
		}

		public override void ReadFrom(BinaryReader binaryReader)
		{
			base.ReadFrom(binaryReader);
			hero = (BoardPieceId)binaryReader.ReadInt32();
			playerId = new PlayerId(binaryReader.ReadInt32());
			photonId = binaryReader.ReadInt32();
			team = (Team)binaryReader.ReadInt32();
		}

		public override BoardgameAction CreateBoardgameAction()
		{
			return new BoardGameActionSelectHero(gameContext, playerId, hero, team, photonId, RandomSeed);
		}
	}
}
