namespace EvbeDex.PlayFab
{
    public class PlatformLoginData
    {
        public PlatformLoginState state;
        public LoginProvider loginProvider;
        public string platformAuthenticationString;
        /// <summary>
        /// Lets a reconnecting user be recognised as the same person.
        /// </summary>
        public string platformUserId;//Can detect the user if they disconnect and reconnect
        public bool retryInCaseOfError; 
        public float timeOfError;
        public bool isEntitled;
        public string platformPushToken;
    }
}
