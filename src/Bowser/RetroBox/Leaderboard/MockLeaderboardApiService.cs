/*
 * Gives canned leaderboard results without any network access. Game-play creation reports id 0 and
 * clearing reports 0. The leaderboard comes from embedded JSON parsed with the same Newtonsoft
 * types the real service uses. Player history is not supported, and Stop does nothing. All request
 * arguments are ignored, so GetLeaderboardAsync with Limit 3 still returns ten leaders ranked 1 to
 * 10.
 */
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Bowser.RetroBox.Leaderboard
{
	public class MockLeaderboardApiService : ILeaderboardApiService
	{
		public Task<GamePlayCreateResult> CreateGamePlayAsync(GamePlayCreate args)
		{
			return Task.FromResult(new GamePlayCreateResult{GamePlayId = 0});
		}

		public Task<LeaderBoard> GetLeaderboardAsync(GetLeaderBoardArgs args)
		{
			return Task.FromResult(JsonConvert.DeserializeObject<LeaderBoard>(GetMockJsonLeaderboard()));
		}

		public Task<PlayerHistory> GetPlayerHistoryAsync(GetPlayerHistoryArgs args)
		{
			// This method is not async, so the exception is thrown at the call itself rather than
			// returned as a faulted task.
			throw new System.NotSupportedException();
		}

		public Task<int> ClearAllDataAsync()
		{
			return Task.FromResult(0);
		}

		public void Stop()
		{
		}

		private string GetMockJsonLeaderboard()
		{
			// The JSON uses single-quoted strings, which Newtonsoft's parser accepts. Its keys
			// match the JsonProperty names on LeaderBoard and LeaderBoardGamePlay, so it
			// deserializes like a real response. The duplicate scores across ranks exercise
			// ordering and display without depending on a server.
			return @"{
	        'updated': '2022-07-01T14:51:44.386736',
	        'game_code': 'hauntlets',
	        'leaders': [
		        {
			        'rank': 1,
			        'rg_user_id': 'oculus-jon-tester',
			        'display_name': 'Jon Tester',
			        'score': 65432,
			        'game_completed': '2022-07-01T14:35:56.167780'
		        },
		        {
			        'rank': 2,
			        'rg_user_id': 'oculus-jon-tester',
			        'display_name': 'Jon Tester',
			        'score': 65432,
			        'game_completed': '2022-06-29T20:19:15.639411'
		        },
		        {
			        'rank': 3,
			        'rg_user_id': 'oculus-jon-tester',
			        'display_name': 'Jon Tester',
			        'score': 65432,
			        'game_completed': '2022-06-29T20:19:00.325041'
		        },
		        {
			        'rank': 4,
			        'rg_user_id': 'oculus-jon-tester',
			        'display_name': 'Jon Tester',
			        'score': 65432,
			        'game_completed': '2022-07-01T14:51:44.367734'
		        },
		        {
			        'rank': 5,
			        'rg_user_id': 'oculus-jane-tester',
			        'display_name': 'Jane Tester',
			        'score': 10000,
			        'game_completed': '2022-06-29T20:19:00.320042'
		        },
		        {
			        'rank': 6,
			        'rg_user_id': 'oculus-jane-tester',
			        'display_name': 'Jane Tester',
			        'score': 10000,
			        'game_completed': '2022-06-29T20:19:15.634410'
		        },
		        {
			        'rank': 7,
			        'rg_user_id': 'oculus-jane-tester',
			        'display_name': 'Jane Tester',
			        'score': 10000,
			        'game_completed': '2022-07-01T14:35:56.157779'
		        },
		        {
			        'rank': 8,
			        'rg_user_id': 'oculus-jane-tester',
			        'display_name': 'Jane Tester',
			        'score': 10000,
			        'game_completed': '2022-07-01T14:51:44.354737'
		        },
		        {
			        'rank': 9,
			        'rg_user_id': 'oculus-joe-tester',
			        'display_name': 'Joe Tester',
			        'score': 5000,
			        'game_completed': '2022-06-29T20:19:00.302042'
		        },
		        {
			        'rank': 10,
			        'rg_user_id': 'oculus-joe-tester',
			        'display_name': 'Joe Tester',
			        'score': 5000,
			        'game_completed': '2022-07-01T14:51:44.297734'
		        }
	        ]
        }";
		}
	}
}
