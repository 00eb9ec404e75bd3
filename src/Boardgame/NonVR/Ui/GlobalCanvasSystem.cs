/*
 * Runs the non-VR user interface as one global canvas. Each NonVrCanvasId gets a CanvasData slot
 * bound to a tagged child transform, and views are spawned into or added to those slots. SetState
 * moves between NonVrCanvasState values by comparing the views that are currently enabled with
 * canvasStatesBindings, showing the target state's views and hiding the rest. Moves into and out
 * of Loading go through coroutines that wait on the loading view's fade, while other moves happen
 * at once. Initialize must run before SetupGameContext, which wires input, turn events and user
 * settings. The class also scales the themed cursor texture, handles pause and cancel input, hides
 * the whole UI and loads the lobby.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Bowser.XR;
using Boardgame.NonVR.CharacterControl;
using Fidelity.Singleton;
using UnityEngine;
using UnityEngine.UI;

namespace Boardgame.NonVR.Ui
{
    public class GlobalCanvasSystem : SingleInstanceBehavior<GlobalCanvasSystem>
    {
        /// <summary>
        /// One view slot: the parent transform from a GlobalCanvasTag, the view's GameObject and
        /// CanvasGroup, and fade state. In this class the fade methods are called only for the
        /// Loading view.
        /// </summary>
        public class CanvasData
        {
            public Transform Parent;
            public GameObject GameObject;
            public CanvasGroup CanvasGroup;
            public bool isShowing = false;
            /// <summary>
            /// True once Initialize found a tagged parent for the id; a view GameObject may still
            /// be unassigned.
            /// </summary>
            public bool Initialized
            {
                get
                {
                    return Parent != null;
                }
            }
            /// <summary>
            /// hideLater holds a hide requested while the show fade runs, and the show's completion
            /// callback starts it. isHiding stops a second hide tween from starting.
            /// </summary>
            bool hideLater = false;
            bool isHiding = false;

            /// <summary>
            /// LeanTween id of the running fade, or -1 when none, so Release can cancel it.
            /// </summary>
            int animationId = -1;

            public event Action showAnimationComplete;
            public event Action hideAnimationComplete;

            /// <summary>
            /// Activates the GameObject and tweens alpha from 0 to 1. A call while showing is
            /// ignored. isShowing stays true until the tween completes, and the loading coroutine
            /// polls it to know when the fade-in is over.
            /// </summary>
            public void RunShowAnimation(float animationTime)
            {
                if (isShowing)
                    return;

                if (isHiding)
                {
                    // A show during a hide cancels the hide tween so that two tweens never write
                    // alpha at once; the cancelled hide's completion callback does not run, so the
                    // GameObject stays active.
                    Release();
                    isHiding = false;
                }

                hideLater = false;
                isShowing = true;

                // Alpha is reset before activation so the view does not appear at its old opacity
                // for a frame.
                CanvasGroup.alpha = 0f;
                GameObject.SetActive(true);

                animationId = LeanTween.value(GameObject, 0f, 1f, animationTime).setOnUpdate((float t) =>
                {
                    CanvasGroup.alpha = t;
                }).setOnComplete(() =>
                {
                    animationId = -1;
                    // isShowing is cleared before listeners run and before the deferred hide, so
                    // RunHideAnimation called below passes its isShowing check instead of
                    // deferring again.
                    isShowing = false;

                    showAnimationComplete?.Invoke();

                    if (hideLater)
                    {
                        hideLater = false;
                        RunHideAnimation(animationTime);
                    }
                }).id;
            }

            /// <summary>
            /// While a show fade runs the hide is only recorded in hideLater; otherwise alpha is
            /// set to 1 and tweened down, and at the end the GameObject is deactivated and
            /// hideAnimationComplete is raised.
            /// </summary>
            public void RunHideAnimation(float animationTime)
            {
                if (isShowing)
                {
                    hideLater = true;
                    return;
                }

                if (isHiding) return;

                isHiding = true;

                CanvasGroup.alpha = 1f;

                // The tween runs from 3 to 0 over three times animationTime, so it falls 1 per
                // animationTime, the same rate at which the show fade rises. With 0.3 s the run
                // lasts 0.9 s and the value passes 1 at 0.6 s.
                animationId = LeanTween.value(3f, 0f, animationTime * 3f).setOnUpdate((float t) =>
                {
                    CanvasGroup.alpha = t;
                }).setOnComplete(() =>
                {
                    animationId = -1;
                    isHiding = false;

                    GameObject.SetActive(false);

                    hideAnimationComplete?.Invoke();
                }).id;
            }
            /// <summary>
            /// Cancels only the tween and leaves isShowing, isHiding and hideLater unchanged;
            /// RunShowAnimation clears isHiding itself after calling this.
            /// </summary>
            public void Release()
            {
                if (animationId != -1)
                {
                    LeanTween.cancel(animationId);
                    animationId = -1;
                }
            }
        }

        /// <summary>
        /// Raised through the static InvokeGameInitialized.
        /// </summary>
        public Action GameInitialized;
        public GlobalCanvasScalerController canvasScalerController;

        [SerializeField]
        NonVrLoadingView loadingViewPrefab;
        [SerializeField]
        NonVrGDPRController gdprViewPrefab;
        [SerializeField]
        GameObject loadingAudioPrefab;
        [SerializeField]
        NonVrInput nonVrInputPrefab;

        /// <summary>
        /// Duration passed to the Loading view's show and hide fades.
        /// </summary>
        [SerializeField]
        float transitionAnimationTime = 0.3f;

        [SerializeField]
        GraphicRaycaster graphicRaycaster;

        /// <summary>
        /// Used both as the loading audio fade-out length and as the wait at the start of
        /// LoadLobby.
        /// </summary>
        const float fadeOffAudioTime = 0.5f;

        bool showHintsDuringLoading = false;
        bool hideLoadingText;
        bool isRunningSetStateAnimation;
        /// <summary>
        /// Handshake flag: the into-Loading routine sets it when the fade-in ends, and the
        /// out-of-Loading routine waits for it and then resets it.
        /// </summary>
        bool hasAnimationRoutineFinished;
        bool isThemedCursorEnabled;
        /// <summary>
        /// Set when the hide-UI setting turns visibility off outside Pause; the hide is applied
        /// once the next state transition completes.
        /// </summary>
        bool waitingToHideUI;
        bool isInitialized;

        NonVrSettings nonVrSettings;

        /// <summary>
        /// These are constants because OnSettingChanged uses them as switch case labels.
        /// </summary>
        const NonVrSettingType cursorTypeSetting = NonVrSettingType.CursorType;
        const NonVrSettingType hideUserInterfaceSetting = NonVrSettingType.HideUserInterface;
        const NonVrSettingType audioInputSourceSetting = NonVrSettingType.AudioInputSource;

        GlobalCanvasTag[] canvasParents;
        GameContext gameContext;

        CursorMode currentCursorMode;
        NonVrCanvasState currentCanvasState = NonVrCanvasState.None;
        NonVrCanvasState previousCanvasState = NonVrCanvasState.None;

        public event Action<NonVrCanvasState> UiStateChanged;
        public event Action<NonVrCanvasState> UiStateAboutToChange;
        public event Action<NonVrCanvasId> ViewEnabled;
        public event Action<NonVrCanvasId> ViewDisabled;

        Texture2D cursorTexture;
        Texture2D cursorLoadedTexture;
        Vector2 screenSize;

        AudioSource loadingAudio;
        Canvas canvasComponent;
        FPSView fpsReadout;

        DesktopInputSettings inputSettings;

        /// <summary>
        /// Ids treated as shown. IsViewEnabled reads it, and SetStateInternal compares it against
        /// the target state's bindings.
        /// </summary>
        HashSet<NonVrCanvasId> currentlyEnabled = new HashSet<NonVrCanvasId>();

        float screenSizeInInches;

        /// <summary>
        /// After Initialize there is an entry for every NonVrCanvasId; before that the indexer
        /// lookups throw KeyNotFoundException.
        /// </summary>
        readonly Dictionary<NonVrCanvasId, CanvasData> canvasObjects = new Dictionary<NonVrCanvasId, CanvasData>();

        /// <summary>
        /// States in which IsPushToTalkAllowed returns true.
        /// </summary>
        readonly HashSet<NonVrCanvasState> allowedPushToTalkStates = new HashSet<NonVrCanvasState>
        {
            NonVrCanvasState.CharacterSelection,
            NonVrCanvasState.Pause,
            NonVrCanvasState.KickPlayerDialog,
            NonVrCanvasState.Playing,
            NonVrCanvasState.Winscreen,
            NonVrCanvasState.Shop,
        };

        /// <summary>
        /// Views shown by each state. On a transition, every enabled view missing from the new
        /// state's set is hidden. Intro maps to an empty set, so entering Intro hides every enabled
        /// view. A state missing from this dictionary throws in SetStateInternal, which uses the
        /// indexer.
        /// </summary>
        Dictionary<NonVrCanvasState, HashSet<NonVrCanvasId>> canvasStatesBindings = new Dictionary<NonVrCanvasState, HashSet<NonVrCanvasId>>()
        {
            { NonVrCanvasState.Loading, new HashSet<NonVrCanvasId>() { NonVrCanvasId.Loading } },
            { NonVrCanvasState.Intro, new HashSet<NonVrCanvasId>() },
            {
                NonVrCanvasState.Lobby, new HashSet<NonVrCanvasId>()
                {
                    NonVrCanvasId.Lobby,
                }
            },
            {
                NonVrCanvasState.CharacterSelection, new HashSet<NonVrCanvasId>()
                {
                    NonVrCanvasId.CharacterSelection,
                    NonVrCanvasId.Background,
                    NonVrCanvasId.FPS
                }
            },
            {
                NonVrCanvasState.Playing, new HashSet<NonVrCanvasId>()
                {
                    NonVrCanvasId.HudBack,
                    NonVrCanvasId.HudFront,
                    NonVrCanvasId.Cards,
                    NonVrCanvasId.FPS,
                }
            },
            {
                NonVrCanvasState.Pause, new HashSet<NonVrCanvasId>()
                {
                    NonVrCanvasId.Pause,
                    NonVrCanvasId.FPS,
                }
            },
            {
                NonVrCanvasState.Shop, new HashSet<NonVrCanvasId>()
                {
                    NonVrCanvasId.Shop,
                    NonVrCanvasId.FPS,
                }
            },
            {
                NonVrCanvasState.Winscreen, new HashSet<NonVrCanvasId>()
                {
                    NonVrCanvasId.Winscreen,
                    NonVrCanvasId.Background,
                    NonVrCanvasId.FPS,
                }
            },
            {
                NonVrCanvasState.KickPlayerDialog, new HashSet<NonVrCanvasId>()
                {
                    NonVrCanvasId.KickPlayerDialog,
                    NonVrCanvasId.FPS,
                }
            },
            {
                NonVrCanvasState.GDPR, new HashSet<NonVrCanvasId>()
                {
                    NonVrCanvasId.GDPR,
                }
            },
            {
                NonVrCanvasState.TeamSelect, new HashSet<NonVrCanvasId>()
                {
                    NonVrCanvasId.TeamSelect,
                }
            },
            {
                NonVrCanvasState.PVPPostGame, new HashSet<NonVrCanvasId>()
                {
                    NonVrCanvasId.PVPPostGame,
                    NonVrCanvasId.Background,
                    NonVrCanvasId.FPS,
                }
            },
            {
                NonVrCanvasState.PVPShop, new HashSet<NonVrCanvasId>()
                {
                    NonVrCanvasId.PVPShop,
                    NonVrCanvasId.FPS,
                }
            },
            {
                NonVrCanvasState.Reconnect, new HashSet<NonVrCanvasId>()
                {
                    NonVrCanvasId.Reconnect,
                    NonVrCanvasId.FPS,
                }
            },
            {
                NonVrCanvasState.PVPMapVote, new HashSet<NonVrCanvasId>()
                {
                    NonVrCanvasId.PVPMapVote,
                    NonVrCanvasId.FPS,
                }
            },
            {
                NonVrCanvasState.PVPTutorialSelection, new HashSet<NonVrCanvasId>()
                {
                    NonVrCanvasId.PVPTutorialSelection,
                    NonVrCanvasId.FPS,
                }
            },
        };

        /// <summary>
        /// The pointer is hidden before the singleton base runs its Awake.
        /// </summary>
        public override void Awake()
        {
            PointerController.Visible = false;
            base.Awake();
        }

        /// <summary>
        /// One-time setup; a second call logs an error and returns. It must run before
        /// SetupGameContext and before any view is added, because it creates the canvasObjects
        /// entries and binds their parents.
        /// </summary>
        public void Initialize()
        {
            if (isInitialized)
            {
                LogError("It's already initialized!");
                return;
            }

            canvasScalerController = new GlobalCanvasScalerController(GetComponent<CanvasScaler>(), this);
            // Diagonal in pixels over dpi gives inches: 1920x1080 gives about 2203 px, which is
            // about 22.9 in at 96 dpi. When Screen.dpi reports 0, the float division gives
            // infinity.
            float screenSizeInPixels = Mathf.Sqrt(Mathf.Pow(Screen.width, 2) + Mathf.Pow(Screen.height, 2));
            screenSizeInInches = screenSizeInPixels / Screen.dpi;
            Prototyping.RG.Log(GetType().Name, $"Screen size in inches: {screenSizeInInches}, dpi: {Screen.dpi}");

            canvasComponent = GetComponent<Canvas>();

            Transform loadingAudioTransform = Instantiate(loadingAudioPrefab).transform;
            loadingAudioTransform.SetParent(transform);
            loadingAudio = loadingAudioTransform.GetComponentInChildren<AudioSource>();

            currentlyEnabled = new HashSet<NonVrCanvasId>();
            // Passing true also finds inactive tagged children; each one found is activated below.
            canvasParents = GetComponentsInChildren<GlobalCanvasTag>(true);
            // Entries exist for every enum value before the tags are read. The ContainsKey check
            // below therefore fails only for a tag id outside the enum's defined values. When two
            // tags share an id, the later one becomes the Parent.
            foreach (NonVrCanvasId id in Enum.GetValues(typeof(NonVrCanvasId)))
                canvasObjects.Add(id, new CanvasData());
            for (int i = 0; i < canvasParents.Length; ++i)
            {
                if (canvasObjects.ContainsKey(canvasParents[i].id))
                {
                    canvasObjects[canvasParents[i].id].Parent = canvasParents[i].transform;
                    canvasObjects[canvasParents[i].id].Parent.gameObject.SetActive(true);
                }
                else LogError("Unknown id: " + canvasParents[i].id);
            }
            // Runs after the parents are bound.
            canvasScalerController.CheckBigScreen();

            // The next line reads NonVrInput.Instance right away, so an instance spawned here must
            // be available as soon as Instantiate returns.
            if (NonVrInput.GetInstance() == null)
            {
                Instantiate(nonVrInputPrefab, transform);
            }
            else
            {
                NonVrInput.Instance.InitializeGlobalCanvas();
            }
            inputSettings = NonVrInput.Instance.inputSettings;

            // Both views are added at once and start inactive, because AddToCanvas ends with a
            // forced hide. Other views arrive later through AddView or SpawnAndAddView.
            SpawnAndAddView(loadingViewPrefab.gameObject, NonVrCanvasId.Loading);
            SpawnAndAddView(gdprViewPrefab.gameObject, NonVrCanvasId.GDPR);

            // Pause always toggles. Menu cancel may first be used up by closing card inspection or
            // cancelling a drag. Cancel-interaction only brings back a hidden UI. The bool results
            // are discarded.
            NonVrInput.Instance.InputSystem.Common.pause.performed += () => TryTogglePauseOrCancelAction(true);
            NonVrInput.Instance.InputSystem.Menu.cancel.performed += () => TryTogglePauseOrCancelAction();
            NonVrInput.Instance.InputSystem.Interactions.cancelInteraction.performed += () => TryEnableUI();

            // The class listens to its own event so that pointer visibility follows every
            // completed state change.
            UiStateChanged += OnUiStateChanged;

            isInitialized = true;
        }

        /// <summary>
        /// Requires Initialize first, since NonVrInput.Instance is used at once. Adventure and shop
        /// floor loads share the same handler.
        /// </summary>
        public void SetupGameContext(GameContext context)
        {
            gameContext = context;
            NonVrInput.Instance.SetupGameContext(context);
            PieceAndTurnController.OnNewAdventureFloorLoaded += OnNewAdventureFloorLoaded;
            PieceAndTurnController.OnNewShopFloorLoaded += OnNewAdventureFloorLoaded;
            PieceAndTurnController.OnNewTurn += OnNewTurn;

            nonVrSettings = gameContext.nonVr.settings;
            // screenSize is filled by UpdateScreenSize, which is run here as well as when the
            // themed cursor is enabled.
            UpdateScreenSize();
            // screenSize has the long side in x, so the center is half of the long side and half
            // of the short side.
            nonVrSettings.ScreenSize = screenSize;
            nonVrSettings.ScreenCenter = new Vector2(screenSize.x * 0.5f, screenSize.y * 0.5f);
            nonVrSettings.UpdateScreenDensityMuliplier();
            nonVrSettings.SetCurrentUserAction(UserActionType.None);

            // Writes Visible into the hide-UI user setting, so each setup starts with the UI
            // shown.
            SaveUIEnabledState();

            // subscribe to user settings change that uses Global Canvas - important for cursor behavior
            gameContext.nonVr.graphicsSettings.graphicSettingApplied += OnGraphicSettingApplied;
            gameContext.nonVr.userSettings.SettingChanged += OnSettingChanged;

            var userSettings = gameContext.nonVr.userSettings;
            // When settings are already loaded, the three settings handled here are replayed so
            // their current values apply; otherwise only later SettingChanged events apply them.
            if (userSettings.AreSettingsLoaded)
            {
                OnSettingChanged(userSettings.Current.GetSetting(cursorTypeSetting));
                OnSettingChanged(userSettings.Current.GetSetting(hideUserInterfaceSetting));
                OnSettingChanged(userSettings.Current.GetSetting(audioInputSourceSetting));
            }
        }

        /// <summary>
        /// Acts only with keyboard and mouse input. The pointer is hidden in Intro and Loading,
        /// shown in every other state, and always unlocked.
        /// </summary>
        void OnUiStateChanged(NonVrCanvasState newState)
        {
            if (!NonVrInput.IsKeyboardMouse)
                return;

            // for some reasons Mouse Pointer object is disappearing on Intro, Loading UI state
            PointerController.Visible = ((newState != NonVrCanvasState.Intro) && (newState != NonVrCanvasState.Loading));
            PointerController.Locked = false;
        }

        void OnNewTurn(int pieceId)
        {
            // When the new turn is this player's, the current user action becomes Move.
            if (gameContext.pieceAndTurnController.IsMyTurn())
                nonVrSettings.SetCurrentUserAction(UserActionType.Move);
        }

        /// <summary>
        /// Hide-UI: a hide outside Pause is deferred through waitingToHideUI, while showing, or
        /// hiding in Pause, applies at once. Cursor type: state 0 selects Auto and any other value
        /// selects ForceSoftware. Audio input: the chosen microphone is assigned, or the default
        /// state is written back, and then the voice device is refreshed.
        /// </summary>
        void OnSettingChanged(NonVrSetting setting)
        {
            switch (setting.type)
            {
                case hideUserInterfaceSetting:
                    bool visible = setting.state == (int)HideUITypes.Visible;
                    if (!visible && CurrentState != NonVrCanvasState.Pause)
                    {
                        waitingToHideUI = true;
                    }
                    else
                    {
                        EnableWholeUI(visible);
                        waitingToHideUI = false;
                    }
                    break;
                case cursorTypeSetting:
                    currentCursorMode = setting.state == 0 ? CursorMode.Auto : CursorMode.ForceSoftware;
                    if (isThemedCursorEnabled)
                    {
                        // "cleaning" the current cached cursor texture to make sure, new texture will be loaded
                        cursorLoadedTexture = null;
                        // cursorLoadedTexture is now null, so EnableThemedCursor's comparison
                        // differs and the texture is pushed again with the new cursor mode.
                        EnableThemedCursor(true);
                    }
                    break;
                case audioInputSourceSetting:
                    var settings = gameContext.nonVr.userSettings;
                    var state = setting.state;

                    // When the stored state cannot be matched to a microphone, the fallback state
                    // returned in defaultState is saved in its place.
                    if (!settings.microphonesData.AssignCurrentMicrophoneName(state, out var defaultState))
                        settings.SetState(audioInputSourceSetting, defaultState);

                    gameContext.voiceSettings.UpdateUserMicrophoneDevice(PlayerHub.MyPlayerSlot);
                    break;
            }
        }

        /// <summary>
        /// Restores a hidden canvas only in Playing. True means the input was used up and should
        /// not also pause the game.
        /// </summary>
        bool TryEnableUI()
        {
            bool canvasVisible = CurrentState == NonVrCanvasState.Playing;
            if (canvasVisible && !canvasComponent.enabled)
            {
                EnableWholeUI(true);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Steps in order: restore a hidden UI; ignore the input outside Playing and Pause or while
        /// the console is open; in Playing, do nothing during a dice roll and try cancelling card
        /// inspection and any drag; then go from Playing to Pause, or from Pause to Playing when
        /// the pause menu allows it or a pause toggle was forced.
        /// </summary>
        bool TryTogglePauseOrCancelAction(bool forceTogglePause = false)
        {
            if (TryEnableUI())
                return true;

            if ((CurrentState != NonVrCanvasState.Playing && CurrentState != NonVrCanvasState.Pause) || IsViewEnabled(NonVrCanvasId.Console))
                return false;

            if (nonVrSettings && CurrentState == NonVrCanvasState.Playing)
            {
                if (nonVrSettings.CurrentUserAction == UserActionType.RollDice)
                    return false;

                var cardsController = nonVrSettings.CurrentCardsController;
                var baseController = nonVrSettings.characterControlSettings.currentController;

                // Both cancels run before the check below, so a forced pause still closes card
                // inspection and cancels the drag, then pauses.
                bool cardInspectClosed = cardsController != null && cardsController.TryCancel(false);
                bool controllerCancel = baseController != null && baseController.CancelDrag();

                if (!forceTogglePause && (cardInspectClosed || controllerCancel))
                    return true;
            }

            if (CurrentState == NonVrCanvasState.Playing)
            {
                gameContext.nonVr.nonVrGameHud.HandleNPCViewClose();
                SetState(NonVrCanvasState.Pause);
                return true;
            }
            else if (currentCanvasState == NonVrCanvasState.Pause) // this is always true as this function only gets called above if one of the two states are active
            {
                // If the Pause view has no NonVrPauseMenuView, the input is still reported as used
                // and the state stays Pause.
                var pauseMenuView = GetCanvasGO(NonVrCanvasId.Pause).GetComponent<NonVrPauseMenuView>();
                if (pauseMenuView != null)
                {
                    if (pauseMenuView.TryToExit() || forceTogglePause)
                        SetState(NonVrCanvasState.Playing);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Toggles only the Canvas component. Enabling leaves views and state as they are. A
        /// disable request is honoured only in Pause, or in Playing with a hide pending; otherwise
        /// it is ignored.
        /// </summary>
        void EnableWholeUI(bool enable)
        {
            // do nothing when button is pressed
            if (canvasComponent.enabled == enable)
                return;

            // switch back to GameHUD with visible widgets
            if (enable == true)
            {
                canvasComponent.enabled = true;
                // Writes Visible back so that the user setting matches the canvas that was just
                // re-enabled.
                SaveUIEnabledState();
            }

            // hide GameHUD and its widgets only if it's in pause or if it's in playing state and we just disabled UI 
            else if (CurrentState == NonVrCanvasState.Pause || (waitingToHideUI && CurrentState == NonVrCanvasState.Playing))
            {
                // disable whole canvas that will make canvas empty but still able to use it as raycast target
                canvasComponent.enabled = false;

                // set it to playing game to prevent further disabling; workaround for button spam
                SetState(NonVrCanvasState.Playing);

                // reset disabling UI flag
                waitingToHideUI = false;
            }
        }

        /// <summary>
        /// Also called from SetupGameContext, so the hide-UI setting reads Visible after every
        /// setup.
        /// </summary>
        void SaveUIEnabledState() =>
            gameContext.nonVr.userSettings.SetState(NonVrSettingType.HideUserInterface, (int)HideUITypes.Visible);

        void OnGraphicSettingApplied(NonVrSettingType type)
        {
            // in case the graphic settings have been applied, because of the window size changed, make the cursor adjust its size
            if (type == NonVrSettingType.ScreenResolution)
                StartCoroutine(AdjustCursorSizeToResolution());
        }

        /// <summary>
        /// Cursor texture size is derived from screen height, so after a resolution change the
        /// scaler is re-checked and the cursor texture is rebuilt at the new size.
        /// </summary>
        IEnumerator AdjustCursorSizeToResolution()
        {
            // wait for the new size of the window to apply correctly
            yield return null;
            yield return null;

            canvasScalerController.CheckBigScreen();
            EnableThemedCursor(true);
        }

        /// <summary>
        /// The result does not depend on orientation: x is the longer side and y the shorter. A
        /// 1080x1920 portrait screen gives (1920, 1080), and a square screen gives equal values.
        /// </summary>
        void UpdateScreenSize()
        {
            int x = Screen.width;
            int y = Screen.height;

            screenSize.x = x > y ? x : y;
            screenSize.y = x > y ? y : x;
        }

        /// <summary>
        /// A request for the current state logs a warning and raises no events. Otherwise
        /// UiStateAboutToChange fires before the fields change. Each of the three paths ends in the
        /// same callback, which sets the tutorial view, hides leftover views, clears the animation
        /// flag, raises UiStateChanged, repositions the FPS readout and applies a pending UI hide.
        /// </summary>
        void SetStateInternal(NonVrCanvasState newState)
        {
            if (currentCanvasState != newState)
            {
                // Clearing this also ends the wait loop of a still-running into-Loading routine if
                // another state is set while Loading fades in; that routine then sets
                // hasAnimationRoutineFinished.
                isRunningSetStateAnimation = false;
                UiStateAboutToChange?.Invoke(newState);
                previousCanvasState = currentCanvasState;
                currentCanvasState = newState;
                Log($"Setting 2D UI state from {previousCanvasState} to {currentCanvasState}");

                // Gathering which cavnases are going to be disabled in order to pass it along
                // to the animation/viewmanager
                List<NonVrCanvasId> disableCanvases = new List<NonVrCanvasId>();
                // Captured before any view changes. On a move out of Loading the Loading id lands
                // in this list, so the Loading view fades out only after the new state's views are
                // shown.
                foreach (NonVrCanvasId id in currentlyEnabled)
                {
                    if (!canvasStatesBindings[newState].Contains(id))
                    {
                        disableCanvases.Add(id);
                    }
                }

                if (newState == NonVrCanvasState.Loading)
                {
                    // Entering Loading: the routine shows the views first and reports completion
                    // only after the loading fade-in ends.
                    StartCoroutine(ManageViewStateToStartAndWaitForAnimationFinished(newState, (completeState) =>
                    {
                        EnableView(ShouldShowTutorialHUD(completeState), NonVrCanvasId.Tutorial);
                        ManageViewsForState(disableCanvases, false);
                        isRunningSetStateAnimation = false;
                        UiStateChanged?.Invoke(completeState);
                        fpsReadout?.UpdatePosition();

                        // The pending hide is applied only after the state has changed, so
                        // EnableWholeUI checks it against the new state.
                        if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform && waitingToHideUI)
                            EnableWholeUI(false);
                    }));
                }
                else if (previousCanvasState == NonVrCanvasState.Loading)
                {
                    // Leaving Loading: waits until the into-Loading routine has finished before
                    // the new state's views are shown.
                    StartCoroutine(WaitForAnimationFinishedToManageViewState(newState, (completeState) =>
                    {
                        EnableView(ShouldShowTutorialHUD(completeState), NonVrCanvasId.Tutorial);
                        ManageViewsForState(disableCanvases, false);
                        isRunningSetStateAnimation = false;
                        UiStateChanged?.Invoke(completeState);
                        fpsReadout?.UpdatePosition();

                        if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform && waitingToHideUI)
                            EnableWholeUI(false);
                    }));
                }
                else
                {
                    SetStateInternalImmediately(newState, (completeState) =>
                    {
                        EnableView(ShouldShowTutorialHUD(completeState), NonVrCanvasId.Tutorial);
                        ManageViewsForState(disableCanvases, false);
                        isRunningSetStateAnimation = false;
                        UiStateChanged?.Invoke(completeState);
                        fpsReadout?.UpdatePosition();

                        if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform && waitingToHideUI)
                            EnableWholeUI(false);
                    });
                }
            }
            else
            {
                LogWarning($"UI is already set to: {newState}");
            }
        }

        /// <summary>
        /// Used for every transition that neither enters nor leaves Loading. Views are shown and
        /// onComplete runs in the same frame.
        /// </summary>
        void SetStateInternalImmediately(NonVrCanvasState newState, Action<NonVrCanvasState> onComplete)
        {
            // Make everything instant to move to the target immediately
            ManageViewsForState(canvasStatesBindings[newState], true);
            onComplete?.Invoke(newState);
        }

        /// <summary>
        /// Shows the Loading view (starting its fade and audio), waits one frame, then waits while
        /// the fade-in runs. With transitionAnimationTime 0.3 that takes about 0.3 s, unless a
        /// newer SetState clears isRunningSetStateAnimation first.
        /// </summary>
        IEnumerator ManageViewStateToStartAndWaitForAnimationFinished(NonVrCanvasState newState, Action<NonVrCanvasState> onComplete)
        {
            isRunningSetStateAnimation = true;
            // Since we are going to start, or the previous is loading then enable everything for this next step
            // so all the loading view can be setup well...then those states need to call after
            // the loading animation + loading animation has to end
            ManageViewsForState(canvasStatesBindings[newState], true);

            // Waiting on next frame to allow canvases to initialize after enabling.
            yield return null;

            var loadingData = GetCanvasData(NonVrCanvasId.Loading);
            while (loadingData.isShowing && isRunningSetStateAnimation)
                yield return null;

            // Lets WaitForAnimationFinishedToManageViewState continue if the game is already
            // waiting to leave Loading.
            hasAnimationRoutineFinished = true;

            // Callback with the target because that's what the UI state is now
            onComplete?.Invoke(newState);
        }

        IEnumerator WaitForAnimationFinishedToManageViewState(NonVrCanvasState newState, Action<NonVrCanvasState> onComplete)
        {
            // Canvases need two frames to initialize,
            // so delay this to allow it a frame to process.
            yield return null;

            // If the into-Loading routine has already finished, the flag is already true and only
            // the first frame is waited.
            while (!hasAnimationRoutineFinished)
                yield return null;

            // Reset so the next Loading cycle has to finish its own fade-in again.
            hasAnimationRoutineFinished = false;

            ManageViewsForState(canvasStatesBindings[newState], true);

            onComplete?.Invoke(newState);
        }

        /// <summary>
        /// Despite the parameter name, it holds view ids; ICollection lets it take both the HashSet
        /// bindings and the list of views to hide.
        /// </summary>
        void ManageViewsForState(ICollection<NonVrCanvasId> states, bool enable)
        {
            foreach (NonVrCanvasId state in states)
            {
                EnableView(enable, state);
            }
        }

        /// <summary>
        /// The tutorial HUD is on only in Playing during onboarding; every other transition hides
        /// it through the completion callback.
        /// </summary>
        bool ShouldShowTutorialHUD(NonVrCanvasState newState)
        {
            if (newState == NonVrCanvasState.Playing && GameHub.IsOnboarding)
                return true;

            return false;
        }

        /// <summary>
        /// Skirmish needs at least one of this player's pieces; any other mode needs exactly
        /// NumHeroesForControlType of them. For example, a non-skirmish game needing 2 with 1 piece
        /// loaded is short, so it goes back to CharacterSelection if that was the previous state,
        /// or else waits for more pieces to spawn.
        /// </summary>
        void OnNewAdventureFloorLoaded()
        {
            int numMyPieces = gameContext.pieceAndTurnController.GetPlayerPieces(PlayerHub.MyPlayerID).Count;
            bool enoughHumanPlayersForAdventure = false;
            if ((GameHub.GameModeSkirmish && numMyPieces > 0) ||
                (!GameHub.GameModeSkirmish && numMyPieces == GameHub.NumHeroesForControlType))
            {
                enoughHumanPlayersForAdventure = true;
            }

            if (!enoughHumanPlayersForAdventure)
            {
                if (previousCanvasState == NonVrCanvasState.CharacterSelection)
                {
                    SetState(NonVrCanvasState.CharacterSelection);
                }
                else
                {
                    // The handler removes itself once enough pieces exist.
                    PieceAndTurnController.OnMyPieceSpawned += OnMyPieceAddedToGame;
                }
            }
            else
            {
                SetState(NonVrCanvasState.Playing);
            }
        }

        void OnMyPieceAddedToGame()
        {
            int numMyPieces = gameContext.pieceAndTurnController.GetPlayerPieces(PlayerHub.MyPlayerID).Count;
            int numNonAIBotsForAdventure = GameHub.NumHeroesForControlType;
            // This uses >=, so reaching or passing the required count switches to Playing and
            // stops listening.
            if (numMyPieces >= numNonAIBotsForAdventure)
            {
                SetState(NonVrCanvasState.Playing);
                PieceAndTurnController.OnMyPieceSpawned -= OnMyPieceAddedToGame;
            }
        }

        /// <summary>
        /// Reads the static CurrentState, which goes through Instance.
        /// </summary>
        public bool IsPushToTalkAllowed() => allowedPushToTalkStates.Contains(CurrentState);

        /// <summary>
        /// Throws for an id without an entry, and returns null for a slot whose view has not been
        /// added.
        /// </summary>
        public GameObject GetCanvasGO(NonVrCanvasId id) => canvasObjects[id].GameObject;

        public CanvasData GetCanvas(NonVrCanvasId id) => canvasObjects[id];

        /// <summary>
        /// Scans the tags found in Initialize and returns the first one with the id, or null if
        /// none has it.
        /// </summary>
        public GlobalCanvasTag GetCanvasParent(NonVrCanvasId id)
        {
            for (int i = 0; i < canvasParents.Length; ++i)
            {
                if (canvasParents[i].id == id) return canvasParents[i];
            }
            return null;
        }

        /// <summary>
        /// Instantiates under the id's parent and registers the view through AddView, which leaves
        /// it hidden. For FPS, the readout is looked up among all children, inactive ones included.
        /// </summary>
        public GameObject SpawnAndAddView(GameObject prefab, NonVrCanvasId id)
        {
            GameObject newCanvas = Instantiate(prefab, GetParent(id));

            AddView(newCanvas, id);

            if (id == NonVrCanvasId.FPS)
                fpsReadout = GetComponentInChildren<FPSView>(true);

            return newCanvas;
        }

        /// <summary>
        /// Requires a bound parent; without one it logs and returns and nothing is registered. An
        /// existing GameObject reference for the id is overwritten and the old object is not
        /// destroyed. The view ends force-hidden, so ViewDisabled fires even if it was never shown.
        /// </summary>
        public void AddToCanvas(GameObject newCanvas, NonVrCanvasId id)
        {
            if (!canvasObjects[id].Initialized)
            {
                LogError($"The >>> {id} <<< canvas is already spawned.");
                return;
            }
            canvasObjects[id].GameObject = newCanvas;
            canvasObjects[id].CanvasGroup = newCanvas.GetComponent<CanvasGroup>();

            if (newCanvas.transform.parent != canvasObjects[id].Parent)
            {
                // Passing false keeps local values instead of world position, so the view lays out
                // against the new parent.
                newCanvas.transform.SetParent(canvasObjects[id].Parent, false);

                var rectTransform = newCanvas.GetComponent<RectTransform>();
                // Only rects stretched with anchors (0,0) to (1,1) have their offsets zeroed,
                // which makes them fill the parent exactly; other anchors keep their layout. After
                // the four assignments both offsetMin and offsetMax are (0,0).
                if (rectTransform.anchorMin == Vector2.zero && rectTransform.anchorMax == Vector2.one)
                {
                    rectTransform.offsetMax = new Vector2(rectTransform.offsetMax.x, 0);
                    rectTransform.offsetMin = new Vector2(rectTransform.offsetMin.x, 0);

                    rectTransform.offsetMin = new Vector2(0, rectTransform.offsetMin.y);
                    rectTransform.offsetMax = new Vector2(0, rectTransform.offsetMax.y);
                }
            }
            HideView(id, true);
        }

        public void EnableView(bool enable, NonVrCanvasId id)
        {
            if (enable)
                ShowView(id);
            else
                HideView(id);
        }

        /// <summary>
        /// No effect if the id is already enabled. ViewEnabled fires before the id is added to
        /// currentlyEnabled. Loading fades in and starts its audio; every other view is activated
        /// directly.
        /// </summary>
        void ShowViewInternal(NonVrCanvasId id)
        {
            if (!IsViewEnabled(id))
            {
                ViewEnabled?.Invoke(id);
                currentlyEnabled.Add(id);

                var canvasData = GetCanvas(id);

                if (id == NonVrCanvasId.Loading)
                {
                    canvasData.RunShowAnimation(transitionAnimationTime);
                    RunLoadingAudio(true);
                }
                else
                {
                    GetCanvasGO(id).SetActive(true);
                }
            }
        }

        /// <summary>
        /// A non-forced hide acts only when the id is enabled; Loading then fades out and its audio
        /// fades, while other views are deactivated. A forced hide always deactivates at once, even
        /// if the view was not enabled.
        /// </summary>
        void HideViewInternal(NonVrCanvasId id, bool force) // force hides the canvas without any animation
        {
            if (IsViewEnabled(id) || force)
            {
                ViewDisabled?.Invoke(id);
                currentlyEnabled.Remove(id);

                var canvasData = GetCanvas(id);

                if (force)
                {
                    GetCanvasGO(id).SetActive(false);
                }
                else
                {
                    if (id == NonVrCanvasId.Loading)
                    {
                        canvasData.RunHideAnimation(transitionAnimationTime);
                        RunLoadingAudio(false);
                    }
                    else
                    {
                        GetCanvasGO(id).SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// True as soon as one listed id is enabled; an empty list gives false.
        /// </summary>
        public bool IsAnyViewEnabled(List<NonVrCanvasId> ids)
        {
            for (int i = 0; i < ids.Count; ++i)
                if (IsViewEnabled(ids[i]))
                    return true;
            return false;
        }

        public bool IsViewEnabled(NonVrCanvasId id)
        {
            return currentlyEnabled.Contains(id);
        }

        /// <summary>
        /// Plays only when asked and hints are enabled; any other call fades out audio that is
        /// playing. With volume 0.8 it tweens from 0.8 to 0 over 0.5 s, then stops and restores
        /// 0.8, so the next Play starts at full volume.
        /// </summary>
        void RunLoadingAudio(bool play)
        {
            if (play && ShowHintsDuringLoading)
            {
                loadingAudio.Play();
            }
            else if (loadingAudio.isPlaying)
            {
                float defaultVolume = loadingAudio.volume;
                LeanTween.value(defaultVolume, 0, fadeOffAudioTime).setOnUpdate((float value) =>
                {
                    loadingAudio.volume = value;
                }).setOnComplete(() =>
                {
                    loadingAudio.Stop();
                    loadingAudio.volume = defaultVolume;
                });
            }
        }

        /// <summary>
        /// The static members below forward to the singleton Instance, so the views and state can
        /// be reached without a reference.
        /// </summary>
        public static NonVrCanvasState CurrentState => Instance.currentCanvasState;
        public static NonVrCanvasState PreviousState => Instance.previousCanvasState;
        public static void AddView(GameObject newCanvas, NonVrCanvasId id) => Instance.AddToCanvas(newCanvas, id);
        public static void EnableView(bool enable, NonVrCanvasId id, bool force = false) => Instance.EnableView(enable, id);
        public static void ShowView(NonVrCanvasId id) => Instance.ShowViewInternal(id);
        public static void HideView(NonVrCanvasId id, bool force = false) => Instance.HideViewInternal(id, force);
        public static bool HasView(NonVrCanvasId id)
        {
            return Instance.canvasObjects[id] != null;
        }
        public static bool IsAnyViewEnabled(List<NonVrCanvasId> ids, bool force = false) => Instance.IsAnyViewEnabled(ids);
        public static bool IsViewEnabled(NonVrCanvasId id, bool force = false) => Instance.IsViewEnabled(id);
        public static void SetState(NonVrCanvasState newState) => Instance.SetStateInternal(newState);
        public static Transform GetParent(NonVrCanvasId id) => Instance.canvasObjects[id].Parent;
        public static GameObject GetView(NonVrCanvasId id) => Instance.canvasObjects[id].GameObject;
        public static GameObject SpawnAndAddView(GameObject prefab, NonVrCanvasId id, bool force = false) => Instance.SpawnAndAddView(prefab, id);
        public static CanvasData GetCanvasData(NonVrCanvasId id) => Instance.canvasObjects[id];
        public static void SetLoadingState(bool showHints, bool hideLoadingText = false) => Instance.SetLoadingStateInternal(showHints, hideLoadingText);
        public static bool ShowHintsDuringLoading => Instance.showHintsDuringLoading;
        public static bool HideLoadingText => Instance.hideLoadingText;

        public static void InvokeGameInitialized() => Instance.GameInitialized?.Invoke();
        public static GraphicRaycaster GraphicRaycaster => Instance.graphicRaycaster;
        public static float ScreenSizeInInches => Instance.screenSizeInInches;

        #region Cursor

        /// <summary>
        /// Stores the flag. When enabling with a theme id above -1, the texture is rebuilt if it is
        /// missing, has the wrong height or comes from another source name, and it is pushed to the
        /// pointer only if it differs from the one last applied. Otherwise any applied texture is
        /// cleared.
        /// </summary>
        public void EnableThemedCursor(bool enable)
        {
            isThemedCursorEnabled = enable;

            if (enable && inputSettings.CurrentCursorThemeId > -1)
            {
                UpdateScreenSize();
                CursorTheme currentThemeCursor = inputSettings.CursorTheme;

                if (!Application.isEditor)
                    Log("Enabling themed cursor '" + currentThemeCursor.texture.name + "'");

                // The cursor keeps its default size relative to the reference height. With a
                // reference of 1080 and a default of 30, this is 36, so a 2160-pixel-high screen
                // gives round(2160 / 36) = 60.
                float currentCompensatedSize = NonVrSettings.referenceScreenHeight / inputSettings.defaultCursorSize;
                int textureSize = Mathf.RoundToInt(screenSize.y / currentCompensatedSize);

                if (cursorTexture == null || cursorTexture.height != textureSize || !currentThemeCursor.texture.name.Equals(cursorTexture.name))
                {
                    if (!Application.isEditor)
                        Log($"Creating cursor texture '{currentThemeCursor.texture.name}' for screen height: {screenSize.y}");

                    // Temporary fix for going back to false for second character selection (two player couch play)
                    if (cursorTexture != null && cursorTexture != currentThemeCursor.texture)
                    {
                        // The previously generated texture is released before its replacement is
                        // made.
                        Destroy(cursorTexture);
                        cursorTexture = null;
                    }

                    cursorTexture = CopyTextureV2(textureSize, currentThemeCursor.texture);
                    cursorTexture.name = (currentThemeCursor.texture.name);
                }
                // Avoids re-applying a texture the pointer already uses.
                if (cursorLoadedTexture != cursorTexture)
                {
                    cursorLoadedTexture = cursorTexture;
                    PointerController.SetPointerTexture(cursorLoadedTexture, currentThemeCursor.hotspot, currentCursorMode);
                }
            }
            else if (cursorLoadedTexture != null)
            {
                cursorLoadedTexture = null;
                PointerController.SetPointerTexture(null, Vector2.zero, CursorMode.Auto);
            }
        }

        Texture2D CopyTextureV1(int size, Texture2D source) { return Texture2D.CreateExternalTexture(size, size, source.format, false, false, source.GetNativeTexturePtr()); }

        /// <summary>
        /// Blits the source into a square RenderTexture, makes it active so ReadPixels reads from
        /// it, and copies the result into a new Texture2D of the source format without mipmaps.
        /// Non-square sources are stretched to square.
        /// </summary>
        Texture2D CopyTextureV2(int size, Texture2D source)
        {
            RenderTexture rt = new RenderTexture(size, size, 24);
            RenderTexture.active = rt;
            Graphics.Blit(source, rt);
            Texture2D tex = new Texture2D(size, size, source.format, false, true);
            tex.ReadPixels(new Rect(0, 0, size, size), 0, 0);
            tex.Apply();
            Destroy(rt);

            return tex;
        }

        void Update()
        {
            // Nothing runs until Initialize has completed.
            if (!isInitialized)
                return;

            CheckCursorVisibility();
        }

        /// <summary>
        /// Keeps the themed cursor on exactly while the pointer is inside the screen. Work happens
        /// only when that changes: leaving clears the pointer texture, and returning pushes it
        /// again, reusing the cached texture when its height and name still match.
        /// </summary>
        void CheckCursorVisibility()
        {
            if (!NonVrInput.IsKeyboardMouse || !isInitialized)
                return;

            bool shouldCursorBeVisible = PointerController.IsPointerInsideScreen;

            if (isThemedCursorEnabled != shouldCursorBeVisible)
                EnableThemedCursor(shouldCursorBeVisible);
        }

        #endregion

        #region LoadingScreen
        /// <summary>
        /// Entry point that starts the lobby-loading coroutine on the instance.
        /// </summary>
        public static void RunLoading() => Instance.LoadLobbyInternal();

        void LoadLobbyInternal()
        {
            StartCoroutine(LoadLobby());
        }

        /// <summary>
        /// Enters Loading with hints, which starts the fade and audio, waits fadeOffAudioTime,
        /// loads the lobby scene asynchronously while polling each frame, and logs the elapsed
        /// time. It does not change UI state after the load.
        /// </summary>
        IEnumerator LoadLobby()
        {
            // Start Loading
            SetLoadingState(true, false);

            yield return new WaitForSeconds(fadeOffAudioTime);

            // Time tracking cache starts here
            Prototyping.RG.Log(GetType().Name, "[Loading lobby] - stated " + Time.realtimeSinceStartup + "s after launch.");
            Stopwatch loadingWatch = Stopwatch.StartNew();

            AsyncOperation load = MotherbrainSceneUtil.LoadLobby();
            while (!load.isDone) yield return null;

            loadingWatch.Stop();
            Prototyping.RG.Log(GetType().Name, $"[Loading lobby] - finished in {loadingWatch.Elapsed.TotalSeconds}s");

            // Time tracking cache ends here
        }

        /// <summary>
        /// The flags are stored before SetState, so RunLoadingAudio sees the new hints flag when
        /// the Loading view shows. If the state is already Loading, the flags still change but
        /// SetState only warns.
        /// </summary>
        void SetLoadingStateInternal(bool showHints, bool hideLoadingText = false)
        {
            showHintsDuringLoading = showHints;
            this.hideLoadingText = hideLoadingText;
            SetState(NonVrCanvasState.Loading);
        }
        #endregion

        void Log(string text)
        {
        }

        void LogWarning(string text)
        {
        }

        /// <summary>
        /// Sends errors to Prototyping.RG.LogError, tagged with the runtime type name.
        /// </summary>
        void LogError(string text)
        {
            Prototyping.RG.LogError(GetType().Name, text);
        }
    }
}
