// Stand-in for the studio lounge framework (Bowser.Discord: lounge photos posted to the studio's Discord channel through its
// upload service): plain working replacement. The picture goes as PNG, with its message, to the upload URL the shop gives, with
// the signed-in player's access token (Fidelity.Authentication); on this machine that is the web services stand-in.
using System;
using System.Threading;
using Bowser.Core;
using Fidelity.Authentication;
using UnityEngine;

namespace Bowser.Discord
{
    public enum UploadStatus { Idle, Uploading, Done, Failed }

    public class BowserDiscordData : MonoBehaviour
    {
        public string channelName;
    }

    /// <summary>Posts lounge photos to the studio's Discord through its upload service; the status tells how the last upload went.</summary>
    public class BowserDiscord
    {
        private readonly BowserDiscordData data;
        private readonly string uploadUrl;
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();
        private readonly AuthenticatedHttpClient http;
        private volatile UploadStatus status = UploadStatus.Idle;

        public BowserDiscord(BowserDiscordData data, Camera camera, AuthenticationService authentication, ExponentialBackoffStrategy backoff, string uploadUrl, string socketUrl)
        {
            this.data = data;
            this.uploadUrl = uploadUrl;
            http = new AuthenticatedHttpClient(new HttpClient(Debug.unityLogger, cancellation), authentication);
        }

        public UploadStatus GetUploadStatus() => status;

        /// <summary>Sends the picture (PNG) with the message, its {{USERNAME}} replaced by the player's name.</summary>
        public void UploadPicture(Texture2D picture, string playerName, string message, bool productionMode)
        {
            if (picture == null) { status = UploadStatus.Failed; return; }
            status = UploadStatus.Uploading;
            var body = new Newtonsoft.Json.Linq.JObject
            {
                ["channel"] = data != null ? data.channelName : null,
                ["production"] = productionMode,
                ["message"] = (message ?? "").Replace("{{USERNAME}}", playerName),
                ["image"] = Convert.ToBase64String(picture.EncodeToPNG()),
            };
            http.DoPost(uploadUrl, body.ToString(Newtonsoft.Json.Formatting.None)).ContinueWith(task =>
            {
                status = task.Status == System.Threading.Tasks.TaskStatus.RanToCompletion ? UploadStatus.Done : UploadStatus.Failed;
                if (task.IsFaulted) Debug.LogWarning("[BowserDiscord] photo upload failed: " + task.Exception?.GetBaseException().Message);
                else if (!task.IsCanceled) Debug.Log("[BowserDiscord] photo uploaded: " + task.Result);
            });
        }

        public void Stop()
        {
            cancellation.Cancel();
            status = UploadStatus.Idle;
        }
    }
}
