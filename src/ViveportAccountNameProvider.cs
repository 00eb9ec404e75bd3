/*
 * Supplies the account name through callbacks. In the editor it delegates to
 * EditorAccountNameProvider. Otherwise it asks the Viveport plugin and passes the name to
 * onSuccess, falling back to the editor provider if the plugin fails.
 */
using System;
using Boardgame.Networking;
using Boardgame.ViveportUtil;
using Prototyping;
using AlmeTo;

public class ViveportAccountNameProvider : IAccountNameProvider
{
    /// <summary>
    /// The config is used only to build the fallback EditorAccountNameProvider.
    /// </summary>
    readonly IConfig config;

    public ViveportAccountNameProvider(IConfig config)
    {
        this.config = config;
    }

    public void GetAccountName(Action<string> onSuccess, Action<string> onError)
    {
        if (MotherbrainGlobalVars.IsUnityEditor)
        {
            // Return a fake name
            new EditorAccountNameProvider(config).GetAccountName(onSuccess, onError);
        }
        else
        {
            // On failure the second callback argument holds error text instead of a name. That
            // text goes into the logged error before the fallback runs.
            ViveportPlatformUtils.GetViveportAccountName((success, nameOrError) =>
            {
                if (success)
                {
                    RG.Log(nameof(ViveportAccountNameProvider), $"Got Vive Account Name: {nameOrError}");
                    onSuccess(nameOrError);
                }
                else
                {
                    RG.LogError($"Could not retrieve Vive account name from Vive plugin. - {nameOrError}");
                    // Return a fake name
                    new EditorAccountNameProvider(config).GetAccountName(onSuccess, onError);
                }
            });
        }
    }
}
