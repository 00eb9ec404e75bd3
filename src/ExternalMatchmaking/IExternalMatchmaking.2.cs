using System.Collections.Generic;
using System.Threading.Tasks;

namespace ExternalMatchmaking
{
    public interface IExternalMatchmaking
    {
        /// <summary>
        /// Latencies carry one entry per region; type selects casual or ranked queue.
        /// </summary>
        Task<CreateTicketResult> CreateMatchMakingTicket( List<string> membersToMatchWith, Latency[] latencies, MatchType type );
        Task<bool> CancelMatchmakingTicket( CreateTicketResult ticket );
        Task<Ticket> GetMatchmakingTicket( CreateTicketResult ticket );
        Task<Match> GetMatch( string matchId );
        Task<Latency[]> GetLatencies();
        Task<string> GetMaxMatchmakingLatencies();
    }
}
