// Stand-in for the studio library's HTTP and sign-in services (Fidelity.Authentication): requests go through the engine's UnityWebRequest.
// The platform sign-in is a plain stand-in: the signed-in platform account is this machine's local Steam user (STEAM_USER_ID,
// STEAM_USER_NAME, as the Steamworks stand-in has it), whose credentials are traded for an access token at the token service.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace Fidelity.Authentication
{
    public interface IHttpClient
    {
        Task<string> DoGet(string url);
        Task<string> DoPost(string url, string body);
        Task<string> DoDelete(string url, string body);
    }

    /// <summary>A failed HTTP request: no answer, or an answer that is not a success.</summary>
    internal class HttpRequestFailedException : Exception
    {
        public HttpRequestFailedException(string method, string url, long responseCode, string error)
            : base($"{method} {url} failed ({(responseCode > 0 ? responseCode.ToString() : "no response")}): {error}")
        {
            ResponseCode = responseCode;
        }

        public long ResponseCode { get; }
    }

    /// <summary>Sends JSON requests and gives back the answer's text; a failure faults the task.</summary>
    public class HttpClient : IHttpClient
    {
        readonly ILogger m_Logger;
        readonly CancellationTokenSource m_Cancellation;

        public HttpClient(ILogger logger, CancellationTokenSource cancellationTokenSource)
        {
            m_Logger = logger;
            m_Cancellation = cancellationTokenSource;
        }

        public Task<string> DoGet(string url) => Send("GET", url, null, null);
        public Task<string> DoPost(string url, string body) => Send("POST", url, body, null);
        public Task<string> DoDelete(string url, string body) => Send("DELETE", url, body, null);

        internal Task<string> Send(string method, string url, string body, IDictionary<string, string> headers)
        {
            var done = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            if (m_Cancellation != null && m_Cancellation.IsCancellationRequested)
            {
                done.SetCanceled();
                return done.Task;
            }
            var request = new UnityWebRequest(url, method);
            request.downloadHandler = new DownloadHandlerBuffer();
            if (!string.IsNullOrEmpty(body)) request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(body));
            request.SetRequestHeader("Content-Type", "application/json");
            if (headers != null) foreach (var h in headers) request.SetRequestHeader(h.Key, h.Value);
            m_Cancellation?.Token.Register(() => done.TrySetCanceled());
            request.SendWebRequest().completed += _ =>
            {
                try
                {
                    if (request.result == UnityWebRequest.Result.Success)
                    {
                        done.TrySetResult(request.downloadHandler?.text ?? "");
                    }
                    else
                    {
                        var failure = new HttpRequestFailedException(method, url, request.responseCode, request.error);
                        m_Logger?.Log(LogType.Warning, failure.Message);
                        done.TrySetException(failure);
                    }
                }
                finally
                {
                    request.Dispose();
                }
            };
            return done.Task;
        }
    }

    /// <summary>Trades platform credentials for an access token at the token service.</summary>
    public class HttpAuthenticationClient
    {
        readonly HttpClient m_Http;
        readonly string m_Url;

        public HttpAuthenticationClient(HttpClient httpClient, string url)
        {
            m_Http = httpClient;
            m_Url = url;
        }

        internal async Task<string> RequestToken(AuthenticationService.PlatformCredentials credentials)
        {
            string body = "{\"platform\":\"" + Escape(credentials.platform) + "\",\"userId\":\"" + Escape(credentials.userId) + "\",\"displayName\":\"" + Escape(credentials.displayName) + "\",\"ticket\":\"" + Escape(credentials.ticket) + "\"}";
            string answer = await m_Http.DoPost(m_Url, body);
            var token = Newtonsoft.Json.Linq.JObject.Parse(answer)["token"]?.ToString();
            if (string.IsNullOrEmpty(token)) throw new InvalidOperationException("The token service gave no token.");
            return token;
        }

        static string Escape(string s) => (s ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"");
    }

    /// <summary>Signs the player in with the platform's credentials and holds the access token.</summary>
    public class AuthenticationService
    {
        internal enum State { NotStarted, SigningIn, SignedIn, Failed }

        public struct PlatformCredentials
        {
            public string platform;
            public string userId;
            public string displayName;
            public string ticket;
        }

        /// <summary>The signed-in platform account's credentials: the local Steam user (the sign-in stand-in).</summary>
        public class PlatformCredentialsProvider
        {
            public virtual bool TryGetCredentials(out PlatformCredentials credentials)
            {
                var id = Environment.GetEnvironmentVariable("STEAM_USER_ID");
                var name = Environment.GetEnvironmentVariable("STEAM_USER_NAME");
                credentials = new PlatformCredentials
                {
                    platform = "steam",
                    userId = ulong.TryParse(id, out var number) && number != 0 ? id : "76561197960265729",
                    displayName = string.IsNullOrEmpty(name) ? "Player" : name,
                    ticket = "local",
                };
                return true;
            }
        }

        readonly HttpAuthenticationClient m_Client;
        readonly PlatformCredentialsProvider m_Credentials;
        Task<string> m_Token;

        public AuthenticationService(HttpAuthenticationClient client, PlatformCredentialsProvider credentialsProvider)
        {
            m_Client = client;
            m_Credentials = credentialsProvider;
        }

        internal State CurrentState { get; private set; } = State.NotStarted;

        public void Start()
        {
            if (m_Token != null) return;
            m_Token = SignIn();
        }

        /// <summary>The access token; faults when signing in failed.</summary>
        public Task<string> GetAccessToken()
        {
            Start();
            return m_Token;
        }

        async Task<string> SignIn()
        {
            CurrentState = State.SigningIn;
            try
            {
                if (m_Credentials == null || !m_Credentials.TryGetCredentials(out PlatformCredentials credentials))
                    throw new InvalidOperationException("No platform account is signed in.");
                string token = await m_Client.RequestToken(credentials);
                CurrentState = State.SignedIn;
                return token;
            }
            catch (Exception e)
            {
                CurrentState = State.Failed;
                Debug.LogWarning("AuthenticationService: sign-in failed: " + e.Message);
                throw;
            }
        }
    }

    /// <summary>An HTTP client that sends the signed-in player's access token with every request.</summary>
    public class AuthenticatedHttpClient : IHttpClient
    {
        readonly HttpClient m_Http;
        readonly AuthenticationService m_Authentication;

        public AuthenticatedHttpClient(HttpClient httpClient, AuthenticationService authenticationService)
        {
            m_Http = httpClient;
            m_Authentication = authenticationService;
        }

        public Task<string> DoGet(string url) => Send("GET", url, null);
        public Task<string> DoPost(string url, string body) => Send("POST", url, body);
        public Task<string> DoDelete(string url, string body) => Send("DELETE", url, body);

        async Task<string> Send(string method, string url, string body)
        {
            if (m_Authentication == null) throw new InvalidOperationException("No authentication service.");
            string token = await m_Authentication.GetAccessToken();
            return await m_Http.Send(method, url, body, new Dictionary<string, string> { ["Authorization"] = "Bearer " + token });
        }
    }
}
