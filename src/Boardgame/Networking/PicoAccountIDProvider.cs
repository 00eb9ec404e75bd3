/*
 * Asks the Pico platform for the account ID and passes it to onSuccess. On failure, it logs and
 * hands both callbacks to EditorAccountIDProvider, so onError is only reached through that
 * fallback.
 */
using System;

namespace Boardgame.Networking
{
    public class PicoAccountIDProvider : IAccountIDProvider
    {
        public void GetAccountID(Action<string> onSuccess, Action<string> onError)
        {
            Prototyping.PicoPlatformUtils.GetPicoAccountID((success, accountID) =>
            {
                if (success)
                {
                    Prototyping.RG.Log(nameof(PicoAccountIDProvider), $"Got Pico account ID from Pico Platform: {accountID}");
                    onSuccess(accountID);
                }
                else
                {
                    Prototyping.RG.LogError("Could not retrieve Pico account ID from Pico Platform");

                    // Fallback in editor
                    var editorAccountIDProvider = new EditorAccountIDProvider();
                    editorAccountIDProvider.GetAccountID(onSuccess, onError);
                }
            });
        }
    }
}
