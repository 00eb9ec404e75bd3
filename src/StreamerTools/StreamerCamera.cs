/*
 * Makes this object trail a target Transform: it snaps to the target when the target is set, then
 * each frame damps toward the target's position and rotation. Position uses Vector3.SmoothDamp.
 * Rotation goes through STHelpers.SmoothDamp, which carries its velocity between frames in
 * rotationVelocity.
 */
using UnityEngine;

namespace StreamerTools {
	public static class STHelpers {
		public static Quaternion SmoothDamp(Quaternion rot, Quaternion target, ref Quaternion deriv, float time) {
			// account for double-cover
			var Dot = Quaternion.Dot(rot, target);
			// q and -q are the same rotation, so flipping the target when the dot product is
			// negative makes the per-component damping take the shorter arc; a dot of -0.9 negates
			// all four target components.
			var Multi = Dot > 0f ? 1f : -1f;
			target.x *= Multi;
			target.y *= Multi;
			target.z *= Multi;
			target.w *= Multi;
			// smooth damp (nlerp approx)
			var result = new Vector4(
				Mathf.SmoothDamp(rot.x, target.x, ref deriv.x, time, float.PositiveInfinity, Time.unscaledDeltaTime),
				Mathf.SmoothDamp(rot.y, target.y, ref deriv.y, time, float.PositiveInfinity, Time.unscaledDeltaTime),
				Mathf.SmoothDamp(rot.z, target.z, ref deriv.z, time, float.PositiveInfinity, Time.unscaledDeltaTime),
				Mathf.SmoothDamp(rot.w, target.w, ref deriv.w, time, float.PositiveInfinity, Time.unscaledDeltaTime)
			).normalized;

			// compute deriv
			if (Time.unscaledDeltaTime <= 0f)
				return rot;
			// Velocity is rebuilt from the step actually taken after normalizing, so next frame
			// continues from the real motion. A zero unscaledDeltaTime returns the rotation
			// unchanged.
			var dtInv = 1f / Time.unscaledDeltaTime;
			deriv.x = (result.x - rot.x) * dtInv;
			deriv.y = (result.y - rot.y) * dtInv;
			deriv.z = (result.z - rot.z) * dtInv;
			deriv.w = (result.w - rot.w) * dtInv;
			return new Quaternion(result.x, result.y, result.z, result.w);
		}
	}

	public class StreamerCamera : MonoBehaviour {
		public float movementTime = 0.2f;
		public float rotationTime = 0.2f;

		private Transform target;

		private Vector3 movementVelocity;
		private Quaternion rotationVelocity;

		void Start() {
			// Camera.main must exist when Start runs.
			SetTarget(Camera.main.transform);
		}

		/// <summary>
		/// Changes the camera target
		/// </summary>
		/// <param name="newTarget">New target.</param>
		public void SetTarget(Transform newTarget) {
			target = newTarget;

			// Snapping here means Update's smoothing begins with no gap to close.
			transform.position = target.transform.position;
			transform.rotation = target.transform.rotation;
		}

		void Update() {
			if (target == null)
				return;

			// position smoothing
			Vector3 movementGoal = target.transform.position;
			transform.position = Vector3.SmoothDamp(transform.position, movementGoal, ref movementVelocity, movementTime);

			// rotation smoothing
			Quaternion rotationGoal = target.transform.rotation;
			transform.rotation = STHelpers.SmoothDamp(transform.rotation, rotationGoal, ref rotationVelocity, rotationTime);
		}
	}
}
