/*
 * Keeps one persistent component that owns the Steamworks API lifetime: Awake initialises the API
 * once per session, Update pumps its callbacks every frame, and OnDestroy shuts it down. The
 * static Instance getter creates the component on demand, so any static member that goes through
 * Instance can spawn it. IsRunning and IsSteamRunningOnSteamDeck check s_instance first and return
 * false when no manager exists. s_instance and s_EverInitialized are shared by all copies; Awake
 * destroys any second copy, and only the registered instance may shut the API down. Shutdown
 * destroys the manager and so reaches OnDestroy.
 */
using System;
using System.Text;
using AOT;
using Steamworks;
using UnityEngine;

namespace Boardgame
{
    [DisallowMultipleComponent]
    public class MotherbrainSteamManager : MonoBehaviour
    {
        /// <summary>
        /// Set only after SteamAPI.Init succeeds; Awake throws if a new manager finds it already
        /// true.
        /// </summary>
        protected static bool s_EverInitialized;

        protected static MotherbrainSteamManager s_instance;
        /// <summary>
        /// When none is registered, creates a GameObject carrying this component. AddComponent on
        /// the new active object runs Awake immediately, and Awake registers the component as
        /// s_instance. Reading Initialized or calling DisableCallbacks can therefore create the
        /// manager as a side effect.
        /// </summary>
        protected static MotherbrainSteamManager Instance
        {
            get
            {
                if (s_instance == null)
                {
                    return new GameObject("SteamManager_Motherbrain").AddComponent<MotherbrainSteamManager>();
                }
                else
                {
                    return s_instance;
                }
            }
        }

        protected bool m_bInitialized;
        public static bool Initialized
        {
            get { return Instance.m_bInitialized; }
        }

        /// <summary>
        /// Held in a field so the delegate handed to native code stays referenced while the hook is
        /// installed; OnEnable installs it only once.
        /// </summary>
        protected Steamworks.SteamAPIWarningMessageHook_t m_SteamAPIWarningMessageHook;
        /// <summary>
        /// Marked as a P/Invoke callback so AOT builds such as IL2CPP can call this static method
        /// from native code. Every message is logged as a warning, whatever its severity.
        /// </summary>
        [AOT.MonoPInvokeCallback(typeof(Steamworks.SteamAPIWarningMessageHook_t))]
        protected static void SteamAPIDebugTextHook(int nSeverity, StringBuilder pchDebugText)
        {
            Debug.LogWarning(pchDebugText);
        }

        /// <summary>
        /// Once true, Update stops running Steam callbacks; OnDestroy also sets it.
        /// </summary>
        private bool disableCallbacks;
        /// <summary>
        /// Goes through Instance, so it creates the manager if none exists yet.
        /// </summary>
        public static void DisableCallbacks()
        {
            Instance.disableCallbacks = true;
        }
        
        /// <summary>
        /// Set by OnApplicationQuit so Update stops pumping callbacks while the application closes.
        /// </summary>
        private bool isApplicationQuitting;

        // This should only ever actually be false on first run
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void InitOnPlayMode()
        {
            // Runs at subsystem registration, before any scene loads. Statics left from an earlier
            // play session therefore cannot block a new manager or trigger the
            // double-initialisation throw.
            s_EverInitialized = false;
            s_instance = null;
        }
        
        public static bool IsSteamRunningOnSteamDeck()
        {
            // Checks s_instance directly so the query never creates a manager; without an
            // initialised API it reports false.
            if (s_instance != null && Initialized)
            {
                return SteamUtils.IsSteamRunningOnSteamDeck();
            }
            return false;
        }

        public static void Shutdown()
        {
            // Destroy takes effect at the end of the frame; the resulting OnDestroy on the
            // registered instance calls SteamAPI.Shutdown.
            if (s_instance != null)
            {
                Destroy(Instance.gameObject);
            }
        }

        //
        // Summary:
        //     Checks if the local Steam client is currently running.
        public static bool IsRunning()
        {
            // Same guard as IsSteamRunningOnSteamDeck: no manager or a failed Init gives false,
            // and no manager is created.
            if (s_instance != null && Initialized)
            {
                return SteamAPI.IsSteamRunning();
            }

            return false;
        }

        protected virtual void Awake()
        {
            // Only one instance of SteamManager at a time!
            if (s_instance != null || disableCallbacks)
            {
                // The duplicate's OnDestroy finds it is not s_instance and returns, so the shared
                // API stays up.
                Destroy(gameObject);
                return;
            }
            // Registering here means later copies destroy themselves in Awake, even if this one
            // goes on to throw or fail Init.
            s_instance = this;

            if (s_EverInitialized)
            {
                // This is almost always an error.
                // The most common case where this happens is when SteamManager gets destroyed because of Application.Quit(),
                // and then some Steamworks code in some other OnDestroy gets called afterwards, creating a new SteamManager.
                // You should never call Steamworks functions in OnDestroy, always prefer OnDisable if possible.
                throw new System.Exception("Tried to Initialize the SteamAPI twice in one session!");
            }

            // We want our SteamManager Instance to persist across scenes.
            DontDestroyOnLoad(gameObject);

            // Both version checks only log; initialisation continues even when they fail.
            if (!Packsize.Test())
            {
                Debug.LogError("[Steamworks.NET] Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.", this);
            }

            if (!DllCheck.Test())
            {
                Debug.LogError("[Steamworks.NET] DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.", this);
            }

            try
            {
                // If Steam is not running or the game wasn't started through Steam, SteamAPI_RestartAppIfNecessary starts the
                // Steam client and also launches this game again if the User owns it. This can act as a rudimentary form of DRM.
                // See the Valve documentation for more information: https://partner.steamgames.com/documentation/bootstrap_launch
                AppId_t appId = new AppId_t(1837750);
                // Skipped in the editor. When Steam requests a relaunch the game quits and Init is
                // never attempted, leaving m_bInitialized false.
                if (!Application.isEditor && SteamAPI.RestartAppIfNecessary(appId))
                {
                    Application.Quit();
                    return;
                }
            }
            catch (System.DllNotFoundException e)
            { // We catch this exception here, as it will be the first occurrence of it.
                Debug.LogError("[Steamworks.NET] Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location. Refer to the README for more details.\n" + e, this);

                // Quitting here also leaves m_bInitialized false, so Update and the static queries
                // do nothing until the process ends.
                Application.Quit();
                return;
            }

            // Initializes the Steamworks API.
            // If this returns false then this indicates one of the following conditions:
            // [*] The Steam client isn't running. A running Steam client is required to provide implementations of the various Steamworks interfaces.
            // [*] The Steam client couldn't determine the App ID of game. If you're running your application from the executable or debugger directly then you must have a [code-inline]steam_appid.txt[/code-inline] in your game directory next to the executable, with your app ID in it and nothing else. Steam will look for this file in the current working directory. If you are running your executable from a different directory you may need to relocate the [code-inline]steam_appid.txt[/code-inline] file.
            // [*] Your application is not running under the same user account as the Steam client. Refer to the Valve documentation for information on how to resolve this issue.
            // [*] Ensure that you own a license for the App ID on the currently active Steam account. Your game must show up in your Steam library.
            // [*] Your App ID is not completely set up, i.e. in Release State: Unavailable, or it's missing default packages.
            // Valve's documentation for this is located here:
            // https://partner.steamgames.com/documentation/bootstrap_launch
            m_bInitialized = Steamworks.SteamAPI.Init();
            // On failure s_EverInitialized stays false, and Update, IsRunning and
            // IsSteamRunningOnSteamDeck all fall back to doing nothing or returning false.
            if (!m_bInitialized)
            {
                Debug.LogError("[Steamworks.NET] SteamAPI_Init() failed. Refer to Valve's documentation or the comment above this line for more information.", this);

                return;
            }

            s_EverInitialized = true;
        }

        // This should only ever get called on first load and after an Assembly reload, You should never Disable the Steamworks Manager yourself.
        protected virtual void OnEnable()
        {
            // An assembly reload clears static fields while this persistent object survives, so it
            // re-registers itself here.
            if (s_instance == null)
            {
                s_instance = this;
            }

            // No warning hook is installed without a working API.
            if (!m_bInitialized)
            {
                return;
            }
            
            if (m_SteamAPIWarningMessageHook == null)
            {
                // Set up our callback to receive warning messages from Steam.
                // You must launch with "-debug_steamapi" in the launch args to receive warnings.
                m_SteamAPIWarningMessageHook = new Steamworks.SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
                Steamworks.SteamClient.SetWarningMessageHook(m_SteamAPIWarningMessageHook);
            }
        }

        // OnApplicationQuit gets called too early to shutdown the SteamAPI.
        // Because the SteamManager should be persistent and never disabled or destroyed we can shutdown the SteamAPI here.
        // Thus it is not recommended to perform any Steamworks work in other OnDestroy functions as the order of execution can not be garenteed upon Shutdown. Prefer OnDisable().
        protected virtual void OnDestroy()
        {
            // Copies destroyed in Awake reach here without being s_instance and must not shut down
            // the API owned by the registered one.
            if (s_instance != this)
            {
                return;
            }

            // Callbacks are stopped and the slot cleared before Shutdown. A later Instance access
            // therefore builds a fresh manager, whose Awake throws if the API was already
            // initialised this session.
            disableCallbacks = true;
            s_instance = null;
            if (!m_bInitialized)
            {
                return;
            }

            Steamworks.SteamAPI.Shutdown();
        }

        protected virtual void Update()
        {
            // Every condition must allow it: an initialised API, callbacks not disabled,
            // Steamworks.NET's CallbackDispatcher ready, and no quit in progress.
            if (!m_bInitialized || disableCallbacks || !CallbackDispatcher.IsInitialized || isApplicationQuitting)
            {
                return;
            }

            // Run Steam client callbacks
            Steamworks.SteamAPI.RunCallbacks();
        }

        void OnApplicationQuit()
        {
            // Unity calls this before objects are destroyed on quit, so Update skips RunCallbacks
            // during teardown.
            isApplicationQuitting = true;
        }
    }
}
