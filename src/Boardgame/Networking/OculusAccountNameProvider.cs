/*
 * Asks OculusPlatformUtils for the account name and forwards it to onSuccess. When that fails, it
 * logs the error text returned in place of the name and delegates to EditorAccountNameProvider.
 */
using System;
using Fidelity.Singleton;
using Prototyping;
using Logger = Prototyping.RG;

namespace Boardgame.Networking
{
    public class OculusAccountNameProvider : IAccountNameProvider
    {
        private readonly AlmeTo.IConfig config;

        public void GetAccountName(Action<string> onSuccess, Action<string> onError)
        {
            OculusUtil.OculusPlatformUtils.GetOculusAccountName((success, nameOrError) =>
            {
                if (success)
                {
                    Logger.Log(GetType().Name, $"Got Oculus Account Name: {nameOrError}");
                    onSuccess(nameOrError);
                }
                else
                {
                    Logger.LogError("Could not retrieve oculus account name from Oculus plugin. - " + nameOrError);
                    // The fallback is built with the stored config, so the nameTag override still
                    // applies when the Oculus lookup fails.
                    EditorAccountNameProvider fallBackProvider = new EditorAccountNameProvider(config);
                    fallBackProvider.GetAccountName(onSuccess, onError);
                }
            });
        }

        public OculusAccountNameProvider(AlmeTo.IConfig config)
        {
            this.config = config;
        }
    }
}
