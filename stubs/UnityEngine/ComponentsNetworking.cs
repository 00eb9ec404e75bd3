// Stand-in for the Unity engine (UnityWebRequest, handlers, WWWForm): requests go over real HTTP (System.Net.Http) and
// complete on a later frame of the engine loop. Only this machine is reached: a loopback URL is sent as it is; a URL of any
// other host is sent to the game's web services stand-in named by GAME_SERVICES_URL (a loopback URL) as
// GAME_SERVICES_URL/HOST/PATH, and without that setting it fails with a connection error as it would offline.
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<KeyValuePair<string, byte[]>> fields = new List<KeyValuePair<string, byte[]>>();
        readonly Dictionary<string, string> heads = new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };
        public void AddField(string fieldName, string value) => AddField(fieldName, value, Encoding.UTF8);
        public void AddField(string fieldName, string value, Encoding e) => fields.Add(new KeyValuePair<string, byte[]>(fieldName, e.GetBytes(value ?? "")));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
        public Dictionary<string, string> headers => new Dictionary<string, string>(heads);
        public byte[] data
        {
            get
            {
                var sb = new StringBuilder();
                foreach (var f in fields)
                {
                    if (sb.Length > 0) sb.Append('&');
                    sb.Append(Uri.EscapeDataString(f.Key)).Append('=').Append(Uri.EscapeDataString(Encoding.UTF8.GetString(f.Value)));
                }
                return Encoding.UTF8.GetBytes(sb.ToString());
            }
        }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        protected internal byte[] received;
        public bool isDone { get; internal set; }
        public string error { get; internal set; }
        public byte[] data => received;
        public string text => received != null ? Encoding.UTF8.GetString(received) : "";
        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public static string GetContent(UnityWebRequest www) => www.downloadHandler != null ? www.downloadHandler.text : "";
    }

    public class UploadHandler : IDisposable
    {
        protected byte[] payload;
        public byte[] data => payload;
        public string contentType { get; set; }
        /// <summary>
        /// Upload progress is always 0 here, while in Unity it rises towards 1 as the body is sent.
        /// </summary>
        public float progress => 0f;
        public void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { payload = data; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress = 0, Success = 1, ConnectionError = 2, ProtocolError = 3, DataProcessingError = 4 }

        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbHEAD = "HEAD";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";
        public const string kHttpVerbDELETE = "DELETE";

        readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
        UnityWebRequestAsyncOperation op;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(Uri uri) { url = uri?.ToString(); }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public Uri uri { get => string.IsNullOrEmpty(url) ? null : new Uri(url); set => url = value?.ToString(); }
        public string method { get; set; } = kHttpVerbGET;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public int timeout { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isDone { get; private set; }
        /// <summary>
        /// Progress is 0 until the request finishes and 1 after, with nothing in between. In Unity
        /// it reports the fraction transferred so far.
        /// </summary>
        public float downloadProgress => isDone ? 1f : 0f;
        public float uploadProgress => isDone ? 1f : 0f;

        public void SetRequestHeader(string name, string value)
        {
            if (op != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its request headers cannot be altered");
            requestHeaders[name] = value;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (op != null) throw new InvalidOperationException("UnityWebRequest has already been sent");
            op = new UnityWebRequestAsyncOperation { webRequest = this };
            var target = LocalUrl(url);
            if (target == null) { EngineLoop.Post(() => Finish(Result.ConnectionError, 0, HostError(), null)); return op; }
            var message = new HttpRequestMessage(new HttpMethod(method ?? kHttpVerbGET), target);
            if (uploadHandler != null)
            {
                message.Content = new ByteArrayContent(uploadHandler.data ?? new byte[0]);
                if (!string.IsNullOrEmpty(uploadHandler.contentType)) message.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
            }
            foreach (var h in requestHeaders)
                if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value))
                {
                    message.Content ??= new ByteArrayContent(new byte[0]);
                    message.Content.Headers.Remove(h.Key);
                    message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
            cancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            Send(message, cancel.Token);
            return op;
        }

        static readonly HttpClient s_Http = new HttpClient(new HttpClientHandler { UseProxy = false, AllowAutoRedirect = true }) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        CancellationTokenSource cancel;

        async void Send(HttpRequestMessage message, CancellationToken token)
        {
            try
            {
                using (var answer = await s_Http.SendAsync(message, token).ConfigureAwait(false))
                {
                    var body = await answer.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    int code = (int)answer.StatusCode;
                    string failure = answer.IsSuccessStatusCode ? null : $"HTTP/1.1 {code} {answer.ReasonPhrase}";
                    EngineLoop.Post(() => Finish(failure == null ? Result.Success : Result.ProtocolError, code, failure, body));
                }
            }
            catch (OperationCanceledException)
            {
                EngineLoop.Post(() => Finish(Result.ConnectionError, 0, "Request timeout", null));
            }
            catch (Exception)
            {
                EngineLoop.Post(() => Finish(Result.ConnectionError, 0, "Cannot connect to destination host", null));
            }
        }

        /// <summary>The URL to send the request to on this machine, or null when it names a host elsewhere and no services stand-in is set.</summary>
        static string LocalUrl(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)) return null;
            if (uri.IsLoopback) return uri.AbsoluteUri;
            var services = Environment.GetEnvironmentVariable("GAME_SERVICES_URL");
            if (string.IsNullOrEmpty(services) || !Uri.TryCreate(services, UriKind.Absolute, out var local) || !local.IsLoopback) return null;
            return local.AbsoluteUri.TrimEnd('/') + "/" + uri.Host + uri.PathAndQuery;
        }

        string HostError()
        {
            string host = "";
            try { host = new Uri(url).Host; } catch (Exception) { }
            return string.IsNullOrEmpty(host) ? "Cannot resolve destination host" : "Cannot connect to destination host";
        }

        void Finish(Result outcome, long code, string message, byte[] body)
        {
            if (isDone) return;
            result = outcome;
            responseCode = code;
            error = message;
            isDone = true;
            cancel?.Dispose();
            if (downloadHandler != null) { downloadHandler.received = body; downloadHandler.isDone = true; downloadHandler.error = message; }
            op.Complete();
        }

        public void Abort()
        {
            if (isDone) return;
            if (op == null) return;
            error = "Request aborted";
            cancel?.Cancel();
            Finish(Result.ConnectionError, 0, error, null);
        }

        public void Dispose()
        {
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
            if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, kHttpVerbDELETE);
        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, kHttpVerbHEAD);
        public static UnityWebRequest Put(string uri, byte[] bodyData) =>
            new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
        public static UnityWebRequest Put(string uri, string bodyData) => Put(uri, Encoding.UTF8.GetBytes(bodyData ?? ""));
        public static UnityWebRequest Post(string uri, string postData)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(),
                new UploadHandlerRaw(Encoding.UTF8.GetBytes(Uri.EscapeDataString(postData ?? ""))) { contentType = "application/x-www-form-urlencoded" });
            return r;
        }
        public static UnityWebRequest Post(string uri, string postData, string contentType)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData ?? "")) { contentType = contentType });
            return r;
        }
        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(),
                new UploadHandlerRaw(formData?.data ?? new byte[0]) { contentType = "application/x-www-form-urlencoded" });
            if (formData != null) foreach (var h in formData.headers) r.SetRequestHeader(h.Key, h.Value);
            return r;
        }
        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            var f = new WWWForm();
            if (formFields != null) foreach (var kv in formFields) f.AddField(kv.Key, kv.Value);
            return Post(uri, f);
        }
    }
}
