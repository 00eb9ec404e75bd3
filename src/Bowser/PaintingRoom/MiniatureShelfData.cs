/*
 * Holds a shelf's miniatures and scale-up time set in the scene, plus runtime-only model types,
 * painting scales and a scale-up coroutine handle used by other code.
 */
using UnityEngine;

namespace Bowser.PaintingRoom
{
    public class MiniatureShelfData : MonoBehaviour
    {
        [Header("References")]
        public global::MiniatureData[] miniatures;

        [System.NonSerialized]
        public PaintingModelType[] paintingModelType;
        [System.NonSerialized]
        public Coroutine scaleUpRoutine;
        [System.NonSerialized]
        public Vector3[] paintingScales;
        [Header("Settings")]
        public float scaleUpTime = 0.3f;
    }

}
