/*
 * Declares account actions: creating an account or username-password login from email, username
 * and password, and updating or clearing credentials.
 */
namespace EvbeDex.PlayFab
{
    public interface ILogin
    {
        void CreateUsernamePassword( string email, string username, string password );

        void CreateNewAccount( string email, string username, string password);

        void UpdateCredentials( string username, string password );
        void ClearCredentials();
    }
}
