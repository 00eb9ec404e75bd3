/*
 * Shows and hides a beam by tweening its Y scale with LeanTween, and turns it every frame to face
 * the main camera around the vertical axis only. A single stored tween id lets each new show or
 * hide cancel the one still running, and the showing flag turns repeated calls in the same
 * direction into no-ops.
 */
using UnityEngine;

public class TurnIndicatorBeamView : MonoBehaviour {
	private const int NO_TWEEN = -1;

	[SerializeField] private Renderer beamRenderer;
	private readonly int SHADER_PROP_COLOR = Shader.PropertyToID("_Color");
	private Camera mainCam;

	/// <summary>
	/// Holds NO_TWEEN (-1) when nothing is running, so CancelBeamScaleAnimation can skip the
	/// cancel.
	/// </summary>
	private int beamScaleAnimationTweenId = -1;
	private bool showing;

	private void Awake() {
		mainCam = Camera.main;
		showing = false;
	}

	public void ActivateAndShow() {
		if (showing) {
			return;
		}
		gameObject.SetActive(true);
		// Collapsing Y to 0 first makes the beam grow from flat to full height over 0.2 seconds.
		gameObject.transform.localScale = new Vector3(1, 0, 1);
		CancelBeamScaleAnimation();
		beamScaleAnimationTweenId = LeanTween.scaleY(gameObject, 1, 0.2f).setOnComplete(() => {
			ResetTweenId();
		}).id;
		showing = true;
	}

	public void HideAndDeactivate() {
		if (!showing) {
			return;
		}
		CancelBeamScaleAnimation();
		beamScaleAnimationTweenId = LeanTween.scaleY(gameObject, 0, 0.2f).setOnComplete(() => {
			// Deactivation waits for the shrink to finish, so the beam is visible while it
			// collapses.
			gameObject.SetActive(false);
			ResetTweenId();
		}).id;
		showing = false;
	}

	private void CancelBeamScaleAnimation() {
		if (beamScaleAnimationTweenId == NO_TWEEN) {
			return;
		}
		LeanTween.cancel(beamScaleAnimationTweenId);
		ResetTweenId();
	}

	private void ResetTweenId() {
		beamScaleAnimationTweenId = NO_TWEEN;
	}

	public void SetColor(Color color) {
		beamRenderer.material.SetColor(SHADER_PROP_COLOR, color);
	}

	private void LateUpdate() {
		transform.LookAt(mainCam.transform);
		// Only the yaw from LookAt is kept, turned 180 degrees so the beam's front faces the
		// camera while it stays upright.
		transform.rotation = Quaternion.Euler(0, transform.eulerAngles.y - 180, 0);
	}

	private void OnDestroy() {
		LeanTween.cancel(gameObject);
	}
}
