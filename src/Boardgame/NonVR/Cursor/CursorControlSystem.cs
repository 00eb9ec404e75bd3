/*
 * Turns desktop pointer or gamepad input into hovered board tiles, hovered pieces and
 * pointer-driven piece dragging. Init caches settings and services, resets the shared hover,
 * selection and grab records in DesktopInputSettings, and subscribes to UI, settings, navigation,
 * turn and input events; InitializeForGame must then supply the BoardModel before detection can
 * run. Each Update, while the canvas is in Playing or PVPShop, raycasts from the cursor or screen
 * centre to find a tile, then a grabbable piece, then moves any grabbed piece with the pointer.
 * Tile changes go out through the three hover events and are stored in settings.CurrentTileHover,
 * which gamepad piece hover and stick stepping read back.
 */
using System;
using static Boardgame.Board.TileSet;
using Boardgame.BoardEntities;
using Boardgame.BoardPiece;
using Boardgame.Data;
using Boardgame.NonVR.CameraControl;
using Boardgame.NonVR.Ui;
using Boardgame.Ui;
using Fidelity;
using Fidelity.Singleton;
using Fidelity.VectorExtensions;
using Prototyping;
using UnityEngine;

namespace Boardgame.NonVR.Cursor
{
    public class CursorControlSystem : StartupBehaviour
    {
        public const bool debug = false;

        /// <summary>
        /// Raised once when hovering starts after a period with no hovered tile; UpdateHoverdTile
        /// follows in the same call.
        /// </summary>
        public event Action<NonVRHoverData> StartHoveringTile;
        public event Action<NonVRHoverData> UpdateHoverdTile;
        /// <summary>
        /// Raised only when hovering was active, after the movement marker has been cleared.
        /// </summary>
        public event Action EndHoveringTile;

        #region private fields

        /// <summary>
        /// True only while the canvas state is Playing or PVPShop; both hover blockers and gamepad
        /// stepping check it.
        /// </summary>
        private bool hoverDetectionEnabled;

        private bool isHoveringTile;
        private GlobalCanvasSystem globalCanvas;

        private DesktopInputSettings settings;
        private CameraControlSettings cameraSettings;
        private NonVrSettings nonVrSettings;

        private BoardModel boardModel;
        private Transform cursorAnchor;

        private NonVrInput input;

        private const NonVrSettingType cursorThemeSetting = NonVrSettingType.CursorTheme;
        /// <summary>
        /// Height in world units that a dragged piece is lifted above the surface under the
        /// pointer.
        /// </summary>
        private const float anchorHeightOffset = 0.25f;

        private GameplayContextController gameplayContext;
        private NonVRLineDrawingModule lineDrawingModule;
        private PieceAndTurnController pieceAndTurnController;
        /// <summary>
        /// Real-time timestamp of the last gamepad tile step, compared with moveHoverTimePause to
        /// rate-limit stepping.
        /// </summary>
        private float moveHoverTimerCheck;
        /// <summary>
        /// Pause currently required between gamepad tile steps; shrinks while the stick is pushed
        /// far and resets to the long pause otherwise.
        /// </summary>
        private float moveHoverTimePause;
        private DesktopCameraBehaviorSystem cameraControl;
        #endregion

        #region API methods

        public override void InternalSetup() { }

        public override void Init()
        {
            pieceAndTurnController = gameContext.pieceAndTurnController;
            nonVrSettings = gameContext.nonVr.settings;
            input = gameContext.nonVr.Input;
            
            settings = nonVrSettings.desktopInputSettings;
            // Fresh hover, selection and grab records are created here, so nothing held from
            // earlier carries over.
            settings.HoveredPiece = new PiceDetectionData();
            settings.SelectedPiece = new PiceDetectionData();
            settings.GrabbedPiece = new DesktopInputSettings.PieceGrabData();
            
            cameraSettings = nonVrSettings.cameraControlSettings;
            globalCanvas = SingleInstanceBehavior<GlobalCanvasSystem>.Instance;
            cameraControl = gameContext.nonVr.cameraBehaviour;
            gameplayContext = gameContext.nonVr.Input.GameplayContext;
            lineDrawingModule = gameContext.lineDrawingModule as NonVRLineDrawingModule;
            
            // The drag dead zone is scaled by screen density, e.g. a dead zone of 10 with a
            // multiplier of 2 gives 20.
            cameraSettings.DragDeathZoneFixed = cameraSettings.dragDeathZone * nonVrSettings.ScreenDensityMuliplier;

            NonVrUserSettingsController userSettingsController = gameContext.nonVr.userSettings;
            // When settings are already loaded only the theme id is stored and the themed cursor
            // is not switched on; later changes through OnSettingChanged do switch it on.
            if (userSettingsController.AreSettingsLoaded)
            {
                SetTheme(userSettingsController.Current.GetSetting(cursorThemeSetting).state, true);
            }

            globalCanvas.UiStateChanged += OnUiStateChanged;
            userSettingsController.SettingChanged += OnSettingChanged;

            // Applied once for the current style before subscribing, so the crosshair and
            // button-mode hover start in sync.
            OnNavigationStyleChanged(NonVrInput.CurrentNavigationStyle);
            input.NavigationStyleChanged += OnNavigationStyleChanged;
            PieceAndTurnController.OnTurnEnded += EndTilesHovering;
            PieceAndTurnController.OnNewTurn += OnNewTurn;
            
            // Grab start and end come from pointer input actions; gamepad tile stepping is
            // attached separately in OnUiStateChanged.
            SingleInstanceBehavior<NonVrInput>.Instance.InputSystem.Pointer.startGrab.performed += TryStartGrabbingWithPointer;
            SingleInstanceBehavior<NonVrInput>.Instance.InputSystem.Pointer.endGrab.performed += EndGrabbing;
            
            SingleInstanceBehavior<NonVrInput>.Instance.InputSystem.Interactions.setCameraOrTileHighlightContext.performed += OnSetCameraOrTileHighlightContext;
        }

        private void OnSettingChanged(NonVrSetting setting)
        {
            if (setting.type == cursorThemeSetting)
            {
                SetTheme(setting.state);
            }
        }

        private void SetTheme(int state, bool stateOnly = false)
        {
            // Valid states are 0 to cursorThemes.Length - 1; with three themes a state of 3
            // throws.
            if (state < 0 || state >= settings.cursorThemes.Length)
            {
                throw new Exception($"Unexpected cursor theme state {state}");
            }

            settings.CurrentCursorThemeId = state;
            
            if (!stateOnly)
            {
                globalCanvas.EnableThemedCursor(true);
            }
        }
        
        /// <summary>
        /// The canvas, navigation style, turn and input action subscriptions are removed here.
        /// The user settings handler added in Init stays attached.
        /// </summary>
        private void OnDestroy()
        {
            if (globalCanvas != null)
            {
                globalCanvas.UiStateChanged -= OnUiStateChanged;
            }

            PieceAndTurnController.OnTurnEnded -= EndTilesHovering;
            PieceAndTurnController.OnNewTurn -= OnNewTurn;

            if (input != null)
            {
                input.NavigationStyleChanged -= OnNavigationStyleChanged;
            }

            NonVrInput inputInstance = SingleInstanceBehavior<NonVrInput>.Instance;
            if (inputInstance != null)
            {
                inputInstance.InputSystem.Pointer.startGrab.performed -= TryStartGrabbingWithPointer;
                inputInstance.InputSystem.Pointer.endGrab.performed -= EndGrabbing;
                inputInstance.InputSystem.Interactions.setCameraOrTileHighlightContext.performed -= OnSetCameraOrTileHighlightContext;
                inputInstance.InputSystem.GameplayCommon.moveTileMarker.performed -= UpdateGamepadTileHoverInput;
            }
        }

        private void OnUiStateChanged(NonVrCanvasState newState)
        {
            // Hovering is allowed in the shop state too, but stick-driven tile stepping is only
            // attached in Playing.
            hoverDetectionEnabled = (newState == NonVrCanvasState.Playing || newState == NonVrCanvasState.PVPShop);
            
            // Move mode gamepad input changes
            if ( newState == NonVrCanvasState.Playing )
            {
                SingleInstanceBehavior<NonVrInput>.Instance.InputSystem.GameplayCommon.moveTileMarker.performed += UpdateGamepadTileHoverInput;
            }
            else
            {
                SingleInstanceBehavior<NonVrInput>.Instance.InputSystem.GameplayCommon.moveTileMarker.performed -= UpdateGamepadTileHoverInput;
            }
        }
        
        public void Update()
        {
            // Outside Playing and PVPShop nothing is detected or dragged, and existing hover state
            // is left as it is.
            if ( GlobalCanvasSystem.CurrentState != NonVrCanvasState.Playing 
                 && GlobalCanvasSystem.CurrentState != NonVrCanvasState.PVPShop )
            {
                return;
            }

            UpdateScreenDensityMuliplier();
            
            // Tile detection runs before piece hover so gamepad piece hover reads the tile chosen
            // this frame.
            ProcessTileDetection();
            ProcessHoverDetection();
            UpdateGrabbedPosition();
            CheckGamepadHudPointerVisibility();
        }
        
        private void UpdateScreenDensityMuliplier()
        {
            nonVrSettings.UpdateScreenDensityMuliplier();
        }
        #endregion

        private void OnSetCameraOrTileHighlightContext(CameraOrTileHighlightContext context)
        {
            CheckGamepadHudPointerVisibility();
        }
        
        private void CheckGamepadHudPointerVisibility()
        {
            // The centre crosshair is shown only for a gamepad in camera context, while the camera
            // is not animating, dice are not being rolled and no NPC context is active.
            bool enabled = NonVrInput.IsGamepad && NonVrInput.CameraOrTileHighlightContext == CameraOrTileHighlightContext.Camera
                && !cameraControl.IsCameraAnimating() && nonVrSettings.CurrentUserAction != UserActionType.RollDice
                && !NonVrInput.InNPCContext;
            gameContext.nonVr.nonVrGameHud.ShowCrosshair(enabled);
        }

        private void ProcessTileDetection()
        {
            // While blocked, any active tile hover is ended every frame until detection is allowed
            // again.
            if (TilesHoveringBlocker())
            {
                EndTilesHovering();
                return;
            }

            if (NonVrInput.IsKeyboardMouse)
            {
                MouseKeyboardTileDetection(RG.ActiveCamera.ScreenPointToRay(PointerController.Position));
            }
            else if (NonVrInput.IsGamepad)
            {
                GamepadTileDetection();
            }
        }
        
        private void MouseKeyboardTileDetection(Ray ray1)
        {
            bool tileFound = false;
            bool isInteractive = false;
            bool isStaticBoardPiece = false;
            Vector3 TileHit = Vector3.zero;
            
            // Pass Zero
            if (Physics.Raycast(ray1, out RaycastHit ogHit, float.PositiveInfinity, settings.findTilePassZero))
            {
                DrawDebugLine(ray1.origin, ogHit.point, Color.red);
                // The pass-zero hit is the base for a second, downward probe that picks the actual
                // tile.
                Vector3 probeOrigin = ogHit.point;
                
                RaycastHit pieceHit;
                
                // Elevate if we hit something and adjust accordingly
                if (Physics.Raycast(ray1, out pieceHit, float.PositiveInfinity, settings.miniaturePieceLayerMask))
                {
                    DrawDebugLine(ray1.origin, pieceHit.point, Color.blue);
                    
                    // Moves the probe 0.5 units further from the camera along the view line, past
                    // the pass-zero point.
                    probeOrigin += (probeOrigin - RG.ActiveCamera.transform.position).normalized * 0.5f;
                    Interactable interactable = PieceColliderUtils.GetComponentFromRaycastHit<Interactable>(pieceHit);
                    if (interactable != null)
                    {
                        float firstHitDistance = Vector3.Distance(ogHit.point, ray1.origin);
                        float secondHitDistance = Vector3.Distance(pieceHit.point, ray1.origin);
                        
                        // The piece counts as interactive only if it is nearer to the camera than
                        // the pass-zero surface; e.g. surface at 12 units and piece at 9 marks it
                        // interactive.
                        if (firstHitDistance > secondHitDistance)
                        {
                            isInteractive = true;
                            isStaticBoardPiece = interactable.GetComponent<StaticBoardPiece>() != null;
                        }
                    }
                }

                // Pass One
                // Offset the probe point up to see if its something to auto adjust height of. 
                // This makes it so we combat any ray issues caused by hills and such.
                probeOrigin += Vector3.up * 5;
                // The probe is raised 5 units and cast straight down, so the tile comes from the
                // surface or piece at that spot rather than where the slanted view ray first
                // touched a slope.
                Ray ray2 = new Ray(probeOrigin, Vector3.down);
                if (Physics.Raycast(ray2, out RaycastHit hit2, float.PositiveInfinity, settings.findTilePassOne | settings.miniaturePieceLayerMask))
                {
                    DrawDebugLine(ray2.origin, hit2.point, Color.green);
                    
                    TileHit = hit2.point;
                    tileFound = true;
                }
            }

            // If either raycast misses, hovering ends instead of keeping the last tile.
            if (tileFound)
            {
                TileHoverData tileHoverData = GetTile(TileHit);
                SetTileHover(tileHoverData, isInteractive, isStaticBoardPiece);
                return;
            }

            EndTilesHovering();
        }

        private void DrawDebugLine(Vector3 origin, Vector3 hit, Color color, float time = 0.1f)
        {
        }

        /// <summary>
        /// Viewport centre, where the gamepad crosshair sits; also used for rays from the camera
        /// focus point.
        /// </summary>
        private readonly Vector3 gamepadPointerViewportPosition = new Vector3(0.5f, 0.5f, 0);
        
        private void GamepadTileDetection()
        {
            // In any other context the gamepad moves the hovered tile with the stick through
            // UpdateGamepadTileHoverInput instead of by aiming.
            if (NonVrInput.CameraOrTileHighlightContext == CameraOrTileHighlightContext.Camera)
            {
                Ray viewportRay = RG.ActiveCamera.ViewportPointToRay(gamepadPointerViewportPosition);
                GamepadTileDetectionWithCamera(viewportRay);
                return;
            }
        }

        private void GamepadTileDetectionWithCamera(Ray ray1)
        {
            bool AreHeightsEqual(float h1, float h2)
            {
                // Heights within 0.05 units count as the same level.
                return AbsDiff(h1, h2) < 0.05f;
            }
            
            float AbsDiff(float h1, float h2)
            {
                return Mathf.Abs(h1 - h2);
            }
            
            TileHoverData tile = new TileHoverData();
            bool isInteractive = false;
            bool isStaticBoardPiece = false;
            
            RaycastHit heightCheck;
            // Pass Zero
            if (Physics.Raycast(ray1, out heightCheck, float.PositiveInfinity, settings.findTilePassZero))
            {
                RaycastHit pieceHit;
                // Elevate if we hit something and adjust accordingly
                if (Physics.Raycast(ray1, out pieceHit, float.PositiveInfinity, settings.miniaturePieceLayerMask))
                {
                    // Samples 0.2 units past the piece along the ray so the tile under or behind
                    // the piece is chosen.
                    tile = boardModel.GetTileHoverData(pieceHit.point + ray1.direction.normalized * 0.2f);
                    
                    Interactable interactable = PieceColliderUtils.GetComponentFromRaycastHit<Interactable>(pieceHit);
                    if (interactable != null)
                    {
                        float firstHitDistance = Vector3.Distance(heightCheck.point, ray1.origin);
                        float secondHitDistance = Vector3.Distance(pieceHit.point, ray1.origin);
                        
                        if (firstHitDistance > secondHitDistance)
                        {
                            isInteractive = true;
                            isStaticBoardPiece = interactable.GetComponent<StaticBoardPiece>() != null;
                        }
                    }
                }
                else
                {
                    tile = boardModel.GetTileHoverData(heightCheck.point);
                }
            }
            
            // Ends hovering for an invalid tile or one the board does not contain, whichever pass
            // produced it.
            if (!tile.tile.IsValid || boardModel.TileExist(tile.tile) == false)
            {
                EndTilesHovering();
                return;
            }

            // Non-walkable tiles are neither hovered nor end the current hover, so the previous
            // tile stays selected.
            if (boardModel.IsWalkable(tile.tile))
            {
                bool movementChanged = SetTileHover(tile, isInteractive, isStaticBoardPiece);
                
                RaycastHit hitCheck;

                // Refocus only when the focus-point ray lands at the hovered tile's height (within
                // 0.05) and the cached focus height is more than 1.5 units away, e.g. cache at 0,
                // tile at 2 and hit at 2.02 triggers it.
                bool ShouldChangeCameraFocusHeight()
                {
                    return AreHeightsEqual(hitCheck.point.y, settings.CurrentTileHover.Position.y)
                           && AbsDiff(cameraSettings.Data.CameraFocusPositionCache.y, settings.CurrentTileHover.Position.y) > 1.5f;
                }

                // hitCheck is read by the local function, so the Raycast must stay before
                // ShouldChangeCameraFocusHeight in this && chain; the focus height is only
                // re-checked when the hovered tile actually changed.
                if ( movementChanged && Physics.Raycast(cameraControl.cameraBehaviorFocus.GetRayFromFocusPoint(cameraSettings.CameraFocusPosition.WithY(heightCheck.point.y), gamepadPointerViewportPosition), out hitCheck, float.PositiveInfinity, settings.findTilePassZero) && ShouldChangeCameraFocusHeight())
                {
                    cameraControl.SetCameraFocusYPositionCache(settings.CurrentTileHover.Position.y);
                }
            }
        }

        private void UpdateGamepadTileHoverInput(Vector2 inputValue)
        {
            // Stick input is ignored while the camera is animating in gamepad mode.
            if (NonVrInput.IsGamepad && cameraControl.IsCameraAnimating())
            {
                return;
            }
            float inputX = Mathf.Abs(inputValue.x);
            float inputY = Mathf.Abs(inputValue.y);

            // Early exit if we're not using the move hover correctly as not to break anything
            if (inputX < settings.moveHoverDeadZone.x && inputY < settings.moveHoverDeadZone.y
                || NonVrInput.CameraOrTileHighlightContext == CameraOrTileHighlightContext.Camera
                || !hoverDetectionEnabled )
            {
                // Since && binds tighter than ||, the dead zone applies only when both axes are
                // below their limits; releasing the stick, camera context or disabled hovering
                // resets the pause to the long value so the next push starts slow.
                moveHoverTimePause = settings.moveHoverTimerLongPause;
                return;
            }
            
            Vector3 hoverDir = Vector3.zero;
            // Camera forward and right are flattened to the XZ plane, so pushing up moves away
            // from the camera across the board regardless of camera pitch.
            hoverDir += inputValue.y * RG.ActiveCamera.transform.forward.SwizzleX0Z().normalized;
            hoverDir += inputValue.x * RG.ActiveCamera.transform.right.SwizzleX0Z().normalized;
            
            
            // End if timer cooldown not done
            if (Time.realtimeSinceStartup - moveHoverTimerCheck < moveHoverTimePause)
            {
                return;
            }
            
            // Adjust timer to shorter if in speed up zone
            if (inputY > settings.moveHoverSpeedUpZone.y || inputX > settings.moveHoverSpeedUpZone.x)
            {
                // In the speed-up zone each step shortens the pause by moveHoverTimerPauseDecrease
                // times the squared stick length, clamped between short and long pause; e.g. long
                // 0.4, decrease 0.1 and a full push on one axis give 0.3, then 0.2, down to the
                // short pause.
                moveHoverTimePause = Mathf.Clamp(moveHoverTimePause - settings.moveHoverTimerPauseDecrease * inputValue.sqrMagnitude,
                    settings.moveHoverTimerShortPause,
                    settings.moveHoverTimerLongPause);

            }
            else
            {
                moveHoverTimePause = settings.moveHoverTimerLongPause;
            }
            
            // The timestamp is taken only when a step is made, so throttled calls do not push the
            // next step back.
            moveHoverTimerCheck = Time.realtimeSinceStartup;
            
            // Clamps the magnitude of the hover direction
            hoverDir = Vector3.ClampMagnitude(hoverDir.normalized, settings.moveHoverClampMagnitude);
            // The direction is normalized before clamping, so each step has length min(1,
            // moveHoverClampMagnitude) from the current hover position however far the stick is
            // pushed.
            SetTileHover(settings.CurrentTileHover.Position + hoverDir);
        }
        
        /// <summary>
        /// Used only in gamepad mode, to move the selection hover cursor
        /// </summary>
        /// <param name="newHoverPosition"></param>
        private void SetTileHover(Vector3 newHoverPosition)
        {
            // Positions off the board are dropped, so stepping stops at the edge instead of ending
            // the hover.
            IntPoint2D newTile = gameContext.boardModel.GetTileCoordinatesAtLocalPos(newHoverPosition);
            if ( !gameContext.boardModel.TileExist(newTile) )
            {
                return;
            }
            TileHoverData tileHoverData = gameContext.boardModel.GetTileHoverData(newHoverPosition);
            SetTileHover(tileHoverData);
        }
        
        
        private bool SetTileHover(TileHoverData newHoverData, bool isInteractive = false, bool isStaticBoardPiece = false)
        {
            // Only a valid, existing tile different from the current one is applied; the same tile
            // returns false without raising any event. settings.CurrentTileHover must already
            // exist, which InitializeForGame ensures.
            if (newHoverData.tile.IsValid && gameContext.boardModel.TileExist(newHoverData.tile)
                                          && settings.CurrentTileHover.Data.tile != newHoverData.tile)
            {
                settings.CurrentTileHover.Set(newHoverData, isInteractive, isStaticBoardPiece);

                // isHoveringTile makes StartHoveringTile fire once per hover session;
                // EndTilesHovering resets it.
                if (isHoveringTile == false)
                {
                    isHoveringTile = true;
                    StartHoveringTile?.Invoke(settings.CurrentTileHover);
                }
            
                UpdateHoverdTile?.Invoke(settings.CurrentTileHover);
                return true;
            }

            return false;
        }

        private bool TilesHoveringBlocker()
        {
            // Tile hover is unblocked only with detection enabled, a board with a tile set, no
            // pointer grab in progress (gamepad ignores grabbing), a UseCard or Move action, and,
            // in pointer navigation, the pointer not over UI; every other case returns true.
            if (hoverDetectionEnabled && boardModel != null && boardModel.tileSet != null)
            {
                // Currently not using highlighted tiles not in move mode
                if (settings.IsGrabbing == false || NonVrInput.IsGamepad)
                {
                    UserActionType userAction = nonVrSettings.CurrentUserAction;
                    if (userAction == UserActionType.UseCard
                        || userAction == UserActionType.Move)
                    {
                        return NonVrInput.CurrentNavigationStyle == NavigationStyle.Pointer && NonVrInput.IsPointerOverUIElement;
                    }
                }
            }

            return true;
        }

        private void EndTilesHovering()
        {
            if (isHoveringTile)
            {
                isHoveringTile = false;
                // The movement marker is cleared before listeners hear EndHoveringTile.
                GetMovementMarker.Clear();
                EndHoveringTile?.Invoke();
            }
        }

        private TileHoverData GetTile(Vector3 worldPosition)
        {
            return boardModel.GetTileHoverData(worldPosition);
        }

        /// <summary>
        /// Movement marker of the player-turn highlight, cleared whenever tile hovering ends.
        /// </summary>
        private ActionMarker GetMovementMarker => TileHighlightController.PlayerPieceTurnHighlight.TileMarkers.MovementMarker;
        private ActionMarker GetUnavailableMarker => TileHighlightController.PlayerPieceTurnHighlight.TileMarkers.UnavailableMarker;
        private ActionMarker GetInteractMarker => TileHighlightController.PlayerPieceTurnHighlight.TileMarkers.InteractMarker;
        #region Piece Hover Detection implementation

        private void ProcessHoverDetection()
        {
            // While blocked, the hovered piece is released every frame.
            if (PiecesHoveringBlocker())
            {
                settings.EndHoveringCurrentPiece();
                return;
            }

            if (NonVrInput.IsKeyboardMouse)
            {
                MouseKeyboardHoverDetection();
            }
            else if (NonVrInput.IsGamepad)
            {
                // Gamepad piece hover waits until the camera focus behaviour is active and
                // initialised.
                if (cameraControl.cameraBehaviorFocus.IsActiveAndInitialized)
                {
                    GamepadHoverDetection();
                }
            }
        }
        
        private void MouseKeyboardHoverDetection()
        {
            Ray ray1 = RG.ActiveCamera.ScreenPointToRay(PointerController.Position);
            Grabbable grabbable = null;
            // Non-grabbable hits are skipped by restarting the ray 0.5 units past them, until a
            // grabbable is found or nothing more is hit.
            bool loop = true;
            Vector3 grabbableHits = Vector3.zero;
            while (loop)
            {
                if ( Physics.Raycast(ray1, out RaycastHit hit1, float.PositiveInfinity, settings.mousePiecesHoverMask) )
                {
                    grabbable = PieceColliderUtils.GetComponentFromRaycastHit<Grabbable>(hit1);
                    if (grabbable != null)
                    {
                        grabbableHits = hit1.point;
                        loop = false;
                    }
                    else
                    {
                        ray1.origin = hit1.point + ray1.direction.normalized * 0.5f;
                    }
                }
                else
                {
                    loop = false;
                }
            }

            if (grabbable != null)
            {
                settings.TryHoverPiece(grabbable, grabbableHits);
            }
            else
            {
                settings.EndHoveringCurrentPiece();
            }
        }

        /// <summary>
        /// Last tile checked for a gamepad hover piece; starts invalid so the first check always
        /// runs.
        /// </summary>
        private IntPoint2D previouslyDetectedTile = IntPoint2D.Invalid;

        private void GamepadHoverDetection()
        {
            // The piece lookup runs only when the hovered tile changes, not every frame;
            // SetupTileHover resets the cache to force a new check.
            if (settings.CurrentTileHover.Data.tile != previouslyDetectedTile)
            {
                previouslyDetectedTile = settings.CurrentTileHover.Data.tile;
                if(GetVisibleGrabbable(settings.CurrentTileHover.Data.tile, out Grabbable grabbable))
                {
                    settings.TryHoverPiece(grabbable, settings.CurrentTileHover.Position);
                    return;
                }

                settings.EndHoveringCurrentPiece();
            }
        }

        private bool GetVisibleGrabbable(IntPoint2D tile, out Grabbable grabbable)
        {
            grabbable = null;
            
            Piece piece = gameContext.pieceAndTurnController.FindPieceWithPosition(tile, PieceAndTurnController.SearchPiece.All);
            if (piece == null)
            {
                return false;
            }

            PieceFogOfWar pieceFogOfWar = piece.GetPieceFogOfWar();
            
            // A piece with no fog-of-war component is treated as visible; only an explicit
            // IsVisible of false hides it.
            if (pieceFogOfWar is {IsVisible:false})
            {
                return false;
            }
            
            var pieceObject = piece.GameObject;
            
            if (pieceObject == null)
            {
                return false;
            }
            
            // The Grabbable may sit on the piece's root object or on a child.
            grabbable = pieceObject.GetComponent<Grabbable>();
            if (grabbable == null)
            {
                grabbable = pieceObject.GetComponentInChildren<Grabbable>();
            }
            
            if (grabbable != null)
            {
                return true;
            }

            return false;
        }
        #endregion

        /// <summary>
        /// Piece hover is unblocked only with detection enabled, a gamepad or an unlocked pointer,
        /// a loaded board with a tile set, and the pointer not over UI.
        /// </summary>
        private bool PiecesHoveringBlocker()
        {
            if (hoverDetectionEnabled)
            {
                if (NonVrInput.IsGamepad || PointerController.Locked == false)
                {
                    if (boardModel != null && boardModel.tileSet != null)
                    {
                        return NonVrInput.IsPointerOverUIElement;
                    }
                }
            }

            return true;
        }

        #region Piece Movement

        private void TryStartGrabbingWithPointer()
        {
            // A second grab press during a grab is ignored.
            if (settings.IsGrabbing)
            {
                return;
            }
            
            // A piece that cannot be grabbed with the grab record's hand id is selected instead of
            // grabbed.
            if (!settings.HoveredPiece.CanGrab(settings.GrabbedPiece.handId))
            {
                settings.TrySelectPiece();
                return;
            }

            // The anchor is created lazily before the first grab, because UpdateGrabbedPosition
            // moves it every frame while a pointer grab lasts.
            if (cursorAnchor == null)
            {
                cursorAnchor = new GameObject("[CursorControlSystem] - CursorAnchor").transform;
            }

            settings.TryStartGrabbingHoveredPiece(PieceGrabType.Pointer);
        }

        private void EndGrabbing()
        {
            if (!settings.IsGrabbing)
            {
                return;
            }

            // Selection is attempted while the grab still exists, then the grab is released.
            settings.TrySelectPiece();
            settings.EndGrabbing();
        }

        private void UpdateGrabbedPosition()
        {
            if (settings.IsGrabbingWithPointer)
            {
                // Subtracting the on-screen offset keeps the piece at the same screen distance
                // from the cursor as when it was picked up.
                Vector3 offset = settings.GrabbedPiece.GetOnScreenOffset;
                Vector2 pointerPosition = PointerController.Position;
                Vector3 mousePosition = new Vector3(pointerPosition.x, pointerPosition.y, 0) - offset;
                Ray ray = RG.ActiveCamera.ScreenPointToRay(mousePosition);
                
                Vector3 currentCursorPosition = cursorAnchor.position;
                Vector3 cursorNewPos = cursorAnchor.position;
                Vector3 heightOffsetVector = Vector3.up * anchorHeightOffset;
                
                // If we're using walk mode, we don't want to position a piece on top of other pieces that aren't the one being grabbed.
                if (Physics.Raycast(ray, out RaycastHit hit1, float.PositiveInfinity, settings.findTilePassOne))
                {
                    // An interactable piece nearer to the camera than the pass-one surface takes
                    // precedence, so the dragged piece sits on top of it.
                    if (LookForInteractableOnTheWay(ray, out Vector3 hitPosition))
                    {
                        if (Vector3.Distance(RG.ActiveCamera.transform.position, hitPosition) < Vector3.Distance(RG.ActiveCamera.transform.position, hit1.point))
                        {
                            cursorNewPos = hitPosition + heightOffsetVector;
                        }
                        else
                        {
                            cursorNewPos = hit1.point + heightOffsetVector;
                        }
                    }
                    else
                    {
                        cursorNewPos = hit1.point + heightOffsetVector;

                        var boardModel = this.boardModel;
                        IntPoint2D tile = boardModel.GetTileCoordinatesAtLocalPos(hit1.point);

                        // If the pass-one point is off the board, unwalkable or not allowed for
                        // the grabbed piece, the position comes from the pass-two layers instead,
                        // filtered through CheckJittering.
                        if ((!boardModel.TileExist(tile) || !boardModel.GetTile(tile).IsWalkable() || !settings.GrabbedPiece.IsValidTile(tile))
                            && Physics.Raycast(ray, out RaycastHit hit2, float.PositiveInfinity, settings.findTilePassTwo))
                        {
                            cursorNewPos = CheckJittering(currentCursorPosition, hit2.point + heightOffsetVector, ray);
                        }
                    }
                }
                else if (Physics.Raycast(ray, out RaycastHit hit2, float.PositiveInfinity, settings.findTilePassTwo))
                {
                    // With no pass-one hit, the pass-two point is used without the height offset.
                    cursorNewPos = CheckJittering(currentCursorPosition, hit2.point, ray);
                }
                
                // The anchor keeps the grabbed piece's current rotation, so only position follows
                // the pointer.
                cursorAnchor.SetPositionAndRotation(cursorNewPos, settings.GrabbedPiece.Transform.rotation);

                settings.UpdateGrabbedPieceTransform(cursorAnchor);
            }
        }

        private bool LookForInteractableOnTheWay(Ray ray, out Vector3 hitPosition)
        {
            bool loop = true;
            // Each pass steps 0.2 units past the last hit; more than 10 passes without reaching an
            // interactable or running out of hits throws, e.g. a ray through 11 stacked
            // non-interactable pieces.
            int limiter = 0;
            while (loop)
            {
                limiter++;
                if ( Physics.Raycast(ray, out RaycastHit hit, float.PositiveInfinity, settings.miniaturePieceLayerMask) )
                {
                    Interactable interactable = PieceColliderUtils.GetComponentFromRaycastHit<Interactable>(hit);
                    if (interactable != null)
                    {
                        // The returned point lies 0.2 units beyond the hit surface along the ray.
                        hitPosition = hit.point + ray.direction.normalized * 0.2f;
                        return true;
                    }
                }
                else
                {
                    loop = false;
                }

                if (limiter > 10)
                {
                    throw new Exception("Unhandled ray pass");
                }
                ray.origin = hit.point + ray.direction.normalized * 0.2f;
            }

            hitPosition = Vector3.zero;
            return false;
        }
        
        private Vector3 CheckJittering(Vector3 cursorPrevPos, Vector3 cursorNewPos, Ray ray)
        {
            // Jumps over 0.5 units from the previous anchor position are treated as jitter: the
            // pass-two hit is re-sampled, and if it is still that far the ray is intersected with
            // a horizontal plane at the grabbed piece's height; e.g. an anchor jump from y 1 to y
            // 3 is replaced by the plane point.
            Vector3 point = settings.GrabbedPiece.Position;
            if (Vector3.Distance(cursorPrevPos, cursorNewPos) > 0.5f)
            {
                if (Physics.Raycast(ray, out RaycastHit hit2, float.PositiveInfinity, settings.findTilePassTwo))
                {
                    cursorNewPos = hit2.point;
                }
                
                if (Vector3.Distance(cursorPrevPos, cursorNewPos) > 0.5f)
                {
                    var plane = new Plane(Vector3.up, point);
                    // If the ray is parallel to the plane or points away from it, the re-sampled
                    // point is returned instead.
                    if (plane.Raycast(ray, out float enter))
                    {
                        return ray.GetPoint(enter);
                    }
                }
            }

            return cursorNewPos;
        }
        #endregion

        private void OnNavigationStyleChanged(NavigationStyle navigationStyle)
        {
            // This crosshair check leaves out camera animation and dice rolling, which
            // CheckGamepadHudPointerVisibility covers on the next frame.
            gameContext.nonVr.nonVrGameHud.ShowCrosshair(NonVrInput.IsGamepad && NonVrInput.CameraOrTileHighlightContext == CameraOrTileHighlightContext.Camera && !NonVrInput.InNPCContext);
            
            // In button navigation on the local player's turn, the hover starts at the first own
            // piece whose turn it is.
            if (navigationStyle == NavigationStyle.Buttons && pieceAndTurnController.IsMyTurn())
            {
                // Sets grid selection spot only in boardgame scene. Not a visual indicator outside of the game
                foreach (Piece piece in pieceAndTurnController.GetPlayerPieces(PlayerHub.MyPlayerID))
                {
                    if (pieceAndTurnController.IsPiecesTurn(piece.networkID))
                    {
                        SetupHoveredTileForButtons(piece);
                        break;
                    }
                }
            }
        }
        
        private void OnNewTurn(int pieceId)
        {
            if (NonVrInput.CurrentNavigationStyle != NavigationStyle.Buttons)
            {
                return;
            }
            
            if (pieceAndTurnController.IsMyPieceAndMyTurn(pieceId))
            {
                pieceAndTurnController.TryGetPiece(pieceId, out Piece piece, PieceAndTurnController.SearchPiece.All);
            }
        }
        
        private void SetupHoveredTileForButtons(Piece piece)
        {
            if (piece.GameObject == null)
            {
                LogError("Can't setup initial hovered tile since your local piece doesn't exist");
                return;
            }

            Log("Setup hovered tile for: " + piece.GameObject.name);
            var tilePosition = gameContext.boardModel.GetTileCoordinatesAtLocalPos(piece.GameObject.transform.position);
            // Searches for a free spawn tile starting from the piece's one-tile rect; the hover
            // starts at the found rect's min corner.
            TileRect spawnPoints = gameContext.boardModel.TryFindFreeSpawnPoint(new TileRect(tilePosition.x, tilePosition.y, 1), 999);
            SetupTileHover(spawnPoints.min);
        }

        public void SetupTileHover(IntPoint2D tile)
        {
            Vector3 position = gameContext.boardModel.GetLocalPosForTile(tile);
            TileHoverData tileHoverData = gameContext.boardModel.tileSet.GetTileHoverData(position);
            // Clearing the cached tile makes gamepad piece hover look up the new tile even if it
            // matches the last one.
            previouslyDetectedTile = IntPoint2D.Invalid;
            // No TileExist check is made here; SetTileHover still ignores invalid or missing
            // tiles.
            SetTileHover(tileHoverData);
        }
        
        private void Log(string text)
        {
        }
        
        private void LogWarning(string text)
        {
        }
        
        private void LogError(string text)
        {
            RG.LogError(GetType().Name, text);
        }

        /// <summary>
        /// Must run before detection: both hover blockers stay true while boardModel is null, and
        /// SetTileHover relies on the CurrentTileHover created here.
        /// </summary>
        public void InitializeForGame(BoardModel boardModel)
        {
            this.boardModel = boardModel;
            settings.CurrentTileHover = new NonVRHoverData(boardModel);
        }

        public void TearDownGameDependencies()
        {
            // Clearing the board makes both hover blockers return true, so per-frame tile and
            // piece detection stops until InitializeForGame runs again.
            boardModel = null;
            settings.CurrentTileHover = null;
        }
    }
}
