/*
 * Sends block, unblock and block-list requests for users to a remote service through an injected
 * HTTP client, sending request bodies built as JSON with Unity's JsonUtility. Each public method
 * awaits a private task that wraps any HTTP failure in a new exception tagged with the class name.
 * A continuation then turns that task's faulted state into the success flag passed to the caller's
 * callback. Block and unblock also raise BlockedUsersListUpdated after the callback, whether the
 * request succeeded or failed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Fidelity.Authentication;
using UnityEngine;

namespace Boardgame.Networking.UserBlocking
{
public class UserBlockingResolutionProvider : IUserBlockingProvider
{
    private CancellationTokenSource cancellationTokenSource;
    private const string URL = "https://api.game-service.example/userBlocks/secure";
    private IHttpClient httpClient;

    public event Action BlockedUsersListUpdated;

    /// <summary>
    /// The token source is owned by the caller; Stop cancels it.
    /// </summary>
    public UserBlockingResolutionProvider(CancellationTokenSource tokenSource, IHttpClient httpClient)
    {
        Log("Starting network service");
        cancellationTokenSource = tokenSource;
        this.httpClient = httpClient;
    }

    public void Stop()
    {
        Log("Stopping network service");
        cancellationTokenSource.Cancel();
    }
    
    /// <summary>
    /// The continuation runs whether or not the request failed, so a request failure reaches the
    /// caller only as false in onComplete.
    /// </summary>
    public async void BlockUser(string sourceUserId, string targetUserId, Action<bool> onComplete)
    {
        await BlockUserInternal(sourceUserId, targetUserId)
            .ContinueWith(t =>
                {
                    Log(!t.IsFaulted ? "Blocked user!" : $"Failed to block user: {t.Exception}");
                    onComplete?.Invoke(!t.IsFaulted);
                    BlockedUsersListUpdated?.Invoke();
                },
                TaskContinuationOptions.RunContinuationsAsynchronously);
    }

    public async void UnblockUser(string sourceUserId, string targetUserId, Action<bool> onComplete)
    {
        await RemoveBlockInternal(sourceUserId, targetUserId)
            .ContinueWith(t =>
                {
                    Log(!t.IsFaulted ? "Removed user from the block list!" : $"Failed to unblock user: {t.Exception}");
                    onComplete?.Invoke(!t.IsFaulted);
                    BlockedUsersListUpdated?.Invoke();
                }, 
                TaskContinuationOptions.RunContinuationsAsynchronously);
    }
    
    /// <summary>
    /// Both public callers rely on the default block type.
    /// </summary>
    private async Task BlockUserInternal(string sourceUserId, string targetUserId, string blockType = "block")
    {
        var contentString = JsonUtility.ToJson(new BlockUserRequest(sourceUserId, targetUserId, blockType));

        try
        {
            await httpClient.DoPost(URL, contentString);
        }
        catch (Exception e)
        {
            throw new Exception($"[{GetType().Name}] Failed to block user", e);
        }
    }

    /// <summary>
    /// Sends the same JSON body as a block request, but as a DELETE.
    /// </summary>
    private async Task RemoveBlockInternal(string sourceUserId, string targetUserId, string blockType = "block")
    {
        var contentString = JsonUtility.ToJson(new BlockUserRequest(sourceUserId, targetUserId, blockType));

        try
        {
            await httpClient.DoDelete(URL, contentString);
        }
        catch (Exception e)
        {
            throw new Exception($"[{GetType().Name}] Failed remove user from block list", e);
        }
    }

    public async void GetListOfBlockedUsers(string sourceUserId, Action<bool, HashSet<string>> onComplete)
    {
        await GetListOfBlockedUsersInternal(sourceUserId)
            .ContinueWith(t =>
                {
                    // On failure t.Result would throw, so it is only read on success; a failed
                    // fetch gives the callback false and an empty set.
                    var isSuccess = !t.IsFaulted;
                    var listResult = new List<string>();

                    if(isSuccess)
                    {
                        listResult.AddRange(t.Result);
                    }

                    Log($"Fetched my blocked users list with: {(isSuccess ? "SUCCESS!" : $"FAILED \n {t.Exception}")}");
                    // Duplicate ids collapse in the set, so a response of a, b, a yields {a, b}.
                    onComplete?.Invoke(isSuccess, new HashSet<string>(listResult));
                },
                TaskContinuationOptions.RunContinuationsAsynchronously);
    }

    private async Task<List<string>> GetListOfBlockedUsersInternal(string sourceUserId)
    {
        try
        {
            var response = await httpClient.DoGet($"{URL}?source_user_id={sourceUserId}");
            // JsonUtility fills fields by name, so the JSON key must be blockedUsers.
            var blockedUsersData = JsonUtility.FromJson<BlockedUsersList>(response);

            return blockedUsersData.blockedUsers;
        }
        catch (Exception e)
        {
            throw new Exception($"[{GetType().Name}] Failed to get list of blocked users", e);
        }
    }

    /// <summary>
    /// The body is empty, so every message passed here is discarded.
    /// </summary>
    private void Log(string text)
    {
    }

    /// <summary>
    /// Only the blockedUsers field of the response is read into this type.
    /// </summary>
    private class BlockedUsersList
    {
        public List<string> blockedUsers;
    }
}
}
