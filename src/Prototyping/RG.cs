/*
 * Static hub for input, hand tracking, VR mode, the scene camera, coroutines and logging.
 * InitializeAll first builds a hidden GameObject that carries a ticker and a coroutine runner. It
 * then picks an input module from platform flags, installs the dummy hand tracking, sets VR mode
 * and hooks scene callbacks. Each tick from that ticker updates input, then hand tracking, then
 * OnTickListener subscribers. Destroy unhooks the scene callbacks, disposes the modules and
 * destroys the holder, and the persistent-component and coroutine helpers depend on that holder
 * existing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Modding;
using Boardgame.SteamVR;
using Prototyping.Internals;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.XR;

namespace Prototyping
{
	public static class RG
	{
		public static bool HasModalTextInput = false;
		static IRGInputModule input;
		static IHandTrackingModule handTracking;

		public delegate void emptyCallback();

		/// <summary>
		/// Runs on first use of RG. The log subscription can fire on any thread and forwards each
		/// message to whichever file listener is set at that moment, so a listener can be installed
		/// or removed later.
		/// </summary>
		static RG()
		{
			Log("RG static constructor called");
			Application.logMessageReceivedThreaded += (message, stacktrace, type) =>
			{
				logToFile?.LogMessageReceived(message, stacktrace, type);
			};
		}

		/// <summary>
		/// Get the underlying generic input source
		/// Might be a desktop, openxr or other input implementation
		/// </summary>
		public static RGInput Input => input;

		public static event emptyCallback OnVrModeChanged;

		public static event Action OnTickListener;
		public static event System.Action<bool> OnApplicationFocusListener;
		public static event System.Action OnApplicationQuitListener;

		static GameObject scriptHolder;

		public static void Initialize_Ticker_CoroutineRunner()
		{
			// When the active scene has no root objects, this step is skipped, which leaves
			// scriptHolder and coroutineRunner null so that the component and coroutine helpers
			// throw.
			if (SceneManager.GetActiveScene().GetRootGameObjects().Length != 0)
			{
				scriptHolder = new GameObject("RG-internals");
				scriptHolder.hideFlags = HideFlags.DontSave;
				scriptHolder.AddComponent<DontDestroyOnLoad>();
				var ticker = scriptHolder.AddComponent<Ticker>();

				ticker.onTick = Tick;
				ticker.onApplicationFocus = b =>
				{
					OnApplicationFocusListener?.Invoke(b);
				};
				ticker.onApplicationQuit = () =>
				{
					OnApplicationQuitListener?.Invoke();
				};
				coroutineRunner = scriptHolder.AddComponent<CoroutineRunner>();
			}
		}

		public static void Initialize_Modding_Input_DummyHandtracking_VRMode_SceneLoaderCallbacks()
		{
			Log("RG.Initialize called");

			ModdingAPI.OnEarlyInit();

			// The platform flags are checked in order and the first true one picks the module;
			// when none is set, OpenXR input is used.
			if (MotherbrainGlobalVars.IsRunningOnQuestOrRift)
			{
				input = new OpenXRInput();
			}
			else if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
			{
				input = new DesktopInput();
			}
			else if (MotherbrainGlobalVars.IsRunningOnSteamVR)
			{
				input = new SteamVRInput();
			}
			else
			{
				input = new OpenXRInput();
			}

			handTracking = new DummyHandTracking();

			// Non-VR platforms keep VR off without probing, because vrMode starts false and this
			// call returns early. Otherwise VR mode follows whether an XR display subsystem is
			// already running.
			if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
			{
				SetVrMode(false);
			}
			else
			{
				SetVrMode(XRDeviceIsPresent());
			}

			SceneManager.sceneLoaded += OnSceneLoaded;
			SceneManager.sceneUnloaded += OnSceneUnLoaded;

			// sceneLoaded does not fire for the scene that is already active, so the handler is
			// called directly to fetch that scene's camera.
			OnSceneLoaded(SceneManager.GetActiveScene(), LoadSceneMode.Single);
		}

		public static void InitializeAll()
		{
			Initialize_Ticker_CoroutineRunner();
			Initialize_Modding_Input_DummyHandtracking_VRMode_SceneLoaderCallbacks();
		}

		static bool XRDeviceIsPresent()
		{
			Log("XRDeviceIsPresent()");
			List<XRDisplaySubsystem> xrDisplaySubsystems = new List<XRDisplaySubsystem>();
			SubsystemManager.GetInstances(xrDisplaySubsystems);
			foreach (var xrDisplay in xrDisplaySubsystems)
			{
				if (xrDisplay.running)
				{
					Log("XRDeviceIsPresent() => true");
					return true;
				}
			}

			Log("XRDeviceIsPresent() => false");
			return false;
		}

		/// <summary>
		/// Also disposes shared audio and destroys abilities; log listeners are released separately
		/// by DisposeLoggers.
		/// </summary>
		public static void Destroy()
		{
			SceneManager.sceneLoaded -= OnSceneLoaded;
			SceneManager.sceneUnloaded -= OnSceneUnLoaded;

			handTracking?.Dispose();
			handTracking = null;
			input = null;
			Boardgame.MotherbrainAudio.Dispose();
			Boardgame.BoardEntities.Abilities.AbilityFactory.DestroyAbilities();
			UnityEngine.Object.Destroy(scriptHolder);
			scriptHolder = null;
		}

		/// <summary>
		/// Null-conditional calls let ticks arrive before initialization or after Destroy without
		/// failing, and listeners run after both modules have updated.
		/// </summary>
		public static void Tick()
		{
			input?.Tick();
			handTracking?.Tick();
			OnTickListener?.Invoke();
		}

		/// <summary>
		/// Components added here live on the holder and share its lifetime. Removal goes through
		/// Object.Destroy, which is deferred, so GetScenePersistantComponent can still find the
		/// component until the end of the frame.
		/// </summary>
		public static T AddScenePersistantComponent<T>() where T : Component
		{
			return scriptHolder.AddComponent<T>();
		}

		public static void RemoveScenePersistantComponent<T>() where T : Component
		{
			UnityEngine.Object.Destroy(scriptHolder.GetComponent<T>());
		}

		public static T GetScenePersistantComponent<T>() where T : Component
		{
			return scriptHolder.GetComponent<T>();
		}

		static CoroutineRunner coroutineRunner;

		public static Coroutine StartCoroutine(IEnumerator coroutine)
		{
			return coroutineRunner.StartCoroutine(coroutine);
		}

		public static void StopCoroutine(IEnumerator coroutine)
		{
			coroutineRunner.StopCoroutine(coroutine);
		}

		public static void StopCoroutine(Coroutine coroutine)
		{
			coroutineRunner.StopCoroutine(coroutine);
		}

		/// <summary>
		/// Does nothing for a null handle. Otherwise it stops the coroutine and clears the caller's
		/// variable, so a second call does nothing.
		/// </summary>
		public static void StopCoroutineAndNullify(ref Coroutine coroutine)
		{
			if (coroutine != null)
			{
				StopCoroutine(coroutine);
				coroutine = null;
			}
		}

		/// <summary>
		/// Empty MonoBehaviour whose instance on the holder runs the coroutines started through RG.
		/// </summary>
		public class CoroutineRunner : MonoBehaviour
		{
		}

		public static void SetInputModule(IRGInputModule inputModule)
		{
			input = inputModule;
		}

		/// <summary>
		/// Disposes the previous module before replacing it, so RG owns the new one until the next
		/// swap or Destroy; SetInputModule only swaps the reference.
		/// </summary>
		public static void SetHandTrackingModule(IHandTrackingModule module)
		{
			handTracking?.Dispose();
			handTracking = module;
		}

		static Camera sceneCamera = null;

		public static void ChangeActiveSceneCamera(Camera cam)
		{
			sceneCamera = cam;
		}

		public static Camera ActiveCamera => sceneCamera;

		#region Loggers
		static ILogToFileListener logToFile = null;

		public static void MakeDebugLoggerAsync()
		{
			// Wraps the current handler once; the type check stops repeated calls from nesting
			// wrappers.
			if (Debug.unityLogger.logHandler is AsyncLogHandler == false)
			{
				Debug.unityLogger.logHandler = new AsyncLogHandler(Debug.unityLogger.logHandler);
			}
		}

		public static void SetLogToFile(ILogToFileListener logToFile)
		{
			RG.logToFile = logToFile;
		}

		public static void DisposeLoggers()
		{
			// Clearing the field before Dispose means log callbacks that read it afterwards skip
			// the listener.
			var localRef = logToFile;
			logToFile = null;
			localRef?.Dispose();

			// Puts the wrapped handler back before disposing the async one, so later logs go
			// directly to the original handler.
			if (Debug.unityLogger.logHandler is AsyncLogHandler asyncLogHandler)
			{
				Debug.unityLogger.logHandler = asyncLogHandler.UnderlyingLogger;
				asyncLogHandler.Dispose();
			}
		}

		public static void SaveLogFileAllClients()
		{
			logToFile?.ProduceLogFileForAllClients();
		}

		public static void SaveLogFile()
		{
			logToFile?.ProduceLogFile();
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Log(string message)
		{
			Debug.Log(message);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Log(string category, string message)
		{
			Debug.Log("[" + category + "] " + message);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void LogWarn(string message)
		{
			// Warnings and errors get a colored prefix through Unity rich-text tags; the category
			// overloads insert "[category]" after it.
			Debug.LogWarning("<color=yellow>WARNING!</color> " + message);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void LogWarn(string category, string message)
		{
			Debug.LogWarning("<color=yellow>WARNING!</color> [" + category + "] " + message);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void LogError(string message)
		{
			Debug.LogError("<color=red>ERROR!</color> " + message);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void LogError(string category, string message)
		{
			Debug.LogError("<color=red>ERROR!</color> [" + category + "] " + message);
		}
		#endregion

		/// <summary>
		/// Throws if no input module is set yet, unlike Tick, which tolerates a missing module.
		/// </summary>
		public static bool GetButton(Button btn, ButtonPhase phase)
		{
			return input.GetButton(btn, phase);
		}

		#region VR Mode
		/// <summary>
		/// A call with the current mode returns early without touching subsystems or raising
		/// OnVrModeChanged. Otherwise every XR display subsystem is started or stopped, and
		/// automatic XR tracking of the scene camera is disabled when leaving VR.
		/// </summary>
		public static void SetVrMode(bool mode)
		{
			if (VrMode == mode)
			{
				return;
			}

			vrMode = mode;

			List<XRDisplaySubsystem> xrDisplaySubsystems = new List<XRDisplaySubsystem>();
			SubsystemManager.GetInstances(xrDisplaySubsystems);
			foreach (var xrDisplay in xrDisplaySubsystems)
			{
				if (vrMode)
				{
					xrDisplay.Start();
				}
				else
				{
					xrDisplay.Stop();
				}
			}

			if (sceneCamera != null)
			{
				XRDevice.DisableAutoXRCameraTracking(sceneCamera, !vrMode);
			}

			OnVrModeChanged?.Invoke();
		}

		private static bool vrMode = false;

		public static bool VrMode => vrMode;
		#endregion

		#region Scene

		private static void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, LoadSceneMode loadedMode)
		{
			Log("OnSceneLoaded " + scene.name);
			TryFetchSceneCamera();
		}

		/// <summary>
		/// Only fills an empty slot, so a camera set through ChangeActiveSceneCamera persists
		/// across scene loads. A destroyed camera compares equal to null in Unity and is replaced.
		/// </summary>
		public static void TryFetchSceneCamera()
		{
			if (sceneCamera == null)
			{
				sceneCamera = Camera.main;
			}
		}

		private static void OnSceneUnLoaded(UnityEngine.SceneManagement.Scene scene)
		{
			Log("OnSceneUnloaded " + scene.name);
		}
		#endregion

		#region HandTracking
		public static Ray GetPointerRay(HandType handType)
		{
			return handTracking.GetPointerRay(handType);
		}

		/// <summary>
		/// In VR, a click is the release of A or X, chosen by hand flags: Left picks X, Right picks
		/// A, and a value with neither flag accepts either button. Left is tested first, so a value
		/// with both flags uses X. Outside VR, a click is the left mouse button coming up this
		/// frame.
		/// </summary>
		public static bool GetClicked(HandType handType = HandType.Dominant)
		{
			if (VrMode)
			{
				var clickedA = input.GetButton(Button.A, ButtonPhase.Released);
				var clickedX = input.GetButton(Button.X, ButtonPhase.Released);
				if ((handType & HandType.Left) != 0)
				{
					return clickedX;
				}
				else if ((handType & HandType.Right) != 0)
				{
					return clickedA;
				}
				else
				{
					return clickedA || clickedX;
				}
			}
			else
			{
				return UnityEngine.Input.GetMouseButtonUp(0);
			}
		}

		public static HandId GetHand(HandType hand)
		{
			// Returns a default HandId when the module reports no hand, which is every call while
			// DummyHandTracking is installed.
			return handTracking.HasHand(hand) ? handTracking.GetHand(hand) : default;
		}

		public static HandTracking GetHandTracking()
		{
			return handTracking;
		}
		#endregion

		/// <summary>
		/// Throws if no input module has been chosen yet, whereas ResetHandTrackingController
		/// tolerates a missing module.
		/// </summary>
		public static void InjectHandTrackingController(BaseHandTrackingController handTrackingController)
		{
			input.Init(handTrackingController);
		}

		public static void ResetHandTrackingController()
		{
			input?.Reset();
		}
	}
}
