/*
 * Hands one account's blocked-user set to the reconnect controller's SetBannedPlayers.
 */
using System.Collections.Generic;

namespace Boardgame.BoardgameActions
{
    public class BoardgameActionUpdateBlockedUsers : BoardgameAction
    {
        public BoardgameActionUpdateBlockedUsers(GameContext gameContext, string sourcePlayerAccountId, HashSet<string> blockedUsers)
        {
            gameContext.reconnectController.SetBannedPlayers(sourcePlayerAccountId, blockedUsers);
        }
    }
}
