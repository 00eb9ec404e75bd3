/*
 * Supplies the service base address and the multiplayer protocol version as fixed constants,
 * returned unchanged on every call.
 */
using Bowser;
using UnityEngine;

namespace Bowser.GameIntegration
{
    internal class MotherbrainBowserNetworkParameters : IBowserNetworkParameters
    {
        private const string BowserApiBaseUrl = "https://api.game-service.example";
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
