/*
 * Builds this game's properties from Motherbrain player and network parameters plus the return
 * scene name the caller supplies.
 */
using Bowser.Core;

namespace Bowser.GameIntegration {
    public class MotherbrainBowserGameProperties : BowserGameProperties {
        public MotherbrainBowserGameProperties(string returnScene) {
            bowserPlayerParameters = new MotherbrainBowserPlayerParameters();
            bowserNetworkParameters = new MotherbrainBowserNetworkParameters();
            this.returnScene = returnScene;
        }
    }
}
