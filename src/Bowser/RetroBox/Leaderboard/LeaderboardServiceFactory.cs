/*
 * Builds a LeaderboardService and its HTTP stack. It creates a CancellationTokenSource, HttpClient
 * and AuthenticatedHttpClient only where the public fields are still null, so instances assigned
 * beforehand are reused. One token source goes to both the HttpClient and the service.
 */
using System.Threading;
using Fidelity.Authentication;

namespace Bowser.RetroBox.Leaderboard
{
	public class LeaderboardServiceFactory
	{
		public CancellationTokenSource cancellationTokenSource;
		public HttpClient httpClient;
		public AuthenticatedHttpClient authenticatedHttpClient;

		private AuthenticationService authenticationService;

		public ILeaderboardApiService CreateLeaderboardService(string baseUrl, AuthenticationService authenticationService)
		{
			// This must be set before Initialize, which reads it. On a later call, an existing
			// authenticatedHttpClient keeps the first service.
			this.authenticationService = authenticationService;
			Initialize();
			return new LeaderboardService(baseUrl, cancellationTokenSource, authenticatedHttpClient);
		}

		void Initialize()
		{
			cancellationTokenSource = cancellationTokenSource ?? new CancellationTokenSource();
			httpClient = httpClient ?? new HttpClient(UnityEngine.Debug.unityLogger, cancellationTokenSource);
			authenticatedHttpClient = authenticatedHttpClient ?? new AuthenticatedHttpClient(httpClient, authenticationService);
		}
	}
}
