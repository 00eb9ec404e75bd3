/*
 * Extends the shared login state with PlayFab data: the cached login result, retry time and count,
 * error flags set by facade callbacks, default and selected environment, upgrade flags and ban
 * reason.
 */
using System.Runtime.CompilerServices;
using PlayFab.ClientModels;
using UnityEngine;

namespace EvbeDex.PlayFab
{
  public class PlayFabLoginData : LoginData
  {
    public LoginResult cachedLoginResult;

    public float nextLoginRetryTime;

    public LoginError errorLoggingIn;

    public bool errorLoggingInWithUsernamePassword;

    public string gdprId;

    public string defaultPlayFabEnvironment;

    public string selectedPlayFabEnvironment;

    public int numOfAttemptedLogins;

    public float latestGetPlayFabEnvironmentTimeout;

    public bool recommendVersionUpgrade;

    public bool requireVersionUpgrade;

    public string banReason;

    public PlayFabLoginData(string defaultPlayFabEnvironment)
    {
      this.defaultPlayFabEnvironment = defaultPlayFabEnvironment;
    }

    public PlayFabLoginData()
    {
    }
  }
}
