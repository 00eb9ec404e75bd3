/*
 * Wraps PlayFab client API calls for login, account creation and display names, and reports
 * outcomes only by writing into the shared PlayFabLoginData. Calls return at once; their callbacks
 * later set cachedLoginResult, errorLoggingIn, errorLoggingInWithUsernamePassword or
 * accountCreationState, which the login handler polls on each tick to move its state machine.
 * Successful username/password logins and account creations also save the credentials to
 * PlayerPrefs under the handler's keys, so the next session can reuse them.
 */
using System;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

namespace EvbeDex.PlayFab
{
  public class PlayFabLoginFacade : IPlayFabLoginFacade
  {
    private readonly PlayFabLoginData loginData;
    private readonly float timeBetweenLoginAttempts;
    private readonly PlatformLoginData platformLoginData;

    public PlayFabLoginFacade(PlayFabLoginData loginData, float timeBetweenLoginAttempts, PlatformLoginData platformLoginData)
    {
      this.loginData = loginData;
      this.timeBetweenLoginAttempts = timeBetweenLoginAttempts;
      this.platformLoginData = platformLoginData;
    }

    /// <summary>
    /// Clears the previous error first so the handler's poll does not act on a stale failure.
    /// CreateAccount makes PlayFab create an account for an unseen platform user id. On success the
    /// result is cached and processed, then handed to the optional callback, which may be null.
    /// </summary>
    public void LoginWithCustomId(Action<LoginResult> loginResult)
    {
      loginData.errorLoggingIn = EvbeDex.PlayFab.LoginError.None;
      Debug.Log("[PlayFab] : Login in with custom id");
      var request = new LoginWithCustomIDRequest
      {
        CustomId = platformLoginData.platformUserId,
        CreateAccount = true,
        InfoRequestParameters = CreateInfoRequestParameters()
      };
      PlayFabClientAPI.LoginWithCustomID(request,
        result =>
        {
          loginData.cachedLoginResult = result;
          Debug.Log($"[PlayFab] : Got login response {result}");
          GotLoginResponse(result);
          loginResult?.Invoke(result);
        }, LoginError);
    }

    /// <summary>
    /// Same flow as the custom id login, but it authenticates with the platform authentication
    /// string as a Steam ticket and has no extra callback.
    /// </summary>
    public void LoginWithSteamId()
    {
      loginData.errorLoggingIn = EvbeDex.PlayFab.LoginError.None;
      Debug.Log("[PlayFab] : Login in with Steam id");
      var request = new LoginWithSteamRequest
      {
        SteamTicket = platformLoginData.platformAuthenticationString,
        CreateAccount = true,
        InfoRequestParameters = CreateInfoRequestParameters()
      };
      PlayFabClientAPI.LoginWithSteam(request,
        result =>
        {
          loginData.cachedLoginResult = result;
          Debug.Log($"[PlayFab] : Got login response {result}");
          GotLoginResponse(result);
        }, LoginError);
    }

    /// <summary>
    /// Asks PlayFab to include account info, currency, inventory, user and title data and
    /// statistics in the login payload; GotLoginResponse reads AccountInfo from it.
    /// </summary>
    private static GetPlayerCombinedInfoRequestParams CreateInfoRequestParameters()
    {
      return new GetPlayerCombinedInfoRequestParams()
      {
        GetUserAccountInfo = true,
        GetUserVirtualCurrency = true,
        GetUserInventory = true,
        GetUserData = true,
        GetTitleData = true,
        GetPlayerStatistics = true
      };
    }

    /// <summary>
    /// This request sets no CreateAccount, so an unknown username fails into
    /// LoginWithUsernamePasswordError. Success marks the account as created and saves the
    /// credentials, which the handler's Initialize loads in the next session.
    /// </summary>
    public void LoginWithUserNamePassword()
    {
      loginData.errorLoggingInWithUsernamePassword = false;
      LoginWithPlayFabRequest request = new LoginWithPlayFabRequest();
      request.Username = loginData.username;
      request.Password = loginData.password;
      request.InfoRequestParameters = CreateInfoRequestParameters();

      Debug.Log("[PlayFab] : Login in with username " + loginData.username);
      PlayFabClientAPI.LoginWithPlayFab(request,
        result =>
        {
          loginData.accountCreationState = LoginData.AccountCreationState.CREATED;
          loginData.cachedLoginResult = result;
          Debug.Log($"[PlayFab] : Got login response {result}");
          Debug.LogError("[PlayFab login] Writing user login data to shared save location");
          PlayerPrefs.SetString(PlayFabLoginHandler.CURRENT_PLAYFAB_ACCOUNT_USERNAME, loginData.username);
          PlayerPrefs.SetString(PlayFabLoginHandler.CURRENT_PLAYFAB_ACCOUNT_PASSWORD, loginData.password);
          GotLoginResponse(result);
        },
        LoginWithUsernamePasswordError);
    }

    /// <summary>
    /// The handler sets the request to Changing before calling; this method sets the final state.
    /// Name taken, profane and invalid parameter errors get their own states and are not reported;
    /// any other error is also reported.
    /// </summary>
    public void SetDisplayName(ChangeDisplayNameRequest changeDisplayNameRequest)
    {
      PlayFabClientAPI.UpdateUserTitleDisplayName(new UpdateUserTitleDisplayNameRequest()
      {
        DisplayName = changeDisplayNameRequest.newDisplayName,
      }, nameResult =>
      {
        changeDisplayNameRequest.state = ChangeDisplayNameRequest.State.Changed;
        loginData.playerDisplayName = changeDisplayNameRequest.newDisplayName;
        PlayFabErrorReporter.ReportSuccessfulPlayFabInteraction();
      }, error =>
      {
        switch (error.Error)
        {
          case PlayFabErrorCode.NameNotAvailable:
            changeDisplayNameRequest.state = ChangeDisplayNameRequest.State.ErrorNotAvailable;
            break;
          case PlayFabErrorCode.Profane:
            changeDisplayNameRequest.state = ChangeDisplayNameRequest.State.ErrorProfane;
            break;
          case PlayFabErrorCode.InvalidParams:
            changeDisplayNameRequest.state = ChangeDisplayNameRequest.State.ErrorInvalid;
            break;
          default:
            changeDisplayNameRequest.state = ChangeDisplayNameRequest.State.Error;
            PlayFabError(error);
            break;
        }
      });
    }

    /// <summary>
    /// Two chained calls: a cloud script generates a name, then that name is set as the title
    /// display name. playerDisplayName changes only after both succeed, and a failure at either
    /// step is reported without a retry.
    /// </summary>
    public void SetRandomDisplayName()
    {
      PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest
      {
        FunctionName = "generateDisplayNameV1",
        FunctionParameter = new object {},
        GeneratePlayStreamEvent = false,
      }, result =>
      {
        Debug.Log($"[PlayFab] : Got a generated display name {result.FunctionResult}");
        PlayFabErrorReporter.ReportSuccessfulPlayFabInteraction();
        PlayFabClientAPI.UpdateUserTitleDisplayName(new UpdateUserTitleDisplayNameRequest()
        {
          DisplayName = result.FunctionResult.ToString(),
        }, nameResult =>
        {
          loginData.playerDisplayName = result.FunctionResult.ToString();
          PlayFabErrorReporter.ReportSuccessfulPlayFabInteraction();
        }, error =>
        {
          PlayFabError(error);
        });
      }, error =>
      {
        PlayFabError(error);
      });
    }

    /// <summary>
    /// Registers a new account; CREATING stays in accountCreationState until a callback sets
    /// CREATED or an error state.
    /// </summary>
    public void CreateAccount(string username, string password, string email)
    {
      Debug.Log("[PlayFab] : Create new PlayFab account with username (" + username + ") and password");
      loginData.accountCreationState = LoginData.AccountCreationState.CREATING;
      var request = new RegisterPlayFabUserRequest
      {
        Email = email,
        Username = username,
        Password = password
      };
      PlayFabClientAPI.RegisterPlayFabUser(request, result => { HandlePlayFabUsernamePasswordCreationSuccess(username, password); }, err => { HandlePlayFabUsernamePasswordCreationError(err); } );
    }

    /// <summary>
    /// Adds a username and password to the account of the current session instead of creating one,
    /// with the same CREATING, success and error handling as CreateAccount.
    /// </summary>
    public void LinkUsernamePassword(string username, string password, string email)
    {
      Debug.Log("[PlayFab] : Create username (" + username + ") and password for custom id account");
      loginData.accountCreationState = LoginData.AccountCreationState.CREATING;
      var request = new AddUsernamePasswordRequest
      {
        Email = email,
        Username = username,
        Password = password
      };
      PlayFabClientAPI.AddUsernamePassword(request, result => { HandlePlayFabUsernamePasswordCreationSuccess(username, password); }, e => { HandlePlayFabUsernamePasswordCreationError(e); });
    }

    /// <summary>
    /// Reports the error, schedules the earliest retry and sets errorLoggingIn for the handler. For
    /// a ban, the first ErrorDetails key becomes banReason, or an empty string when there are no
    /// details; the handler later replaces the retry time for bans.
    /// </summary>
    private void LoginError(PlayFabError error)
    {
      PlayFabError(error);
      loginData.nextLoginRetryTime = Time.time + timeBetweenLoginAttempts;

      if (error.Error == PlayFabErrorCode.AccountBanned)
      {
        loginData.errorLoggingIn = EvbeDex.PlayFab.LoginError.Banned;
        var banTypeKeys = error.ErrorDetails.Keys;
        if (banTypeKeys.Count > 0)
        {
          // NOTE: LINQ (First) allocates memory so use on cold paths (when player is banned)
          var banType = System.Linq.Enumerable.First(banTypeKeys);
          loginData.banReason = banType;
        }
        else
        {
          loginData.banReason = "";
        }
      }
      else
      {
        loginData.errorLoggingIn = EvbeDex.PlayFab.LoginError.Error;
      }
    }
        
    /// <summary>
    /// Only sets a flag; the handler turns it into LoginWithUsernamePasswordError and retries after
    /// nextLoginRetryTime.
    /// </summary>
    private void LoginWithUsernamePasswordError(PlayFabError error)
    {
      PlayFabError(error);
      loginData.nextLoginRetryTime = Time.time + timeBetweenLoginAttempts;
      loginData.errorLoggingInWithUsernamePassword = true;
    }

    /// <summary>
    /// Needs InfoResultPayload.AccountInfo, which CreateInfoRequestParameters requests. A non-empty
    /// username means the account already has username/password credentials. The token expiration
    /// is only logged here, but the handler needs it to be present to stay logged in.
    /// </summary>
    private void GotLoginResponse(LoginResult loginResult)
    {
      loginData.cachedLoginResult = loginResult;

      loginData.accountHasUsernamePassword = !string.IsNullOrEmpty(loginResult.InfoResultPayload.AccountInfo.Username);
      if (loginData.cachedLoginResult.EntityToken.TokenExpiration != null)
      {
        Debug.Log("[PlayFab] Expiration of token at " + loginData.cachedLoginResult.EntityToken.TokenExpiration);
      }

      Debug.Log($"[PlayFab] : Player logged in. This account has username/password? {loginData.accountHasUsernamePassword}");
      PlayFabErrorReporter.ReportSuccessfulPlayFabInteraction();
    }

    private void HandlePlayFabUsernamePasswordCreationSuccess(string username, string password)
    {
      loginData.username = username;
      loginData.password = password;
      loginData.accountCreationState = LoginData.AccountCreationState.CREATED;
      Debug.LogError("[PlayFab login] writing user login data to shared save location");
      PlayerPrefs.SetString(PlayFabLoginHandler.CURRENT_PLAYFAB_ACCOUNT_USERNAME, loginData.username);
      PlayerPrefs.SetString(PlayFabLoginHandler.CURRENT_PLAYFAB_ACCOUNT_PASSWORD, loginData.password);
    }

    /// <summary>
    /// Starts at UNKNOWN_ERROR and switches to the member whose integer equals the PlayFab error
    /// code, so UsernameNotAvailable becomes USERNAME_NOT_AVAILABLE; a code with no match stays
    /// UNKNOWN_ERROR.
    /// </summary>
    private void HandlePlayFabUsernamePasswordCreationError(PlayFabError e)
    {
      loginData.accountCreationState = LoginData.AccountCreationState.UNKNOWN_ERROR;

      foreach (LoginData.AccountCreationState value in Enum.GetValues(typeof(LoginData.AccountCreationState)))
      {
        if ((int) value == (int) e.Error)
        {
          loginData.accountCreationState = value;
        }
      }

      // For invalid parameters, every message in ErrorDetails is joined with a trailing space, so
      // Password: [too short] and Email: [bad] give "too short bad ".
      if (loginData.accountCreationState == LoginData.AccountCreationState.INVALID_PARAMETERS)
      {
        var builder = new System.Text.StringBuilder();

        foreach (var keyValue in e.ErrorDetails)
        {
          foreach (var value in keyValue.Value)
          {
            builder.Append(value).Append(" ");
          }
        }

        loginData.customErrorMessage = builder.ToString();
      }

      if (loginData.accountCreationState == LoginData.AccountCreationState.UNKNOWN_ERROR)
      {
        Debug.LogError($"[PlayFab] : Account creation failed, is now in state {loginData.accountCreationState}");
      }
    }

    /// <summary>
    /// Login and display name failures go through here; account creation failures are not reported.
    /// </summary>
    private void PlayFabError(PlayFabError error)
    {
      PlayFabErrorReporter.ReportPlayFabError(error, "", true);
    }
  }
}
