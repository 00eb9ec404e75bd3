/*
 * Pairs a piece with the player that owns it in the turn order. The pair is saved as the player's
 * int value followed by the piece, and Deserialize reads them back in that same order through the
 * private constructor.
 */
using System.IO;
using Boardgame.BoardEntities;

namespace Boardgame.TurnOrder
{
	public class TurnNode : IGameStateSerializable
    {
        public PlayerId player;
        public Piece piece;

        public int id => this.piece.networkID;
        public uint SpawnIndex => this.piece.PlayerSpawnedIndex;

        private TurnNode() { }

        public TurnNode(PlayerId player, Piece piece)
        {
            this.player = player;
            this.piece = piece;
        }

        public void SerializeTo(GameStateBinaryWriter binaryWriter)
        {
            binaryWriter.Write(this.player.Value);
            binaryWriter.Serialize(this.piece);
        }

        public static TurnNode Deserialize(BinaryReader binaryReader, IPieceConfigProvider pieceConfigProvider)
        {
			var result = new TurnNode();
			result.player = new PlayerId(binaryReader.ReadInt32());
			result.piece = Piece.Deserialize(binaryReader, pieceConfigProvider);
			return result;
        }
    }
}
