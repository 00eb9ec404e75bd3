/*
 * Makes the attached object pulse its horizontal scale and spin about the vertical axis from
 * Time.time.
 */
using Prototyping;
using UnityEngine;
using UnityEngine.Serialization;

namespace Boardgame.Effects {
    class PoisonGasAnimator : MonoBehaviour {
        private const float rotationsPerMinute = 6f;
        private Vector3 originalScale;
        
        void Awake() {
            originalScale = transform.localScale;
        }

        void Update() {
            var scale = originalScale;
            var cos = 1f - Mathf.Sin(Time.time) * 0.25f;
            scale.Scale(new Vector3(cos, 1f, cos));
            transform.localScale = scale;
            // Time.time times 6 times 6 is 36 degrees per second, which is six turns per minute.
            transform.rotation = Quaternion.AngleAxis(Time.time * rotationsPerMinute * 6f, Vector3.up);
        }
    }
}
