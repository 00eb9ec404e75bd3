/*
 * Lists the canvas prefabs CanvasSpawner can place, indexed by model index.
 */
using UnityEngine;

namespace Bowser.PaintingRoom {
    public class CanvasSpawnerData : MonoBehaviour {

        public CanvasData[] modelPrefabs;
    }
}
