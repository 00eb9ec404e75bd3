/*
 * Talks to a leaderboard web API over JSON. The DTO classes map C# properties to the API's
 * snake_case field names through Newtonsoft JsonProperty attributes. LeaderboardService builds
 * each endpoint URL from its base URL and the request arguments, and sends it through an
 * AuthenticatedHttpClient with GET, POST or DELETE. It then deserializes the response text into
 * the matching result type. Stop cancels the CancellationTokenSource the service was given, which
 * LeaderboardServiceFactory also hands to the underlying HttpClient.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Fidelity.Authentication;
using Newtonsoft.Json;
using UnityEngine;

namespace Bowser.RetroBox.Leaderboard
{
	[Serializable]
	public class GamePlayCreate
	{
		[JsonProperty("score")]
		public int Score { get; set; }

		[JsonProperty("game_code")]
		public string GameCode { get; set; }
	}

	public class GamePlayCreateResult
	{
		[JsonProperty("gameplay_id")]
		public int GamePlayId { get; set; }
	}

	[Serializable]
	public class LeaderBoardGamePlay
	{

		[JsonProperty("rank")]
		public int Rank { get; set; }

		[JsonProperty("rg_user_id")]
		public string RgUserId { get; set; }

		[JsonProperty("display_name")]
		public string DisplayName { get; set; }

		[JsonProperty("score")]
		public int Score { get; set; }

		/// <summary>
		/// Newtonsoft parses the ISO-8601 timestamp strings in the response into DateTime values.
		/// </summary>
		[JsonProperty("game_completed")]
		public DateTime GameCompleted { get; set; }
	}

	[Serializable]
	public class PlayerHistoryGamePlay
	{
		[JsonProperty("score")]
		public int Score { get; set; }

		[JsonProperty("game_completed")]
		public DateTime GameCompleted { get; set; }
	}

	[Serializable]
	public class LeaderBoard
	{
		[JsonProperty("updated")]
		public DateTime Updated { get; set; }

		[JsonProperty("game_code")]
		public string GameCode { get; set; }
		[JsonProperty("leaders")]
		public List<LeaderBoardGamePlay> Leaders { get; set; }
	}

	[Serializable]
	public class GetLeaderBoardArgs
	{
		[JsonProperty("game_code")]
		public string GameCode { get; set; }
		[JsonProperty("limit")]
		public int Limit { get; set; } = 10;
	}

	[Serializable]
	public class GetPlayerHistoryArgs
	{
		[JsonProperty("game_code")]
		public string GameCode { get; set; }
		[JsonProperty("rg_user_id")]
		public string RgUserId { get; set; }
		[JsonProperty("limit")]
		public int Limit { get; set; } = 10;
	}

	[Serializable]
	public class PlayerHistory
	{
		[JsonProperty("game_display_name")]
		public string GameDisplayName { get; set; }

		[JsonProperty("player_display_name")]
		public string PlayerDisplayName { get; set; }

		[JsonProperty("updated")]
		public DateTime Updated { get; set; }

		[JsonProperty("plays")]
		public List<PlayerHistoryGamePlay> Plays { get; set; }
	}

	public class LeaderboardService : ILeaderboardApiService
	{
		private readonly string baseUrl;
		private readonly CancellationTokenSource cancellationTokenSource;
		private readonly AuthenticatedHttpClient httpClient;

		public LeaderboardService(string baseUrl, CancellationTokenSource cancellationTokenSource, AuthenticatedHttpClient httpClient)
		{
			this.baseUrl = baseUrl;
			this.cancellationTokenSource = cancellationTokenSource;
			this.httpClient = httpClient;
		}

		/// <summary>
		/// Cancelling affects every holder of this token source. When built by
		/// LeaderboardServiceFactory, that includes the HttpClient that performs the requests.
		/// </summary>
		public void Stop()
		{
			cancellationTokenSource.Cancel();
		}

		public async Task<LeaderBoard> GetLeaderboardAsync(GetLeaderBoardArgs args)
		{
			// For GameCode "arcade" and the default Limit of 10, this produces
			// "{baseUrl}/leaderboards/leaderboard/arcade/10".
			string url = $"{baseUrl}/leaderboards/leaderboard/{args.GameCode}/{args.Limit}";
			string response = await httpClient.DoGet(url);
			return JsonConvert.DeserializeObject<LeaderBoard>(response);
		}

		public async Task<PlayerHistory> GetPlayerHistoryAsync(GetPlayerHistoryArgs args)
		{
			// The path is built from RgUserId and Limit, for example
			// "{baseUrl}/leaderboards/playerhistory/{RgUserId}/10".
			string url = $"{baseUrl}/leaderboards/playerhistory/{args.RgUserId}/{args.Limit}";
			string response = await httpClient.DoGet(url);
			return JsonConvert.DeserializeObject<PlayerHistory>(response);
		}

		public async Task<GamePlayCreateResult> CreateGamePlayAsync(GamePlayCreate args)
		{
			// The request body is the JSON form of args, so the POST sends "score" and "game_code"
			// fields.
			string jsonArgs = JsonConvert.SerializeObject(args);
			string url = $"{baseUrl}/leaderboards/gameplay";
			string response = await httpClient.DoPost(url, jsonArgs);
			return JsonConvert.DeserializeObject<GamePlayCreateResult>(response);
		}

		public async Task<int> ClearAllDataAsync()
		{
			string url = $"{baseUrl}/leaderboards/clear";
			// The DELETE is sent with an empty body, and the reply is converted to an int with
			// Convert.ToInt32.
			return Convert.ToInt32(await httpClient.DoDelete(url, ""));
		}
	}
}
