/*
 * Fetches the account id through success and error callbacks that take strings.
 */
using System;

namespace Boardgame.Networking
{
    public interface IAccountIDProvider
    {
        void GetAccountID(Action<string> onSuccess, Action<string> onError);
    }

}
