/*
 * Runs one matchmaking attempt as an async sequence. It measures latencies, creates a ticket,
 * yields its TicketDetails, polls until the ticket is matched, then fetches and yields the Match.
 * Each step first moves the State machine, so a Cancel called between or during steps makes the
 * next transition throw CancelledRequestException. The State's UnlessCancelled wrapper cuts waits
 * short. Subclasses may change the members sent, ticket creation, cloning and retry policy.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Prototyping;

namespace ExternalMatchmaking.Request
{
	public class MatchmakingRequest
	{
		[System.Serializable]
		public class TicketDetails
		{
			public readonly string queueName;
			public readonly string ticketId;
			public readonly Latency[] latencies;
			public readonly MatchType type;

			public TicketDetails(string queueName, string ticketId, Latency[] latencies, MatchType type)
			{
				this.queueName = queueName;
				this.ticketId = ticketId;
				this.latencies = latencies;
				this.type = type;
			}
		}

		readonly IExternalMatchmaking matchmaking;
		readonly MatchType matchType;

		/// <summary>
		/// Starts as New and only moves forward, so Search can run once per instance.
		/// </summary>
		internal State state;

		public MatchmakingRequest(IExternalMatchmaking matchmaking, MatchType matchType)
		{
			this.matchmaking = matchmaking;
			this.matchType = matchType;
			this.state = new New(this);
		}

		public string GetDescription()
		{
			return $"QUEUE {matchType}";
		}

		public virtual bool IsRetriable()
		{
			return true;
		}

		/// <summary>
		/// Gives a fresh request with a New state over the same service and match type.
		/// </summary>
		public virtual MatchmakingRequest Clone()
		{
			return new(matchmaking, matchType);
		}

		/// <summary>
		/// Yields exactly two objects in order, a TicketDetails then a Match, unless an exception
		/// ends it first.
		/// </summary>
		public async IAsyncEnumerable<object> Search()
		{
			// measure latencies per player - this should be first

			state = state.ToMeasuring();
			Latency[] latencies = await GetSelectedLatencies();
			
			// create ticket

			state = state.ToCreating();
			CreateTicketResult ticket = await CreateTicket(latencies);

			state = state.ToPolling(ticket);

			// Yielded before polling so the consumer learns the ticket id while the wait goes on.
			yield return new TicketDetails(ticket.queueName, ticket.ticketId, latencies, matchType);

			// until the ticket is resolved, poll for the status

			string matchId = await GetMatchId(ticket);
			
			// once it's done, you'll receive a match id

			state = state.ToMatched(matchId);

			// Not cancellable: Matched ignores ToCancelled, so a found match is always fetched and
			// yielded.
			Match match = await GetMatchDetails(matchId);

			state = state.ToComplete();

			yield return match;
		}

		public void Cancel()
		{
			state = state.ToCancelled();
		}

		async Task<Latency[]> GetLatencies()
		{
			return await matchmaking.GetLatencies();
		}
		
		async Task<Latency[]> GetSelectedLatencies()
		{
			// If cancelled during measuring this returns null, and the following ToCreating throws
			// CancelledRequestException.
			return await state.UnlessCancelled(GetLatencies());
		}

		protected virtual async Task<CreateTicketResult> CreateTicket(Latency[] latencies)
		{
			// Not wrapped in UnlessCancelled; a cancel during creation is handled when ToPolling
			// meets the Cancelled state.
			return await matchmaking.CreateMatchMakingTicket(GetMembersToMatchWith(), latencies, matchType);
		}

		/// <summary>
		/// Fire-and-forget, started from Cancelled.ToPolling, which throws without waiting for
		/// this.
		/// </summary>
		internal async void CancelTicket(CreateTicketResult ticket)
		{
			Log($"Cancelling queue on {GetDescription()}...");

			await matchmaking.CancelMatchmakingTicket(ticket);
		}

		protected virtual List<string> GetMembersToMatchWith()
		{
			// The base request matches with no listed members.
			return new();
		}

		/// <summary>
		/// Loops until the service reports a final status. Each Waiting reply costs about 5
		/// seconds, so attempt n is logged roughly 5(n-1) seconds after the first poll.
		/// </summary>
		protected async Task<string> GetMatchId(CreateTicketResult ticket)
		{
			int attempt = 1;

			while (true)
			{
				Log($"Polling {GetDescription()}, attempt #{attempt})...");

				var ticketStatus = await matchmaking.GetMatchmakingTicket(ticket);

				switch (ticketStatus.status)
				{
					case Ticket.Status.Matched:
						return ticketStatus.matchId;
					case Ticket.Status.Waiting:
						const int seconds = 5;
						Log($"Polling {GetDescription()}, waiting {seconds} seconds to try again...");
						// A cancel wakes this delay early; the ToPolling that follows then cancels
						// the ticket and throws.
						await state.UnlessCancelled(Task.Delay(seconds * 1000));
						state = state.ToPolling(ticket);

						break;
					case Ticket.Status.Cancelled:
						// A service-side cancel also moves the state, so later transitions keep
						// throwing.
						state = state.ToCancelled();
						throw new CancelledRequestException();
					case Ticket.Status.Timeout:
						// Surfaces as OnTimeout in ActiveMatchmakingRequest, which may retry.
						throw new TimeoutRequestException();
					default:
						// Covers Error and any other status.
						throw new UnexpectedRequestException($"Error: {ticketStatus.status}");
				}

				attempt++;
			}
		}

		protected async Task<Match> GetMatchDetails(string matchId)
		{
			Log($"Matching successful on {GetDescription()}, getting details...");
			
			var match = await matchmaking.GetMatch(matchId);
			
			return match;
		}

		void Log(string msg)
		{
			RG.Log(msg);
		}
	}
}
