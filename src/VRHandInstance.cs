/*
 * Drives one tracked hand: it owns a laser beam drawn by a LineRenderer plus an optional hit
 * marker, supplies the pointing ray, and reports which Grabbables the hand is touching. Awake
 * creates the beam under an Avatars transform and hides it. OnEnable, OnDisable and SetIsItMe then
 * switch the beam on or off according to whether this is the local player's hand. Init must run
 * before PollForTouchingObjects, since it hands the controller to the PollTouchingObjects child.
 * Touch polling draws on the hand-tracking controller's hover lists or on PollTouchingObjects, and
 * it can be narrowed to the single object nearest a grab point.
 */
using System;
using System.Collections.Generic;
using Prototyping;
using Boardgame.Cards;
using Boardgame;
using Fidelity.UnityMisc;
using Prototyping.Internals;
using UnityEngine;
using Object = System.Object;

public class VRHandInstance : MonoBehaviour, IHandInstance
{
    private const string LOG_TAG = "VRHandInstance";

    public HandType HandType => handedness;
    [SerializeField]
    private HandType handedness;
    public GameObject laserPointerPrefab;
    public GameObject laserPointerHitPrefab;

    /// <summary>
    /// Euler angles applied to the pointer anchor when IsRunningOnPresto; the yaw sign is mirrored
    /// between the left and right hands.
    /// </summary>
    private Vector3 leftLaserBeamRotationPS5 = new Vector3(15,60,0);
    private Vector3 rightLaserBeamRotationPS5 = new Vector3(15,-60,0);

    /// <summary>
    /// When set, PollForTouchingObjects keeps only the Grabbable nearest to
    /// singleObjectModeGrabPoint.
    /// </summary>
    [Header("Disable Multi Grabbing")] 
    [SerializeField]
    private bool disableMultiGrabbing;

    [SerializeField, Tooltip("If we can only grab a single item, we will grab the one closest to this point!")]
    private Transform singleObjectModeGrabPoint;
    
    /// <summary>
    /// With singleObjectSnapToPoint assigned, AdjustGrabbableWithOffset moves objects grabbed by
    /// hand, without hand tracking, to that point.
    /// </summary>
    [SerializeField]
    private bool snapGrabbedObjectToCenter;

    [SerializeField]
    private Transform singleObjectSnapToPoint;
    
    [SerializeField]
    private Transform handPivot;
    public Transform HandPivot => handPivot;

    private LineRenderer lineRenderer;
    
    private PollTouchingObjects pollTouchingObjects;

    public Vector3 RotationOffset { get; set; }
    public Vector3 PositionOffset { get; set; }

    public float dir  = 1;
    public int transDir2;
    public int transDir;

    public bool IsItMe { get; private set; }

    public Vector3 InitialScale { get; set; }

    private GameObject laserPointerHit;
    
    private Transform laserBeamAnchor;
    public Transform LaserBeamAnchor => laserBeamAnchor;

    /// <summary>
    /// Captured after any platform rotation in Awake, and restored by SetLaserBeam(true).
    /// </summary>
    private Quaternion laserBeamAnchorOriginalRotation;

    private GameObject laserBeamGameObject;

    /// <summary>
    /// Reused by SetRayLength, which overwrites every component on each call.
    /// </summary>
    private Vector3 laserStart;
    private Vector3 laserEnd;

    private BaseHandTrackingController handTrackingController;
    
    
    private void Awake()
    {
        InitialScale = transform.lossyScale;
        IsItMe = true;

        // Laser beams are parented to this Avatars transform; if none is found, one is created as
        // a child of this hand, keeping its world position.
        var avatarHolder = transform.Find("/Avatars");
        if (avatarHolder == null)
        {
            avatarHolder = new GameObject("Avatars").transform;
            avatarHolder.transform.SetParent(transform, true);
        }

        laserBeamAnchor = Find.ChildTransformByName(this, "Pointer");
        if (MotherbrainGlobalVars.IsRunningOnPresto)
        {
            if (HandType == HandType.Left)
            {
                laserBeamAnchor.localRotation = Quaternion.Euler(leftLaserBeamRotationPS5);
            }
            else
            {
                laserBeamAnchor.localRotation = Quaternion.Euler(rightLaserBeamRotationPS5);
            }
        }
        laserBeamAnchorOriginalRotation = laserBeamAnchor.localRotation;

        laserBeamGameObject = Instantiate(laserPointerPrefab, avatarHolder, true);
        var photonView = GetComponent<Photon.Pun.PhotonView>();
        // Without a PhotonView the id part is empty, which gives names such as Laser__Left.
        var name = photonView == null ? "" : photonView.ViewID.ToString();
        laserBeamGameObject.name = "Laser_" + name + "_" + HandType;
        lineRenderer = Find.ComponentOnGameObject<LineRenderer>(this, laserBeamGameObject);
        // With zero points no beam is drawn until SetRayLength sets two.
        lineRenderer.positionCount = 0;

        if (laserPointerHitPrefab != null)
        {
            laserPointerHit = Instantiate(laserPointerHitPrefab, transform, true);
            laserPointerHit.SetActive(false);
        }
        
        // OnEnable, which runs after Awake on an active object, switches the beam back on when
        // IsItMe is true.
        laserBeamGameObject.SetActive(false);
    }

    private void OnEnable()
    {
        if(IsItMe)
            laserBeamGameObject.SetActive(true);
    }

    private void OnDisable()
    {
        laserBeamGameObject.SetActive(false);
    }

    public void Init(BaseHandTrackingController handTrackingController, LaserPointerConfigData laserPointerConfigData)
    {
        this.handTrackingController = handTrackingController;
        // The true argument includes inactive children in the search.
        pollTouchingObjects = gameObject.GetComponentInChildren<PollTouchingObjects>(true);
        pollTouchingObjects.Init(handTrackingController, laserPointerConfigData);
    }

    public void SetIsItMe(bool isItMe)
    {
        IsItMe = isItMe;
        // Skips the toggle when Awake has not yet created the beam.
        if (laserBeamGameObject != null)
        {
            laserBeamGameObject.SetActive(isItMe);
        }
    }

    public Ray GetRay()
    {
        // Returns a default Ray when Awake has not set up the line renderer.
        if (lineRenderer == null)
        {
            return new Ray();
        }
        
        return new Ray(laserBeamAnchor.position, laserBeamAnchor.forward);
    }

    public void SetRayLength(float length, bool hit)
    {
        if(laserBeamAnchor == null)
            return;
        
        // The segment runs from the anchor along its forward axis, which is a unit vector, so
        // length is in world units: anchor (0,1,0), forward (0,0,1) and length 3 end at (0,1,3).
        laserStart.x = laserEnd.x = laserBeamAnchor.position.x;
        laserStart.y = laserEnd.y = laserBeamAnchor.position.y;
        laserStart.z = laserEnd.z = laserBeamAnchor.position.z;

        laserEnd.x += laserBeamAnchor.forward.x * length;
        laserEnd.y += laserBeamAnchor.forward.y * length;
        laserEnd.z += laserBeamAnchor.forward.z * length;
        lineRenderer.positionCount = 2;
        lineRenderer.SetPosition(0, laserStart);
        lineRenderer.SetPosition(1, laserEnd);
        
        // Unity's object-to-bool conversion is false for a missing or destroyed marker.
        if ((bool)laserPointerHit)
        {
            laserPointerHit.SetActive(hit);
            if (hit)
            {
                laserPointerHit.transform.position = laserEnd;
            }
        }
    }

    public int GetId()
    {
        return gameObject.GetInstanceID();
    }
    

    /// <summary>
    /// Returns the live transform position until a value has been assigned; after that, the stored
    /// value is returned even as the hand moves.
    /// </summary>
    public Vector3 UnscaledTrackedPosition
    {
        get
        {
            if (unscaledTrackedPosWasSet)
            {
                return unscaledTrackedPosition;
            }

            return transform.position;
        }
        set
        {
            unscaledTrackedPosWasSet = true;
            unscaledTrackedPosition = value;
        }
    }

    Transform IHandInstance.transform => base.transform;

    public void SetActive(bool active)
    {
        RG.Log(LOG_TAG, $"SetActive: {active}. GameObject name: {gameObject?.name}");
        gameObject.SetActive(active);
    }

    public List<Grabbable> PollForTouchingObjects()
    {
        // The beam width follows the local avatar root's x scale at 1/300 of it, so a scale of 3
        // gives 0.01.
        AvatarController avatarController = Boardgame.StartupSingleInstanceBehaviour<AvatarController>.GetInstance();
        if (avatarController != null)
        {
            Transform avatarRoot = avatarController.GetAvatarRoot( PlayerHub.MyPlayerSlot).transform;
            lineRenderer.startWidth = avatarRoot.localScale.x / 300;
        }
        
        List<Grabbable> pollResult;
        if (MotherbrainGlobalVars.IsUsingHandTracking() && handTrackingController != null)
        {
            //We need to require both as the grabbable may be both a pointer button and a hand tracking touchable card
            switch (handedness)
            {
                case HandType.Left:
                    // Copied into a new list so that the additions below and any changes by the
                    // caller leave the controller's hover collection untouched.
                    pollResult = new List<Grabbable>(handTrackingController.leftHandTrackingHovering);
                    break;
                case HandType.Right:
                    pollResult = new List<Grabbable>(handTrackingController.rightHandTrackingHovering);
                    break;
                default:
                    // Hand types other than Left and Right are rejected.
                    throw new ArgumentOutOfRangeException();
            }
            foreach (var touchable in pollTouchingObjects.GetGrabbablesAtIndexFingerPosition(handedness))
            {
                // A finger-touched object joins the result only when it carries one of these three
                // components, and a card counts only if IsHandTrackingTouchable is true.
                if (touchable.TryGetComponent(out CardShopBuyButton cardShopBuyButton)
                || touchable.TryGetComponent(out PieceButtonEffect pieceButtonEffect)
                || (touchable.TryGetComponent(out Card3dUI card) && card.IsHandTrackingTouchable))
                {
                    pollResult.Add(touchable);
                }
            }
        }
        else if (pollTouchingObjects)
        {
            pollResult = new List<Grabbable>(pollTouchingObjects.GetGrabbables());
        }
        else
        {
            pollResult = new List<Grabbable>();
        }

        if (disableMultiGrabbing)
        {
            // Replaces the whole list with the nearest object, or leaves it empty when there is
            // none.
            var bestObject = FindBestSingleObjectToTouch(pollResult);
            pollResult.Clear();
            if (bestObject != null)
            {
                pollResult.Add(bestObject);
            }
        }
        return pollResult;
    }

    //Sometimes we will be grabbing an object we don't wanna hold in the middle of our hand but rather in the direction of our hand.
    //This allows us to emulate such objects
    public void AdjustGrabbableWithOffset(Grabbable objectToGrab, bool wasGrabbedWithLaser)
    {
        if (wasGrabbedWithLaser)
        {
            //Don't adjust for beam grabbing!
            return;
        }
        
        // Grabs made with hand tracking also keep their position.
        if (MotherbrainGlobalVars.IsUsingHandTracking())
        {
            return;
        }
        
        if (snapGrabbedObjectToCenter && singleObjectSnapToPoint != null)
        {
            Vector3 snapTo = singleObjectSnapToPoint.position;
            // A card moves to snapTo minus the offset that MathUtils.ProjectPointOnPlane yields
            // from the card's forward axis and position, so the shift follows the card's
            // orientation.
            if (objectToGrab.TryGetComponent(out GrabbableActionableCard card))
            {
                //We want it orientated with the object
                Vector3 centerOffset =
                    MathUtils.ProjectPointOnPlane(objectToGrab.transform.forward, objectToGrab.transform.position, snapTo) - objectToGrab.transform.position;
                objectToGrab.transform.position = snapTo - centerOffset;
                return;
            }

            // lowest is added back onto snapTo.y, so only x and z snap and the height is kept: an
            // object at (1,5,2) with snap point (0,3,0) moves to (0,5,0).
            float lowest = objectToGrab.transform.position.y - snapTo.y;
            var snapPoint = snapTo;
            snapPoint.y += lowest;
            objectToGrab.transform.position = snapPoint;
        }
    }

    public void HideLaserBeam(bool hide)
    {
        lineRenderer.enabled = !hide;
        if (hide && laserPointerHit != null)
        {
            laserPointerHit.SetActive(false);
        }
        // Showing the beam collapses it to zero length with the hit marker off until the next
        // SetRayLength call.
        if (!hide)
        {
            SetRayLength(0,false);
        }
    }

    public void SetLaserBeam(bool show)
    {
        HideLaserBeam(!show);

        // Hiding the beam turns the anchor to its parent's orientation; showing it restores the
        // rotation captured in Awake.
        if (show)
        {
            laserBeamAnchor.localRotation = laserBeamAnchorOriginalRotation;
        }
        else
        {
            laserBeamAnchor.localRotation = Quaternion.identity;
        }
    }
    
    private Grabbable FindBestSingleObjectToTouch(List<Grabbable> touchingObjects)
    {
        // Squared distances rank the candidates the same way as true distances. The strict
        // less-than keeps the first of several equally near candidates, and an empty list returns
        // null.
        float shortestDistance = Single.MaxValue;
        Grabbable closestObject = null;
        var wantedPos = singleObjectModeGrabPoint.position;
        for (int i = 0; i < touchingObjects.Count; i++)
        {
            // Unity reports destroyed objects as equal to null, so such an entry throws.
            if (touchingObjects[i] == null)
            {
                //This would happen if the destructor was called.... This should not happen!!
                throw new Exception("We are grabbing an object that has been destroyed! This should not happen!!! Let Jordan know!");
            }
            float sqrDistance = Vector3.SqrMagnitude(wantedPos - touchingObjects[i].transform.position);
            if (sqrDistance < shortestDistance)
            {
                shortestDistance = sqrDistance;
                closestObject = touchingObjects[i];
            }
        }
        return closestObject;
    }

    /// <summary>
    /// Backing fields for UnscaledTrackedPosition.
    /// </summary>
    private Vector3 unscaledTrackedPosition;
    private bool unscaledTrackedPosWasSet;
}
