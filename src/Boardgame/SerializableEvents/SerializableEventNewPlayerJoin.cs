/*
 * Event that announces a joining player: network id, account id, nickname, backend id and
 * platform. It is allowed out of turn and may be sent by any client. WriteTo appends these fields
 * after the base payload, as an int, three length-prefixed strings and an int. ReadFrom reads them
 * back in the same order. CreateBoardgameAction copies them into a
 * BoardGameActionNewPlayerJoinModel, together with the level manager as coroutine runner and the
 * random seed.
 */
using System.IO;
using Boardgame.BoardgameActions;
using Utils;

namespace Boardgame.SerializableEvents {
    public class SerializableEventNewPlayerJoin : SerializableEvent {
        public PlayerId joiningPlayerNetworkID;
        public string joiningPlayerAccountID;
        public string joiningPlayerNickName;
        public string joiningPlayerBackendId;
        public MotherbrainPlatform joinigPlayerPlatform;

        public override bool IsAllowedOutOfTurn => true;
        public override bool OnlyAllowedToBeSentByMasterClient => false;

        /// <summary>
        /// Not tied to a piece, so both constructors use -1 as the piece id.
        /// </summary>
        public SerializableEventNewPlayerJoin() : base(Type.NewPlayerJoin, -1) {
        }

        public SerializableEventNewPlayerJoin(PlayerId joiningPlayerNetworkID, string joiningPlayerAccountID, string joiningPlayerNickName, string joiningPlayerBackendId, MotherbrainPlatform joinigPlayerPlatform) : base(Type.NewPlayerJoin, -1) {
            this.joiningPlayerNetworkID = joiningPlayerNetworkID;
            this.joiningPlayerAccountID = joiningPlayerAccountID;
            this.joiningPlayerNickName = joiningPlayerNickName;
            this.joiningPlayerBackendId = joiningPlayerBackendId;
            this.joinigPlayerPlatform = joinigPlayerPlatform;
        }

        public override void WriteTo(BinaryWriter binaryWriter) {
            base.WriteTo(binaryWriter);
            // The PlayerId is sent as its int Value and rebuilt with new PlayerId on read.
            binaryWriter.Write(joiningPlayerNetworkID.Value);
            // BinaryWriter.Write(string) throws ArgumentNullException on null, so each of the
            // three strings must be non-null before sending; an empty string is fine.
            binaryWriter.Write(joiningPlayerAccountID);
            binaryWriter.Write(joiningPlayerNickName);
            binaryWriter.Write(joiningPlayerBackendId);
            // The platform enum goes over the wire as its int value.
            binaryWriter.Write((int) joinigPlayerPlatform);
        }

        public override void ReadFrom(BinaryReader binaryReader) {
            base.ReadFrom(binaryReader);
            joiningPlayerNetworkID = new PlayerId(binaryReader.ReadInt32());
            joiningPlayerAccountID = binaryReader.ReadString();
            joiningPlayerNickName = binaryReader.ReadString();
            joiningPlayerBackendId = binaryReader.ReadString();
            joinigPlayerPlatform = (MotherbrainPlatform) binaryReader.ReadInt32();
        }

        public override BoardgameAction CreateBoardgameAction() {
            BoardgameActions.BoardgameActionNewPlayerJoin.BoardGameActionNewPlayerJoinModel boardGameActionNewPlayerJoinModel = CreateBoardGameActionModel();
            return new BoardgameActions.BoardgameActionNewPlayerJoin(gameContext, boardGameActionNewPlayerJoinModel);
        }

        /// <summary>
        /// Needs gameContext to be set, since the coroutine runner is taken from
        /// gameContext.levelManager.
        /// </summary>
        private BoardgameActions.BoardgameActionNewPlayerJoin.BoardGameActionNewPlayerJoinModel CreateBoardGameActionModel() {
            return new BoardgameActions.BoardgameActionNewPlayerJoin.BoardGameActionNewPlayerJoinModel {
                JoiningPlayerID =  joiningPlayerNetworkID,
                JoiningPlayerAccountID = joiningPlayerAccountID,
                JoiningPlayerNickName = joiningPlayerNickName,
                JoiningPlayerBackendId = joiningPlayerBackendId,
                JoiningPlayerPlatform = joinigPlayerPlatform,
                CoroutineRunner = gameContext.levelManager,
                RandomSeed =  RandomSeed
            };
        }
    }
}
