/*
 * Contract for an external matchmaking service, plus the value types it exchanges. A caller
 * creates a ticket from members, latencies and match type. The returned CreateTicketResult is
 * handed back to poll or cancel that ticket. A Matched ticket supplies a match id, which GetMatch
 * resolves to a room code. The fields are readonly and set only by constructors.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ExternalMatchmaking
{
	public interface IExternalMatchmaking
	{
		public Task<CreateTicketResult> CreateMatchMakingTicket(List<string> membersToMatchWith, Latency[] latencies, MatchType type);
		public Task<bool> CancelMatchmakingTicket(CreateTicketResult ticket);
		public Task<Ticket> GetMatchmakingTicket(CreateTicketResult ticket);
		public Task<Match> GetMatch(string matchId);
		public Task<Latency[]> GetLatencies();
		public Task<string> GetMaxMatchmakingLatencies();
	}

	public class CreateTicketResult
	{
		/// <summary>
		/// Polling.ToPolling compares this id to reject switching tickets mid-search.
		/// </summary>
		public readonly string ticketId;
		public readonly string queueName;

		public CreateTicketResult(string ticketId, string queueName)
		{
			this.ticketId = ticketId;
			this.queueName = queueName;
		}
	}

	public class Ticket
	{
		public enum Status
		{
			Matched,
			Waiting,
			Error,
			Cancelled,
			Timeout,
		}

		public readonly Status status;

		// If matched
		public readonly string matchId;

		public Ticket(Status status, string matchId)
		{
			this.status = status;
			this.matchId = matchId;
		}
	}

	public class Match
	{
		/// <summary>
		/// In the fake implementation this equals the match id.
		/// </summary>
		public readonly string roomCode;

		public Match(string roomCode)
		{
			this.roomCode = roomCode;
		}
	}
}
