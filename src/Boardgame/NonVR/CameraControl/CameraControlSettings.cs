/*
 * Holds the camera tuning values set on the asset, along with runtime state that camera behaviors
 * read and write: the active control scheme, the current behavior, user-manipulation and velocity
 * values, and the shared NonVrCameraData. Distance limits, pitch limits and the pitch curve all
 * come from the profile at CurrentPitchAngleApproachProfileId, so changing that id switches them
 * together. Highlights are filtered by looking up HighlightsPriorityLevel in a fixed table of
 * allowed priorities. Entrance intro setups are looked up by game type, and a logged fallback is
 * returned when none matches. The serializable classes at the end carry pitch profile, camera
 * state, intro and highlight data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Boardgame.BoardEntities;
using UnityEngine;
using Prototyping;
using Boardgame.Data;
using Fidelity.VectorExtensions;
using Utils;

namespace Boardgame.NonVR.CameraControl
{
    /// <summary>
    /// The attribute adds an entry to the editor's asset creation menu, so these settings live in
    /// an asset instance rather than in code.
    /// </summary>
    [CreateAssetMenu(fileName = "CameraControlSettings", menuName = "ScriptableObjects/Non VR/Camera Control Settings", order = 0)]
    public class CameraControlSettings : ScriptableObject
    {  
        #region Fields
        [Header("Common")]
        public float defaultFPSForCalculations = 60;
        public CameraBehaviorState defaultFocusBehavior = CameraBehaviorState.Focus;
        public CameraControlTypes defaultControlScheme = CameraControlTypes.All;
        public float ignoreWallsDistance = 12;
        /// <summary>
        /// GetEntranceLevelIntroCameraSetup returns the first entry whose gameType matches, so
        /// later entries with the same gameType are never used.
        /// </summary>
        [ArrayElementTitle("gameType")]
        public EntranceLevelIntroCameraSetup[] entranceLevelIntroCameraSetups;

        [Header("User for calculating animations times as reference")]
        public float referenceMoveDiff = 4; // the calculations always should be relative to a reference position diff
        public float referenceAngleDiff = 90; // the calculations always should be relative to a reference position diff
        public float referenceDistanceDiff = 5; // the calculations always should be relative to a reference position diff
        #endregion

        #region Settings focus behavior
        [Space]
        [Header("===== Focus camera =====")]
        public float defaultDistance = 9;
        public bool changePitchWithDistance = true;
        public bool yawRotationBlockScreenEdgeMovement = true;
        public float followMoveSpeed = .1f; // how fast it instantly snaps on to the hero

        [Header("Camera rotation from focus point")]
        public float aroundRotationSpeedForMouse = 8;
        public float aroundRotationSpeedForButtons = 2; // how fast it moves when holding button
        public float aroundRotationDeadZoneForGamepad = 0.3f;
        public float tiltVerticalFactor = 0.2f;

        [Header("Camera distance from focus point")]
        public float distanceSpeed = 10;
        public float distanceFactorForMouse = .2f;
        public float distanceFactorForGamepad = .4f;
        public float distanceDeadZoneForGamepad = 0.3f;
        
        public Vector3 targetOffset = new Vector3(0, 1, 0); // where the camera looks in the beginning
        public float buttonsAcceleration = 8; // how fast it accelerates to the maximum speed for the movement. Note that keyboard has own acceleration (on/off)

        public bool pitchAngleRelatedToCurve = false;
        public FocusBehaviorSettings focusBehavior;
        
        public List<PitchAngleApproachProfile> pitchAngleApproachProfiles;
        public Boolean allowManualPitchChange = false;
        public float pitchAngleUpLimit;
        public float pitchAngleDownLimit = 280;
        #endregion

        #region screen edge movement behavior
        [Space]
        [Header("===== Screen edge movement =====")]
        public float edgdeSize = 0.025f;
        public float freedomAreaSize = 0.05f; // for how far the camera goes from the original position if you are at the screen edge (as in Far TILE that the camera stops at the edge)

        public float screenEdgeAcceleration = 8; // how fast it accelerates on screen edge until it stops reacting with camera movements (3-7)
        public float buttonsInputDistanceTimeBreak = .1f;
        public float buttonInputDistanceDefaultAmount = 700;
        #endregion

        #region settings general behavior
        [Header("Camera control factors")]
        public float cameraMovementFactor = 8;
        public float cameraSpeedFactorForGamepadCamera = 10;
        public float cameraSpeedFactorForGamepadTiles = 2;
        public float cameraSpeedFactorForGamepadDefault = 2;
        public float cameraAnimationTimeForTileMovementPerOneMeter = 0.4f;
        public float cameraHeightAnimationTime = 0.5f;
        public float cameraMovementSpeedChangeForGamepad = 2;
        public LeanTweenType cameraAnimationForTileTweenType = LeanTweenType.easeInOutSine;
        #endregion

        #region free camera settings
        [Header("Free camera")]
        public bool fcMouseScrollChangeDistance = true;
        public float fcMouseScrollChangeDistanceFactor = .1f;
        public float fcRotationFactor = .3f;
        public float fcRotationSpeed =15;

        public float fcMovementFactor = .15f;
        public float fcMovementSpeed = 8;
        
        public float fcFowMax = 70;
        public float fcFowMin = 20;
        #endregion

        #region Drag camera settings
        [Header("Camera dragging with mouse middle button")]
        public bool changeDragStrenghtWithHeight = true;
        public float dragHeightRelatedFactor = .01f;
        public float dragButtonDetectionTimeStamp = .02f;
        public float dragMouseMoveMaxValue = 70;
        
        // Sometimes mouse don't leave 00 position and quick mouse tap can be detected in wrong axis only, so we should add a small DZ
        public Vector2 dragDeathZone = Vector2.one;
        public float dragDeathZoneSnapSpeed = 7;

        public float dragDirectionInterpolation = 7;
        public float freeCameraDragFactor = 2;
        public float freeCameraMovementFactorWhileDragging = 30; // how fast it "snaps" after stopping the drag
        public float focusCameraDragFactor = 2.4f;
        public float focusCameraMovementFactorWhileDragging = 15; // how fast it "snaps" after stopping the drag
        public float slowDownWithButtonMultiplier = .5f; // slow down another camera behavior if currently we are dragging
        #endregion

        #region action camera settings
        [Header("Camera actions")]
        public LeanTweenType actionCameraAnimType = LeanTweenType.easeInOutBack;
        public float maxRotationAmount = 100;
        public float actionCameraAnimationTime = 1.0f;

        public float maxDistanceChangeWhileActionHighlight = 3f;
        public float maxDistanceChangeWhileInteractableHighlight = 5f;
        public float interactableHighlightDefaultDistance = 5.5f;
        #endregion
        
        /// <summary>
        /// Each level lists the highlight priorities it lets through. The sets are nested (All
        /// contains MoreImportant, which contains MostImportant, which contains None), and Always
        /// appears at every level. Low and LocalMove pass only at All.
        /// </summary>
        private readonly Dictionary<ShowHighlightPriorityLevel, ShowHighlightPriority[]> highlightsPriorityLevels = 
            new Dictionary<ShowHighlightPriorityLevel, ShowHighlightPriority[]>()
            {
                { ShowHighlightPriorityLevel.All, new[]{ShowHighlightPriority.Always, ShowHighlightPriority.High, ShowHighlightPriority.Moderate, ShowHighlightPriority.Low, ShowHighlightPriority.RemoteMove, ShowHighlightPriority.LocalMove}},
                { ShowHighlightPriorityLevel.MoreImportant, new[]{ShowHighlightPriority.Always, ShowHighlightPriority.High, ShowHighlightPriority.Moderate, ShowHighlightPriority.RemoteMove }},
                { ShowHighlightPriorityLevel.MostImportant, new[]{ShowHighlightPriority.Always, ShowHighlightPriority.High }},
                { ShowHighlightPriorityLevel.None, new[]{ShowHighlightPriority.Always }},
            };

        /// <summary>
        /// The method does a linear scan of the array for the current level. At MostImportant,
        /// Moderate is rejected and High is accepted. A level missing from the table makes the
        /// dictionary indexer throw KeyNotFoundException.
        /// </summary>
        public bool CanShowHighlight(ShowHighlightPriority priorityLevel)
        {
            for (int i = 0; i < highlightsPriorityLevels[HighlightsPriorityLevel].Length; i++)
            {
                if(highlightsPriorityLevels[HighlightsPriorityLevel][i] == priorityLevel)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// This check reads only the level, not the table: at None it is false, even though
        /// CanShowHighlight still accepts Always at that level.
        /// </summary>
        public bool CanShowAnyHighlight => HighlightsPriorityLevel != ShowHighlightPriorityLevel.None;

        #region Fields runtime data
        [Header("------------------- Runtime data -------------------")]
        [SerializeField]
        private CameraControlTypes activeControlScheme;
        public Action<Vector3, IntPoint2D> TeleportAction;
        public Vector2 DragDeathZoneFixed { get; set; }

        public Dictionary<CameraBehaviorState, CameraBehaviorBase> cameraBehaviors;

        //dynamic runtime data
        public bool IsControlActive(CameraControlTypes controlType)
        {
            return activeControlScheme.IsSet(controlType); 
        }

        /// <summary>
        /// OR-ing in a flag adds it without touching the others: a scheme of A plus adding B gives
        /// A | B. The guard skips the write when IsControlActive already reports it.
        /// </summary>
        public void AddActiveControl(CameraControlTypes controlType)
        {
            if (!IsControlActive(controlType))
                activeControlScheme |= controlType;
        }

        public void RemoveActiveControl(CameraControlTypes controlType)
        {
            // AND with the complement clears only the given bits, so removing A from A | B leaves
            // B.
            if (IsControlActive(controlType))
                activeControlScheme &= ~controlType;
        }

        public void SetActiveControlScheme(CameraControlTypes controlTypes)
        {
            activeControlScheme =  controlTypes;
        }
        
        /// <summary>
        /// The scheme is rebuilt from None, so an empty array disables every control, and repeated
        /// entries have no extra effect because OR is idempotent.
        /// </summary>
        public void SetActiveControlScheme(CameraControlTypes[] controlTypes)
        {
            activeControlScheme =  CameraControlTypes.None;
            for (int i = 0; i < controlTypes.Length; i++)
            {
                activeControlScheme |= controlTypes[i];
            }
        }
        /// <summary>
        /// UpdateDistanceInput in the focus behavior writes the clamped target distance here, so
        /// this object has to be assigned before distance input arrives.
        /// </summary>
        public NonVrCameraData UserPreferred { get; set; }
        
        public float FPSRelatedMultiplier { get; set; }
        public float ScreenDefaultRefreshRate { get; set; }
        public float FPS { get; set; }
        public FocusCameraMode CameraFocusMode { get; set; }
        public NonVrCameraData Data { get; set; }
        /// <summary>
        /// The value is an index into pitchAngleApproachProfiles. Reading MinDistance, MaxDistance,
        /// ClosePitch, FarPitch or PitchAngleCurve with an index outside the list throws
        /// ArgumentOutOfRangeException, so the default 0 needs at least one profile.
        /// </summary>
        public int CurrentPitchAngleApproachProfileId { get; set; } = 0;
        
        /// <summary>
        /// The value is true while any one of the four manipulation flags is set.
        /// </summary>
        public bool IsUserManipulatingTheCamera => UserManipulatesCameraRotationGamepad || UserManipulatesCameraMovement || UserManipulatesCameraUpDown || UserManipulatesCameraRotationMouse;
        public bool IsScreenFocused { get; set; }
        public float CameraHeight { get; set; }
        public Vector3 LastAbilityTilePosition { get; set; }
        /// <summary>
        /// The value can only be changed through UpdateCameraFocusPosition;
        /// ResetCameraFocusPositionCache copies it into Data.
        /// </summary>
        public Vector3 CameraFocusPosition { get; private set; } = Vector3.zero;
        public Vector3 FreeCameraPosition { get; set; } = Vector3.zero;

        /// <summary>
        /// Focus and Cinematic both count as focus states, so IsCurrentBehaviorFocus is true in
        /// either.
        /// </summary>
        public readonly HashSet<CameraBehaviorState> FocusStates = new HashSet<CameraBehaviorState>
        {
            CameraBehaviorState.Focus, 
            CameraBehaviorState.Cinematic,
        };
        public Vector3 DissolveEffectTargetPosition { get; private set; }
        public CameraTargetBase FocusedTarget { get; set; }
        
        public bool IsCurrentBehaviorFocus => FocusStates.Contains(CurrentBehavior);
        
        public bool IsCurrentBehaviorFree => CurrentBehavior == CameraBehaviorState.Freedom;

        /// <summary>
        /// With the default profile, these limits are 4 and 25, and UpdateDistanceInput clamps the
        /// target distance into that range.
        /// </summary>
        public float MinDistance => CurrentPitchProfile.minDistance;

        public float MaxDistance => CurrentPitchProfile.maxDistance;

        /// <summary>
        /// Close maps to minPitch and far maps to maxPitch, so with the defaults ClosePitch is -30
        /// and FarPitch is -70, which is numerically the smaller value.
        /// </summary>
        public float ClosePitch => CurrentPitchProfile.minPitch;

        public float FarPitch => CurrentPitchProfile.maxPitch;

        //for highlights
        public CameraHighlightsController Highlights { get; set; }
        public ShowHighlightPriorityLevel HighlightsPriorityLevel { get; set; }

        public CameraBehaviorState CurrentBehavior { get; private set; }
        /// <summary>
        /// This write-only property is the only public way to change CurrentBehavior, whose own
        /// setter is private.
        /// </summary>
        public CameraBehaviorState SetCurrentBehavior { set => CurrentBehavior = value; }

        /// <summary>
        /// Either threshold is enough: a linear speed of 0.1 with an angular speed of 2 still
        /// counts as moving, because 2 exceeds 1.
        /// </summary>
        public bool IsCameraMoving => CameraVelocityMagnitude > 0.2f || AngularVelocityMagnitude > 1f;

        public float CameraVelocityMagnitude { get; set; }
        public float AngularVelocityMagnitude { get; set; }

        public bool UserManipulatesCameraRotationGamepad { get; set; }
        public bool UserManipulatesCameraRotationMouse { get; set; }
        public bool UserManipulatesCameraMovement { get; set; }
        public bool UserManipulatesCameraUpDown { get; set; }

        public AnimationCurve PitchAngleCurve => CurrentPitchProfile.pitchAngleCurve;

        private PitchAngleApproachProfile CurrentPitchProfile => pitchAngleApproachProfiles[CurrentPitchAngleApproachProfileId];
        
        #endregion

        #region CameraUtils
        public void SetDissolveEffectPosition(Vector3 position) => DissolveEffectTargetPosition = position;

        /// <summary>
        /// The search returns the first match by gameType. With no match it logs an error and
        /// returns a new setup that is not stored, so each later call for that game type logs
        /// again.
        /// </summary>
        public EntranceLevelIntroCameraSetup GetEntranceLevelIntroCameraSetup(LevelSequence.GameType lookForGameType)
        {
            foreach (EntranceLevelIntroCameraSetup entranceLevelIntroCameraSetup in entranceLevelIntroCameraSetups)
            {
                if (lookForGameType == entranceLevelIntroCameraSetup.gameType)
                {
                    return entranceLevelIntroCameraSetup;
                }
            }

            RG.LogError($"[{GetType().Name}] Missing EntranceLevelIntroCameraSetup definition for {lookForGameType}");
            // The fallback's finalYawAngle of 130 equals the field default, so the returned setup
            // is a default-constructed one carrying only the requested gameType.
            return new EntranceLevelIntroCameraSetup{gameType = lookForGameType, finalYawAngle = 130f};
        }

        public void UpdateCameraFocusPosition(Vector3 position) => CameraFocusPosition = position;

        /// <summary>
        /// Data must be assigned before this call. Both FollowTargetPosition and
        /// CameraFocusPositionCache are set to the same focus position.
        /// </summary>
        public void ResetCameraFocusPositionCache()
        {
            Data.SetFollowTargetPositionAndCameraFocusPositionCache(CameraFocusPosition);
        }
        #endregion
    }
    [Serializable]

    public class PitchAngleApproachProfile
    {
        public AnimationCurve pitchAngleCurve;
        public Boolean orthographic;
        public float minDistance = 4;
        public float maxDistance = 25;
        public float minPitch = -30;
        public float maxPitch = -70;
    }

    [Serializable]
    public class NonVrCameraData
    {
        public float PitchAngle;
        public float YawAngle;
        public float Distance;
        public bool updateDistanceBasedOnInput;
        /// <summary>
        /// This is the distance that ProcessDistanceInput eases Distance toward; ForceDistance sets
        /// it equal to Distance so that no easing follows.
        /// </summary>
        public float targetDistanceInterpolation;
        // this part is runtime calculation and will be not saved
        public Vector3 FollowTargetPosition { get; private set; }
        public Vector3 CameraFocusPositionCache { get; private set; }
        public void SetFollowTargetPosition(Vector3 position) => FollowTargetPosition = position;

        public void SetFollowTargetYPosition(float height) =>
            FollowTargetPosition = FollowTargetPosition.WithY(height);

        public void SetCameraFocusPositionCache(Vector3 position) => CameraFocusPositionCache = position;

        public void SetCameraFocusYPositionCache(float height) =>
            CameraFocusPositionCache = CameraFocusPositionCache.WithY(height);
        
        /// <summary>
        /// Both positions receive the same value, so afterwards the follow target and the focus
        /// cache agree.
        /// </summary>
        public void SetFollowTargetPositionAndCameraFocusPositionCache(Vector3 position)
        {
            SetFollowTargetPosition(position);
            SetCameraFocusPositionCache(position);
        }   
    }

    [Serializable]
    public class EntranceLevelIntroCameraSetup
    {
        public LevelSequence.GameType gameType;
        public float finalYawAngle = 130;
        public float initialYawAngle = 320;
        public float initialPitchAngle = -15;
        public float distance = 140;
        public float animationTime = 4;
        public float initialDelay = 1.0f;
        public LeanTweenType animationType = LeanTweenType.easeInOutCubic;
    }
    
    
    [Serializable]
    public class CameraHighlightData
    {
        public Vector3 from;
        public Vector3 to;
        public CameraHighlightPriority priority;

        /// <summary>
        /// The property is virtual, so a derived highlight data type can supply its own Type.
        /// </summary>
        public virtual CameraHighlightType Type { get; set; }
        // min and max distance should be defined on camera settings
        public DataKeys.AbilityKey abilityKey = DataKeys.AbilityKey.Invalid;
        public MotherTracker.Context cardSource = MotherTracker.Context.None;
        
        public int targetPieceId;
        public bool restoreYaw;
        public Transform targetObject;
        public int uniqueID;
    }
}
