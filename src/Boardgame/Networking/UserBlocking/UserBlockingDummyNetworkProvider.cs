/*
 * Keeps blocked account ids in an in-memory set and answers list, block and unblock calls from it
 * at once, so the blocking code can run without a platform service. BlockUser reports success and
 * then raises BlockedUsersListUpdated, while UnblockUser removes the id and raises the event.
 */
using System;
using System.Collections.Generic;
using Boardgame.Networking.UserBlocking;

namespace Boardgame.Networking.UserBlocking
{
    public class UserBlockingDummyNetworkProvider : IUserBlockingProvider
    {
        private readonly HashSet<string> testBlockedUsers;
        private readonly string accountId;
        public event Action BlockedUsersListUpdated;
        
        public UserBlockingDummyNetworkProvider(List<string> testBlockedUsers, string accountId)
        {
            // Ids are compared ordinally, so case matters, and duplicates in the given list
            // collapse into one entry.
            this.testBlockedUsers = new HashSet<string>(testBlockedUsers, StringComparer.Ordinal);
            this.accountId = accountId;
        }

        public void GetListOfBlockedUsers(string sourceUserId, Action<bool, HashSet<string>> onComplete)
        {
            // Hands over the live set, not a copy, so later block or unblock calls show through in
            // a set a caller already holds.
            onComplete?.Invoke(true, testBlockedUsers);
        }

        public void BlockUser(string sourceUserId, string targetUserId, Action<bool> onComplete)
        {
            testBlockedUsers.Add(targetUserId);
            onComplete?.Invoke(true);
            BlockedUsersListUpdated?.Invoke();
        }

        public void UnblockUser(string sourceUserId, string targetUserId, Action<bool> onComplete)
        {
            testBlockedUsers.Remove(targetUserId); 
            BlockedUsersListUpdated?.Invoke();
        }

        public void Stop()
        {
            
        }
    }
}
