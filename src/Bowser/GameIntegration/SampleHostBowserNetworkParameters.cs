/*
 * Supplies the service base address and the multiplayer protocol version for the sample host as
 * fixed constants, returned unchanged on every call.
 */
using Bowser;
using UnityEngine;

namespace Bowser.GameIntegration
{
    public class SampleHostBowserNetworkParameters : IBowserNetworkParameters
    {
        private const string BowserApiBaseUrl = "https://platform-dev.example";
        private const string MultiplayerProtocolVersion = "0.1.0_Development";

        public string GetBowserApiBaseUrl()
        {
            return BowserApiBaseUrl;
        }

        public string GetMultiplayerProtocolVersion()
        {
            return MultiplayerProtocolVersion;
        }
    }
}
