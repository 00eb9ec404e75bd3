using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ExternalMatchmaking
{
	public class FakeExternalMatchmaking : IExternalMatchmaking
	{
		public async Task<CreateTicketResult> CreateMatchMakingTicket(List<string> membersToMatchWith, Latency[] latencies, MatchType type)
		{
			return new(type.ToString(), type.ToString());
		}

		public async Task<bool> CancelMatchmakingTicket(CreateTicketResult ticket)
		{
			return true;
		}

		public async Task<Ticket> GetMatchmakingTicket(CreateTicketResult ticket)
		{
			// Ticket status is never Waiting, so MatchmakingRequest.GetMatchId returns on its
			// first poll.
			return new(Ticket.Status.Matched, ticket.queueName);
		}

		public async Task<Match> GetMatch(string matchId)
		{
			return new(matchId);
		}

		public async Task<Latency[]> GetLatencies()
		{
			return Array.Empty<Latency>();
		}

		public async Task<string> GetMaxMatchmakingLatencies()
		{
			return "0";
		}
	}
}
