/*
 * Forward-only state machine for a MatchmakingRequest: New, Measuring, Creating, Polling, Matched,
 * Complete, with Cancelled reachable before a match. Each transition returns a new State object.
 * The base class throws UnexpectedRequestException for any transition a state does not override.
 * ToCancelled releases the current state's semaphore, which completes any UnlessCancelled wait
 * raced against it. Cancelled makes every later transition throw CancelledRequestException.
 */
using System.Threading;
using System.Threading.Tasks;

namespace ExternalMatchmaking.Request
{
	abstract class State
	{
		protected readonly MatchmakingRequest request;
		/// <summary>
		/// Count 0 makes WaitAsync block until ToCancelled releases it. Each State has its own
		/// semaphore, so only waits started on the state being cancelled are woken.
		/// </summary>
		readonly SemaphoreSlim cancelSemaphore = new(0);

		protected State(MatchmakingRequest request)
		{
			this.request = request;
		}

		public virtual State ToMeasuring()
		{
			throw new UnexpectedRequestException($"Internal error: trying to transition from {this} to {nameof(Measuring)}");
		}

		public virtual State ToCreating()
		{
			throw new UnexpectedRequestException($"Internal error: trying to transition from {this} to {nameof(Creating)}");
		}

		public virtual State ToPolling(CreateTicketResult ticket)
		{
			throw new UnexpectedRequestException($"Internal error: trying to transition from {this} to {nameof(Polling)}");
		}

		public async Task UnlessCancelled(Task task)
		{
			// WhenAny returns the first finished task; the second await rethrows its exception if
			// it faulted. If cancellation wins, the original task keeps running and its outcome is
			// ignored.
			await await Task.WhenAny(task, OrCancelled<object>());
		}

		public async Task<T> UnlessCancelled<T>(Task<T> task)
		{
			// On cancellation this yields default(T), for example null for Latency[].
			return await await Task.WhenAny(task, OrCancelled<T>());
		}

		async Task<T> OrCancelled<T>()
		{
			await cancelSemaphore.WaitAsync();
			return default;
		}

		public virtual State ToMatched(string matchId)
		{
			throw new UnexpectedRequestException($"Internal error: trying to transition from {this} to {nameof(Matched)}");
		}

		public virtual State ToComplete()
		{
			throw new UnexpectedRequestException($"Internal error: trying to transition from {this} to {nameof(Matched)}");
		}

		/// <summary>
		/// Used by New, Measuring, Creating and Polling; a single Release lets one pending
		/// WaitAsync through.
		/// </summary>
		public virtual State ToCancelled()
		{
			cancelSemaphore.Release();
			return new Cancelled(request);
		}
	}

	class New : State
	{
		public New(MatchmakingRequest request) : base(request)
		{
		}

		/// <summary>
		/// The only move New allows.
		/// </summary>
		public override State ToMeasuring()
		{
			return new Measuring(request);
		}
	}
	
	class Measuring : State
	{
		public Measuring(MatchmakingRequest request) : base(request)
		{
		}

		public override State ToCreating()
		{
			return new Creating(request);
		}
	}

	class Creating : State
	{
		public Creating(MatchmakingRequest request) : base(request)
		{
		}

		public override State ToPolling(CreateTicketResult ticket)
		{
			return new Polling(request, ticket);
		}
	}

	class Polling : State
	{
		public readonly CreateTicketResult ticket;

		public Polling(MatchmakingRequest request, CreateTicketResult ticket) : base(request)
		{
			this.ticket = ticket;
		}

		/// <summary>
		/// Each Waiting poll makes a new Polling, and so a fresh semaphore, for the same ticket.
		/// </summary>
		public override State ToPolling(CreateTicketResult ticket)
		{
			if (ticket.ticketId != this.ticket.ticketId)
			{
				throw new UnexpectedRequestException("Internal error: trying to transition from Polling states with different ticket ids: " + ticket.ticketId + " vs " + this.ticket.ticketId);
			}
			
			return new Polling(request, ticket);
		}

		public override State ToMatched(string matchId)
		{
			return new Matched(request, matchId);
		}
	}

	class Matched : State
	{
		public readonly string matchId;

		public Matched(MatchmakingRequest request, string matchId) : base(request)
		{
			this.matchId = matchId;
		}

		public override State ToComplete()
		{
			return new Complete(request);
		}

		/// <summary>
		/// The semaphore is not released either, so Search continues to ToComplete and yields the
		/// match.
		/// </summary>
		public override State ToCancelled()
		{
			// Already matched, don't do anything
			return this;
		}
	}

	/// <summary>
	/// Terminal: every forward transition from here throws UnexpectedRequestException.
	/// </summary>
	class Complete : State
	{
		public Complete(MatchmakingRequest request) : base(request)
		{
		}

		public override State ToCancelled()
		{
			// Already done, don't do anything
			return this;
		}
	}

	/// <summary>
	/// Absorbs repeated cancels. Every forward transition throws, which ActiveMatchmakingRequest
	/// reports as OnCancelled.
	/// </summary>
	class Cancelled : State
	{
		public Cancelled(MatchmakingRequest request) : base(request) { }

		public override State ToMeasuring()
		{
			throw new CancelledRequestException();
		}

		public override State ToCreating()
		{
			throw new CancelledRequestException();
		}

		public override State ToPolling(CreateTicketResult ticket)
		{
			// The ticket was created after cancelling, so cancel it now
			request.CancelTicket(ticket);
			throw new CancelledRequestException();
		}

		public override State ToMatched(string matchId)
		{
			throw new CancelledRequestException();
		}

		public override State ToComplete()
		{
			throw new CancelledRequestException();
		}

		public override State ToCancelled()
		{
			// Already cancelled, don't do anything
			return this;
		}
	}
}
