/*
 * Owns at most one MatchmakingRequest at a time. It drives that request's Search sequence and
 * caches the ticket details and match it yields. Callbacks report start, ticket, match,
 * cancellation, timeout, error and end. Clear resets the cache and raises OnRequestEnded. A
 * timeout restarts the search with a cloned request when the request allows it.
 */
using System;
using Prototyping;
using UnityEngine;

namespace ExternalMatchmaking.Request
{
	public class ActiveMatchmakingRequest
	{
		MatchmakingRequest request;
		MatchmakingRequest.TicketDetails ticketDetails;
		Match match;

		public Action<MatchmakingRequest> OnRequestStarted;
		public Action<MatchmakingRequest.TicketDetails> OnTicketCreated;
		public Action<MatchmakingRequest, Match> OnMatchFound;
		public Action<MatchmakingRequest> OnCancelled;
		public Action OnTimeout;
		public Action<Exception> OnError;
		public Action OnRequestEnded;

		public MatchmakingRequest Request => request;
		public MatchmakingRequest.TicketDetails TicketDetails => ticketDetails;
		public Match Match => match;
		public bool HasRequest => request != null;
		public bool HasMatch => match != null;

		/// <summary>
		/// Async void: every exception from Search is caught below, so none escapes to the caller.
		/// </summary>
		public async void StartSearch(MatchmakingRequest newRequest)
		{
			request = newRequest;
			ticketDetails = null;
			match = null;

			OnRequestStarted?.Invoke(request);

			// Captured so the error branch can tell whether a newer StartSearch or a Clear has
			// since replaced the request field.
			var activeRequest = request;

			try
			{
				var enumerable = activeRequest.Search();

				await foreach (var nextResult in enumerable)
				{
					switch (nextResult)
					{
						case MatchmakingRequest.TicketDetails details:
							ticketDetails = details;
							OnTicketCreated?.Invoke(details);
							break;
						case Match finalMatch:
							match = finalMatch;
							OnMatchFound?.Invoke(activeRequest, finalMatch);
							break;
						default:
							throw new NotImplementedException($"Unexpected type from {activeRequest.GetType().Name}::Search(): {nextResult}");
					}
				}
			}
			catch (CancelledRequestException)
			{
				OnCancelled?.Invoke(request);
				Clear();
			}
			catch (TimeoutRequestException)
			{
				OnTimeout?.Invoke();
				Clear();

				// The base MatchmakingRequest answers true, so by default every timeout starts a
				// fresh search. Clone is needed because a used request's state cannot return to
				// New.
				if (newRequest.IsRetriable())
				{
					StartSearch(newRequest.Clone());
				}
				else
				{
					OnCancelled?.Invoke(newRequest);
				}
			}
			catch (Exception e)
			{
				Debug.LogError(e);

				// A failure from a request that is no longer current is only logged, not reported.
				if (request == activeRequest)
				{
					Clear();
					OnError?.Invoke(e);
				}
			}
		}

		public void Cancel()
		{
			if (HasRequest)
			{
				// The request moves to Cancelled; pending waits and the next transition then raise
				// CancelledRequestException into StartSearch.
				request.Cancel();
			}
		}

		public void Clear()
		{
			request = null;
			ticketDetails = null;
			match = null;

			OnRequestEnded?.Invoke();
		}
	}
}
