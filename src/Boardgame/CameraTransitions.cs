/*
 * Hides a change behind a camera overlay. InternalSetup attaches the fader prefab to the active
 * camera, or to the main camera, and caches its children. Fade ramps a black image in, runs the
 * action at full black, then ramps it out. Blink slides two halves together, runs the action when
 * they meet, and slides them apart. IsTransitioning reports whether either effect is still
 * running.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Prototyping;
using Prototyping.Internals;

namespace Boardgame
{
	public class CameraTransitions : StartupBehaviour
	{
		class CameraFaderView : MonoBehaviour
		{
			public GameObject Fade { get; private set; }
			public GameObject Up { get; private set; }
			public GameObject Down { get; private set; }
			public Image FadeImg { get; private set; }
			public Transform UpTrans { get; private set; }
			public Transform DownTrans { get; private set; }

			/// <summary>
			/// Looks up the Fade, Up and Down children by name and places the overlay 0.01 beyond
			/// the camera's near clip plane, so the camera still draws it.
			/// </summary>
			public void Init()
			{
				Fade = Fidelity.UnityMisc.Find.ChildByName(this, "Fade");
				FadeImg = Fidelity.UnityMisc.Find.ComponentOnChild<Image>(this, "Fade");
				Up = Fidelity.UnityMisc.Find.ChildByName(this, "Up");
				Down = Fidelity.UnityMisc.Find.ChildByName(this, "Down");
				UpTrans = Up.transform;
				DownTrans = Down.transform;
				float nearClip = Camera.main.nearClipPlane;
				transform.localPosition = new Vector3(0, 0, nearClip + 0.01f);
				Fade.SetActive(false);
				Up.SetActive(false);
				Down.SetActive(false);
			}

			public void SetActive(bool active)
			{
				gameObject.SetActive(active);
			}
		}

		CameraFaderView cameraFaderView;

		private bool isFading, isBlinking;
		private GameObject handsHolder;
		private VRHandTrackingModule handTrackingModule;


		public override void InternalSetup()
		{
			Camera cam = RG.ActiveCamera;
			if(cam==null)
				cam = Camera.main;

			GameObject cameraFader = Instantiate(CommonRegistry.Instance.cameraFader, cam.transform);
			cameraFaderView = cameraFader.AddComponent<CameraFaderView>();
			cameraFaderView.Init();
		}

		public override void Init()
		{
		}

		public bool IsTransitioning()
		{
			return isFading || isBlinking;
		}

		public void Fade(Action action)
		{
			isFading = true;

			cameraFaderView.SetActive(true);
			cameraFaderView.Fade.SetActive(true);
			cameraFaderView.Up.SetActive(false);
			cameraFaderView.Down.SetActive(false);

			// The closures share this local, so each update changes only its alpha. With 0.5
			// seconds in and 0.5 seconds out, the whole transition takes 1 second, and the action
			// runs at the midpoint.
			Color fadeColor = new Color(0, 0, 0, 0);
			cameraFaderView.FadeImg.color = fadeColor;

			LeanTween.value(gameObject, 0f, 1f, 0.5f)
				.setOnUpdate((float alpha) =>
				{
					fadeColor.a = alpha;
					cameraFaderView.FadeImg.color = fadeColor;
				})
				.setOnComplete(() =>
				{
					action?.Invoke();
					LeanTween.value(gameObject, 1f, 0f, 0.5f)
					.setOnUpdate((float alpha) =>
					{
						fadeColor.a = alpha;
						cameraFaderView.FadeImg.color = fadeColor;
					})
					.setOnComplete(() =>
					{
						cameraFaderView.SetActive(false);
						isFading = false;
					});
				});
		}

		public void Blink(Action action)
		{
			isBlinking = true;

			cameraFaderView.SetActive(true);
			cameraFaderView.Fade.SetActive(false);
			cameraFaderView.Up.SetActive(true);
			cameraFaderView.Down.SetActive(true);

			Vector3 initPosUp = new Vector3(0, 15, 0);
			Vector3 initPosDown = new Vector3(0, -15, 0);
			cameraFaderView.UpTrans.localPosition = initPosUp;
			cameraFaderView.DownTrans.localPosition = initPosDown;

			float animationTime = 0.35f;
			float middleTime = 0.15f;

			// Both halves take 0.35 seconds to meet, and the action runs when the lower half
			// arrives. The return tweens start after 0.35 + 0.15 = 0.5 seconds, so the blink ends
			// at 0.85 seconds, when the overlay is hidden and isBlinking clears.
			LeanTween.moveLocal(cameraFaderView.Up, Vector3.zero, animationTime)
			.setEase(LeanTweenType.easeOutSine);
			LeanTween.moveLocal(cameraFaderView.Down, Vector3.zero, animationTime)
			.setEase(LeanTweenType.easeOutSine)
			.setOnComplete(() =>
			{
				action?.Invoke();
			});

			LeanTween.moveLocal(cameraFaderView.Up, initPosUp, animationTime)
			.setDelay(animationTime + middleTime)
			.setEase(LeanTweenType.easeOutSine);
			LeanTween.moveLocal(cameraFaderView.Down, initPosDown, animationTime)
			.setDelay(animationTime + middleTime)
			.setEase(LeanTweenType.easeOutSine)
			.setOnComplete(()=>
			{
				isBlinking = false;
				cameraFaderView.SetActive(false);
			});
		}
	}
}
