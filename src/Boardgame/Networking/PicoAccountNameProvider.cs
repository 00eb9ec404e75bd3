/*
 * Provides the IAccountNameProvider shape: an account-name lookup that reports through success and
 * error callbacks.
 */
using System;

namespace Boardgame.Networking
{
    public class PicoAccountNameProvider : IAccountNameProvider
    {
        private readonly AlmeTo.IConfig config;

        public void GetAccountName(Action<string> onSuccess, Action<string> onError)
        {
        }
    }
}
