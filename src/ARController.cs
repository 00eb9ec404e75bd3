/*
 * Manages mixed-reality play. It switches between VR and AR, and places the game board on tracked
 * desk surfaces by moving, scaling and rotating the AR origin held by a lazily created
 * ARAbstractionManager. EnterAR and ExitAR update the basement settings, HideInAR objects and
 * anchor visibility, and raise OnARStateChanged; SetAREnabled persists the choice. Snap puts a
 * desk anchor at world origin and hides the VR table, and Unsnap reverses that. The shared snapped
 * flag, placedAnchor and timestamps gate TrySnap, TryUnsnap, ReturnToSnap and RotateOnPlane, while
 * animated placement eases the origin toward the closest desk and then snaps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.XR.Management;
using Boardgame;
using Boardgame.Board;
using Boardgame.Data;
using Boardgame.Rendering;
using Boardgame.UserAdjustableSettings;
using Boardgame.Ui.LobbyMenu;
using Prototyping;
using QUAMETIX;

public class ARController : BaseARController
{
    /// <summary>
    /// Created on the first EnterAR. Until then GetContentCamera and the snapping code that
    /// dereference it cannot run, and SetAnchorsVisualized only logs a warning.
    /// </summary>
    private ARAbstractionManager arAbstractionManager;

    /// <summary>
    /// PlayerPrefs key for the persisted AR choice: 1 means on and 0 means off. SetAREnabled writes
    /// it and InitARState gives it a default.
    /// </summary>
    private const string arModePrefsKey = "ArMode";

    private bool isInAR;
    private bool handledInitialPlacement;

    private bool snapped;

    /// <summary>
    /// Board extent in content units; GetTargetScale divides it by the side of the desk's interior
    /// square to get the origin scale.
    /// </summary>
    private const float sizeOfBoard = 25f;


    private bool playerSlotWasUpdated;
    private float playerSlotWasUpdatedAt;

    /// <summary>
    /// Time of the last Unsnap. TrySnap waits more than one second after it before snapping again.
    /// </summary>
    private float latestUnsnap;
    /// <summary>
    /// Anchor the board is snapped to, which RotateOnPlane, ReturnToSnap and TryUnsnap work
    /// relative to. Unsnap does not clear it.
    /// </summary>
    private RGAnchor placedAnchor;
    private Vector3 placedAnchorReferencePosition;

    /// <summary>
    /// Board yaw in degrees, kept in [0, 360) by RotateOnPlane and seeded from the origin's yaw in
    /// Snap.
    /// </summary>
    private float currentOrientation;
    /// <summary>
    /// Stamped on each rotation and each animation frame; TryUnsnap ignores drags for 0.1 seconds
    /// after it.
    /// </summary>
    private float latestOrientationChange;

    /// <summary>
    /// Used both as the per-second lerp rate in ReturnToSnap and as the degree window in which
    /// RotateOnPlane locks to the desk's quarter-turn yaw.
    /// </summary>
    private const float returnToSnapSpeed = 5f;
    private const float animatedPlacementSpeed = 1f;

    private readonly List<GameObject> spawnedTabletopProps = new();
    private bool propsSpawned;
    private HideInAR[] hideInARObjects;
    private HideWhenSnapped[] hideWhenSnappedObjects;
    private PhysicalSpaceAligner physicalSpaceAligner;

    /// <summary>
    /// While true, Snap and RotateOnAnchor return early.
    /// </summary>
    private bool doAnimatedPlacement;
    private RGAnchor animatedPlacementAnchor;
    private float animatedStartScale;
    private float animatedTargetScale;
    private Quaternion animatedTargetRotation;
    private Quaternion animatedStartRotation;
    private Vector3 animatedStartPosition;
    private float animatedPositionDistance;
    private float animatedPlacementTimeStamp;

    private bool wallsAreFading;
    private EnemyProps enemyProps;

    public event EventHandler<bool> OnARStateChanged;
    private AROriginOffset arOriginOffset;
    /// <summary>
    /// Offset taken from the scene's AROriginOffset and added to every anchor position before it is
    /// measured against, or moved to, world origin.
    /// </summary>
    private Vector3 originOffset;

    public override void InternalSetup()
    {
        // Registers this instance as the static BaseARController.shared.
        shared = this;
    }

    public override void Init()
    {
        
        doAnimatedPlacement = false;
        isInAR = false;
        MotherbrainGlobalVars.IsInAR = false;
        // Only objects that exist and are active when Init runs are cached, so objects created
        // later are not toggled with AR.
        hideInARObjects = FindObjectsOfType<HideInAR>();
        hideWhenSnappedObjects = FindObjectsOfType<HideWhenSnapped>();
        originOffset = new Vector3(0,0,0);

        // Each scene load refreshes originOffset from that scene's AROriginOffset.
        SceneManager.sceneLoaded += OnSceneLoaded;
        
    }
    public override void InitARState()
    {
        var autoEnterVRMode = PlayerPrefs.GetInt(arModePrefsKey, -1);

        // -1 is the default returned when the key was never stored. The first run writes 0, so AR
        // starts off.
        if (autoEnterVRMode == -1)
        {
            autoEnterVRMode = 0; // disabled
            PlayerPrefs.SetInt(arModePrefsKey, autoEnterVRMode);
        }

    }

    private void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, LoadSceneMode loadSceneMode)
    {
        // The true argument includes inactive objects in the search. With none found, the offset
        // resets to zero instead of keeping the previous scene's value.
        this.arOriginOffset = FindObjectOfType<AROriginOffset>(true);
        if (this.arOriginOffset == null)
        {
            this.originOffset = new Vector3(0f, 0f, 0f);
            return;
        }
        this.originOffset = this.arOriginOffset.originOffset;
    }

    public override void SetAREnabled(bool newEnabled)
    {
        if (newEnabled)
        {
            EnterAR();
        }
        else
        {
            ExitAR();
        }

        // Saved even when EnterAR returned early during onboarding.
        PlayerPrefs.SetInt(arModePrefsKey, newEnabled ? 1 : 0);
        MotherTracker.TrackARToggle(newEnabled);
    }

    public override void SetAnchorsVisualized(bool newVisualized)
    {
        if (arAbstractionManager != null)
        {
            arAbstractionManager?.GetBackend()?.GetPhysicalSpaceAligner().SetPlanesVisible(newVisualized);
        }
        else
        {
           RG.LogWarn($"[ARController::SetAnchorsVisualized] arAbstractionManager is null. Try going into AR first to initialize.");
        }
    }


    public override bool IsAREnabled()
    {
        return isInAR;
    }

    public override bool IsAREnabledAndOnPlane()
    {
        return isInAR && snapped;
    }

    public override Camera GetContentCamera()
    {
        return arAbstractionManager.GetContentCamera();
    }

    public override void RotateOnPlane(float amount)
    {
        // Rotation applies only while the board sits on an anchor in AR.
        if (!isInAR || !snapped || placedAnchor == null)
        {
            return;
        }

        // Mod keeps the yaw non-negative: 350 + 20 gives 10, and 10 - 30 gives 340.
        currentOrientation = Mod((currentOrientation + amount), 360f);
        var anchorRotation = (placedAnchor.contentSpaceAnchor.transform.localRotation *
                              placedAnchor.contentSpaceAnchor.deskUp.localRotation).eulerAngles.y;
        // The desk's world yaw rounded to the nearest quarter turn, e.g. 93 becomes 90 and 136
        // becomes 180.
        var floatRot = Mathf.Round(placedAnchor.contentSpaceAnchor.deskUp.rotation.eulerAngles.y / 90f) * 90f;
        var resultRotation = Mod(floatRot - anchorRotation, 360f);

        // Within 5 degrees of the desk-aligned yaw the board locks to it. With resultRotation 90,
        // a currentOrientation of 87 rotates to exactly 90, while 80 stays at 80.
        if (Mathf.Abs(currentOrientation - resultRotation) < returnToSnapSpeed)
        {
            RotateOnAnchor(placedAnchor, resultRotation);
        }
        else
        {
            RotateOnAnchor(placedAnchor, currentOrientation);
        }
    }

    /// <summary>
    /// Floored modulo. C# % keeps the dividend's sign, so a negative remainder is shifted by mod:
    /// Mod(-30, 360) is 330 and Mod(400, 360) is 40.
    /// </summary>
    private float Mod(float val, float mod)
    {
        val %= mod;
        if (val < 0f && mod > 0 || val > 0f && mod < 0f)
        {
            val += mod;
        }

        return val;
    }

    public override void ChangeCreatureProp(DataKeys.BoardPieceId boardPieceId)
    {
    }

    /// <summary>
    /// Snaps to the first DESK or COUCH anchor whose offset position lies within 0.2 player-scaled
    /// units of world origin; at player scale 2, an anchor 0.3 units away counts as 0.15 and snaps.
    /// Nothing happens while already snapped, while snapping is not allowed, or within one second
    /// of the last unsnap.
    /// </summary>
    private void TrySnap()
    {
        if (physicalSpaceAligner == null)
        {
            return;
        }

        // Player scale is read before the checks, so the local slot's avatar root must exist even
        // when no snap follows.
        var playerScale = Boardgame.AvatarController.Instance.GetAvatarRoot(PlayerHub.MyPlayerSlot).transform.localScale.x;
        if (CanSnap() && !snapped && Time.time - latestUnsnap > 1f)
        {
            var matchingAnchors = physicalSpaceAligner.GetRGAnchorsList();

            for (int i = 0, n = matchingAnchors.Count; i < n; i++)
            {
                RGAnchor anchor = matchingAnchors[i];
                if(anchor.labels.Contains("DESK") || anchor.labels.Contains("COUCH"))
                {
                    var distance = ((anchor.contentSpaceAnchor.transform.position + this.originOffset) -
                                    Vector3.zero).magnitude / playerScale;
                    if (distance < .2f)
                    {
                        Snap(anchor);
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Eases the board back so the placed anchor returns to world origin, covering
    /// returnToSnapSpeed times deltaTime of the remaining offset per call; at 60 fps that is about
    /// 8 percent each frame.
    /// </summary>
    public override void ReturnToSnap()
    {
        if (placedAnchor == null)
        {
            return;
        }

        if (!CanSnap())
        {
            return;
        }

        RefreshAnchor(placedAnchor);

        var anchorPos = placedAnchor.contentSpaceAnchor.transform.position + this.originOffset;
        var returnToSnapStep = returnToSnapSpeed * Time.deltaTime;
        var applianceOffset = Vector3.Lerp(Vector3.zero, anchorPos, returnToSnapStep);

        // Offsets of 0.002 units or less are left alone, so the origin stops being nudged once it
        // is close.
        if (applianceOffset.magnitude > 0.002f)
        {
            arAbstractionManager.SetOrigin(arAbstractionManager.GetOriginTransform().position - applianceOffset);
        }
    }

    public override void TryDisableAnimationPlacementAnimation()
    {
        if (doAnimatedPlacement)
        {
            doAnimatedPlacement = false;
        }
    }

    /// <summary>
    /// Lets a drag move the board only a fifth of delta away from its anchor, and releases it once
    /// the drag grows large.
    /// </summary>
    public override void TryUnsnap(Vector3 delta)
    {
        if (placedAnchor != null)
        {
            RefreshAnchor(placedAnchor);
            
            // Subtracting this from the origin leaves the anchor about 0.2 times delta from world
            // origin.
            var anchorPos = placedAnchor.contentSpaceAnchor.transform.position + this.originOffset - (delta * .2f);
            arAbstractionManager.SetOrigin(arAbstractionManager.GetOriginTransform().position - anchorPos);
        }

        // Drags within 0.1 seconds of a rotation are ignored. Otherwise a drag above 0.25
        // player-scaled units unsnaps; for example, 0.3 at scale 1 does.
        if (snapped && Time.time - latestOrientationChange > 0.1f)
        {
            var playerScale = AvatarController.Instance.GetAvatarRoot(PlayerHub.MyPlayerSlot).transform.localScale.x;
            if (delta.magnitude / playerScale > 0.25f)
            {
                Unsnap();
                    Boardgame.MotherbrainAudio.ARUnSnappingGameBoard(this.transform);
                        
            }
        }
    }

    private void Update()
    {
    }

    /// <summary>
    /// Waits while walls fade or while the room's anchors are not yet created, and fetches the
    /// enemy props and the aligner from the manager on first need. It then either unsnaps, when
    /// snapping is not allowed, or starts the animation to the closest desk; both outcomes set
    /// handledInitialPlacement.
    /// </summary>
    private void HandleInitialPlacement()
    {
        if (wallsAreFading)
        {
            return;
        }
        if (enemyProps == null)
        {
            enemyProps = arAbstractionManager.GetEnemyProps();
        }
        if (physicalSpaceAligner == null)
        {
            physicalSpaceAligner = arAbstractionManager.GetPhysicalSpaceAligner();
        }
        if (physicalSpaceAligner == null || !physicalSpaceAligner.GetRGAnchorsCreated())
        {
            return;
        }

        if (!CanSnap())
        {
            if (snapped)
            {
                Unsnap();
            }

            handledInitialPlacement = true;
            return;
        }
        else
        {
            if (!propsSpawned)
            {
                propsSpawned = true;
            }
        }
        
        AnimateToClosestDesk();
        handledInitialPlacement = true;
    }

    private void AnimateToClosestDesk()
    {
        RGAnchor desk = FindClosestDesk();

        // With no desk in the room the board is released instead of staying on a previous anchor.
        if (desk == null)
        {
            if (snapped)
            {
                Unsnap();
            }
            return;
        }

        InitAnimatedPlacement(desk);
    }

    /// <summary>
    /// Unlike TrySnap, only DESK labels count here. Squared distances are measured from the
    /// physical camera's position, and a desk farther than 10,000 units can never beat the 1e8
    /// start value. Null is returned when no desk qualifies.
    /// </summary>
    private RGAnchor FindClosestDesk()
    {
        List<RGAnchor> rgAnchorsList = physicalSpaceAligner.GetRGAnchorsList();
        List<RGAnchor> validTables = new List<RGAnchor>();
        
        for (int i = 0, n = rgAnchorsList.Count; i < n; i++)
        {
            RGAnchor anchor = rgAnchorsList[i];
            if (anchor.labels.Contains("DESK"))
            {
                validTables.Add(anchor);
            }
        }
        
        var deskPosition = arAbstractionManager.GetPhysicalCamera().transform.position;

        var distance = 1e8f;
        RGAnchor closestAnchor = null;

        for (var i = 0;i < validTables.Count; i++){
          
            
            var anchor = validTables[i];
            
            var position = anchor.contentSpaceAnchor.transform.position + this.originOffset;
            var tempDistance = (deskPosition - position).sqrMagnitude;

            if (tempDistance < distance)
            {
                distance = tempDistance;
                closestAnchor = anchor;
            }
        }

        return closestAnchor;
    }

    /// <summary>
    /// Requires physicalSpaceAligner to be set. It combines the public snappingEnabled switch with
    /// the aligner's check for the original room.
    /// </summary>
    private bool CanSnap()
    {
        return snappingEnabled && physicalSpaceAligner.IsInOriginalRoom();
    }

    private void SpawnTableTopProps()
    {
    }

    /// <summary>
    /// The duration in seconds is the larger of the player-scaled distance and the turn in radians:
    /// 2 units with a 90 degree turn (about 1.57) gives 2 seconds. t is capped at 1 and eased by 1
    /// - (1 - t)², so halfway through the time the board is 75 percent of the way there.
    /// </summary>
    private void UpdateAnimatedPlacement()
    {
        var angularDiff = Quaternion.Angle(animatedStartRotation, animatedTargetRotation) * Mathf.Deg2Rad;
        var animationDuration = animatedPlacementSpeed * Mathf.Max(animatedPositionDistance, angularDiff);
        var t = (Time.time - animatedPlacementTimeStamp) / animationDuration;

        UnityEngine.Debug.Log($"[ARController::UpdateAnimatedPlacement] {animatedPositionDistance} :: {animationDuration} :: {t}");
        
        if (t >= 1f)
        {
            t = 1f;
        }

        t = 1f - ((1f - t) * (1f - t));
       
        var scale = Mathf.Lerp(animatedStartScale, animatedTargetScale, t);
        arAbstractionManager.SetScale(scale);
     
        // The target is derived from the current origin and anchor on each call rather than stored
        // by InitAnimatedPlacement.
        var targetPosition = GetAnimatedTargetPosition();
        var position = Vector3.Lerp(animatedStartPosition, targetPosition, t);
        arAbstractionManager.SetOrigin(position);
        
        var rotation = Quaternion.Slerp(animatedStartRotation, animatedTargetRotation, t);
        arAbstractionManager.SetRotation(rotation);

        latestOrientationChange = Time.time;

        // The flag is cleared before Snap because Snap returns at once while an animation is
        // running.
        if (t >= 1f)
        {
            doAnimatedPlacement = false;
            Snap(animatedPlacementAnchor);
        }
    }

    private Vector3 GetAnimatedTargetPosition()
    {
        return arAbstractionManager.GetOriginTransform().position -
               animatedPlacementAnchor.contentSpaceAnchor.transform.position + this.originOffset;
    }

    /// <summary>
    /// The side of the largest interior square is its diagonal over √2, which is what the Sqrt of
    /// diagonal²/2 gives. Scale is 25 over that side, capped at the camera control's maximum: a
    /// diagonal of 1.414 gives side 1 and scale 25, or the maximum if that is lower.
    /// </summary>
    private float GetTargetScale(RGAnchor anchor)
    {
        var square = QUAMETIX.Geometry.GetLargestInteriorSquare(anchor.boundary);
        var size = sizeOfBoard * (1f / Mathf.Sqrt(Mathf.Pow(square.diagonal, 2f) / 2f));
        var maxScale = Boardgame.CameraMoveAndScaleControl.instance.GetMaxScale();
        if (size > maxScale)
        {
            size = maxScale;
        }

        return size;
    }

    /// <summary>
    /// Records the origin's current scale, rotation and position as start values, plus the
    /// desk-derived targets and the start time that UpdateAnimatedPlacement measures t from. The
    /// distance is divided by the player's scale.
    /// </summary>
    private void InitAnimatedPlacement(RGAnchor anchor)
    {
        doAnimatedPlacement = true;
        animatedPlacementAnchor = anchor;
        animatedPlacementTimeStamp = Time.time;

        animatedStartScale = arAbstractionManager.GetOriginTransform().localScale.x;
        animatedTargetScale = GetTargetScale(anchor);

        animatedStartRotation = arAbstractionManager.GetOriginTransform().rotation;
        animatedTargetRotation = GetIdealSnappedRotation(anchor);

        animatedStartPosition = arAbstractionManager.GetOriginTransform().position;
        var playerScale = Boardgame.AvatarController.Instance.GetAvatarRoot(PlayerHub.MyPlayerSlot).localScale.x;
        animatedPositionDistance = Vector3.Distance(animatedStartPosition, GetAnimatedTargetPosition()) / playerScale;
    }

    /// <summary>
    /// Turns the desk-up rotation by the quarter turn chosen from the player's side of the desk,
    /// then applies its inverse to the current origin rotation.
    /// </summary>
    private Quaternion GetIdealSnappedRotation(RGAnchor anchor)
    {
        var currentRotation = arAbstractionManager.GetOriginTransform().rotation;
        var wantedUp = anchor.contentSpaceAnchor.GetDeskUpRotation();
        wantedUp *= Quaternion.AngleAxis(GetAddedRotation(anchor.contentSpaceAnchor.deskUp), Vector3.up);
        return currentRotation * Quaternion.Inverse(wantedUp);
    }

    /// <summary>
    /// Returns the quarter turn of the desk's axes closest to the flat direction from the active
    /// camera to the desk: along deskUp.forward gives 0, against it 180, along deskUp.right 90, and
    /// otherwise 270. Ties go to the right-axis branch, and a camera straight above the desk (zero
    /// direction) gives 270.
    /// </summary>
    private float GetAddedRotation(Transform deskUp)
    {
        var playToDesk = (deskUp.position - RG.ActiveCamera.transform.position);
        playToDesk = new Vector3(playToDesk.x, 0f, playToDesk.z).normalized;

        var projectUp = Vector3.Dot(playToDesk, deskUp.forward);
        var projectRight = Vector3.Dot(playToDesk, deskUp.right);

        if (Mathf.Abs(projectUp) > Mathf.Abs(projectRight))
        {
            return projectUp > 0 ? 0f : 180f;
        }
        else
        {
            return projectRight > 0 ? 90f : 270f;
        }
    }

    /// <summary>
    /// Refuses while an animation runs. It resets the tilt, scales for the desk, shifts the origin
    /// so the offset anchor sits at world origin, records the anchor, and hides the VR table, the
    /// HideWhenSnapped objects and any props parented to this anchor.
    /// </summary>
    private void Snap(RGAnchor anchor)
    {
        if (doAnimatedPlacement)
        {
            return;
        }
        var avatarController = Boardgame.AvatarController.Instance;
        avatarController.ResetTilt(PlayerHub.MyPlayerSlot);
        Boardgame.MotherbrainAudio.ARSnappingGameBoard(this.transform);
        var size = GetTargetScale(anchor);
        arAbstractionManager.SetScale(size);
       
        arAbstractionManager.SetOrigin(arAbstractionManager.GetOriginTransform().position -
                                       (anchor.contentSpaceAnchor.transform.position + this.originOffset));

        RefreshAnchor(anchor);

        snapped = true;
        placedAnchor = anchor;
        arAbstractionManager.SetVrTableVisible(false);
        foreach (var hideWhenSnapped in hideWhenSnappedObjects)
        {
            hideWhenSnapped.gameObject.SetActive(false);
        }

        UpdateTableProps(anchor);

        // Seeds currentOrientation from the origin's yaw, so RotateOnPlane continues from the
        // snapped angle.
        currentOrientation = arAbstractionManager.GetOriginTransform().rotation.eulerAngles.y;
    }

    private void Unsnap()
    {
        snapped = false;
        arAbstractionManager.SetVrTableVisible(true);
        foreach (var hideWhenSnapped in hideWhenSnappedObjects)
        {
            hideWhenSnapped.gameObject.SetActive(true);
        }

        // Starts the one-second cooldown that TrySnap checks.
        latestUnsnap = Time.time;

        UpdateTableProps(null);
    }

    /// <summary>
    /// Null shows every spawned prop. An anchor hides only the props whose direct parent is that
    /// anchor's content transform.
    /// </summary>
    private void UpdateTableProps(RGAnchor placedOnAnchor)
    {
        if (placedOnAnchor == null)
        {
            foreach (var spawned in spawnedTabletopProps)
            {
                spawned.SetActive(true);
            }
        }
        else
        {
            foreach (var spawned in spawnedTabletopProps)
            {
                spawned.SetActive(spawned.transform.parent != placedOnAnchor.contentSpaceAnchor.transform);
            }
        }
    }

    /// <summary>
    /// The boundary is rotated about its centroid by the desk's yaw before the axis-aligned square
    /// is found. Scale is 50 over that square's side, capped at the camera control's maximum; a
    /// side of 2 gives 25.
    /// </summary>
    private void RotateOnAnchor(RGAnchor anchor, float rotation)
    {
        if (doAnimatedPlacement)
        {
            return;
        }

        RefreshAnchor(anchor);

        var polyCentroid = QUAMETIX.Geometry.GetCentroid(anchor.boundary);
        var square = QUAMETIX.Geometry.GetLargestInteriorAxisAlignedSquare(anchor.boundary.Select((vec) =>
        {
            var anchorRotation = anchor.contentSpaceAnchor.deskUp.rotation.eulerAngles.y;
            return QUAMETIX.Geometry.RotatePoint(polyCentroid, anchorRotation * Mathf.Deg2Rad, vec);
        }).ToArray());

        var initialTargetSize = 50f / square.sideLength;
        var maxScale = Boardgame.CameraMoveAndScaleControl.instance.GetMaxScale();
        if (initialTargetSize > maxScale)
        {
            initialTargetSize = maxScale;
        }

        // Rotation and scale are set before the anchor position is read for the origin shift
        // below.
        arAbstractionManager.SetRotation(Quaternion.Euler(0f, rotation, 0f));

        arAbstractionManager.SetScale(initialTargetSize);
        
        RefreshAnchor(anchor);
        
        arAbstractionManager.SetOrigin(arAbstractionManager.GetOriginTransform().position -
                                       (anchor.contentSpaceAnchor.transform.position + this.originOffset));

        // Stamped so TryUnsnap ignores drags for the next 0.1 seconds.
        latestOrientationChange = Time.time;
    }

    private void EnterAR()
    {
        if (gameContext.levelManager.IsOnboarding)
        {
            return; // don't allow AR during onboarding even if auto updated
        }
        
        Boardgame.StartupSingleInstanceBehaviour<Boardgame.AvatarController>.Instance.ResetTilt(PlayerHub.MyPlayerSlot);
        
        // The manager and the PlayerAvatarAssigned subscription are created only on the first
        // entry, so re-entering AR adds no duplicate handler.
        if (arAbstractionManager == null)
        {
            arAbstractionManager = new ARAbstractionManager(gameContext.arAbstractionManagerData);
            Boardgame.StartupSingleInstanceBehaviour<Boardgame.AvatarController>.Instance
                .PlayerAvatarAssigned += HandlePlayerSlotChanged;
        }
        
        ReloadOrigin();
        wallsAreFading = false;
        arAbstractionManager.SetAREnabled(false);
        UpdateBasementState(true);
        gameContext.ShowBasementBackground(gameContext.userSettingsController.ShowBasement);
        SetHideInARObjectsVisible(false);
        isInAR = true;
        handledInitialPlacement = false;
        MotherbrainGlobalVars.IsInAR = true;
        Boardgame.MotherbrainAudio.ARTransitionToAR(this.transform);
        // Shows again the anchor content objects that ExitAR deactivated. The aligner stays null
        // until HandleInitialPlacement fetches it.
        if (this.physicalSpaceAligner?.GetRGAnchorsList() != null) {
            foreach (var rgAnchor in this.physicalSpaceAligner.GetRGAnchorsList())
            {
                rgAnchor.contentSpaceAnchor.gameObject.SetActive(true);
            }
        }
        OnARStateChanged?.Invoke(this, true);
    }

    private void ExitAR()
    {
        // Null-conditional because ExitAR can run before AR was ever entered.
        arAbstractionManager?.SetAREnabled(false);
        UpdateBasementState(false);
        gameContext.ShowBasementBackground(gameContext.userSettingsController.ShowBasement);
        isInAR = false;
        handledInitialPlacement = false;
        MotherbrainGlobalVars.IsInAR = false;
        Boardgame.MotherbrainAudio.ARTransitionToVR(this.transform);
        
        // Unsnapping restores the VR table and the HideWhenSnapped objects before the anchors are
        // hidden.
        if (snapped)
        {
            Unsnap();
        }

        var rgAnchorsList = physicalSpaceAligner?.GetRGAnchorsList();

        if (rgAnchorsList != null)
        {
            foreach (var rgAnchor in rgAnchorsList)
            {
                
                rgAnchor.contentSpaceAnchor.gameObject.SetActive(false);
            }
        }

        OnARStateChanged?.Invoke(this, false);
    }

    /// <summary>
    /// With AR in use, the switch effect skips its transition when the previous basement state was
    /// not AR. Without AR and with a previous AR state, it skips only when the basement is hidden,
    /// and plays otherwise.
    /// </summary>
    private void UpdateSkipTransition(VR_MR_SwitchFX vRMrSwitchFX)
    {
        if (gameContext.userSettingsController.UseAR)
        {
            if (gameContext.userSettingsController.LastBasementState != UserSettings.BasementState.AR)
            {
                vRMrSwitchFX.skipTransition = true;
            }
        }
        else
        {
            if (gameContext.userSettingsController.LastBasementState != UserSettings.BasementState.AR)
            {
                if (gameContext.userSettingsController.UseAR)
                {
                    vRMrSwitchFX.skipTransition = true;
                }
            }
            else
            {
                if (!gameContext.userSettingsController.ShowBasement)
                {
                    vRMrSwitchFX.skipTransition = true;
                }
                else
                {
                    vRMrSwitchFX.skipTransition = false;
                }
            }
        }
    }

    /// <summary>
    /// LastBasementState holds the state to restore. Entering AR saves the current state and sets
    /// AR; leaving AR restores the saved state and stores AR. Repeating the same mode changes
    /// neither, because the checks read UseAR before it is overwritten below.
    /// </summary>
    private void UpdateBasementState(bool useAR)
    {
        // Only change the basement state when switching between VR and AR

        // VR -> AR
        if (!gameContext.userSettingsController.UseAR && useAR)
        {
            gameContext.userSettingsController.LastBasementState = gameContext.userSettingsController.BasementState;
            gameContext.userSettingsController.BasementState = UserSettings.BasementState.AR;
        }
        // AR -> VR
        else if (gameContext.userSettingsController.UseAR && !useAR)
        {
            gameContext.userSettingsController.BasementState = gameContext.userSettingsController.LastBasementState;
            gameContext.userSettingsController.LastBasementState = UserSettings.BasementState.AR;
        }

        gameContext.userSettingsController.UseAR = useAR;

        // The menus are optional references, and each is refreshed only when assigned.
        if (LobbyMenuController != null)
        {
            LobbyMenuController.UpdateBasementStateText();
        }

        if (HandMenuController != null)
        {
            HandMenuController.UpdateBasementStateText();
        }
    }

    /// <summary>
    /// Uses the array cached in Init, so Init must have run first.
    /// </summary>
    private void SetHideInARObjectsVisible(bool visible)
    {
        foreach (var hideInARObject in hideInARObjects)
        {
            hideInARObject.gameObject.SetActive(visible);
        }
    }

    /// <summary>
    /// The avatar's position and rotation are ignored; any assignment triggers a reload.
    /// </summary>
    private void HandlePlayerSlotChanged(Vector3 position, Quaternion rotation)
    {
        ReloadPlayerSlot();
    }

    private void ReloadPlayerSlot()
    {
        ReloadOrigin();
        playerSlotWasUpdated = true;
        playerSlotWasUpdatedAt = Time.time;
    }

    private void ReloadOrigin()
    {
        
    }

    private void RefreshAnchor(RGAnchor anchor)
    {

    }

    /// <summary>
    /// Collects the x and z of every walkable tile and bounds them with a rectangle. It then fits
    /// that rectangle, rotated by the reference anchor's yaw, into an anchor-sized area; a null
    /// tileSet does nothing.
    /// </summary>
    private void PlaceLevelGridOnAnchor(RGAnchor anchor)
    {
        var tileSet = gameContext.boardModel.tileSet;
        if (tileSet != null)
        {
            var points = new List<Vector2>();
            for (int x = 0; x < tileSet.SizeX; x++)
            {
                for (int y = 0; y < tileSet.SizeY; y++)
                {
                    Tile tile = tileSet.GetTile(x, y);
                    if (tile.IsWalkable())
                    {
                        points.Add(new Vector2(tile.localPos.x, tile.localPos.z));
                    }
                }
            }

            // Area of anchor.size centred on zero: a 2 by 1 anchor spans x from -1 to 1 and y from
            // -0.5 to 0.5.
            Rect maxArea = new Rect(-anchor.size.x / 2f, -anchor.size.y / 2f, anchor.size.x, anchor.size.y);
            var rotInRadians = anchor.referenceAnchor.eulerAngles.y * Mathf.Deg2Rad;
            var rect = QUAMETIX.Geometry.GetRectangleContainingAllPoints(points.ToArray());
            rect = QUAMETIX.Geometry.ScaleAndRotateRectangleToFit(maxArea, rotInRadians, rect.rect);
        }
    }
}
