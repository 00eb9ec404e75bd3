/*
 * Keeps the local player's set of blocked account ids current and acts on it inside a game room.
 * On init it registers providers for the platform it runs on (the dummy one in the editor, the
 * PlayStation one on PS5), subscribes to their change events and to the tick, and asks for a fresh
 * list. It asks again when the application regains focus or a provider reports a change. Callbacks
 * are queued and run from OnTick. When the merged list differs from the cache, it replaces the
 * cache and goes to the reconnect controller and the master client.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Boardgame.Networking.UserBlocking;
using Prototyping;

namespace Boardgame.Networking
{
    public class UserBlockingController : StartupBehaviour
    {
        /// <summary>
        /// Replaced by a new set whenever a fetch differs, so a reference taken earlier from
        /// GetPlayerBlockedUsers keeps the old contents.
        /// </summary>
        private HashSet<string> blockedUsersCache = new HashSet<string>(StringComparer.Ordinal);
        /// <summary>
        /// A set, so each provider is held, and its change event subscribed, only once.
        /// </summary>
        private HashSet<IUserBlockingProvider> userBlockingProviders = new HashSet<IUserBlockingProvider>();
        /// <summary>
        /// Completion callbacks paired with the merged list each one should receive; OnTick runs at
        /// most one of them per tick.
        /// </summary>
        private Queue<Tuple<Action<HashSet<string>>, HashSet<string>>> callbacksDistributorReceivedList = new Queue<Tuple<Action<HashSet<string>>, HashSet<string>>>();
        private Queue<Action> callbacksDistributor = new Queue<Action>();
        private bool debugGuiEnabled;
        private CancellationTokenSource cancellationTokenSource;
        private string myAccountId;
        
        public HashSet<string> GetPlayerBlockedUsers => blockedUsersCache;
        
        public override void InternalSetup() { }

        /// <summary>
        /// Initialize must run before UpdateBlockedUsersList, because the fetch loops over the
        /// provider set that Initialize fills.
        /// </summary>
        public override void Init()
        {
            Initialize();
            Prototyping.RG.OnTickListener += OnTick;
            UpdateBlockedUsersList();
        }
        
        private void Initialize()
        {
            myAccountId = gameContext.playerDataController.GetAccountID();
            if (UnityEngine.Application.isEditor)
            {
                userBlockingProviders.Add(new UserBlockingDummyNetworkProvider(new List<string>(), myAccountId));
            }
            
            if (MotherbrainGlobalVars.IsRunningOnPlayStation5)
            {
                userBlockingProviders.Add(new UserBlockingPlayStationNetworkProvider());
            }

            foreach (var userBlockingProvider in userBlockingProviders)
            {
                userBlockingProvider.BlockedUsersListUpdated += OnBlockedUsersListUpdated;
            }
        }
        
        /// <summary>
        /// Returns true and leaves the room as soon as any player in PlayerHub.Players has an
        /// account id in the cached set; otherwise it returns false.
        /// </summary>
        public bool LeaveCurrentRoomIfThereIsSomeoneBlockedByMe()
        {
            foreach (var player in PlayerHub.Players)
            {
                if (blockedUsersCache.Contains(player.AccountId))
                {
                    LeaveCurrentRoomBecauseImBlockedBySomeoneElse();
                    return true;
                }
            }

            return false;
        }
        
        private void LeaveCurrentRoomBecauseImBlockedBySomeoneElse()
        {
            LogError("Leaving current room because I'm blockedBySomeoneElse");
            // Records the end of game as a kick, using the dead and total player piece counts,
            // before the room is left.
            MotherTracker.TrackEndOfGame(gameContext.pieceAndTurnController.GetDeadPlayerPieces().Count, gameContext.pieceAndTurnController.GetPlayerPieces().Count, MotherTracker.EndOfGameContext.Kicked, Photon.Realtime.DisconnectCause.None);
            GameHub.showKickedMessageInMenu = true;

            if (MotherbrainGlobalVars.IsRunningOnPlayStation5)
            {
                Ps5ManagerFactory.GetOrCreatePs5Manager().SetErrorMessage(ErrorMessages.Blocked);
            }
            
            gameContext.gameStateMachine.LeaveRoom();
        }
        
        private void OnBlockedUsersListUpdated()
        {
            // A provider event only queues a refresh, so the fetch starts on a later tick.
            CallOnMainThread(UpdateBlockedUsersList);
        }
        
        private void OnTick()
        {
            // Each queue gives up at most one entry per tick, so a backlog of N entries takes N
            // ticks to drain.
            if (callbacksDistributorReceivedList.Count > 0)
            {
                var callback = callbacksDistributorReceivedList.Dequeue();
                callback.Item1?.Invoke(callback.Item2);
            }

            if (callbacksDistributor.Count > 0)
            {
                var callback = callbacksDistributor.Dequeue();
                callback?.Invoke();
            }
        }
        
        private void OnApplicationFocus(bool hasFocus)
        {
            if (hasFocus)
            {
                UpdateBlockedUsersList();
            }
        }

        public void BlockPlayer(int playerNetworkId)
        {
        }
        
        public void UnblockPlayer(int playerActorNumber)
        {
        }
        
        private void UpdateBlockedUsersList()
        {
            // The list changed if the counts differ; if the counts match, it changed only when
            // some new id is missing from the cache. Example: cache {a,b} and new list {b,c} have
            // equal counts, but c is missing, so the cache is replaced and sent on.
            FetchBlockedUsersListForLocalUser(newBlockedUsers =>
            {
                var usersChanged = true;
                if (blockedUsersCache.Count == newBlockedUsers.Count)
                {
                    usersChanged = false;
                    foreach (var userAccountId in newBlockedUsers)
                    {
                        if (!blockedUsersCache.Contains(userAccountId))
                        {
                            usersChanged = true;
                            break;
                        }
                    }
                }
                
                if (usersChanged)
                {
                    blockedUsersCache = newBlockedUsers;
                    // The reconnect controller and the master client get the set only when it
                    // changed, so an unchanged refresh sends nothing.
                    gameContext.reconnectController.SetBannedPlayers(gameContext.playerDataController.GetAccountID(), blockedUsersCache);
                    SendBlockedUsersToMasterClient(blockedUsersCache);
                }
            });
        }
        
        private void FetchBlockedUsersListForLocalUser(Action<HashSet<string>> onComplete)
        {
            FetchBlockedUsersList(gameContext.playerDataController.GetAccountID(), onComplete);
        }

        private void FetchBlockedUsersList(string sourceUserAccountId, Action<HashSet<string>> onComplete)
        {
            // An empty account id skips the providers but still completes through the tick queue,
            // with an empty list.
            if (sourceUserAccountId.Equals(String.Empty))
            {
                LogError("sourceUserAccountId is empty");
                CallOnMainThread(onComplete, new HashSet<string>());
                return;
            }
            
            // Lists from all providers are appended here and turned into a set only when the last
            // one answers, which merges ids reported twice. With no providers the loop does not
            // run and onComplete is never queued.
            var receivedListCache = new List<string>();
            var receivedCallbacks = 0;
            foreach (var userBlockingProvider in userBlockingProviders)
            {
                userBlockingProvider.GetListOfBlockedUsers(sourceUserAccountId, (success, receivedBlockedUsers) =>
                {
                    receivedListCache.AddRange(receivedBlockedUsers);

                    // Replies count whether or not they succeeded, so the empty list a provider
                    // gives on failure still completes the fetch.
                    if (++receivedCallbacks == userBlockingProviders.Count)
                    {
                        CallOnMainThread(onComplete, new HashSet<string>(receivedListCache));
                    }
                });
            }
        }
        
        private void SendBlockedUsersToMasterClient(HashSet<string> blockedUsers)
        {
            // Sends only while connected and outside the menu state; otherwise the new set is kept
            // in the cache but not sent.
            if (gameContext.networkController.Connected && gameContext.gameStateMachine.GetCurrentGameState() != GameStates.MenuState)
            {
                Log($"SendBlockedUsersEvent, blocked: {blockedUsers.Count}");
                gameContext.gameStateMachine.serializableEventQueue.SendEventRequest(new SerializableEvents.SerializableEventUpdateBlockedUsers(gameContext.playerDataController.GetAccountID(), blockedUsers));
            }
        }
        
        private void CallOnMainThread(Action<HashSet<string>> action, HashSet<string> blockedUsers)
        {
            callbacksDistributorReceivedList.Enqueue(new Tuple<Action<HashSet<string>>, HashSet<string>>(action, blockedUsers));
        }
        
        private void CallOnMainThread(Action action)
        {
            callbacksDistributor.Enqueue(action);
        }

        private void Log(string msg)
        {
        }
        
        private void LogError(string msg)
        {
            RG.LogError(GetType().Name, msg);
        }
    }
    
    /// <summary>
    /// Plain holder for the source id, target id and type strings of a block request.
    /// </summary>
    public class BlockUserRequest
    {
        public string sourceUserId;
        public string targetUserId;
        public string type;

        public BlockUserRequest(string sourceUserId, string targetUserId, string type)
        {
            this.sourceUserId = sourceUserId;
            this.targetUserId = targetUserId;
            this.type = type;
        }
    }
}
