/*
 * Exceptions that end a search. ActiveMatchmakingRequest handles cancellation and timeout
 * specially, and sends unexpected ones to its general error path.
 */
using System;

namespace ExternalMatchmaking.Request
{
	/// <summary>
	/// Abstract with a protected constructor, so only the subclasses below are thrown.
	/// </summary>
	public abstract class RequestException : Exception 	
	{
		protected RequestException(string message) : base(message)
		{
		}
	}

	public class TimeoutRequestException : RequestException
	{
		public TimeoutRequestException() : base("Timeout: try again later")
		{
		}
	}

	public class UnexpectedRequestException : RequestException
	{
		public UnexpectedRequestException(string message) : base(message)
		{
		}
	}

	public class CancelledRequestException : RequestException
	{
		public CancelledRequestException() : base("Matchmaking ticket cancelled")
		{
		}
	}
}
