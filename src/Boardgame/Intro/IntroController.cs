/*
 * Drives the startup intro scene from its first frame to the lobby load. Awake sends the player
 * back to the boot scene if booting has not finished; otherwise it wires up both timeline
 * directors, their signal listeners, the avatar and a dummy hand-tracking controller, then starts
 * Initialize. Initialize waits for a stable frame rate and then either shows the consent popup or
 * goes straight to the connectivity check, and both paths end in StartIntro, which plays the full
 * or the skip timeline. The introState field chooses which input Update accepts and guards
 * SkipIntro and LoadLobbyScene, and the introEnds signal leads to a lobby load that fades out
 * before activating the new scene.
 */
namespace Boardgame.Intro {
	using Boardgame.IntroSequences;
	using Boardgame.NonVR.Ui;
	using Boardgame.Rendering;
	using Fidelity.UnityMisc;
	using NewsFlash;
	using Prototyping;
	using System;
	using System.Collections;
	using TMPro;
	using UnityEngine;
	using UnityEngine.Playables;
	using UnityEngine.Timeline;
	using UnityEngine.XR;
	
	public class IntroController : MonoBehaviour {
		/// <summary>
		/// States of the intro flow: Update reads them to pick which input applies, SkipIntro only
		/// acts in IntroPlayback, and LoadingLobby blocks a second lobby load.
		/// </summary>
		public enum IntroState {
			GDPR,
			IntroPlayback,
			Skipping,
			LoadingLobby,
			CheckInternetConnectivity,
		}
		
		/// <summary>
		/// PlayerPrefs key set to 1 once consent is accepted; 0 or absent makes Initialize show the
		/// popup.
		/// </summary>
		private const string prefIdGdpr					= "GdprAccepted";

		private const string handsPath					= "Hands";
		private const string logoPath					= "Intro/DemeoLogoSeperated";
		private const string logoTextPath				= "Intro/DemeoLogoSeperated/Logo";

		/// <summary>
		/// PlayerPrefs key that ShouldLoadTutorial sets to 1 the first time it returns true through
		/// it.
		/// </summary>
		const string prefIdTutorial = "IntroTutorialPassed";
			
		/// <summary>
		/// Culling mask captured in Awake and restored in StartIntro after Initialize has narrowed
		/// it.
		/// </summary>
		private int defaultMask;
		/// <summary>
		/// Counts boot redirects made by this instance; a second redirect from the same instance
		/// throws.
		/// </summary>
		private int startupCount;
		private ClickableButton acceptGdprButton;

		private NewsFlashInitializer newsFlashInitializer;
		
		private GameObject logoRoot;

		private IntroAvatar introAvatar;
		private IntroGdprPopup gdprPopup;
		private IntroInternetConnectivityPopup internetConnectivityPopup;

		[SerializeField]
		private LaserPointerConfig laserPointerConfig;

		[SerializeField]
		private float distanceFromCamera = 1.2f;

		[SerializeField]
		private float hieghtOffest = 0.4f;
		
		[SerializeField]
		private GameObject chapelSurroundings;

		[SerializeField]
		private TMP_Text loadingText;

		/// <summary>
		/// Starts at GDPR, the enum's zero value, until Initialize or a later step assigns it.
		/// </summary>
		private IntroState introState;

		[Header("Director signals")]
		[SerializeField]
		private SignalAsset introEnds;
		[SerializeField]
		private SignalAsset introDisableAll;

		private PlayableDirector introDirector;
		private PlayableDirector skipIntroDirector;
		private SignalReceiver introSignalReceiver;
		private SignalReceiver skipIntroSignalReceiver;

		[SerializeField]
		private string skippingIntroLocalizationKey = "Ui/loadingLevel/intro/skipIntroConfirmation";
		[SerializeField]
		private string introSkippedLocalizationKey = "Ui/loadingLevel/intro/skipIntroFinished";

		[Space]
		[Header("GDPR popup")]
		[Tooltip("Loads GDPR popup in specific distance and rotation from camera")]
		[SerializeField] 
		private bool adjustGdprToCamera;
		[SerializeField] 
		private IntroGdprPopup gdprPopupPrefab;
		[SerializeField]
		private IntroInternetConnectivityPopup internetConnectivityCheckPrefab;
		[Tooltip("GDPR popup is loaded always at the front of camera")]
		[SerializeField] 
		private bool adjustPopupRotation;

		[SerializeField]
		private bool holdForSkip;
		[SerializeField]
		private SkipStateController skipStateControllerPrefab;

		[SerializeField]
		private CameraFadeView cameraFadeView;

		/// <summary>
		/// Created only when holdForSkip is set; it then triggers SkipIntro through
		/// afterSkipAction.
		/// </summary>
		private SkipStateController skipStateController;
		
		private Camera introCamera;
		private CameraFadeController fadeController;
		private GameObject logoText;

		
		[SerializeField]
		private float initialAvatarHeightForSteamVR;

		[SerializeField]
		private GameObject handTrackingPrefab;
		
		/// <summary>
		/// Dummy controller added in Awake, injected into RG and handed to the avatar; destroyed
		/// when the lobby load starts.
		/// </summary>
		private BaseHandTrackingController handTrackingController;
		
		private void Awake()
		{
			this.introCamera = Camera.main;
			this.fadeController = new CameraFadeController(cameraFadeView);
			// Starts fully dark; Initialize fades in once the frame rate settles.
			this.fadeController.SetFadedOut();

			// Without a completed boot sequence the boot scene is loaded and all setup below is
			// skipped.
			if (!MotherbrainGlobalVars.BootSequenceCompleted)
			{
				if (this.startupCount > 0) throw new Exception("Invalid boot sequence!!!"); // might happen after building from unity.
				this.startupCount++;
				MotherbrainSceneUtil.LoadBootScene();
				MotherbrainGlobalVars.SelectedPlatform = MotherbrainPlatform.None;

				return;
			}

			newsFlashInitializer = Find.ComponentOrNull<NewsFlashInitializer>(gameObject);

			logoText = Find.ChildByName(this, logoTextPath);

			introDirector = Find.ComponentOnChild<PlayableDirector>(this, "Intro");
			// Kept disabled so the timeline cannot start on its own; StartIntro enables it and
			// plays it.
			introDirector.enabled = false;

			defaultMask = introCamera.cullingMask;

			skipIntroDirector = Find.ComponentOnChild<PlayableDirector>(this, "Intro/SkipIntroTimeline");
			introAvatar = Find.ComponentOnChild<IntroAvatar>(this, "PlayerIntro");

			if (MotherbrainGlobalVars.IsRunningOnSteamVR)
			{
				introAvatar.transform.localPosition = new Vector3(
					introAvatar.transform.localPosition.x,
					this.initialAvatarHeightForSteamVR,
					introAvatar.transform.localPosition.z);
			}
			// SetParent(null) keeps the world pose, so the SteamVR height set in local space just
			// above becomes the matching world position.
			introAvatar.transform.SetParent(null);

			logoRoot = Find.ChildByName(this, "Intro/ChapelObjects/LogoRoot");

			introSignalReceiver = introDirector.GetComponent<SignalReceiver>();
			skipIntroSignalReceiver = skipIntroDirector.GetComponent<SignalReceiver>();

			// Both directors report to the same two handlers, so the flow ends the same way
			// whether the full or the skip timeline runs; each handler later removes itself from
			// both receivers.
			introSignalReceiver.GetReaction(introEnds).AddListener(OnIntroEnds);
			introSignalReceiver.GetReaction(introDisableAll).AddListener(OnIntroDisableAll);

			skipIntroSignalReceiver.GetReaction(introEnds).AddListener(OnIntroEnds);
			skipIntroSignalReceiver.GetReaction(introDisableAll).AddListener(OnIntroDisableAll);
			
			// The controller gets InternalSetup, then Init, then goes into RG, and only then does
			// the avatar build its hand module with it.
			this.handTrackingController = gameObject.AddComponent<DummyHandTrackingController>();
			this.handTrackingController.InternalSetup();
			this.handTrackingController.Init();
			
			RG.InjectHandTrackingController(this.handTrackingController);
			
			// On non-VR platforms the avatar is not initialised, so no hand module is registered
			// here.
			if (!MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
			{
				this.introAvatar.Init(this.handTrackingController, this.laserPointerConfig.laserPointerConfigData);	
			} 

			StartCoroutine(Initialize());
		}

		private IEnumerator Initialize()
		{
			// Nothing is shown until PerformanceUtils reports a stable frame rate with these
			// parameters.
			yield return PerformanceUtils.WaitForStableFPS(2, 5f);

			// Narrows the camera to a fixed layer mask while the popup is up; StartIntro restores
			// defaultMask.
			introCamera.cullingMask = 33;
			
			if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
			{
				GlobalCanvasSystem.SetState(NonVrCanvasState.Intro);
			}
			
			// The popup appears when consent was never stored, or when the ShowGDPR config flag
			// forces it.
			if (PlayerPrefs.GetInt(prefIdGdpr, 0) == 0 || AlmeTo.Config.Bool("ShowGDPR"))
			{
				gdprPopup = Instantiate(gdprPopupPrefab);

				// Activated again in either branch: AdjustPopup activates it before placing it in
				// front of the camera, and the other branch places it at the logo root.
				gdprPopup.gameObject.SetActive(false);
				if (adjustGdprToCamera)
				{
					AdjustPopup(gdprPopup.transform);	
				}
				else
				{
					gdprPopup.gameObject.SetActive(true);
					gdprPopup.transform.SetPositionAndRotation(logoRoot.transform.position, logoRoot.transform.rotation);

				}
				acceptGdprButton = gdprPopup.GetComponentInChildren<ClickableButton>();
				acceptGdprButton.clickCallback = OnClickAcceptGdprButton;

				// In this state Update treats Space, or a mouse click on any button, as
				// acceptance.
				introState = IntroState.GDPR;
			}
			else
			{
				CheckInternetConnectivity();
			}

			// Runs on both paths, fading in over 0.4 seconds.
			fadeController.FadeIn(0.4f);
		}

		private void CheckInternetConnectivity()
 		{
			// Only NotReachable shows the popup; any other reachability value goes straight to the
			// intro.
			if (Application.internetReachability == NetworkReachability.NotReachable)
			{
				ShowInternetConnectivityPopup();
			}
			else
			{
				StartCoroutine(StartIntro());
			}
		}

		private void ShowInternetConnectivityPopup()
		{
			introState = IntroState.CheckInternetConnectivity;

			internetConnectivityPopup = Instantiate(internetConnectivityCheckPrefab);

			internetConnectivityPopup.gameObject.SetActive(false);
			
			ClickableButton acceptGdprButton = internetConnectivityPopup.okButton;
			// Subscribed with +=, whereas the consent button's callback is assigned outright.
			acceptGdprButton.clickCallback += OnClickInterConnectivityOK;

			// This logo-root placement is overwritten at once, because AdjustPopupTransform always
			// sets both position and rotation from the camera.
			internetConnectivityPopup.transform.SetPositionAndRotation(logoRoot.transform.position, logoRoot.transform.rotation);
			AdjustPopup(internetConnectivityPopup.transform);
		}

		private void OnClickInterConnectivityOK()
		{
			internetConnectivityPopup.gameObject.SetActive(false);
			StartCoroutine(StartIntro());
		}

		IEnumerator StartIntro()
		{
			if (newsFlashInitializer != null)
				newsFlashInitializer.InitializeNewsFlash();
			
			// A fade in progress or already finished is snapped back to dark, with one frame to
			// settle, before the mask changes.
			if (fadeController.State != CameraFadeController.FadeState.FadedOut)
			{
				fadeController.SetFadedOut();
				yield return null;
			}

			introCamera.cullingMask = defaultMask;

			yield return null;
			
			fadeController.FadeIn(0.4f);
			// The real-time wait matches the fade length, so playback starts once the fade-in has
			// finished, whatever the timeScale is.
			yield return new WaitForSecondsRealtime(0.4f);

			// In PVP the skip timeline plays directly and introState is left unchanged, so
			// SkipIntro and Update's skip input never act.
			if (MotherbrainGlobalVars.IsRunningPVP)
			{
				this.skipIntroDirector.enabled = true;
				this.skipIntroDirector.Play();
			}
			else
			{
				introDirector.enabled = true;
				introDirector.Play();

				introState = IntroState.IntroPlayback;
				
				// With holdForSkip, skipping goes through the spawned SkipStateController, and
				// Update's press-to-skip branch is switched off.
				if (this.holdForSkip)
				{
					SkipStepSettings skipStepSettings = new SkipStepSettings
					{
						afterSkipAction = () => SkipIntro(),
						standaloneSkipButton = KeyCode.Space,
						vrSkipButton = Button.A,
						handTrackingSkipButtonLeft = Button.LeftIndex,
						handTrackingSkipButtonRight = Button.RightIndex,
						introSkippedLocalizationKey = introSkippedLocalizationKey,
						skippingIntroLocalizationKey = skippingIntroLocalizationKey,
					};

					this.skipStateController = Instantiate(this.skipStateControllerPrefab);
					this.skipStateController.Initialize(skipStepSettings);
				}
			}
		}
		
		private void OnIntroDisableAll()
		{
			// Handles introDisableAll from either director by hiding the surroundings and the
			// avatar's hands, then unsubscribes from both receivers so it runs once.
			chapelSurroundings.SetActive(false);
			DisableHands();

			introSignalReceiver.GetReaction(introDisableAll).RemoveListener(OnIntroDisableAll);
			skipIntroSignalReceiver.GetReaction(introDisableAll).RemoveListener(OnIntroDisableAll);
		}

		private void OnIntroEnds()
		{
			// Unsubscribing from both receivers stops a later signal from the other director from
			// calling this again.
			introSignalReceiver.GetReaction(introEnds).RemoveListener(OnIntroEnds);
			skipIntroSignalReceiver.GetReaction(introEnds).RemoveListener(OnIntroEnds);

			LoadLobbyScene();
		}

		private void SkipIntro()
		{
			// Acts only during playback while the logo text is inactive; switching to Skipping
			// first makes repeated presses do nothing.
			if(introState == IntroState.IntroPlayback && !logoText.activeSelf)
			{
				introState = IntroState.Skipping;

				this.introDirector.paused += OnIntroDirectorPaused;
				// ShouldLoadTutorial marks the tutorial pref on its first true result, so the
				// later call in LoadLobbyScene keeps the result true through HasAutoStartTutorial.
				MotherbrainGlobalVars.HasAutoStartTutorial = ShouldLoadTutorial();
				introDirector.Pause();
			}
		}

		/// <summary>
		/// The skip timeline starts only after the main director reports the pause, and the handler
		/// removes itself so a later pause cannot restart it.
		/// </summary>
		private void OnIntroDirectorPaused(PlayableDirector director)
		{
			this.introDirector.paused -= OnIntroDirectorPaused;
			this.skipIntroDirector.Play();
		}

		private void DisableHands()
		{
			Find.ChildByName(introAvatar, handsPath).SetActive(false);
		}
		
		private void EnterLodingFreezeStep()
		{
			// Runs after the fade-out completes: it hides the logo and loading text and culls
			// every layer while the lobby scene activates.
			Find.ChildByName(this, logoPath).SetActive(false);
			loadingText.gameObject.SetActive(false);
			introCamera.cullingMask = 0;
		}

		void AdjustPopup(Transform popupTransform)
		{
			popupTransform.gameObject.SetActive(true);
			AdjustPopupTransform(popupTransform);
		}

		void AdjustPopupTransform(Transform popup)
		{
			// Places the popup distanceFromCamera along the camera's horizontal forward, or along
			// world -Z when adjustPopupRotation is off. The projected forward is not normalised,
			// so a tilted head brings the popup closer. Example: a level camera at (0,1.6,0)
			// facing +Z with the defaults gives a position of (0,1.2,1.2).
			var forward = adjustPopupRotation ? Vector3.ProjectOnPlane(introCamera.transform.forward, Vector3.up) : Vector3.back;
			
			Vector3 position = introCamera.transform.position + forward * distanceFromCamera;
			position.y -= hieghtOffest;

			var lookDirection = position - introCamera.transform.position;
			popup.position = position;

			// LookRotation aims the popup away from the camera, so only yaw is kept and 180
			// degrees turns it back to face the viewer; in the example, a look direction of
			// (0,-0.4,1.2) gives a yaw of 180.
			Vector3 rotation = Quaternion.LookRotation(lookDirection, Vector3.up).eulerAngles;
			rotation.x = rotation.z = 0;
			rotation.y += 180;
			popup.eulerAngles = rotation;
		}
		
		void OnClickAcceptGdprButton()
		{
			// Consent is handled once; the popup is hidden after acceptance.
			if (!gdprPopup.gameObject.activeSelf)
				return;

			// Saved at once so later launches skip the popup.
			PlayerPrefs.SetInt(prefIdGdpr, 1);
			PlayerPrefs.Save();

			gdprPopup.gameObject.SetActive(false);

			CheckInternetConnectivity();
		}

		private void LoadLobbyScene()
		{
			// Ignored once a load has begun; StartCoroutine runs LoadLobbySceneCor up to its first
			// yield, so LoadingLobby is set before this call returns.
			if(introState != IntroState.LoadingLobby)
			{
				MotherbrainGlobalVars.HasAutoStartTutorial = ShouldLoadTutorial();

				StartCoroutine(LoadLobbySceneCor());
			}
		}

		IEnumerator LoadLobbySceneCor()
		{
			Destroy(this.handTrackingController);
			
			introState = IntroState.LoadingLobby;
			if (introDirector.state == PlayState.Playing)
				introDirector.Stop();

			var loadingLobbyAsync = MotherbrainSceneUtil.LoadLobby();
			// Activation is held back so the scene switches only after the fade-out; with
			// activation off, Unity's progress stops at 0.9, which the loop below waits for.
			loadingLobbyAsync.allowSceneActivation = false;

			while (!loadingLobbyAsync.isDone)
			{
				if (loadingLobbyAsync.progress >= 0.9f)
				{
					bool faded = false;

					yield return PerformanceUtils.WaitForStableFPS(5, 1f);

					// The callback sets faded, and the loop below yields frames until it does.
					fadeController.FadeOut(() =>
					{
						faded = true;
					}, 0.5f, false);

					while(!faded)
					{
						yield return null;
					}
					
					EnterLodingFreezeStep();

					// Releasing activation lets the load finish, and the loop exits without
					// waiting for isDone.
					loadingLobbyAsync.allowSceneActivation = true;

					break;
				}
				yield return null;
			}
		}

		/// <summary>
		/// PVP never loads the tutorial and an already-set auto-start flag keeps it; otherwise it
		/// returns true once, recording the pref, and false after that.
		/// </summary>
		private bool ShouldLoadTutorial() {
			if (MotherbrainGlobalVars.IsRunningPVP)
				return false;
			if (MotherbrainGlobalVars.HasAutoStartTutorial)
				return true;
			if (PlayerPrefs.GetInt(prefIdTutorial, 0) == 0) {
				PlayerPrefs.SetInt(prefIdTutorial, 1);
				PlayerPrefs.Save();
				return true;
			}
			
			return false;
		}

		void Update()
		{
			// Only one branch runs per frame, chosen by introState; in GDPR state the Space check
			// comes before the mouse check.
			if(introState == IntroState.GDPR && Input.GetKeyUp(KeyCode.Space))
			{
				OnClickAcceptGdprButton();
			}
			else if(introState == IntroState.IntroPlayback && !holdForSkip)
			{
				if (Input.GetKeyUp(KeyCode.Space) || RG.Input.GetButton(Button.A, ButtonPhase.Released))
				{
					SkipIntro();
				}
			}
			else if(introState == IntroState.GDPR && Input.GetMouseButtonUp(0))
			{
				RaycastHit hit;
				// Any ClickableButton hit by the ray counts as acceptance, not only the popup's
				// own button.
				if (Physics.Raycast(introCamera.ScreenPointToRay(Input.mousePosition), out hit))
				{
					if(hit.collider.TryGetComponent<ClickableButton>(out ClickableButton button))
					{
						OnClickAcceptGdprButton();
					}
				}
			}
			else if (introState == IntroState.CheckInternetConnectivity && Input.GetMouseButtonUp(0))
			{
				RaycastHit hit;
				if (Physics.Raycast(introCamera.ScreenPointToRay(Input.mousePosition), out hit))
				{
					if (hit.collider.TryGetComponent<ClickableButton>(out ClickableButton button))
					{
						OnClickInterConnectivityOK();
					}
				}
			}
		}
	}
}
