/*
 * Carries a player's account id and their set of blocked account ids to every client. Reading the
 * event registers the blocks with the reconnect controller straight away, and the board action it
 * creates receives the same pair. It is allowed out of turn and from any client.
 */
using System.Collections.Generic;
using System.IO;
using Boardgame.BoardgameActions;

namespace Boardgame.SerializableEvents
{ 
    public class SerializableEventUpdateBlockedUsers : SerializableEvent
    {
        private HashSet<string> playerBlockedUsers;
        private string sourcePlayerAccountId;

        public override bool IsAllowedOutOfTurn
        {
            get { return true; }
        }

        public override bool OnlyAllowedToBeSentByMasterClient
        {
            get { return false; }
        }


        public SerializableEventUpdateBlockedUsers() : base(Type.UpdateBlockedUsers)
        {
        }

        public SerializableEventUpdateBlockedUsers(string sourcePlayerAccountId, HashSet<string> playerBlockedUsers) : base(Type.UpdateBlockedUsers)
        {
            this.playerBlockedUsers = playerBlockedUsers;
            this.sourcePlayerAccountId = sourcePlayerAccountId;
        }

        /// <summary>
        /// Wire format: the blocked count as an int, each id as a length-prefixed string, then the
        /// source id. ReadFrom must read in this same order.
        /// </summary>
        public override void WriteTo(BinaryWriter binaryWriter)
        {
            base.WriteTo(binaryWriter);
            var blockedCount = playerBlockedUsers.Count;
            binaryWriter.Write(blockedCount);
            foreach (var bannedUser in playerBlockedUsers)
            {
                binaryWriter.Write(bannedUser);
            }
            binaryWriter.Write(sourcePlayerAccountId);
        }

        public override void ReadFrom( BinaryReader binaryReader)
        {
            base.ReadFrom(binaryReader);
            var blockedCount = binaryReader.ReadInt32();
            // A fresh set replaces any earlier one; because the writer sent a set, no duplicate
            // ids arrive.
            playerBlockedUsers = new HashSet<string>();
            for (int i = 0; i < blockedCount; i++)
            {
                playerBlockedUsers.Add(binaryReader.ReadString());
            }
            sourcePlayerAccountId = binaryReader.ReadString();
            // The reconnect controller is updated as part of deserialization, independent of
            // CreateBoardgameAction.
            gameContext.reconnectController.SetBannedPlayers(sourcePlayerAccountId, playerBlockedUsers);
        }

        public override BoardgameAction CreateBoardgameAction()
        {
            return new BoardgameActionUpdateBlockedUsers(gameContext, sourcePlayerAccountId, playerBlockedUsers);
        }
    }
}
