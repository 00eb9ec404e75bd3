/*
 * Asks OculusPlatformUtils for the account ID and passes it as a decimal string. On failure it
 * logs an error and falls back to EditorAccountIDProvider, so the caller receives the hashed OS
 * user name through the same onSuccess.
 */
using System;
using Logger = Prototyping.RG;

namespace Boardgame.Networking
{
    public class OculusAccountIDProvider : IAccountIDProvider
    {
        public void GetAccountID(Action<string> onSuccess, Action<string> onError)
        {
            OculusUtil.OculusPlatformUtils.GetOculusAccountID((success, accountID) =>
            {
                if (success)
                {
                    Logger.Log(GetType().Name, $"Got Oculus AccountID: {accountID}");
                    onSuccess(accountID.ToString());
                }
                else
                {
                    Logger.LogError("Could not retrieve oculus account ID from Oculus plugin");
                    EditorAccountIDProvider fallBackProvider = new EditorAccountIDProvider();
                    fallBackProvider.GetAccountID(onSuccess, onError);
                }
            });
        }
    }
}
