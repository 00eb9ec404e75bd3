/*
 * Positions a given transform relative to a followed transform, in one of two modes chosen by the
 * hand-tracking flag. With controllers it applies positionOffset in the followed transform's local
 * space, composes the rotations, and scales by that transform's lossy X scale times scaleOffset.
 * With hand tracking it hovers 0.1 times the scale above the followed point, facing along the
 * camera-to-point direction. It snaps on show, then holds still while active until the hand moves
 * beyond a threshold and glides to catch up. UpdateTransformOnShow must be called first because it
 * sets followTransform.
 */
using Prototyping;
using UnityEngine;

public class ViewHelper {
	/// <summary>
	/// The value of startMoveTimeStamp when no glide is in progress.
	/// </summary>
	private const float NotMoving = -1;
	private readonly Transform transform;

	private Transform followTransform;
	private Vector3 positionOffset;
	private Quaternion rotationOffset;
	private float scaleOffset;

	private float startMoveTimeStamp;
	private Vector3 startPos;
	private Quaternion startRot;

	public ViewHelper(Transform transform) {
		this.transform = transform;
	}

	public void UpdateTransformOnShow(Transform followTransform, Vector3 positionOffset, Quaternion rotationOffset, float scaleOffset) {
		this.followTransform = followTransform;
		this.positionOffset = positionOffset;
		this.rotationOffset = rotationOffset;
		this.scaleOffset = scaleOffset;
		startMoveTimeStamp = NotMoving;
		
		if (MotherbrainGlobalVars.IsUsingHandTracking()) {
			GetHandTrackingPoseAndScale(out var position, out var rotation, out var scale);
			transform.position = position;
			transform.rotation = rotation;
			transform.localScale = scale * this.scaleOffset * Vector3.one;
		} else {
			ApplyControllerPoseAndScale();
		}
	}

	private void ApplyControllerPoseAndScale() {
		GetControllerPoseAndScale(out var position, out var rotation, out var scale);
		
		transform.position = position;
		transform.rotation = rotation;
		transform.localScale = scale * scaleOffset * Vector3.one;
	}

	public void UpdateTransformWhileActive() {
		if (MotherbrainGlobalVars.IsUsingHandTracking()) {
			GetHandTrackingPoseAndScale(out var position, out var rotation, out var scale);
			
			// move smoothly when the hand moves too far away
			if (startMoveTimeStamp <= NotMoving) {
				// The threshold scales with the followed object; at scale 1 the hand must move
				// more than 0.15 units to start a glide.
				var threshold = 0.15f * scale;
				var distance = Vector3.Distance(position, transform.position);
				if (distance > threshold) {
					startMoveTimeStamp = Time.time;
					startPos = transform.position;
					startRot = transform.rotation;
				}
			}

			if (startMoveTimeStamp > 0) {
				var duration = 0.5f;
				var t = (Time.time - startMoveTimeStamp) / duration;
				// SmoothStop eases out: for example, t = 0.5 becomes 0.75, and anything past 1
				// clamps to 1.
				t = SmoothStop(t);

				// Each frame lerps from the pose at the start of the glide toward the current
				// target, so the glide still tracks a hand that keeps moving.
				position = Vector3.Lerp(startPos, position, t);
				rotation = Quaternion.Slerp(startRot, rotation, t);

				transform.position = position;
				transform.rotation = rotation;

				// done
				if (t >= 1) {
					startMoveTimeStamp = NotMoving;
				}
			}

			// Scale is applied every frame whether or not a glide is running.
			transform.localScale = scale * scaleOffset * Vector3.one;
		} else {
			ApplyControllerPoseAndScale();
		}
	}

	private static float SmoothStop(float x) {
		x = Mathf.Clamp01(x);
		return 1 - ((1-x)*(1-x));
	}
	
	private void GetHandTrackingPoseAndScale(out Vector3 position, out Quaternion rotation, out float scale) {
		scale = followTransform.lossyScale.x;
		var camTransform = RG.ActiveCamera.transform;
		position = followTransform.position + 0.1f * scale * Vector3.up;
		// Forward points from the camera toward the hover point, with the camera's up vector kept
		// as up.
		rotation = Quaternion.LookRotation(position - camTransform.position, camTransform.up);
	}
	
	private void GetControllerPoseAndScale(out Vector3 position, out Quaternion rotation, out float scale) {
		scale = followTransform.lossyScale.x;
		// The offset is read in the followed transform's local space, so it rotates and scales
		// with it.
		position = followTransform.TransformPoint(positionOffset);
		rotation = followTransform.rotation * rotationOffset;
	}
}
