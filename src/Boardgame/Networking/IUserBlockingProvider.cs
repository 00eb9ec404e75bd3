/*
 * Blocks and unblocks users for a source user, fetches their blocked set, stops the provider, and
 * signals when the blocked list is updated.
 */
using System;
using System.Collections.Generic;
namespace Boardgame.Networking
{
    public interface IUserBlockingProvider
    {
        void BlockUser(string sourceUserId, string targetUserId, Action<bool> onComplete);
        void UnblockUser(string sourceUserId, string targetUserId, Action<bool> onComplete);
        void GetListOfBlockedUsers(string sourceUserId, System.Action<bool, HashSet<string>> onComplete);
        void Stop();
        event Action BlockedUsersListUpdated;
    }
}
