/*
 * Holds the prefab for each tile effect that TileEffectsHandler acquires from the pool; both
 * wizard-boss reveal effects use wizardBossRevealedTile.
 */
namespace Boardgame{
	using UnityEngine;

    public class TileEffectsRegistry : MonoBehaviour {
        public GameObject poisonousGas;
        public GameObject acidTrail;
        public GameObject spiderWeb;
        public GameObject waterTile;
        public GameObject targetTile;
        public GameObject wizardBossBlankTile;
        public GameObject corruptionTile;
        public GameObject wizardBossRevealedTile;
        public GameObject limitArenaTile;
        public GameObject limitArenaTileHint;
    }
}
