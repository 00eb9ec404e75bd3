using System.Collections;
using Fidelity.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Boardgame.NonVR.Ui
{
	/// <summary>
	/// Shows a random background image and, when enabled, a random hint with animated loading dots;
	/// selections avoid repeating the previous pick when more than one option exists.
	/// </summary>
	public class NonVrLoadingView : MonoBehaviour
	{
		//how long the animation waits before transitioning between steps
		private float pauseTime = .3f;
		
		[SerializeField] private LocalizedText hintText;
		[SerializeField] private GameObject loadingTextGroup;
		[SerializeField] private TMP_Text loadingDots;
		[SerializeField] private Image[] images;
		[SerializeField] private string[] hints;
		
		// animation states that define what loading text will be displayed
		// we switch between them on a timer
		string[] animStates = { "...", "", ".", ".." };

		// what the animation is currently set to
		int animState = 0;

		int prevImage = -1;
		int prevHintId = -1;
		private CanvasGroup canvasGroup;

		void Awake()
		{
			canvasGroup = GetComponent<CanvasGroup>();
			// Calling OnDisable here hides every image at start so only the one chosen in OnEnable
			// becomes visible.
			OnDisable();
		}

		void OnEnable()
		{
			loadingDots.text = animStates[0];
			
			int imageId = -1;

			// Rerolls while the previous image comes up; with one image that image is kept. An
			// empty array makes this loop run forever.
			while (imageId == -1)
			{
				imageId = Random.Range(0, images.Length);
				if (imageId == prevImage && images.Length > 1)
				{
					imageId = -1;
				}
			}
			prevImage = imageId;
			images[imageId].gameObject.SetActive(true);

			if (GlobalCanvasSystem.ShowHintsDuringLoading)
			{
				int hintId = -1;

				// Same reroll rule as the images; an empty hints array loops forever.
				while (hintId == -1)
				{
					hintId = Random.Range(0, hints.Length);
					if (hintId == prevHintId && hints.Length > 1)
					{
						hintId = -1;
					}
				}
				prevHintId = hintId;
				hintText.ShowString(hints[hintId]);
				hintText.gameObject.SetActive(true);
				StartCoroutine(LoadingTextAnimation());
			}
			else
			{
				hintText.gameObject.SetActive(false);
				ShowStaticLoadingText();
			}
		}

		IEnumerator LoadingTextAnimation()
		{
			loadingTextGroup.SetActive(false);
			animState = 1;

			// the time an animation state (or a pause state) has been active for
			var animTime = Time.realtimeSinceStartup;

			while (gameObject.activeInHierarchy)
			{
				while (Time.realtimeSinceStartup - animTime < pauseTime)
				{
					// The dots stay hidden until the canvas group is almost fully faded in.
					loadingTextGroup.SetActive(canvasGroup.alpha > .9f);
					yield return null;
				}

				// animation goes from pause state to animation step whenever time passes
				// after these lines animTime adjusts to animation step
				loadingDots.text = animStates[animState];
				animState++;
				// number of steps per animation period is hard defined in animStates
				// we check animation step counter every time to loop it
				if (animState == animStates.Length)
				{
					// Wraps to 0, so the order is "", ".", "..", "...", then repeats.
					animState = 0;
				}
				animTime = Time.realtimeSinceStartup;
			}
		}

		void ShowStaticLoadingText()
		{
			if (!GlobalCanvasSystem.HideLoadingText)
			{
				loadingTextGroup.SetActive(true);
				loadingDots.text = animStates[0];
			}
			else
			{
				loadingTextGroup.SetActive(false);
			}
		}

		void OnDisable()
		{
			StopAllCoroutines();
			for (int i = 0; i < images.Length; i++)
			{
				images[i].gameObject.SetActive(false);
			}
		}
	}
}
