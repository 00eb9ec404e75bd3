/*
 * Declares async leaderboard operations (fetching a board or a player's history, recording a game
 * play, clearing all data) plus a synchronous Stop.
 */
using System.Threading.Tasks;


namespace Bowser.RetroBox.Leaderboard
{
    public interface ILeaderboardApiService
    {
        Task<LeaderBoard> GetLeaderboardAsync(GetLeaderBoardArgs args);
        Task<PlayerHistory> GetPlayerHistoryAsync(GetPlayerHistoryArgs args);
        Task<GamePlayCreateResult> CreateGamePlayAsync(GamePlayCreate args);
        Task<int> ClearAllDataAsync();
        void Stop();
    }
}
