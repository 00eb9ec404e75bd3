/*
 * Boots the game scene in stages. Awake checks the boot sequence, publishes the common registry,
 * picks the level sequence, blanks the main camera and starts InitializeCoroutine. That coroutine
 * sets up logging, game data, audio, social, player data, user settings, achievements, haptics and
 * version validation. It then waits until both player data and user settings have called back, and
 * calls InitializeGame. InitializeGame instantiates registries and UI, collects StartupBehaviour
 * components in a list, wires them and many plain controllers into one shared GameContext and a
 * GameStateMachine, then runs InternalSetup, SetGameContext and Init over the list. Start polls
 * isStartupFinished, restores the camera, syncs cloud data, applies fetched configuration and
 * sends the state machine to the menu state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Boardgame.Achievements;
using Boardgame.AIDirector;
using Boardgame.AmbientEvents;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.BoardgameActions;
using Boardgame.CloudData;
using Boardgame.Haptic;
using Boardgame.Modding;
using Boardgame.NonVR;
using Boardgame.NonVR.CameraControl;
using Boardgame.NonVR.CardShop;
using Boardgame.NonVR.Cards;
using Boardgame.NonVR.CharacterControl;
using Boardgame.NonVR.Cursor;
using Boardgame.NonVR.DiceHandling;
using Boardgame.NonVR.Effects.Dissolve;
using Boardgame.NonVR.PrefabRegistries;
using Boardgame.NonVR.Ui;
using Boardgame.OculusUtil;
using Boardgame.PrefabRegistries;
using Boardgame.PVP;
using Boardgame.PVP.MapVote;
using Boardgame.PVP.Progression;
using Boardgame.Rendering;
using Boardgame.Ui;
using Boardgame.Ui.LobbyMenu;
using Boardgame.Unlockables;
using Boardgame.UserAdjustableSettings;
using ExternalMatchmaking;
using Fidelity.UnityMisc;
using Photon.Pun;
using Photon.Voice.PUN;
using Prototyping;
using Prototyping.Logging;
using UnityEngine;
using UnityEngine.SceneManagement;
using Boardgame.Board;
using Boardgame.Cards;
using Boardgame.LevelLoading;
using Boardgame.Networking;
using Boardgame.PlayerData;
using Boardgame.SerializableEvents;
using Boardgame.Social;
using Boardgame.Testing;
using DarkTonic.MasterAudio;
using Fidelity.Singleton;
using Localization;
using Unity.Mathematics;
using VersionValidation;
using Application = UnityEngine.Application;
using NewsFlash;

namespace Boardgame
{
    /// <summary>
    /// Most components created during startup are added to this component's own GameObject, and
    /// most instantiated registries are parented to its transform.
    /// </summary>
    public class GameStartup : MonoBehaviour
    {
        /// <summary>
        /// InitializeGame adds the avatar controller to this GameObject instead of to the startup
        /// object.
        /// </summary>
        [SerializeField]
        private GameObject avatarsPrefab;

        /// <summary>
        /// Copied into the game context unchanged during InitializeGame.
        /// </summary>
        [SerializeField]
        private ARAbstractionManagerData arAbstractionManagerData;

        /// <summary>
        /// InitializeGame instantiates this under this transform, and only that instance is stored
        /// in prefabRegistry and the context. The card shop GUI and some non-VR views are read from
        /// the static PrefabRegistry.Instance instead.
        /// </summary>
        [Header("Prefab registry settings"), SerializeField]
        private PrefabRegistry prefabRegistryPrefab;

        /// <summary>
        /// Handed to ShaderWarmup. Its WarmupShaders runs near the end of InitializeGame against
        /// the combination of scenes loaded at that moment.
        /// </summary>
        [SerializeField]
        private ShaderWarmupMaterialList materialRegistry;

        /// <summary>
        /// Awake assigns this to CommonRegistry.Instance before anything else reads it. It also
        /// supplies the level sequence, sound config, default user settings, haptic registries,
        /// ability list, effect configs and many prefabs.
        /// </summary>
        [SerializeField]
        private CommonRegistry commonRegistry;

        /// <summary>
        /// Default registry returned by GetQualitySpecificRegistry when highDefOnly is false. It
        /// always supplies the vfx mappings, POI arrows, the NPC interaction button and tile
        /// effects, even in PVP.
        /// </summary>
        [SerializeField]
        private QualitySpecificRegistry qualitySpecificRegistry;

        [SerializeField]
        private QualitySpecificRegistry quest2QualityRegistry;

        /// <summary>
        /// GetQualitySpecificRegistry returns this when highDefOnly is true, which startup requests
        /// whenever IsRunningPVP is set. Board piece mappings, the dice registry and the cosmetics
        /// registry then come from here instead of the default registry.
        /// </summary>
        [SerializeField]
        private QualitySpecificRegistry pvpHighResSettings;

        /// <summary>
        /// When assigned, this overrides the platform choice between the VR and non-VR haptic
        /// registries. The override applies both to the haptic module and to the instantiated
        /// haptic registry.
        /// </summary>
        [SerializeField]
        private HapticRegistry hapticRegistryPrefabOverride;

        /// <summary>
        /// Stored on the context and also handed to the lobby menu controller through
        /// SetDemoConfig.
        /// </summary>
        [Header("Level sequence for demo version of the game"), SerializeField]
        private DemoVersionConfiguration demoVersionConfiguration;

        /// <summary>
        /// Only read on non-VR platforms, where it provides RuntimeDefaultGraphicsSettings to the
        /// non-VR user settings controller.
        /// </summary>
        [Header("Non VR settings - should be empty on VR platform"), SerializeField]
        private NonVrSettings nonVrSettings;
        /// <summary>
        /// Stored on the non-VR context as the reference itself, without being instantiated. Its
        /// view prefabs are spawned onto the global canvas.
        /// </summary>
        [SerializeField]
        private NonVrPrefabRegistry nonVrPrefabRegistryPrefab;

        /// <summary>
        /// Created in Awake only after the boot sequence check passes, and filled step by step
        /// through both init methods. It stays null on the early-return path, which is why Update
        /// and OnDestroy guard against null.
        /// </summary>
        private GameContext gameContext;

        /// <summary>
        /// A non-null value switches startup into PVP mode. That mode overrides the level sequence
        /// if one is set, empties the achievement list, builds PVP room sessions, instantiates PVP
        /// views and timers, forces a locale and runs InitializeUnlocks. Null means the standard
        /// mode.
        /// </summary>
        [Header("PVP Beta Congifuration"), SerializeField]
        private PVPConfiguration pvpConfiguration;

        /// <summary>
        /// Instances created in InitializeGame and kept for the lifetime of this component.
        /// </summary>
        private PrefabRegistry prefabRegistry;
        private AbilityRegistry abilityRegistry;
        private DiceRegistry diceRegistry;

        /// <summary>
        /// Added as a component near the end of InitializeGame. It is linked with the state machine
        /// in both directions.
        /// </summary>
        private Lobby lobby;

        /// <summary>
        /// Static, so its value survives scene loads within the same process. It counts how often
        /// Awake has redirected to the boot scene while the boot sequence was incomplete.
        /// </summary>
        private static int startupCount = 0;

        /// <summary>
        /// Real-time timestamp of the previous Update, pause or focus change. MonitorLargeFrameTime
        /// subtracts it from the current time to get the frame duration.
        /// </summary>
        private double lastFrameTime;

        /// <summary>
        /// Scene objects found by path in InitializeGame and forwarded to the context. The
        /// basement's starting position and rotation are saved alongside them.
        /// </summary>
        private GameObject basementGameObject;
        private BoundsCollision tableCollision;
        private GameObject tableLegsGameObject;
        private const string LOG_TAG = "GameStartup";

        /// <summary>
        /// Set true as the last step of InitializeGame. Start polls it once per frame before
        /// running its post-startup work.
        /// </summary>
        private bool isStartupFinished;

        private StringToRoomCode stringToRoomCode;

        /// <summary>
        /// Built from the default quality registry's vfx mappings even in PVP, because it is
        /// requested with highDefOnly false.
        /// </summary>
        private VFXRegistry vfxRegistry;
        private HapticRegistry hapticRegistry;

        /// <summary>
        /// Null until InitializeGame builds it, so Update's null-conditional Tick does nothing
        /// while the coroutine is still waiting for loads.
        /// </summary>
        public GameStateMachine gameStateMachine;

        /// <summary>
        /// Only created in PVP mode by InitializeUnlocks. Both stay null in the standard mode.
        /// </summary>
        public UnlockHandler unlockHandler;
        public KeyChecker keyChecker;

        /// <summary>
        /// Assigned at the very start of Awake, before the boot check, so it is set even when Awake
        /// redirects to the boot scene.
        /// </summary>
        public IProgressionService progressionService;

        private void Awake()
        {
            progressionService = new PlayerPrefsProgressionService();
            // Seeds the frame timer. Without this, the first Update would measure all time since
            // application start as one frame and report it as a large frame.
            lastFrameTime = Time.realtimeSinceStartupAsDouble;

            isStartupFinished = false;

            // A scene opened before the boot sequence has run loads the boot scene instead of
            // initializing. The return leaves gameContext null and isStartupFinished false, so
            // Start keeps polling and nothing else is set up.
            if (!MotherbrainGlobalVars.BootSequenceCompleted)
            {
                // startupCount is static, so reaching here a second time means the boot scene was
                // already requested once and BootSequenceCompleted is still false. That case
                // throws instead of bouncing between scenes again.
                if (startupCount > 0)
                {
                    throw new Exception("Invalid boot sequence!!!");
                }

                ++startupCount;

                // Hack to make maintenance detour to correct scene.
                if (SceneManager.GetActiveScene().name == "LobbyQuest")
                {
                    // The platform is stored globally before LoadBootScene is called.
                    MotherbrainGlobalVars.SelectedPlatform = MotherbrainPlatform.Quest;
                }

                MotherbrainSceneUtil.LoadBootScene();

                return;
            }


            //Set the Static Instance for all the Pre Initialized Variables
            CommonRegistry.Instance = commonRegistry;

            // Everything later reads gameContext.levelSequenceConfiguration: scene validation, the
            // lobby context, the override handler and PVP room sessions. The PVP replacement
            // therefore has to happen right here, before any of them are created.
            gameContext = new GameContext
            {
                levelSequenceConfiguration = commonRegistry.levelSequenceConfiguration
            };

            // PVP Beta: sequence config overrides
            if (pvpConfiguration != null && pvpConfiguration.pvpLevelSequenceConfig != null)
            {
                gameContext.levelSequenceConfiguration = pvpConfiguration.pvpLevelSequenceConfig;
            }

            // Levels are checked against the build settings only when debug tools are allowed and
            // no auto-start scene is configured.
            if (MotherbrainGlobalVars.IsDebugToolsAllowed && !DebugSettings.HasAutoStartScene)
            {
                ValidateScenesInBuildSettings.ValidateAllLevels(gameContext.levelSequenceConfiguration);
            }

            // Saves the main camera's culling mask globally and sets it to zero, so the camera
            // draws no layers during startup. EnableCameraDelay restores the saved mask once Start
            // runs.
            MotherbrainGlobalVars.cameraDefaultCullingMask = Camera.main.cullingMask;
            Camera.main.cullingMask = 0;

            // Initialization continues in a coroutine because it must wait across frames for the
            // asynchronous player data and user settings loads.
            StartCoroutine(InitializeCoroutine());
        }

        private void OnEnable()
        {
            // OnDisable removes the same handler, so the subscription lasts only while this
            // component is enabled.
            LightProbes.needsRetetrahedralization += ReCalculateLightProbes;
        }

        private void OnDisable()
        {
            LightProbes.needsRetetrahedralization -= ReCalculateLightProbes;
        }

        /// <summary>
        /// Unity raises this event when light probe data changes, for example after additive scene
        /// loads. Any exception from Tetrahedralize is caught and passed to RG.LogError, so the
        /// event handler does not throw.
        /// </summary>
        private void ReCalculateLightProbes()
        {
            try
            {
                LightProbes.Tetrahedralize();
            }
            catch (Exception e)
            {
                RG.LogError($"LightProbes recalculation failed with {e}");
            }
        }

        /// <summary>
        /// Both pause and focus changes reset the frame timer, so time spent paused or unfocused is
        /// not counted as one long frame.
        /// </summary>
        private void OnApplicationPause(bool pauseStatus)
        {
            lastFrameTime = Time.realtimeSinceStartupAsDouble;
        }

        private void OnApplicationFocus(bool hasFocus)
        {
            lastFrameTime = Time.realtimeSinceStartupAsDouble;
        }

        /// <summary>
        /// Runs from the first frame, before startup has finished. handInterfaceManager is only
        /// created on VR, so on non-VR the first Tick never runs.
        /// </summary>
        private void Update()
        {
            MonitorLargeFrameTime();

            gameContext?.handInterfaceManager?.Tick();
            gameStateMachine?.Tick();
        }

        /// <summary>
        /// The threshold is one second of real time. Example: a previous stamp of 10.0 and now of
        /// 11.5 give 1.5, which goes to RG.LogError and MotherTracker.TrackLargeFrameTime; 0.016
        /// passes silently. lastFrameTime is updated before the check, so each interval is measured
        /// once.
        /// </summary>
        private void MonitorLargeFrameTime()
        {
            var now = Time.realtimeSinceStartupAsDouble;
            var frameTime = now - lastFrameTime;
            lastFrameTime = now;

            if (frameTime > 1.0)
            {
                RG.LogError($"Large frame time: {frameTime} at {now}");
                MotherTracker.TrackLargeFrameTime(frameTime, now);
            }
        }

        /// <summary>
        /// Callers pass IsRunningPVP for board pieces, dice and cosmetics. They call it without
        /// arguments, or with false, for vfx, POI symbols, the interaction button and tile effects.
        /// </summary>
        private QualitySpecificRegistry GetQualitySpecificRegistry(bool highDefOnly = false)
        {
            if (highDefOnly)
            {
                return pvpHighResSettings;
            }

            return qualitySpecificRegistry;
        }

        private IEnumerator InitializeCoroutine()
        {
            MotherTracker.Start();
            RG.TryFetchSceneCamera();
            // With BootFromParea set, Photon gets a new DefaultPool as its prefab pool and
            // RG.InitializeAll is called. InitializeGame clears the flag at its end, so this
            // happens once per set flag.
            if (MotherbrainGlobalVars.BootFromParea)
            {
                PhotonNetwork.PrefabPool = new DefaultPool();
                RG.InitializeAll();
            }

            // In brain test runs, only plain log messages lose their stack traces; warnings keep
            // theirs.
            if (MotherbrainGlobalVars.isRunningBrainTests)
            {
                Application.SetStackTraceLogType(LogType.Log, StackTraceLogType.None);
                // Error log required for RG.Error to work, used extensively in Brain Tests
            }
            else
            {
                // Outside tests, the EnableLogStackTraces config switch, off by default, decides
                // whether logs and warnings keep stack traces. Errors are left untouched on every
                // path.
                if (!AlmeTo.Config.Bool("EnableLogStackTraces", false))
                {
                    Application.SetStackTraceLogType(LogType.Log, StackTraceLogType.None);
                    Application.SetStackTraceLogType(LogType.Warning, StackTraceLogType.None);
                    // Don't turn off stack trace on errors because we need that for error reporting
                }

                // The editor uses a synchronous LogFileLogListener, while players first switch the
                // debug logger to async and use AsyncFileLogListener. Both get
                // CallSaveLogFileForAllClients as their callback, which reads
                // gameContext.photonView; InitializeGame assigns that view.
                if (MotherbrainGlobalVars.IsUnityEditor)
                {
                    RG.SetLogToFile(new LogFileLogListener(CallSaveLogFileForAllClients));
                }
                else
                {
                    RG.MakeDebugLoggerAsync();
                    RG.SetLogToFile(new AsyncFileLogListener(CallSaveLogFileForAllClients));
                }
            }

            // GameDataAPI is added and initialized first because the board piece registry, player
            // data, progression data and the card category provider all take it.
            gameContext.gameDataAPI = gameObject.AddComponent<GameDataAPI>();
            gameContext.gameDataAPI.Init(commonRegistry.gameDataAPI);

            GameDataAPI gameDataAPI = gameContext.gameDataAPI;

            // Board piece mappings come from the high-resolution registry in PVP and from the
            // default registry otherwise.
            gameObject.AddComponent<BoardPieceRegistry>().Initialize(gameDataAPI,
                GetQualitySpecificRegistry(MotherbrainGlobalVars.IsRunningPVP).boardPieceMappings);

            //Initialize ambient sounds for this scene
            GameObject playlistController =
                Find.ChildByName(this, gameObject, "/PlaylistController/BoardAmbience");
            // The scene must contain PlaylistController/BoardAmbience with children named
            // Amb_Transforms and Audio Reverb Zone. GetComponentsInChildren includes the
            // Amb_Transforms transform itself, so the array starts with that parent.
            Transform[] ambienceTransforms =
                Find.ChildByName(this, playlistController, "Amb_Transforms").GetComponentsInChildren<Transform>();
            AudioReverbZone ambienceReverbZone =
                Find.ComponentOnChild<AudioReverbZone>(this, playlistController, "Audio Reverb Zone");
            MotherbrainAudio.Init(commonRegistry.soundConfig, ambienceTransforms, ambienceReverbZone);

            // These are needed to be initialized once and never destroyed
            StringToRoomCode stringToRoomCode = new StringToRoomCode(this);

            // Social create lobby setup comes first!
            // This is the first interface available in the entire game!
            gameContext.playWithFriendsController = new PlayWithFriendsController();
            // The social hub gets the room-code converter and the friends controller's
            // OnJoinReceived as its callback. The controller then gets the hub back, so the two
            // reference each other.
            SocialHub socialHub = gameObject.AddComponent<SocialHub>();
            socialHub.Init(stringToRoomCode, gameContext.playWithFriendsController.OnJoinReceived);
            gameContext.playWithFriendsController.socialHub = socialHub;

            gameContext.pvpGameConfiguration = new PVPGameConfiguration();

            // One account id provider is shared by player data, user settings, non-VR settings and
            // achievements.
            var accountIdProvider = AccountProviderFactory.CreateAccountIdProvider();
            var accountNameProvider = AccountProviderFactory.CreateAccountNameProvider(AlmeTo.Config.Instance);

            gameContext.demoVersionConfig = demoVersionConfiguration;

            IPlayerDataProvider playerDataProvider = new PlayerPrefsPlayerDataProvider();
            // These flags are captured by the load callbacks below. The wait loop further down
            // ends only when both loaded flags are true; the success flags record each outcome
            // separately.
            bool playerDataIsLoaded = false;
            bool playerDataSuccess = false;
            bool userSettingsIsLoaded = false;
            bool userSettingsSuccess = false;
            // The same GameDataAPI instance fills three separate constructor parameters.
            PlayerDataController playerDataController = new PlayerDataController(playerDataProvider, gameDataAPI,
                gameDataAPI, gameDataAPI, accountIdProvider, accountNameProvider);

            // On success, an empty nickname is reset to the account name and saved. The save
            // result is only logged and not awaited, so the loaded flags are set right after the
            // save has been started.
            playerDataController.LoadFromStorage(() =>
            {
                RG.Log(LOG_TAG, "PlayerData loaded successfully.");
                if (string.IsNullOrEmpty(playerDataController.GetPlayerNickName()))
                {
                    // Any future code regarding playerdata can rely on the nickname being populated, even for existing users from this point
                    RG.Log(LOG_TAG, "Player nickname not set. Resetting nickname to use accountName.");
                    playerDataController.ResetPlayerNickNameToAccountName();
                    playerDataController.SavePlayerDataToStorage(() =>
                    {
                        RG.Log(LOG_TAG, "PlayerData saved successfully.");
                    }, () =>
                    {
                        RG.LogError("Unable to save playerData on startup!");
                    });
                }

                playerDataIsLoaded = true;
                playerDataSuccess = true;
            }, () =>
            {
                // A failed load still marks player data as loaded so startup can continue. Only
                // playerDataSuccess tells the two outcomes apart.
                RG.LogError("Unable to load playerData on startup!");
                playerDataIsLoaded = true;
                playerDataSuccess = false;
            });

            // Progression data is created from game data and attached to the player data
            // controller. Both are stored on the context, and the progression controller keeps a
            // back reference to that context.
            ProgressionDataController progressionDataController = new ProgressionDataController(gameDataAPI);

            // Unity devs shouldnt have their game data overwritten with PF data.
            // Use internal spreadsheet
            playerDataController.DebugSetProgressionDataController(progressionDataController);


            gameContext.playerDataController = playerDataController;
            gameContext.progressionDataController = progressionDataController;
            gameContext.progressionDataController.gameContext = gameContext;

            IUserSettingsProvider userSettingsProvider = new PlayerPrefsUserSettingsProvider();

            var localizationMappings = commonRegistry.localizedLanguageNameMappings.GetMappings();
            var localizationFacade = new LocalizationFacade(localizationMappings);
            // Language name mappings from the common registry build the localization facade that
            // the settings controller receives.
            UserSettingsController userSettingsController = new UserSettingsController(
                commonRegistry.defaultUserSettings, userSettingsProvider, accountIdProvider, localizationFacade);

            // Both callbacks call OnUserSettingsLoadFinished before raising the loaded flag, so
            // the crossplay state is already on the context when the wait loop ends. The context
            // field is assigned only after this call, so the callbacks use the local controller
            // passed in.
            userSettingsController.LoadFromStorage(() =>
                {
                    OnUserSettingsLoadFinished(true, userSettingsController);

                    userSettingsIsLoaded = true;
                    userSettingsSuccess = true;
                },
                () =>
                {
                    OnUserSettingsLoadFinished(false, userSettingsController);

                    userSettingsIsLoaded = true;
                    userSettingsSuccess = false;
                }
            );

            gameContext.userSettingsController = userSettingsController;

            // Non-VR only: a child GameObject named Non VR, under this transform, will parent the
            // non-VR systems added later. Non-VR graphics settings load with only a success
            // callback, and nothing waits for them.
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                gameContext.nonVr = new NonVrGameContext()
                {
                    parent = new GameObject("Non VR")
                };
                gameContext.nonVr.parent.transform.SetParent(transform);
                gameContext.nonVr.settings = nonVrSettings;
                gameContext.nonVr.prefabRegistry = nonVrPrefabRegistryPrefab;

                var nonVrUserSettingsProvider = new PlayerPrefsNonVrUserSettingsProvider();
                var nonVrUserSettingsController = new NonVrUserSettingsController(
                    gameContext.nonVr.settings.RuntimeDefaultGraphicsSettings,
                    nonVrUserSettingsProvider,
                    accountIdProvider);

                nonVrUserSettingsController.LoadFromStorage(() =>
                {
                    RG.Log(LOG_TAG, "User nonVR settings loaded successfully");
                });

                gameContext.nonVr.userSettings = nonVrUserSettingsController;
            }

            // Initialize core achievements, achievement module and controller
            var achievements = InitializeAchievements(pvpConfiguration != null);
            var achievementController =
                new AchievementController(AchievementModuleFactory.CreateAchievementModule(achievements),
                    accountIdProvider, gameContext, achievements);
            gameContext.achievementController = achievementController;

            // haptic initialize
            IHapticModule hapticModule;
            // Uses Unity object truthiness, so an unassigned or destroyed override falls back to
            // the non-VR or VR registry from the common registry.
            if (hapticRegistryPrefabOverride)
            {
                hapticModule = HapticModuleFactory.CreateHapticModuleAndInjectStatics(hapticRegistryPrefabOverride);
            }
            else
            {
                hapticModule = HapticModuleFactory.CreateHapticModuleAndInjectStatics(
                    MotherbrainGlobalVars.IsRunningOnNonVRPlatform
                        ? commonRegistry.nonVRHapticRegistry
                        : commonRegistry.VRHapticRegistry);
            }

            gameContext.hapticModule = hapticModule;

            MotherbrainAudio.InjectGameContext(gameContext);

            // A lambda calling hapticModule.Tick is added to RG.OnTickListener. This component's
            // Update does not tick the module itself.
            RG.OnTickListener += () => { hapticModule.Tick(); };

            // initialize version validator
            GameObject versionValidatorObject = new GameObject("VersionValidator");
            versionValidatorObject.transform.parent = transform;
            gameContext.versionValidator = versionValidatorObject.AddComponent<VersionValidator>();
            gameContext.versionValidator.StartValidation();

            // Waits one frame per iteration. If both loaders already called back synchronously,
            // the loop is skipped and InitializeGame runs in this same frame.
            while (!userSettingsIsLoaded || !playerDataIsLoaded)
            {
                yield return null;
            }

            RG.Log(LOG_TAG,
                "UserSettings loaded: " + userSettingsIsLoaded + ", PlayerData loaded: " + playerDataIsLoaded);

            // NewsFlashWrapper is only notified if it is already initialized, and only after user
            // settings and player data have both finished loading.
            if (NewsFlashWrapper.IsInitialized)
            {
                NewsFlashWrapper.OnLocaleUpdated();
            }

            InitializeGame();
        }

        private static List<Achievement> InitializeAchievements(bool isPvp)
        {
            if (isPvp)
            {
                return new List<Achievement>();
            }
            return DemeoAchievementsFactory.InitializeAchievements();
        }

        private void InitializeGame()
        {
            // Prefab instances
            prefabRegistry = Instantiate(prefabRegistryPrefab, transform);
            // Dice and cosmetics come from the high-resolution registry when running PVP. The
            // cosmetics instance is parented here but not kept in a field.
            diceRegistry = Instantiate(GetQualitySpecificRegistry(MotherbrainGlobalVars.IsRunningPVP).diceRegistry,
                transform);
            abilityRegistry = new AbilityRegistry(commonRegistry.abilityList);

            _ = Instantiate(GetQualitySpecificRegistry(MotherbrainGlobalVars.IsRunningPVP).cosmeticsRegistry,
                transform);

            vfxRegistry = new VFXRegistry(GetQualitySpecificRegistry(false).vfxMappings);

            _ = Instantiate(commonRegistry.effectConfigs, transform);
            // Same override rule as for the haptic module. The override instance is created
            // without a parent, while the platform registry is parented to this transform.
            if (hapticRegistryPrefabOverride)
            {
                hapticRegistry = Instantiate(hapticRegistryPrefabOverride);
            }
            else
            {
                hapticRegistry = Instantiate(
                    MotherbrainGlobalVars.IsRunningOnNonVRPlatform
                        ? commonRegistry.nonVRHapticRegistry
                        : commonRegistry.VRHapticRegistry,
                    transform);
            }

            // Absolute scene paths: BoardGameTable is searched for under LobbyBasementQuest inside
            // BasementBlockout, so these names must exist in every scene that uses this startup.
            basementGameObject = Find.ChildByName(this, gameObject, "/BasementBlockout");
            GameObject tableCollisionGameObject =
                Find.ChildByName(this, gameObject, "/BoardGameTableLid");
            tableCollision = tableCollisionGameObject.GetComponent<BoundsCollision>();
            GameObject basementQuest = Find.ChildByName(this, basementGameObject,
                "LobbyBasementQuest");
            tableLegsGameObject = Find.ChildByName(this, basementQuest, "BoardGameTable");

            // Avatar
            GameObject avatarPrefab = this.avatarsPrefab;

            // Lobby menu
            GameObject lobbyMenuPrefab = prefabRegistry.lobbyMenuPrefab;
            // The PVP lobby menu replaces the standard one only when the PVP configuration exists
            // and actually names one.
            if (pvpConfiguration && pvpConfiguration.PVPLobbyMenu)
            {
                lobbyMenuPrefab = pvpConfiguration.PVPLobbyMenu;
            }

            // Spawned two units above the origin. The non-VR path later moves it back to the
            // origin and puts it on the global canvas.
            GameObject lobbyMenu =
                Instantiate(lobbyMenuPrefab, new Vector3(x: 0.0f, y: 2.0f, z: 0.0f),
                    Quaternion.identity);

            // BehindBackLobbyGUI
            BehindBackLobbyGUI behindBackLobbyGui = Instantiate(commonRegistry.behindBackLobbyGUI)
                .GetComponent<BehindBackLobbyGUI>();

            GameObject merchantTradeUI = null;
            GameObject sellswordInteractionUI = null;
            GameObject beggarInteractionUI = null;
            GameObject villagerInteractionUI = null;
            GameObject loreDispenserInteractionUI = null;
            // The five NPC interaction UIs exist only on VR. On non-VR the variables stay null, so
            // AddStartupBehaviour puts the matching controllers onto this GameObject instead.
            if (!MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                merchantTradeUI = Instantiate(prefabRegistry.merchantTradeUIPrefab,
                    new Vector3(x: 0.0f, y: 0.0f, z: 0.0f), Quaternion.identity);

                sellswordInteractionUI = Instantiate(prefabRegistry.sellswordInteractionUIPrefab,
                    new Vector3(x: 0.0f, y: 0.0f, z: 0.0f), Quaternion.identity);

                beggarInteractionUI = Instantiate(prefabRegistry.beggarInteractionUIPrefab,
                    new Vector3(x: 0.0f, y: 0.0f, z: 0.0f), Quaternion.identity);

                villagerInteractionUI = Instantiate(prefabRegistry.villagerInteractionUIPrefab,
                    new Vector3(x: 0.0f, y: 0.0f, z: 0.0f), Quaternion.identity);

                loreDispenserInteractionUI = Instantiate(prefabRegistry.loreDispenserInteractionUIPrefab,
                    new Vector3(x: 0.0f, y: 0.0f, z: 0.0f), Quaternion.identity);
            }

            // Signs
            Instantiate(commonRegistry.roomCodeSigns);

            // Audio
            if (AlmeTo.Config.Bool("mute"))
            {
                // ToggleMute flips the MasterAudio mixer. At startup this mutes, unless the mixer
                // already reports itself as muted, in which case it unmutes.
                ToggleMute();
            }

            // Initializes LeanTween with capacity for 1600 simultaneous tweens.
            LeanTween.init(1600);

            // create the reconnect menu
            GameObject reconnectMenu = Instantiate(prefabRegistry.reconnectMenuPrefab, Vector3.zero, Quaternion.identity);
            // Raised nine units above its spawn point. It is hidden once the state machine holds
            // its ReconnectMenu component.
            reconnectMenu.transform.localPosition += new Vector3(0, 9, 0);

            // Collects every component added through AddStartupBehaviour. The order of adding is
            // the order in which InternalSetup, SetGameContext and Init run at the end of this
            // method.
            var startupBehaviours = new List<StartupBehaviour>();

            if (prefabRegistry.EndTurnCameraOverlayPrefab != null)
            {
                // The end turn overlay is parented to RG.ActiveCamera. On non-VR,
                // gameContext.endTurnView is later overwritten with the HUD's EndTurnView.
                var ctrl = Instantiate(prefabRegistry.EndTurnCameraOverlayPrefab, RG.ActiveCamera.transform)
                    .GetComponent<IEndTurnView>();

                gameContext.endTurnView = ctrl;
            }

            // Components are only added here, not set up. Their setup and Init run after every
            // context field in this method is assigned, so those fields are present when they run.
            gameContext.pieceAndTurnController = new PieceAndTurnController(gameContext);
            gameContext.serializableEventQueue = AddStartupBehaviour<SerializableEventQueue>(startupBehaviours);
            gameContext.pieceSpawner = AddStartupBehaviour<PieceSpawner>(startupBehaviours);
            gameContext.cameraMoveAndScaleControl = AddStartupBehaviour<CameraMoveAndScaleControl>(startupBehaviours);
            gameContext.levelManager = AddStartupBehaviour<LevelManager>(startupBehaviours);
            gameContext.voiceSettings = AddStartupBehaviour<VoiceSettings>(startupBehaviours);

            gameContext.gameUi = AddStartupBehaviour<GameUI>(startupBehaviours);
            gameContext.player = AddStartupBehaviour<Player>(startupBehaviours);

            gameContext.outOfBoundsController = AddStartupBehaviour<OutOfBoundsController>(startupBehaviours);
            gameContext.controllersDetection = AddStartupBehaviour<InputControllersDetection>(startupBehaviours);

            gameContext.overkillController = AddStartupBehaviour<OverkillController>(startupBehaviours);

            gameContext.npcController = AddStartupBehaviour<NPCController>(startupBehaviours);
            gameContext.merchantTradeController = AddStartupBehaviour<MerchantTradeController>(startupBehaviours, merchantTradeUI);
            gameContext.sellswordController = AddStartupBehaviour<SellswordController>(startupBehaviours, sellswordInteractionUI);
            gameContext.beggarController = AddStartupBehaviour<BeggarController>(startupBehaviours, beggarInteractionUI);
            gameContext.villagerController = AddStartupBehaviour<VillagerController>(startupBehaviours, villagerInteractionUI);
            gameContext.loreDispenserController =
                AddStartupBehaviour<LoreDispenserController>(startupBehaviours, loreDispenserInteractionUI);

            gameContext.handMenuController = AddStartupBehaviour<HandMenuController>(startupBehaviours);

            // Both platform branches fill the same context fields with different implementations.
            // Each adds DummyHandTrackingController directly, outside the list, and it is set up
            // by separate calls after the first loop.
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                gameContext.avatarController = AddStartupBehaviour<NonVrAvatarController>(startupBehaviours, avatarPrefab);
                gameContext.lineDrawingModule = AddStartupBehaviour<NonVRLineDrawingModule>(startupBehaviours);
                gameContext.cardHandController = AddStartupBehaviour<NonVRCardHandController>(startupBehaviours);
                gameContext.postGameController = AddStartupBehaviour<NonVrPostGameController>(startupBehaviours);
                gameContext.cancelMoveController = AddStartupBehaviour<NonVRCancelMoveController>(startupBehaviours);
                gameContext.arController = AddStartupBehaviour<NonVRARController>(startupBehaviours);
                gameContext.handTrackingController = gameObject.AddComponent<DummyHandTrackingController>();
            }
            else
            {
                gameContext.avatarController = AddStartupBehaviour<AvatarController>(startupBehaviours, avatarPrefab);
                gameContext.lineDrawingModule = AddStartupBehaviour<LineDrawingModule>(startupBehaviours);
                gameContext.cardHandController = AddStartupBehaviour<CardHandController>(startupBehaviours);
                gameContext.postGameController = AddStartupBehaviour<PostGameController>(startupBehaviours);
                gameContext.cancelMoveController = AddStartupBehaviour<CancelMoveController>(startupBehaviours);
                gameContext.arController = AddStartupBehaviour<ARController>(startupBehaviours);
                gameContext.handTrackingController = gameObject.AddComponent<DummyHandTrackingController>();
            }

            RG.InjectHandTrackingController(gameContext.handTrackingController);

            gameContext.cameraTransitions = AddStartupBehaviour<CameraTransitions>(startupBehaviours);
            gameContext.gameObjectPool = AddStartupBehaviour<GameObjectPool>(startupBehaviours);

            gameContext.basement = basementGameObject;
            gameContext.tableCollision = tableCollision;
            gameContext.tableLegs = tableLegsGameObject;
            // The basement's starting pose is captured before anything moves it.
            gameContext.originalBasementPosition = basementGameObject.transform.position;
            gameContext.originalBasementRotation = basementGameObject.transform.rotation;
            gameContext.tileHighlightController = AddStartupBehaviour<TileHighlightController>(startupBehaviours);
            // PhotonNetworkController is added directly, so it gets none of the StartupBehaviour
            // setup calls made here.
            gameContext.networkController = gameObject.AddComponent<PhotonNetworkController>();
            gameContext.cardCategoryProvider = new CardCategoryProvider(gameContext.gameDataAPI);
            gameContext.diceRollingController = new DiceRollingController();

            gameContext.moddingController = AddStartupBehaviour<ModdingController>(startupBehaviours);
            gameContext.cloudDataController = AddStartupBehaviour<CloudDataController>(startupBehaviours);
            // Player data gets the cloud data controller now. Start later calls
            // SyncLocalDataWithCloud with the loaded account id.
            gameContext.playerDataController.cloudDataController = gameContext.cloudDataController;

            gameContext.saveGameManagerHolder = AddStartupBehaviour<SaveGameManagerHolder>(startupBehaviours);

            gameContext.arAbstractionManagerData = arAbstractionManagerData;

            //Oculus Focus Manager organizes VR viewport changes on and off
            AddStartupBehaviour<FocusAwareManager>(startupBehaviours);

            gameContext.aiDirector2 = AddStartupBehaviour<AIDirector2>(startupBehaviours);
            gameContext.userBlocking = AddStartupBehaviour<UserBlockingController>(startupBehaviours);
            gameContext.userReporting = new UserReportingController();
            gameContext.userRestrictions = new UserRestrictionsController();

            // Static switch that this method sets to true on every run.
            AIDirector2.IsEnabled = true;

            // The PhotonView on this GameObject is used for the log-saving RPC and for both event
            // buses.
            gameContext.photonView = Find.ComponentOnGameObject<PhotonView>(this);
            gameContext.prefabRegistry = prefabRegistry;
            gameContext.commonRegistry = commonRegistry;
            gameContext.diceRegistry = diceRegistry;
            gameContext.dreadModel = new DreadModel();
            gameContext.levelRegistry = commonRegistry.levelRegistry;
            gameContext.reconnectController = new ReconnectController();
            gameContext.shaderWarmup = new ShaderWarmup(materialRegistry);

            // The POI arrows and the interaction button come from the default quality registry
            // even in PVP.
            gameContext.poiSymbol = GetQualitySpecificRegistry().poiArrow;

            gameContext.poiSymbolNPC = GetQualitySpecificRegistry().poiArrowNPC;

            gameContext.interactButton = GetQualitySpecificRegistry().npcInteractionButton;

            // The card shop GUI is read from the static PrefabRegistry.Instance. On non-VR the
            // first CardShopController is replaced by a NonVrCardShopController over the same
            // view, and only the final instance reaches the context and the state machine.
            GameObject cardShopGUI = Instantiate(PrefabRegistry.Instance.CardShopGUI, Vector3.zero, Quaternion.identity);
            CardShopViewBase cardShopView = cardShopGUI.GetComponent<CardShopViewBase>();

            CardShopController cardShopController = new CardShopController(cardShopView);

            StatusEffectMaterialRegistry statusEffectMaterialRegistry =
                new StatusEffectMaterialRegistry(commonRegistry.effectConfigs);
            gameContext.statusEffectMaterialRegistry = statusEffectMaterialRegistry;

            Find.ComponentOnGameObject<LobbyMenuController>(this, lobbyMenu).SetDemoConfig(demoVersionConfiguration);

            // Non-VR only: moves the lobby menu to the origin, hooks up input, and adds the non-VR
            // systems under the Non VR object. Menus and views are then placed into global canvas
            // slots named by NonVrCanvasId.
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                lobbyMenu.transform.position = Vector3.zero;
                gameContext.nonVr.SetupInput(gameContext, NonVrInput.Instance);

                var pauseMenuController = AddStartupBehaviour<NonVrPauseMenuController>(startupBehaviours, gameContext.nonVr.parent);

                gameContext.nonVr.cameraBehaviour =
                    AddStartupBehaviour<DesktopCameraBehaviorSystem>(startupBehaviours, gameContext.nonVr.parent);
                gameContext.nonVr.diceBehaviour = AddStartupBehaviour<DiceBehaviourSystem>(startupBehaviours, gameContext.nonVr.parent);
                gameContext.nonVr.characterControlSystem =
                    AddStartupBehaviour<CharacterControlSystem>(startupBehaviours, gameContext.nonVr.parent);
                gameContext.nonVr.cursorControlSystem =
                    AddStartupBehaviour<CursorControlSystem>(startupBehaviours, gameContext.nonVr.parent);
                gameContext.nonVr.performanceControls =
                    AddStartupBehaviour<PerformanceControlsSystem>(startupBehaviours, gameContext.nonVr.parent);
                gameContext.nonVr.graphicsSettings =
                    AddStartupBehaviour<GraphicsSettingsController>(startupBehaviours, gameContext.nonVr.parent);
                gameContext.nonVr.sceneDissolveControl =
                    AddStartupBehaviour<SceneDissolveControlSystem>(startupBehaviours, gameContext.nonVr.parent);

                cardShopController = new NonVrCardShopController(cardShopView);

                gameContext.nonVr.globalCanvas = GlobalCanvasSystem.Instance;
                gameContext.nonVr.globalCanvas.SetupGameContext(gameContext);

                gameContext.nonVr.globalCanvas.AddToCanvas(reconnectMenu, NonVrCanvasId.Reconnect);
                gameContext.nonVr.globalCanvas.AddToCanvas(lobbyMenu, NonVrCanvasId.Lobby);
                gameContext.nonVr.globalCanvas.AddToCanvas(cardShopGUI, NonVrCanvasId.Shop);

                gameContext.nonVr.globalCanvas.SpawnAndAddView(gameContext.nonVr.prefabRegistry.pauseView.gameObject,
                    NonVrCanvasId.Pause);
                gameContext.nonVr.globalCanvas.SpawnAndAddView(gameContext.nonVr.prefabRegistry.tutorialView,
                    NonVrCanvasId.Tutorial);
                gameContext.nonVr.globalCanvas.SpawnAndAddView(gameContext.nonVr.prefabRegistry.hudBackView.gameObject,
                    NonVrCanvasId.HudBack);

                GameObject gameHud = gameContext.nonVr.globalCanvas.SpawnAndAddView(
                    gameContext.nonVr.prefabRegistry.gameHUDView.gameObject,
                    NonVrCanvasId.HudFront);

                gameContext.nonVr.globalCanvas.SpawnAndAddView(gameContext.nonVr.prefabRegistry.backgroundView,
                    NonVrCanvasId.Background);
                gameContext.nonVr.globalCanvas.SpawnAndAddView(gameContext.nonVr.prefabRegistry.fpsView,
                    NonVrCanvasId.FPS);
                gameContext.nonVr.globalCanvas.SpawnAndAddView(gameContext.nonVr.prefabRegistry.winScreenView.gameObject,
                    NonVrCanvasId.Winscreen);

                // Cards and Character selection locations are manually defined here since they are not in PVP.
                gameContext.nonVr.globalCanvas.SpawnAndAddView(
                    PrefabRegistry.Instance.cardHandViewPrefab, NonVrCanvasId.Cards);
                gameContext.nonVr.globalCanvas.SpawnAndAddView(PrefabRegistry.Instance.characterSelection,
                    NonVrCanvasId.CharacterSelection);

                // The non-VR settings controller gets the context only now, after it started
                // loading in InitializeCoroutine.
                gameContext.nonVr.userSettings.InjectContext(gameContext);

                GameObject kickVoteDialog = gameContext.nonVr.globalCanvas.SpawnAndAddView(
                    gameContext.nonVr.prefabRegistry.kickPlayerDialog.gameObject, NonVrCanvasId.KickPlayerDialog);

                // replaced inject later in non pvp if applicable
                Find.ComponentOnGameObject<DesktopLobbyMenuView>(this, lobbyMenu).InjectContext(gameContext);

                var nonVrKickVoteDialog = kickVoteDialog.GetComponent<NonVrKickPlayerDialog>();

                var nonVrHudView = gameHud.GetComponent<NonVrHudView>();
                gameContext.nonVr.kickPlayerController = new NonVrKickPlayerController(nonVrKickVoteDialog, gameContext);

                // temp ref so non pvp can use it
                gameContext.nonVr.nonVrGameHud = nonVrHudView;

                gameContext.endTurnView = nonVrHudView.EndTurnView;

                // The HUD view is appended to the list directly, so it receives setup and Init
                // after every component added before it.
                startupBehaviours.Add(nonVrHudView);
            }

            // Added on every platform and set up like the rest; the returned component is not
            // kept.
            _ = AddStartupBehaviour<TestingComponent>(startupBehaviours);

            // Basement visibility follows the loaded user setting.
            gameContext.ShowBasementBackground(gameContext.userSettingsController.ShowBasement);

            gameContext.cardShopController = cardShopController;

            // Setting initial dynamic FFR rendering feature level
            IFFRController controller;
            // Quest gets FFRControllerQuest, while both the non-VR branch and the remaining case
            // get FFRControllerRift. The level starts at Low, and the controller is handed to the
            // state machine.
            if (MotherbrainGlobalVars.IsRunningOnQuest)
            {
                controller = new FFRControllerQuest();
            }
            else if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                controller = new FFRControllerRift();
            }
            else
            {
                controller = new FFRControllerRift();
            }

            controller.SetFFRLevel(FFRLevel.Low);

            var cameraFadeView =
                RG.ActiveCamera
                    .GetComponent<CameraFadeView>();
            // Expects a CameraFadeView on RG.ActiveCamera. EnableCameraDelay and Start both drive
            // the resulting fade controller.
            gameContext.cameraFadeController = new CameraFadeController(cameraFadeView);

            // PVP later registers its turn timer views and an EventQueueBlocker on this same
            // controller.
            gameContext.turnTimerController = new PVPTimerController();

            // connection string handling
            gameContext.configOverrideController = new ConfigOverrideController();
            // The connection string later becomes Photon's AppVersion. This crossplay call uses
            // userSettingsController.CrossplayEnabled whatever the load outcome, so it sets the
            // crossplay state that holds after startup.
            gameContext.connectionStringProvider = new ConnectionStringProvider(gameContext.configOverrideController);
            gameContext.SetCrossplayState(gameContext.userSettingsController.CrossplayEnabled);

            // Starts in EnterState, with dependencies set through an initializer and then plain
            // assignments. AddNetworkCallbacks here is matched by RemoveNetworkCallbacks in
            // OnDestroy.
            gameStateMachine = new GameStateMachine(new EnterState())
            {
                pieceAndTurnController = gameContext.pieceAndTurnController,
                avatars = gameContext.avatarController,
                cameraMoveAndScaleControl = gameContext.cameraMoveAndScaleControl,
                voiceSettings = gameContext.voiceSettings,
                serializableEventQueue = gameContext.serializableEventQueue,
                cardHandController = gameContext.cardHandController,
                handMenuController = gameContext.handMenuController,
                levelManager = gameContext.levelManager,
                postGameController = gameContext.postGameController,
                playerDataController = gameContext.playerDataController,
                cardShopController = cardShopController,
                ffrController = controller,
                cameraFadeController = gameContext.cameraFadeController,
                tileHighlightController = gameContext.tileHighlightController,
                networkController = gameContext.networkController,
                reconnectMenu = reconnectMenu.GetComponent<ReconnectMenu>()
            };

            gameStateMachine.reconnectMenu.Hide();

            gameStateMachine.reconnectController = gameContext.reconnectController;
            gameStateMachine.userSettingsController = gameContext.userSettingsController;
            gameStateMachine.playWithFriendsController = gameContext.playWithFriendsController;
            gameStateMachine.userBlocking = gameContext.userBlocking;
            gameStateMachine.diceRollingController = gameContext.diceRollingController;
            gameStateMachine.cancelMoveController = gameContext.cancelMoveController;
            gameStateMachine.AddNetworkCallbacks();
            gameStateMachine.turnTimerController = gameContext.turnTimerController;
            gameStateMachine.connectionStringProvider = gameContext.connectionStringProvider;

            // On VR, HandInterfaceManager wraps the hand menu, card hand and character selection,
            // and serves as the context's character select controller. The cast holds because the
            // VR branch above added a CardHandController; Update ticks this manager.
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                gameContext.characterSelectController = AddStartupBehaviour<NonVrCharacterSelectController>(startupBehaviours);
            }
            else
            {
                CharacterSelectController characterSelectController =
                    AddStartupBehaviour<CharacterSelectController>(startupBehaviours);

                gameContext.handInterfaceManager = new HandInterfaceManager(gameContext.handMenuController,
                    (CardHandController) gameContext.cardHandController, characterSelectController, gameStateMachine);
                gameContext.characterSelectController = gameContext.handInterfaceManager;
            }

            // The flag passed to DemeoCloudConfigurationController is true exactly in PVP mode.
            if (pvpConfiguration == null)
            {
                gameContext.cloudConfiguration = new DemeoCloudConfigurationController(false);
            }

            if (pvpConfiguration != null)
            {
                gameContext.cloudConfiguration = new DemeoCloudConfigurationController(true);

                // PVP Beta: Happening
                AITelegrapher[] aiTelegraphers = FindObjectsOfType<AITelegrapher>();
                // Every AITelegrapher present in the loaded scenes at this moment gets the
                // context.
                foreach (AITelegrapher aiTelegrapher in aiTelegraphers)
                {
                    aiTelegrapher.GameContext = gameContext;
                }

                // One instantiated object holds all scoreboards, and each PVPScoreBoard child gets
                // the context.
                GameObject pvpScoreBoardsGameObject = Instantiate(pvpConfiguration.pvpTableScoreBoard,
                    Vector3.zero, quaternion.identity);

                PVPScoreBoard[] scoreBoards = pvpScoreBoardsGameObject.GetComponentsInChildren<PVPScoreBoard>();

                foreach (PVPScoreBoard pvpScoreBoard in scoreBoards)
                {
                    pvpScoreBoard.GameContext = gameContext;
                }

                // Team select and map vote views start hidden. They are passed to each PVP room
                // session built by the factory below.
                var teamSelectView = Instantiate(
                    pvpConfiguration.teamSelectViewPrefab).GetComponent<TeamSelectViewBase>();
                teamSelectView.Hide();

                var mapVoteView = Instantiate(
                    pvpConfiguration.mapVotePrefab).GetComponent<MapVoteViewBase>();
                mapVoteView.Hide();

                GameObject pvpShopGUI = Instantiate(pvpConfiguration.PVPShopGUI, Vector3.zero, quaternion.identity);
                PVPShopViewBase pvpShopView = pvpShopGUI.GetComponent<PVPShopViewBase>();
                pvpShopView.Init(gameContext.commonRegistry.cosmeticsArtConfigRegistry);

                // The shop and unit placement get their own timer controllers, separate from the
                // turn timer created earlier. The shop timer is shared by the context and the
                // state machine.
                PVPTutorialSelectionLogic tutorialSelectionLogic = new PVPTutorialSelectionLogic(gameStateMachine,
                    gameContext.playerDataController);
                PVPTimerController shopTimerController = new PVPTimerController();
                gameStateMachine.pvpTimerController = shopTimerController;
                gameContext.pvpTimerController = shopTimerController;

                PVPTimerController placeUnitsTimerController = new PVPTimerController();
                gameStateMachine.pvpPlaceUnitsTimerController = placeUnitsTimerController;

                GameObject pvpTurnTimerView =
                    Instantiate(pvpConfiguration.pvpTurnTimerGUI, Vector3.zero, quaternion.identity);

                // includeInactive is true, so inactive timer views are registered as well.
                PVPTimerViewBase[] timerViews = pvpTurnTimerView.GetComponentsInChildren<PVPTimerViewBase>(true);
                foreach (PVPTimerViewBase timerView in timerViews)
                {
                    gameContext.turnTimerController.RegisterView(timerView);
                }

                gameContext.turnTimerController.AddExpireBlocker(new EventQueueBlocker(gameContext.serializableEventQueue));

                // PVP mode sets the locale to en-US after user settings have already loaded.
                Singleton<Fidelity.Localization.Locale>.Instance.SetLocale("en-US");


                // Non-VR places the PVP views on canvas slots. The shop and place-units timer
                // views both go to the PVPTimer slot.
                if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
                {
                    gameContext.nonVr.globalCanvas.AddToCanvas(teamSelectView.gameObject, NonVrCanvasId.TeamSelect);
                    gameContext.nonVr.globalCanvas.AddToCanvas(mapVoteView.gameObject, NonVrCanvasId.PVPMapVote);
                    gameContext.nonVr.globalCanvas.AddToCanvas(pvpShopGUI, NonVrCanvasId.PVPShop);

                    var scoreboard = Instantiate(pvpConfiguration.PVPScoreBoard).GetComponent<NonVRPVPScoreBoard>();
                    scoreboard.GameContext = gameContext;
                    gameContext.nonVr.globalCanvas.AddToCanvas(scoreboard.gameObject,
                        NonVrCanvasId.PVPScoreBoard);

                    // The non-VR shop view receives user settings, camera behaviour and the level
                    // manager through public fields.
                    NonVrPVPShopView shopView = pvpShopGUI.GetComponent<NonVrPVPShopView>();
                    shopView.userSettings = gameContext.nonVr.userSettings;
                    shopView.desktopCameraBehaviorSystem = gameContext.nonVr.cameraBehaviour;
                    shopView.levelManager = gameContext.levelManager;

                    NonVrPVPPostGameView pvpPostGameGUI = Instantiate(pvpConfiguration.PVPPostGameGUI,
                        Vector3.zero, quaternion.identity).GetComponent<NonVrPVPPostGameView>();

                    PVPTutorialSelectionViewNonVR pvpTutorialSelection = Instantiate(
                        pvpConfiguration.PVPTutorialSelectionView,
                        Vector3.zero, Quaternion.identity).GetComponent<PVPTutorialSelectionViewNonVR>();
                    gameStateMachine.pvpTutorialSelectionPresenter =
                        new NonVrPVPTutorialSelectionPresenter(pvpTutorialSelection, tutorialSelectionLogic);

                    gameContext.nonVr.globalCanvas.AddToCanvas(pvpTutorialSelection.gameObject,
                        NonVrCanvasId.PVPTutorialSelection);

                    gameContext.nonVr.globalCanvas.AddToCanvas(pvpPostGameGUI.gameObject, NonVrCanvasId.PVPPostGame);

                    gameContext.nonVr.globalCanvas.AddToCanvas(pvpShopView.shopTimerView.gameObject,
                        NonVrCanvasId.PVPTimer);
                    gameContext.nonVr.globalCanvas.AddToCanvas(pvpShopView.placeUnitsTimerView.gameObject,
                        NonVrCanvasId.PVPTimer);

                    gameContext.nonVr.globalCanvas.AddToCanvas(pvpTurnTimerView, NonVrCanvasId.PVPTurnTimer);
                }
                else
                {
                    // VR creates the tutorial selection view hidden, without any canvas.
                    PVPTutorialSelectionView pvpTutorialSelection = Instantiate(
                        pvpConfiguration.PVPTutorialSelectionView,
                        Vector3.zero, Quaternion.identity).GetComponent<PVPTutorialSelectionView>();
                    gameStateMachine.pvpTutorialSelectionPresenter =
                        new PVPTutorialSelectionPresenter(pvpTutorialSelection, tutorialSelectionLogic);
                    pvpTutorialSelection.Hide();
                }

                PVPShopController pvpController = new PVPShopController(pvpShopView, gameContext.playerDataController,
                    gameContext.serializableEventQueue, gameContext.avatarController,
                    gameContext.cardCategoryProvider, gameContext.levelManager,
                    gameContext.voiceSettings, gameContext.pieceAndTurnController, gameContext.gameDataAPI,
                    shopTimerController, placeUnitsTimerController,
                    gameContext.cardHandController, gameContext.networkController, gameContext.tileHighlightController);

                gameContext.pvpShopController = pvpController;

                // Registered under these keys so that configOverrideController.Apply, which Start
                // calls with fetched cloud configuration, can reach these handlers.
                gameContext.configOverrideController.RegisterHandler("pvpGameConfiguration",
                    new PvpGameConfigurationOverrideHandler(gameContext.pvpGameConfiguration));

                gameContext.configOverrideController.RegisterHandler("levelSequenceConfiguration",
                    new LevelSequenceConfigurationOverrideHandler(gameContext.levelSequenceConfiguration));

                gameStateMachine.pvpShopController = pvpController;
                // Each call builds a new PVP room session and runs InitializeForGame on it before
                // returning it. OnRoomSessionTeardown, a local function at the end of this method,
                // is passed as teardown; teamSelectView and mapVoteView live on in the closure.
                gameStateMachine.RoomSessionFactory = new RoomSessionFactory(() =>
                {
                    RoomSession roomSession = RoomSession.CreateForPVP(
                        gameContext.pvpGameConfiguration,
                        gameContext.pvpShopController,
                        gameContext.serializableEventQueue,
                        gameContext.pieceAndTurnController,
                        gameContext.gameDataAPI,
                        gameContext.diceRollingController,
                        gameContext.levelManager,
                        gameContext.achievementController,
                        gameStateMachine,
                        gameContext.playerDataController,
                        teamSelectView,
                        gameContext.networkController,
                        gameContext.levelSequenceConfiguration,
                        mapVoteView,
                        gameContext.tileHighlightController);

                    InitializeForGame(roomSession);

                    return roomSession;
                }, OnRoomSessionTeardown);
            }
            else
            {
                // The standard room session takes fewer dependencies but gets the same
                // InitializeForGame and teardown.
                gameStateMachine.RoomSessionFactory = new RoomSessionFactory(() =>
                {
                    RoomSession roomSession =
                        RoomSession.CreateForDemeo(
                            gameContext.achievementController,
                            gameContext.pieceAndTurnController,
                            gameContext.levelManager, gameStateMachine,
                            gameContext.tileHighlightController);

                    InitializeForGame(roomSession);

                    return roomSession;
                }, OnRoomSessionTeardown);
            }

            // Each call creates a new MatchmakingController over a FakeExternalMatchmaking
            // instance.
            gameStateMachine.matchmakingControllerFactory = new MatchmakingControllerFactory(
                () => 
                {
                    return new MatchmakingController(
                        gameContext.serializableEventQueue,
                        gameContext.networkController,
                        gameContext.connectionStringProvider,
                        gameContext.playerDataController,
                        gameContext.userBlocking,
                        gameContext.reconnectController,
                        gameContext.voiceSettings,
                        gameContext.avatarController,
                        new FakeExternalMatchmaking());
                });

            // NonVR hack - it's Nonnull here only
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                gameStateMachine.hudController = gameContext.nonVr.nonVrGameHud;
            }

            // Offline mode is used when the offline config flag, a brain test run or the debug
            // autostart setting asks for it.
            if (AlmeTo.Config.Bool("offline") || MotherbrainGlobalVars.isRunningBrainTests ||
                DebugSettings.AutostartInOfflineMode)
            {
                gameStateMachine.SetDebugOfflineMode();
            }

            gameContext.gameStateMachine = gameStateMachine;

            // Consistency reports go to the console and to a file under Unity's temporary cache
            // path.
            gameContext.stateConsistencyChecker = new StateConsistencyChecker(gameContext.serializableEventQueue);
            gameContext.stateConsistencyChecker.AddListener(new StateConsistencyConsoleLogger());
            gameContext.stateConsistencyChecker.AddListener(
                new StateConsistencyLocalFileLogger(Application.temporaryCachePath));

            // Two passes over the list: every behaviour first gets InternalSetup and
            // SetGameContext, then a second loop runs Init. As a result, Init code can rely on all
            // other behaviours already holding the context. The hand tracking controller gets the
            // same steps, one between the passes and one after them.
            for (int i = 0; i < startupBehaviours.Count; i++)
            {
                startupBehaviours[i].InternalSetup();
                startupBehaviours[i].SetGameContext(gameContext);
            }

            gameContext.handTrackingController.InternalSetup();
            gameContext.handTrackingController.SetGameContext(gameContext);

            for (int i = 0; i < startupBehaviours.Count; i++)
            {
                startupBehaviours[i].Init();
            }

            gameContext.handTrackingController.Init();

            // Static hubs get the context only after every Init call has run.
            GameHub.SetGameContext(gameContext);

            MotherTracker.SetGameContext(gameContext);

            gameContext.arController.InitARState();

            // PlayStation 5 only: the manager receives the context and the bwf manager object is
            // instantiated.
            if (MotherbrainGlobalVars.IsRunningOnPlayStation5)
            {
                Ps5ManagerFactory.GetOrCreatePs5Manager().SetGameContext(gameContext);
                Instantiate(commonRegistry.bwfManager.gameObject);
            }

            gameContext.cardShopController.InjectContext(gameContext);
            gameContext.pieceAndTurnController.enemyMovementConfig = commonRegistry.enemyMovementConfig;


            // Requests and responses go through separate event buses on the same PhotonView. The
            // ThrottleTraffic config swaps in the throttled response bus.
            IEventBus request = gameObject.AddComponent<RPCRequestBus>();
            request.SetPhotonView(gameContext.photonView);

            IEventBus response;

            if (AlmeTo.Config.Bool("ThrottleTraffic", false))
            {
                response = gameObject.AddComponent<RPCResponsBusDEBUGTHROTTLE>();
            }
            else
            {
                response = gameObject.AddComponent<RPCResponsBus>();
            }

            response.SetPhotonView(gameContext.photonView);

            gameContext.serializableEventQueue.SetEventBusses(
                request,
                response
            );

            BoardGameActionFactory boardGameActionFactory = new BoardGameActionFactory();
            gameContext.serializableEventQueue.SetBoardGameActionFactory(boardGameActionFactory);

            // Needs a child named AbilitySpawnParent under this object. The ability factory and
            // the card art atlas are static and initialized here.
            var abilitySpawnParent = Find.ChildByName(this, "AbilitySpawnParent").transform;

            Boardgame.BoardEntities.Abilities.AbilityFactory.Init(abilitySpawnParent);
            CardArtSpriteAtlas.Init();

            // The input console is added on any platform when debug tools are allowed. The quick
            // action menu, card debug menu and input console menu are VR only.
            if (MotherbrainGlobalVars.IsDebugToolsAllowed)
            {
                MotherbrainInputConsole console = gameObject.AddComponent<MotherbrainInputConsole>();
                console.Init(gameStateMachine, commonRegistry, gameContext);
            }

            if (MotherbrainGlobalVars.IsDebugToolsAllowed && !MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                GameObject quickActionMenu = Instantiate(commonRegistry.QuickActionMenu, transform);
                QuickActionMenu menu = quickActionMenu.GetComponent<QuickActionMenu>();
                QuickActionMenuController quickActionMenuController = quickActionMenu.AddComponent<QuickActionMenuController>();
                menu.Setup(InputConsole.commands);
                quickActionMenuController.Setup(menu, gameContext);

                CardDebugMenu cardDebugMenu = FindObjectOfType<CardDebugMenu>();
                if (cardDebugMenu != null)
                {
                    cardDebugMenu.Setup(gameContext);
                }

                GameObject inputConsoleMenu = Instantiate(commonRegistry.InputConsoleMenu, transform);
                // The input console menu is placed at a fixed world position, rotated -90 degrees
                // around the up axis.
                inputConsoleMenu.transform.SetPositionAndRotation(
                    new Vector3(x: -46f, y: 27f, z: -28f), Quaternion.AngleAxis(angle: -90, Vector3.up));
                inputConsoleMenu.GetComponent<InputConsoleMenu>().Setup(InputConsole.commands);

                // Only the first DebugPVP found receives the context.
                DebugPVP[] debugPvpCards = FindObjectsOfType<DebugPVP>();
                if (debugPvpCards.Length > 0)
                {
                    debugPvpCards[0].gameContext = gameContext;
                }
            }

            LobbyMenuContext lobbyMenuContext = new LobbyMenuContext(gameContext, gameContext.levelSequenceConfiguration);
            LobbyMenuController lobbyMenuController =
                Find.ComponentOnGameObject<LobbyMenuController>(this, lobbyMenu);
            lobbyMenuController.SetLobbyContext(lobbyMenuContext);

            lobbyMenuController.InitProgressionView(gameContext);

            // Debug components are searched for inside the lobby menu, and each is optional
            // through the null-conditional calls. The dread mode selector is found even when
            // inactive, so DebugDreadLevels can receive it.
            GameObject debugMenu = lobbyMenu;
            debugMenu.GetComponentInChildren<DebugRoomList>()?.Init(gameContext.networkController);
            debugMenu.GetComponentInChildren<DebugHeroLevels>()?.Init(gameContext.playerDataController);

            DreadModeSelector dreadSelector = debugMenu.GetComponentInChildren<DreadModeSelector>(true);
            dreadSelector?.Init(gameContext.playerDataController, gameContext.gameDataAPI, gameContext.dreadModel);
            debugMenu.GetComponentInChildren<DebugDreadLevels>()
                ?.Init(gameContext.playerDataController, dreadSelector);

            // The lobby gets the lobby menu, the behind-back GUI and its controller, and is then
            // linked to the state machine in both directions.
            lobby = gameObject.AddComponent<Lobby>();
            lobby.Init(gameContext, lobbyMenu, behindBackLobbyGui,
                Find.ComponentOnGameObject<LobbyMenuController>(this, lobbyMenu));
            lobby.gameStateMachine = gameStateMachine;
            gameStateMachine.lobby = lobby;

            gameContext.shaderWarmup.WarmupShaders(MotherbrainSceneUtil.GetLoadedScenesCombination());

            // Static dependencies for StatusEffect and NetworkIDController.
            // StatusEffect.boardModel is set per room session in InitializeForGame and cleared on
            // teardown.
            StatusEffect.pieceAndTurnController = gameContext.pieceAndTurnController;
            NetworkIDController.pieceAndTurnController = gameContext.pieceAndTurnController;

            StatusEffect.overkillController = gameContext.overkillController;

            IAmbientEventProvider ambientEventProvider =
                Instantiate(commonRegistry.ambientEventProvider,
                    transform).GetComponent<IAmbientEventProvider>();
            // Ambient events are read once from the instantiated provider.
            gameContext.ambientEventController = new AmbientEventController(ambientEventProvider.GetAmbientEvents());

            // The friends controller is initialized only now, once the context holds the state
            // machine and all controllers.
            gameContext.playWithFriendsController.Init(gameContext);

            // Mods load after every core system exists.
            ModdingAPI.RunModLoad(gameContext);

            // Photon only matches clients with the same AppVersion, so the connection string
            // decides which clients can meet. Photon Voice is given the same settings object.
            PhotonNetwork.PhotonServerSettings.AppSettings.AppVersion = gameContext.connectionStringProvider.GetConnectionString();
            PhotonVoiceNetwork.Instance.Settings = PhotonNetwork.PhotonServerSettings.AppSettings;

            if (pvpConfiguration != null)
            {
                InitializeUnlocks(pvpConfiguration.unlockConfig);
            }

            // Start resumes on its next poll. BootFromParea is cleared so a later startup does not
            // repeat the pool setup and RG.InitializeAll.
            isStartupFinished = true;

            MotherbrainGlobalVars.BootFromParea = false;

            // Reached through both room session factories. It undoes what InitializeForGame set
            // up: the static board model, the cursor and card hand game dependencies, and the
            // event queue handlers.
            void OnRoomSessionTeardown()
            {
                StatusEffect.boardModel = null;
                gameContext.nonVr?.cursorControlSystem.TearDownGameDependencies();
                gameContext.cardHandController.TearDownGameDependencies();
                gameContext.serializableEventQueue.ResetHandlers();
            }
        }

        private void InitializeForGame(RoomSession roomSession)
        {
            // Called by the factory lambdas before the new session is returned. It attaches a tile
            // effects model, with its view from the default quality registry, to the board, then
            // hands the board to the event queue, the card hand, the non-VR cursor and
            // StatusEffect.
            ITileEffectsView tileEffectsView =
                new TileEffectsHandler(GetQualitySpecificRegistry().tileEffectsRegistry, roomSession.BoardModel);
            TileEffectsModel tileEffectsModel = new TileEffectsModel(gameContext.pieceAndTurnController,
                roomSession.BoardModel, tileEffectsView, roomSession.FogOfWar);
            roomSession.BoardModel.SetTileEffectsModel(tileEffectsModel);

            gameContext.serializableEventQueue.InitializeHandlers(roomSession.BoardModel);
            gameContext.cardHandController.InitializeForGame(roomSession.BoardModel);
            gameContext.nonVr?.cursorControlSystem.InitializeForGame(roomSession.BoardModel);

            StatusEffect.boardModel = roomSession.BoardModel;
        }

        void InitializeUnlocks(UnlockConfig unlockConfig)
        {
            // Only DummyUnlockable and CheckboxKey have handlers. The query is deferred and runs
            // inside the foreach, and each pairing whose key passes contributes all its
            // unlockables in order. Example: an active checkbox paired with A and B plus an
            // inactive one paired with C unlocks A, then B.
            unlockHandler = new UnlockHandler();
            unlockHandler.SetUnlockHandlerFor<DummyUnlockable>(
                (DummyUnlockable dummyUnlock) => { RG.Log("Unlocked DummyUnlockable: " + dummyUnlock.value); });

            keyChecker = new KeyChecker();
            keyChecker.SetCheckerFor<CheckboxKey>((CheckboxKey checkboxKey) => { return checkboxKey.isActive; });

            var unlocks = unlockConfig.KeyUnlockPairings
                .Where(pairing => keyChecker.Check(pairing.Key))
                .SelectMany(pairing => pairing.Unlockables);

            foreach (var unlock in unlocks)
            {
                unlockHandler.Unlock(unlock);
            }
        }

        private IEnumerator EnableCameraDelay()
        {
            // The fade is set to fully faded out first, then the culling mask saved in Awake is
            // restored one frame later. The scene thus becomes renderable behind the fade, and
            // FadeIn comes later in Start.
            gameContext.cameraFadeController.SetFadedOut();

            yield return null;

            Camera.main.cullingMask = MotherbrainGlobalVars.cameraDefaultCullingMask;
            yield return null;
        }

        private IEnumerator Start()
        {
            // Unity runs Start as a coroutine. Because InitializeGame may finish several frames
            // later, this polls the flag once per frame.
            RG.Log(LOG_TAG, "Waiting for startup to finish...");
            while (!isStartupFinished)
            {
                yield return null;
            }

            RG.Log(LOG_TAG, "Startup finished!");

            // First join intent check, made before the camera, cloud sync and config fetch
            // coroutines.
            CheckAutoStartJoinGameIntent();
            yield return EnableCameraDelay();
            yield return gameContext.cloudDataController.SyncLocalDataWithCloud(
                gameContext.playerDataController.PlayerData.accountID);

            // Fetched configuration is applied through the override controller whatever the value
            // of hasNew.
            yield return gameContext.cloudConfiguration.Fetch((hasNew, config) =>
            {
                gameContext.configOverrideController.Apply(config);
            });

            // Do this again because the above requests are coroutines
            CheckAutoStartJoinGameIntent();

            // NonVR Start here: for now assume that initialization is complete
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                GlobalCanvasSystem.InvokeGameInitialized();
            }

            // When a level load is set to auto-start, the fade-in is skipped here.
            if (!MotherbrainGlobalVars.HasAutoStartLoadLevel)
            {
                gameContext.cameraFadeController.FadeIn();
            }

            RG.Log(LOG_TAG, "Startup finished");

            gameContext.gameStateMachine.GoToMenuState();

            // Out of bounds handling starts only on VR.
            if (!MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                gameContext.outOfBoundsController.GameStarted();
            }
        }

        private void CheckAutoStartJoinGameIntent()
        {
            // A pending intent always clears the auto-start tutorial, and sets the load-level
            // intent only when joining straight into a game. With no intent, the load-level intent
            // is cleared; with an intent that isn't loading into a game, it is left unchanged.
            if (gameContext.playWithFriendsController.HasAwaitingJoinIntent(out bool isLoadingIntoGame))
            {
                if (isLoadingIntoGame)
                {
                    MotherbrainGlobalVars.HasAutoStartLoadLevelIntent = true;
                }

                MotherbrainGlobalVars.HasAutoStartTutorial = false;
            }
            else
            {
                MotherbrainGlobalVars.HasAutoStartLoadLevelIntent = false;
            }
        }

        private T AddStartupBehaviour<T>(List<StartupBehaviour> startupBehaviours, GameObject attachTo = null)
            where T : StartupBehaviour
        {
            // A null attach target means this GameObject, and Unity's null check also treats
            // destroyed objects as null. With a null list, the component is added but gets no
            // setup calls from InitializeGame.
            if (attachTo == null)
            {
                attachTo = gameObject;
            }

            T component = attachTo.AddComponent<T>();
            startupBehaviours?.Add(component);
            return component;
        }

        private void ToggleMute()
        {
            // Mutes or unmutes all MasterAudio sound based on the mixer's current muted state.
            if (MasterAudio.MixerMuted)
            {
                MasterAudio.UnmuteEverything();
            }
            else
            {
                MasterAudio.MuteEverything();
            }
        }

        private void AdjustLODBiasForQuest()
        {
        }

        private void OnUserSettingsLoadFinished(bool userSettingsLoadedSuccessfully,
            IUserSettingsController userSettingsController)
        {
            // On success, crossplay follows the stored setting. On failure it defaults to enabled.
            if (userSettingsLoadedSuccessfully)
            {
                gameContext.SetCrossplayState(userSettingsController.CrossplayEnabled);
                RG.Log(LOG_TAG, "User settings loaded successfully");
            }
            else
            {
                gameContext.SetCrossplayState(true);
                RG.LogError("Failed to load user settings on startup. Will fallback to use default user settings.");
            }
        }

        private void CallSaveLogFileForAllClients()
        {
            // RpcTarget.All includes the sender, so every client in the room, this one too, saves
            // its own log file.
            gameContext.photonView.RPC("InvokeSaveLogFileRPC", RpcTarget.All);
        }

        /// <summary>
        /// The PunRPC attribute lets Photon invoke this method by name through the PhotonView.
        /// </summary>
        [PunRPC]
        private void InvokeSaveLogFileRPC()
        {
            RG.SaveLogFile();
        }

        void OnDestroy()
        {
            // Guards the early-return path in Awake, where gameContext is never created. Loggers
            // are disposed in either case.
            if (gameContext != null)
            {
                gameContext.playWithFriendsController?.OnDispose();
                gameContext.gameStateMachine.RemoveNetworkCallbacks();
                gameContext.cardShopController.RemoveCallbacks();
            }

            RG.DisposeLoggers();
        }
    }
}
