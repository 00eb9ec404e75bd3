/*
 * Runs block-list queries to the PlayStation manager one at a time. Each GetListOfBlockedUsers
 * call queues its callback. A single coroutine takes requests from the front of the queue, asks
 * the manager for the list, and waits for the reply or for 3 seconds, then hands the result to
 * that request's callback. The coroutine field shows whether that worker is running: it is started
 * only when none is active and cleared once the queue is empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Boardgame.Networking.UserBlocking;
using Prototyping;
using UnityEngine;
using UnityEngine.Events;
using Debug = UnityEngine.Debug;

namespace Boardgame.Networking.UserBlocking
{
    public class UserBlockingPlayStationNetworkProvider : IUserBlockingProvider
    {
        public event Action BlockedUsersListUpdated;

        private IPs5Manager ps5Manager;
        private Coroutine gettingUserBlockListCor;
        /// <summary>
        /// Pending callbacks in arrival order; the coroutine removes entries from the front.
        /// </summary>
        private List<Action<bool, HashSet<string>>> requests = new List<Action<bool, HashSet<string>>>();
        
        public UserBlockingPlayStationNetworkProvider()
        {
            ps5Manager = Ps5ManagerFactory.GetOrCreatePs5Manager();
        }

        public void BlockUser(string sourceUserId, string targetUserId, Action<bool> onComplete)
        {
        }

        public void UnblockUser(string sourceUserId, string targetUserId, Action<bool> onComplete)
        {
        }

        public void GetListOfBlockedUsers(string sourceUserId, Action<bool, HashSet<string>> onComplete)
        {
            requests.Add(onComplete);
            // Starting a second coroutine while one runs would let two workers take from the same
            // queue.
            if (gettingUserBlockListCor == null)
            {
                gettingUserBlockListCor = RG.StartCoroutine(GetListOfBlockedUsersCoroutine());
            }
        }

        private IEnumerator GetListOfBlockedUsersCoroutine()
        {
            while (requests.Count > 0)
            {
                bool successResult;
                HashSet<string> blockedUsersResult = null;

                var request = requests[0];
                requests.RemoveAt(0);
                
                ps5Manager.GetListOfBlockedUsers((success, blockedUsers) =>
                {
                    // A non-null result set is what ends the wait loop below; the manager's
                    // collection is copied into a new set before it is handed on.
                    blockedUsersResult = new HashSet<string>(blockedUsers);
                    successResult = success;
                });
                successResult = false;

                var timeout = Stopwatch.StartNew();
                while (blockedUsersResult == null)
                {
                    yield return null;
                    // After 3000 ms an empty set is used instead, which ends the wait and reports
                    // failure for this request; the next queued request still runs.
                    if (timeout.Elapsed.TotalMilliseconds > 3000)
                    {
                        successResult = false;
                        blockedUsersResult = new HashSet<string>();
                    }
                }

                request?.Invoke(successResult, blockedUsersResult);
            }

            gettingUserBlockListCor = null;
        }

        private void OnGetListOfBlockedUsers(bool success, HashSet<string> blockedUsers)
        {
            Log("OnGetListOfBlockedUsers: " + success);
            foreach (var blockUser in blockedUsers)
            {
                Log("Block: " + blockUser);
            }
        }

        public void Stop()
        {
            
        }

        private void Log(string msg)
        {
        }
    }
}
