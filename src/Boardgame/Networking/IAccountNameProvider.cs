/*
 * Fetches the account name through string success and error callbacks.
 */
using System;

namespace Boardgame.Networking
{
    public interface IAccountNameProvider
    {
        void GetAccountName(Action<string> onSuccess, Action<string> onError);
    }
}
