/*
 * Builds the account ID from the hash code of the OS user name, logs the mapping and hands it to
 * onSuccess synchronously.
 */
using System;
using Prototyping;

namespace Boardgame.Networking
{
    public class EditorAccountIDProvider : IAccountIDProvider
    {
        private string randomSeed;

        private const bool CreateRandomUserNameForEditor = false;

        public void GetAccountID(Action<string> onSuccess, Action<string> onError)
        {
            var editorAccountName = Environment.UserName;

            // The hash code can be negative, so the resulting ID may start with a minus sign.
            var name = editorAccountName.GetHashCode().ToString();
            RG.Log(nameof(EditorAccountIDProvider), "Generating editor account ID from username: " + editorAccountName + " -> " + name);
            onSuccess(name);
        }
    }
}
