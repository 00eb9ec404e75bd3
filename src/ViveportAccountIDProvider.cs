/*
 * Supplies the account ID through callbacks. In the editor it delegates to
 * EditorAccountIDProvider. Otherwise it asks the Viveport plugin and passes the ID to onSuccess.
 * On plugin failure it logs an error and falls back to the editor provider, so onError is reached
 * only through that provider.
 */
using System;
using Boardgame.Networking;
using Boardgame.ViveportUtil;
using Prototyping;

public class ViveportAccountIDProvider : IAccountIDProvider
{
    public void GetAccountID(Action<string> onSuccess, Action<string> onError)
    {
        if (MotherbrainGlobalVars.IsUnityEditor)
        {
            // Return a fake ID
            new EditorAccountIDProvider().GetAccountID(onSuccess, onError);
        }
        else
        {
            // The result arrives later in this callback, not when this call returns.
            ViveportPlatformUtils.GetViveportAccountID((success, accountID) =>
            {
                if (success)
                {
                    RG.Log(nameof(ViveportAccountIDProvider), $"Got Vive AccountID: {accountID}");
                    onSuccess(accountID);
                }
                else
                {
                    RG.LogError(nameof(ViveportAccountIDProvider), "Could not retrieve Vive account ID from Vive plugin");
                    // Return a fake ID
                    new EditorAccountIDProvider().GetAccountID(onSuccess, onError);
                }
            });
        }
    }
}
