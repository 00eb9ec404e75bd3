/*
 * Drives PlayFab login as a state machine that advances one step per Tick call and reads and
 * writes the shared PlayFabLoginData. It first obtains a title id for the environment, then picks
 * a login route (stored username/password, Steam or custom id), fires it through the facade and
 * polls the flags that the facade's callbacks set. Failures wait until nextLoginRetryTime and then
 * retry. A successful login drops back to NotLoggedIn six hours later to re-authenticate.
 * Initialize should run before the first Tick so saved credentials are loaded.
 */
using System;
using System.Threading.Tasks;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using Unity.Profiling;

namespace EvbeDex.PlayFab
{
  public class PlayFabLoginHandler : ILoginHandler, ILogin
  {
    /// <summary>
    /// Re-authentication runs this many hours after the last successful login, whatever the token
    /// expiry says.
    /// </summary>
    public const float HOURS_UNTIL_NEXT_AUTHENTICATION = 6;

    private readonly PlayFabLoginData loginData;
    private readonly PlatformLoginData platformLoginData;
    private readonly IPlayFabLoginFacade playFabLoginFacade;
    private readonly ITimeProvider timeProvider;
    private readonly IPlayFabTitleIdComponent playFabTitleIdComponent;
    private readonly IGameVersionProvider gameVersionProvider;
    private readonly string gameName;
    private Unity.Profiling.ProfilerMarker tickMarker = new Unity.Profiling.ProfilerMarker("PlayFabLoginHandlerTick");

    // Persisted across sessions (saves to disk)
    public static string CURRENT_PLAYFAB_ACCOUNT_USERNAME = "CURRENT_PLAYFAB_ACCOUNT_USERNAME";
    public static string CURRENT_PLAYFAB_ACCOUNT_PASSWORD = "CURRENT_PLAYFAB_ACCOUNT_PASSWORD";

    /// <summary>
    /// Remembers the last provider other than UserNamePassword, so clearing stored credentials can
    /// fall back to the platform login.
    /// </summary>
    private LoginProvider? platformLoginProvider;
    private DateTime lastSuccessfulLogin;
    private DateTime timeToReAuthenticateAt;

    public PlayFabLoginHandler(PlayFabLoginData loginData, PlatformLoginData platformLoginData, IPlayFabLoginFacade playFabLoginFacade, ITimeProvider timeProvider, IPlayFabTitleIdComponent playFabTitleIdComponent, IGameVersionProvider gameVersionProvider, string gameName)
    {
      this.loginData = loginData;
      this.platformLoginData = platformLoginData;
      this.playFabLoginFacade = playFabLoginFacade;
      this.timeProvider = timeProvider;
      this.playFabTitleIdComponent = playFabTitleIdComponent;
      this.gameVersionProvider = gameVersionProvider;
      this.gameName = gameName;
    }
    

    /// <summary>
    /// PlayerPrefs.GetString returns an empty string for a missing key, which HasUsernamePassword
    /// treats as no credentials.
    /// </summary>
    public void Initialize()
    {
      loginData.username = PlayerPrefs.GetString(CURRENT_PLAYFAB_ACCOUNT_USERNAME);
      loginData.password = PlayerPrefs.GetString(CURRENT_PLAYFAB_ACCOUNT_PASSWORD);
    }

    /// <summary>
    /// States without a case, such as LoggingOut, make Tick do nothing.
    /// </summary>
    public void Tick()
    {
      switch (loginData.state)
      {
        case LoginData.LoginState.RetryLoginNoCredentials:
        {
          ClearCredentials();
          ChangeState(LoginData.LoginState.NotLoggedIn);
          break;
        }
        case LoginData.LoginState.RetryLoginSameCredentials:
        {
          ChangeState(LoginData.LoginState.NotLoggedIn);
          break;
        }
        case LoginData.LoginState.PlayFabEnvironmentNotDecided:
        {
          PlayfabEnvironmentNoDecided();
          break;
        }
        case LoginData.LoginState.DecidingPlayFabEnvironment:
        {
          DecidingPlayFabEnvironment();
          break;
        }
        case LoginData.LoginState.NotLoggedIn:
        {
          NotLoggedIn();
          break;
        }
        case LoginData.LoginState.LoggingIn:
        {
          LoggingIn();
          break;
        }
        case LoginData.LoginState.LoggedIn:
        {
          LoggedIn();
          break;
        }
        case LoginData.LoginState.LoginError:
        case LoginData.LoginState.LoginWithUsernamePasswordError:
        case LoginData.LoginState.Banned:
        {
          LoggedInFailed();
          break;
        }
      }
    }

    /// <summary>
    /// Compares Unity's Time.time with nextLoginRetryTime. The attempt count grows with each retry
    /// and resets to zero on success, and the detour through RetryLoginSameCredentials costs one
    /// tick before NotLoggedIn starts the new attempt.
    /// </summary>
    private void LoggedInFailed()
    {
      // wait X seconds after failure to retry login
      if (Time.time > loginData.nextLoginRetryTime)
      {
        loginData.numOfAttemptedLogins++;
        ChangeState(LoginData.LoginState.RetryLoginSameCredentials);
      }
    }

    private void LoggedIn()
    {
      // May set NotLoggedIn; a queued name change is still sent on this same tick.
      RefreshAuthenticationIfExpiring();
      
      if (loginData.changeDisplayNameRequests.Count > 0)
      {
        var changeDisplayNameRequest = loginData.changeDisplayNameRequests.Dequeue();
        changeDisplayNameRequest.state = ChangeDisplayNameRequest.State.Changing;
        playFabLoginFacade.SetDisplayName(changeDisplayNameRequest);
      }
    }

    /// <summary>
    /// Polls the outcome that the facade's callbacks write. A cached result means success and sets
    /// the re-authentication time, so a login at hour 0 re-authenticates after hour 6.
    /// </summary>
    private void LoggingIn()
    {
      if (loginData.cachedLoginResult != null)
      {
        loginData.numOfAttemptedLogins = 0;
        lastSuccessfulLogin = timeProvider.GetDateTimeNow();
        timeToReAuthenticateAt = lastSuccessfulLogin.AddHours(HOURS_UNTIL_NEXT_AUTHENTICATION);
        ChangeState(LoginData.LoginState.LoggedIn);
      }

      if (loginData.errorLoggingIn != LoginError.None)
      {
        switch (loginData.errorLoggingIn)
        {
          case LoginError.Banned:
            ChangeState(LoginData.LoginState.Banned);
            // A ban waits 600 provider time units, which is seconds with the real provider, and
            // replaces the delay that LoginError scheduled.
            loginData.nextLoginRetryTime = timeProvider.GetTime() + 600;
            break;
          case LoginError.Error:
            ChangeState(LoginData.LoginState.LoginError);
            break;
        }

        // Cleared so the same error is handled only once.
        loginData.errorLoggingIn = LoginError.None;
      }

      if (loginData.errorLoggingInWithUsernamePassword)
      {
        loginData.errorLoggingInWithUsernamePassword = false;
        ChangeState(LoginData.LoginState.LoginWithUsernamePasswordError);
      }
    }

    /// <summary>
    /// Runs every tick until a route can proceed: it sets the title id from the chosen environment
    /// and drops the previous result and display name.
    /// </summary>
    private void NotLoggedIn()
    {
      PlayFabSettings.TitleId = GetTitleId();
      loginData.cachedLoginResult = null;
      loginData.playerDisplayName = null;
      // For a Steam user, Steam is remembered here. Once a username is stored the provider becomes
      // UserNamePassword, and after ClearCredentials empties the username it returns to Steam.
      if (platformLoginData.loginProvider != LoginProvider.UserNamePassword) platformLoginProvider = platformLoginData.loginProvider;
      platformLoginData.loginProvider = HasUsernamePassword() ? LoginProvider.UserNamePassword : platformLoginProvider ?? platformLoginData.loginProvider;

      // With no platform user info and no stored username, the state stays NotLoggedIn and the
      // check repeats next tick.
      if (!PrepareToProceedWithLogin()) return;
      
      switch (platformLoginData.loginProvider)
      {
        case LoginProvider.UserNamePassword:
          Debug.LogError("[PlayFab login] reading user login data from shared save location");
          ChangeState(LoginData.LoginState.LoggingIn);
          playFabLoginFacade.LoginWithUserNamePassword();
          break;
        case LoginProvider.Steam:
          playFabLoginFacade.LoginWithSteamId();
          break;
        case LoginProvider.CustomId:
          ChangeState(LoginData.LoginState.LoggingIn);
          playFabLoginFacade.LoginWithCustomId(null);
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }

      // Every route ends in LoggingIn, so the Steam case reaches it here.
      ChangeState(LoginData.LoginState.LoggingIn);
    }

    /// <summary>
    /// latestGetPlayFabEnvironmentTimeout holds the request start time, so a request started at
    /// 10.0 falls back to the default once the time passes 12.5. A selected environment, from the
    /// reply or the fallback, moves the state on to NotLoggedIn.
    /// </summary>
    private void DecidingPlayFabEnvironment()
    {
      if (timeProvider.GetTime() - loginData.latestGetPlayFabEnvironmentTimeout > 2.5)
      {
        Debug.LogWarning("[PlayFab] timeout waiting for playfab environemnt setting. Defaulting to " + loginData.defaultPlayFabEnvironment);
        loginData.selectedPlayFabEnvironment = loginData.defaultPlayFabEnvironment;
      }
      if (loginData.selectedPlayFabEnvironment != null)
        ChangeState(LoginData.LoginState.NotLoggedIn);
    }

    private void PlayfabEnvironmentNoDecided()
    {
      // Cleared before the request because an already-completed task, like the mock's, runs the
      // ExecuteSynchronously continuation inside ContinueWith and sets the environment before this
      // method returns.
      loginData.selectedPlayFabEnvironment = null;
      ChangeState(LoginData.LoginState.DecidingPlayFabEnvironment);
      playFabTitleIdComponent.GetPlayFabEnvironment(loginData.defaultPlayFabEnvironment, gameName,
        gameVersionProvider.GetGameVersionString()).ContinueWith(task =>
      {
        var result = task.Result;
        loginData.selectedPlayFabEnvironment = result.SelectedPlayFabEnvironment;
        loginData.recommendVersionUpgrade = result.RecommendVersionUpgrade;
        loginData.requireVersionUpgrade = result.RequireVersionUpgrade;
      }, TaskContinuationOptions.ExecuteSynchronously);
      loginData.latestGetPlayFabEnvironmentTimeout = timeProvider.GetTime();
    }

    private void RefreshAuthenticationIfExpiring()
    {
      // A missing result or a token without an expiration counts as logged out and forces a new
      // login.
      if (loginData.cachedLoginResult == null || !loginData.cachedLoginResult.EntityToken.TokenExpiration.HasValue)
      {
        ChangeState(LoginData.LoginState.NotLoggedIn);
        return;
      }

      // Once the six-hour mark passes, the next tick logs in again by the same route.
      if (timeToReAuthenticateAt < timeProvider.GetDateTimeNow())
      {
        ChangeState(LoginData.LoginState.NotLoggedIn);
      }
    }

    private string GetTitleId()
    {
      return loginData.selectedPlayFabEnvironment;
    }

    private bool PrepareToProceedWithLogin()
    {
      return platformLoginData.state == PlatformLoginState.GotUserInfo || HasUsernamePassword();
    }

    private bool HasUsernamePassword()
    {
      return !string.IsNullOrEmpty(loginData.username);
    }

    /// <summary>
    /// The arguments are reordered: the handler takes email first, and the facade takes it last.
    /// </summary>
    public void CreateUsernamePassword(string email, string username, string password)
    {
      playFabLoginFacade.LinkUsernamePassword(username, password, email);
    }

    public void CreateNewAccount(string email, string username, string password)
    {
      playFabLoginFacade.CreateAccount(username, password, email);
    }

    /// <summary>
    /// Credentials are kept only in memory here; the facade saves them after a successful login.
    /// </summary>
    public void UpdateCredentials(string username, string password)
    {
      loginData.username = username;
      loginData.password = password;
      loginData.cachedLoginResult = null;
      ChangeState(LoginData.LoginState.NotLoggedIn);
    }

    /// <summary>
    /// Also removes the saved keys, so the next session starts without a username.
    /// </summary>
    public void ClearCredentials()
    {
      PlayerPrefs.DeleteKey(CURRENT_PLAYFAB_ACCOUNT_PASSWORD);
      PlayerPrefs.DeleteKey(CURRENT_PLAYFAB_ACCOUNT_USERNAME);
      loginData.username = null;
      loginData.password = null;
      loginData.cachedLoginResult = null;
      ChangeState(LoginData.LoginState.NotLoggedIn);
    }

    /// <summary>
    /// Every transition goes through here and is logged with its old and new state.
    /// </summary>
    private void ChangeState(LoginData.LoginState newState)
    {
      Debug.Log($"[PlayFab] Login state {loginData.state} -> {newState}");
      loginData.state = newState;
    }
  }
}
