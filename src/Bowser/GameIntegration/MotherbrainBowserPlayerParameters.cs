/*
 * Returns a new PlayerParameters on each call, with a fixed id and name, an empty avatar
 * customization array and rank 0.
 */
using Bowser;
using UnityEngine;

namespace Bowser.GameIntegration
{
    public class MotherbrainBowserPlayerParameters : IBowserPlayerParameters
    {
        public PlayerParameters GetPlayerParameters()
        {
            return new PlayerParameters()
            {
                playerId = "exampleId",
                playerName = "exampleName",
                avatarCustomization = new int[0],
                playerRank = 0,
            };
        }
    }
}
