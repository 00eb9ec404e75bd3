using Prototyping;

namespace Boardgame.OculusUtil
{
    /// <summary>
    /// Currently not used, only defined for referencing in the managers depending on platform
    /// </summary>
    public static class Deeplink
    {
        /// <summary>
        /// Has no effect on this platform.
        /// </summary>
        public static void SetDeeplinkForGame() {}
    }
}
