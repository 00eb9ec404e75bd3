/*
 * Returns an account name, preferring the config value under "nameTag" over the OS user name. The
 * name is passed to onSuccess synchronously.
 */
using System;
using Prototyping;

namespace Boardgame.Networking
{
    public class EditorAccountNameProvider : IAccountNameProvider
    {
        private const string configNameKey = "nameTag";

        private readonly AlmeTo.IConfig config;

        public EditorAccountNameProvider(AlmeTo.IConfig config)
        {
            this.config = config;
        }

        public void GetAccountName(Action<string> onSuccess, Action<string> onError)
        {
            var configNameTag = config.GetString(configNameKey);
            // A null or empty config value falls back to Environment.UserName.
            string username = string.IsNullOrEmpty(configNameTag) ? Environment.UserName : configNameTag;
            RG.Log(nameof(EditorAccountNameProvider), "Returning account name: " + username);
            onSuccess(username);
        }
    }
}
