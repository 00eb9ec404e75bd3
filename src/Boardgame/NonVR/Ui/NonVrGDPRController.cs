/*
 * Shows the data-consent popup and, once the user accepts, stores that acceptance in PlayerPrefs
 * and fades the screen away. AnimateGdprView starts the sequence: it wires the accept button, and
 * FadeInAnimation fades the stretch overlay to transparent before the menu submit input is hooked.
 * Both the button and the submit input call OnSubmit. OnSubmit stores acceptance once, decides
 * whether the tutorial should auto-start and runs FadeOutAnimation. FadeOutAnimation finally
 * deactivates this object, and OnDisable then drops the submit subscription.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Boardgame;
using DataKeys;
using Boardgame.NonVR.Ui;
using Boardgame.Ui;
using Fidelity;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Boardgame.NonVR.Ui
{
	public class NonVrGDPRController : MonoBehaviour
	{
		[SerializeField] internal NonVrButton acceptButton;
		[SerializeField] private CanvasGroup popupGroup;
		[SerializeField] private GameObject popupObject;
		[SerializeField] private GameObject controlPrompt;
		[SerializeField] private Image stretchOverlayImage;
		[SerializeField] private DefaultSelection defaultSelection;
		[SerializeField] private float fadeInDelayTime = 0.5f;
		[SerializeField] private float fadeInTime = 0.5f;
		[SerializeField] private float fadePopupOutTime = 0.5f;
		[SerializeField] private float fadeScreenOutTime = 0.5f;

		/// <summary>
		/// Read from PlayerPrefs in Awake; once it is true, AcceptGDPR does nothing, so a stored
		/// acceptance turns later submits into no-ops.
		/// </summary>
		private bool gdprAccepted;
		/// <summary>
		/// Set once by AdvanceToGame, so a second call cannot start a second fade-out.
		/// </summary>
		private bool advancingToGame;
		private int lastLinkID = -1;
		/// <summary>
		/// Passed to LeanTween as the per-frame callback for both overlay fades; AnimateGdprView
		/// adds SetOverlayImageColor to it.
		/// </summary>
		private Action<Color> updateOverlayColor;

		public const string prefIdGdpr = "GdprAccepted"; 		// PlayerPref ID for storing whether the user has pressed the Accept button.
		public const string prefIdTutorial = "IntroTutorialPassed"; // PlayerPref ID for storing whether the tutorial has been completed. Used to start the tutorial the first time the user presses the Accept button.

		private void Awake()
		{
			// Load gdpr state from pref data:
			gdprAccepted = PlayerPrefs.GetInt(prefIdGdpr, 0) != 0;
		}

		public void AnimateGdprView()
		{
			// Button clicks can accept as soon as this runs, while submit input is only hooked
			// after the fade-in has finished.
			acceptButton.clickCallback = OnSubmit;
			updateOverlayColor += SetOverlayImageColor;
			StartCoroutine(FadeInAnimation());
		}

		private void OnDisable()
		{
			// Pairs with the subscription in OnFadeInComplete; the deactivation at the end of
			// FadeOutAnimation also leads here.
			NonVrInput.Instance.InputSystem.Menu.submit.performed -= OnSubmit;
		}

		private void OnSubmit()
		{
			AcceptGDPR();
		}

		private void AcceptGDPR()
		{
			if(gdprAccepted == false)
			{
				PlayerPrefs.SetInt(prefIdGdpr, 1);
				PlayerPrefs.Save();
				gdprAccepted = true;

				AdvanceToGame();
			}
		}

		private void AdvanceToGame()
		{
			if(advancingToGame == false)
			{
				advancingToGame = true;

				// ShouldLoadTutorial writes the tutorial pref as a side effect, and the
				// advancingToGame guard keeps it to one call per run.
				MotherbrainGlobalVars.HasAutoStartTutorial = ShouldLoadTutorial();
				StartCoroutine(FadeOutAnimation());
			}
		}

		private bool ShouldLoadTutorial()
		{
			// PVP is detected either by the global flag or by an active scene name containing
			// "PVP"; both skip the tutorial without touching its pref.
			if(MotherbrainGlobalVars.IsRunningPVP || SceneManager.GetActiveScene().name.Contains("PVP"))
			{
				return false;
			}

			// Start the tutorial the first time the user presses the Accept button.
			if(PlayerPrefs.GetInt(prefIdTutorial, 0) == 0)
			{
				// The tutorial is marked as passed as soon as it is chosen, so only the first call
				// that gets here returns true.
				PlayerPrefs.SetInt(prefIdTutorial, 1);
				PlayerPrefs.Save();

				return true;
			}

			return false;
		}

		public bool IsGDPRAccepted()
		{
			return gdprAccepted;
		}

		public float GetDelayAfterGDPRAccepted()
		{
			// Matches the two waits in FadeOutAnimation; with the default values this is 0.5 + 0.5
			// = 1 second.
			return fadePopupOutTime + fadeScreenOutTime;
		}

		private IEnumerator FadeInAnimation()
		{
			stretchOverlayImage.gameObject.SetActive(true);

			// The overlay stays at its current colour for fadeInDelayTime before fading, so it
			// covers the popup until then.
			yield return new WaitForSeconds(fadeInDelayTime);

			Color fromColor = stretchOverlayImage.color;
			Color toColor = fromColor;
			// Only alpha changes, so the overlay keeps its tint while fading from its current
			// alpha to fully transparent.
			toColor.a = 0;

			LeanTween.value(stretchOverlayImage.gameObject, updateOverlayColor, fromColor, toColor, fadeInTime)
					 .setOnComplete(OnFadeInComplete);
		}

		private void OnFadeInComplete()
		{
			NonVrInput.Instance.InputSystem.Menu.submit.performed += OnSubmit;
			// Focus and submit handling start only once the popup is fully visible.
			defaultSelection.ApplyDefaultSelectable(false);
		}

		private IEnumerator FadeOutAnimation()
		{
			controlPrompt.SetActive(false);

			Color fromColor = stretchOverlayImage.color;
			Color toColor = fromColor;
			// The overlay returns to opaque over the popup; after the same duration the popup is
			// hidden and the whole group fades out.
			toColor.a = 1;

			LeanTween.value(stretchOverlayImage.gameObject, updateOverlayColor, fromColor, toColor, fadePopupOutTime);

			yield return new WaitForSeconds(fadePopupOutTime);

			popupObject.SetActive(false);

			LeanTween.alphaCanvas(popupGroup, 0, fadeScreenOutTime);

			yield return new WaitForSeconds(fadeScreenOutTime);

			// Deactivating this object triggers OnDisable, which unsubscribes OnSubmit.
			gameObject.SetActive(false);
		}

		private void SetOverlayImageColor(Color newColor)
		{
			stretchOverlayImage.color = newColor;
		}
	}
}
