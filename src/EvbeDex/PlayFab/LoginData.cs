/*
 * Holds the login state shared by the handler's tick loop and the facade's callbacks: the current
 * login and account creation states, credentials, display name, and a queue of display name
 * changes whose requests report their own progress.
 */
using System.Collections.Generic;

namespace EvbeDex.PlayFab
{
  public class LoginData
  {
    public enum AccountCreationState
    {
      UNKNOWN = 0,
      CREATING = 1,
      CREATED = 2,
      /// <summary>
      /// Members from here down share integer values with PlayFab error codes, so the facade's
      /// creation error handler can map an error to a member by comparing integers; UNKNOWN_ERROR
      /// is the fallback when nothing matches.
      /// </summary>
      INVALID_PARAMETERS = (int) global::PlayFab.PlayFabErrorCode.InvalidParams,
      ACCOUNT_ALREADY_LINKED = (int) global::PlayFab.PlayFabErrorCode.AccountAlreadyLinked,
      EMAIL_ADDRESS_NOT_AVAILABLE = (int) global::PlayFab.PlayFabErrorCode.EmailAddressNotAvailable,
      INVALID_EMAIL_ADDRESS = (int) global::PlayFab.PlayFabErrorCode.InvalidEmailAddress,
      INVALID_PASSWORD = (int) global::PlayFab.PlayFabErrorCode.InvalidPassword,
      INVALID_USERNAME = (int) global::PlayFab.PlayFabErrorCode.InvalidUsername,
      USERNAME_NOT_AVAILABLE = (int) global::PlayFab.PlayFabErrorCode.UsernameNotAvailable,
      UNKNOWN_ERROR = 1010
    }

    public enum LoginState
    {
      NotLoggedIn,
      LoggingIn,
      LoggedIn,
      LoggingOut,
      LoginWithUsernamePasswordError,
      LoginError,
      RetryLoginSameCredentials,
      RetryLoginNoCredentials,
      PlayFabEnvironmentNotDecided,
      DecidingPlayFabEnvironment,
      Banned
    }

    /// <summary>
    /// Starts undecided so the first tick fetches the PlayFab environment before any login.
    /// </summary>
    public LoginState state = LoginState.PlayFabEnvironmentNotDecided;
    public AccountCreationState accountCreationState = AccountCreationState.UNKNOWN;
    public string playerDisplayName;
    public string username;
    public string password;
    public bool accountHasUsernamePassword;
    public string customErrorMessage;
    public string playerId;
    /// <summary>
    /// While logged in, the handler dequeues at most one request per tick.
    /// </summary>
    public Queue<ChangeDisplayNameRequest> changeDisplayNameRequests = new Queue<ChangeDisplayNameRequest>();
  }

  public class ChangeDisplayNameRequest
  {
    public enum State
    {
      NotSent,
      Changing,
      Changed,
      Error,
      ErrorNotAvailable,
      ErrorProfane,
      ErrorInvalid
    }

    public readonly string newDisplayName;
    /// <summary>
    /// Defaults to NotSent; the handler sets Changing on dequeue and the facade sets the final
    /// state.
    /// </summary>
    public State state;

    public ChangeDisplayNameRequest(string newDisplayName)
    {
      this.newDisplayName = newDisplayName;
    }
  }
}
