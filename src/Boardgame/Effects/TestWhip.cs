/*
 * Redraws a LineRenderer as a curling whip from this object toward target whenever target's
 * position, dt or spiralScale changes. It also runs in the editor, and each point is built by
 * bending the previous heading.
 */
using System;
using UnityEngine;
using Prototyping;

namespace Boardgame.Effects {
    [ExecuteInEditMode]
    public class TestWhip : MonoBehaviour {
        public Transform target;
        [Range(0, 1)] public float dt;
        [Range(0, 1)] public float spiralScale;

        private float lastDt;
        private Vector3 lastTarget;
        private float lastSpiralScale;

        public LineRenderer lr;

        private Matrix4x4 rotateVector;

        public void Update() {
            // The 0.001 thresholds keep slider jitter from redrawing the line every frame.
            if (Mathf.Abs(dt - lastDt) > 0.001f || !lastTarget.Equals(target.position) || Mathf.Abs(spiralScale - lastSpiralScale) > 0.001f) {
                lastDt        = dt;
                lastTarget    = target.position;
                lastSpiralScale = spiralScale;
                DrawWhip(transform.position, lastTarget, 10, dt, spiralScale);
            }
        }

        private void DrawWhip(Vector3 from, Vector3 to, int numSegments, float spiralLerp, float scale) {
            var toFrom = to - from;
            // Segment length divides the distance by the number of gaps: 10 points give 9 gaps.
            var dist = toFrom.magnitude / (numSegments - 1);
            var forward = toFrom.normalized;

            var vects = new Vector3[numSegments];
            vects[0] = Vector3.zero;
            Vector3 indication = Vector3.Cross(forward, Vector3.down);
            for (var i = 1; i < numSegments; i++) {
                var outVec = Vector3.Cross(forward, indication);
                float oldPerc  = spiralLerp;
                float fixedPER = dist;

                // Each step bends the heading by spiralLerp toward a perpendicular and
                // renormalizes it, so a spiralLerp of 0 draws a straight line.
                forward += outVec * oldPerc;
                forward.Normalize();
                vects[i] = vects[i - 1] + forward * fixedPER * scale;
            }

            lr.SetPositions(vects);
        }
    }
}
