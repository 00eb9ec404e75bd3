/*
 * Drives a hand model's pinch, grab and thumb-pose animator parameters and mirrors them across the
 * Photon room. On the local player's hand, Update polls controller pressure and thumb directions.
 * Only when something has moved past a tolerance does it write the animator and send one RPC to
 * the other clients. On every other client the RPC handler writes the received values into that
 * copy's animator, so remote hands animate only from network messages.
 */
using UnityEngine;
using Photon.Pun;
using Fidelity.UnityMisc;

public class HandGesture : MonoBehaviour
{
    const string ANIMATOR_PARAMETER_PINCH = "Pinch";
    const string ANIMATOR_PARAMETER_GRAB  = "Grab";
    
    [SerializeField] Animator     handAnimator;

    [SerializeField] Prototyping.Button pinchButton;
    [SerializeField] Prototyping.Button grabButton;

    private PhotonView    photonView;
    private VRHandInstance handInstance;

    private float  pinchValue;
    private float  grabValue;
    /// <summary>
    /// These hold the values last applied and sent. Update compares new readings against them
    /// rather than against the previous frame, so slow drift still triggers a send once it adds up
    /// past the tolerance.
    /// </summary>
    private float  sentPinchValue;
    private float  sentGrabValue;

    private bool poseLeft;
    private bool poseUp;
    private bool poseRight;
    private bool poseDown;

    private Prototyping.Button thumbUp;
    private Prototyping.Button thumbDown;
    private Prototyping.Button thumbLeft;
    private Prototyping.Button thumbRight;

    void Awake()
    {
        this.photonView = Find.ComponentOrNull<PhotonView>(gameObject);
        this.handInstance = Find.ComponentOnGameObject<VRHandInstance>(this);

        this.pinchValue = 0.0f;
        this.grabValue = 0.0f;

        // Right-hand instances read the right thumbstick directions; every other hand type reads
        // the left.
        bool isRightHand = this.handInstance.HandType.HasFlag(Prototyping.HandType.Right);
        this.thumbUp    = isRightHand ? Prototyping.Button.RightThumbUp    : Prototyping.Button.LeftThumbUp;
        this.thumbDown  = isRightHand ? Prototyping.Button.RightThumbDown  : Prototyping.Button.LeftThumbDown;
        this.thumbLeft  = isRightHand ? Prototyping.Button.RightThumbLeft  : Prototyping.Button.LeftThumbLeft;
        this.thumbRight = isRightHand ? Prototyping.Button.RightThumbRight : Prototyping.Button.LeftThumbRight;
    }

    void Update()
    {
        if (!handInstance.IsItMe)
            return;

        float prevPinchValue = sentPinchValue;
        float prevGrabValue = sentGrabValue;
        bool prevPoseUp = poseUp;
        bool prevPoseDown = poseDown;
        bool prevPoseLeft = poseLeft;
        bool prevPoseRight = poseRight;

        this.pinchValue = Prototyping.RG.Input.GetButtonPressure(pinchButton);
        this.grabValue = Prototyping.RG.Input.GetButtonPressure(grabButton);
        this.poseUp = false;
        this.poseDown = false;
        this.poseLeft = false;
        this.poseRight = false;

        // Thumb poses count only while the pinch button is held; otherwise all four stay false.
        if (Prototyping.RG.Input.GetButton(pinchButton, Prototyping.ButtonPhase.Holding))
        {
            this.poseUp = Prototyping.RG.Input.GetButton(thumbUp, Prototyping.ButtonPhase.Holding);
            this.poseDown = Prototyping.RG.Input.GetButton(thumbDown, Prototyping.ButtonPhase.Holding);
            this.poseLeft = Prototyping.RG.Input.GetButton(thumbLeft, Prototyping.ButtonPhase.Holding);
            this.poseRight = Prototyping.RG.Input.GetButton(thumbRight, Prototyping.ButtonPhase.Holding);
        }

        // For example, with 0.50 last sent, a reading of 0.54 is skipped, while 0.56 triggers an
        // animator update and a send.
        bool noChange = pinchValue.AlmostEquals(prevPinchValue, 0.05f) && grabValue.AlmostEquals(prevGrabValue, 0.05f) && poseUp == prevPoseUp && poseDown == prevPoseDown && poseLeft == prevPoseLeft && poseRight == prevPoseRight; 
        if (noChange)
            return;

        this.sentPinchValue = pinchValue;
        this.sentGrabValue = grabValue;
        UpdateHandGestures();
        SendHandGestures();
    }

    private void UpdateHandGestures()
    {
        // Each pose flag feeds its own animator bool: up to HandGun, down to ThumbsUp, left to
        // Win, right to RockNRoll.
        handAnimator.SetFloat(ANIMATOR_PARAMETER_PINCH, this.pinchValue);
        handAnimator.SetFloat(ANIMATOR_PARAMETER_GRAB,  this.grabValue);
        handAnimator.SetBool("HandGun",     this.poseUp);
        handAnimator.SetBool("ThumbsUp",    this.poseDown);
        handAnimator.SetBool("Win",         this.poseLeft);
        handAnimator.SetBool("RockNRoll",   this.poseRight);
    }

    private void SendHandGestures()
    {
        if (handInstance.IsItMe && photonView != null && PhotonNetwork.IsConnected)
        {
            // Argument order must match the parameters of RecieveHandGestures. When offline or
            // without a PhotonView, only the local animator changes.
            photonView.RPC("RecieveHandGestures", RpcTarget.Others, this.pinchValue, this.grabValue, this.poseUp, this.poseDown, this.poseLeft, this.poseRight);
        }
    }

    public void SetAnimator(Animator newAnimator)
    {
        // The new animator receives values only at the next change or incoming RPC.
        handAnimator = newAnimator;
    }

    [PunRPC]
    void RecieveHandGestures(float pinch, float grab, bool up, bool dn, bool left, bool right)
    {
        // Local hands are driven by Update, so received values are applied only to copies
        // belonging to other players.
        if (handInstance == null || handInstance.IsItMe)
        {
            return;    
        }

        this.pinchValue = pinch;
        this.grabValue = grab;
        this.poseUp = up;
        this.poseDown = dn;
        this.poseLeft = left;
        this.poseRight = right;

        UpdateHandGestures();
    }
}
