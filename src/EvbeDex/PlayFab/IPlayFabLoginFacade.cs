/*
 * Declares PlayFab client operations: login by custom id, Steam id or username and password,
 * display name changes, account creation and username-password linking. Only the custom id login
 * takes a callback, which receives the PlayFab LoginResult.
 */
namespace EvbeDex.PlayFab
{
    using System;
    using global::PlayFab.ClientModels;

    public interface IPlayFabLoginFacade
    {
        void LoginWithCustomId( Action<LoginResult> loginResult );
        void LoginWithSteamId();
        void LoginWithUserNamePassword();
        void SetDisplayName( ChangeDisplayNameRequest changeDisplayNameRequest );
        void SetRandomDisplayName();
        void CreateAccount( string username, string password, string email );
        void LinkUsernamePassword( string username, string password, string email );
    }
}
