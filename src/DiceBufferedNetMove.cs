using System.Collections.Generic;
using Photon.Pun;
using Prototyping;
using UnityEngine;

/// <summary>
/// Attach to dice that uses PhotonView (non-mess only)
/// 
/// Handles calling RPC to transmit XYZ position
/// Then on viewers, will wait until values are recieved and moves the object.
/// </summary>
public class DiceBufferedNetMove : MonoBehaviour, AssembleDice.IAssembleDiceComponent
{
    /// <summary>
    /// Holds nine floats per frame (position, Euler rotation, velocity) alongside one thrown flag
    /// per frame in thrownBuffer.
    /// </summary>
    readonly List<float> posBuffer = new List<float>(); // Recieved pos/rot values
    readonly List<bool> thrownBuffer = new List<bool>();
    /// <summary>
    /// Position and rotation only. Each frame actually takes this plus 3 velocity floats in
    /// posBuffer.
    /// </summary>
    private const int bufferFloatsPerFrame = 6; // Expected incoming amt of floats per frame

    [Header("Number of frames to recieve before starting playback")]
    public int bufferStartPlaybackFrames = 10;

    [Header("If buffer drops below this amnt of frames, play at half speed to catch up")]
    public int bufferSafetyFrames = 10;

    public PhotonView pv;

    Grabbable grabbable;
    bool doProcessBuffer = false;
    Rigidbody rb = null;
    Dice dice;

    public void OnAssemble(AssembleDice.DiceContext diceContext)
    {
        grabbable = diceContext.grabbable;
        grabbable.OnGrabStatusChanged += OnGrabStatus;
        doProcessBuffer = false;
        rb = GetComponent<Rigidbody>();
        dice = GetComponent<Dice>();
    }

    public void OnDisassemble()
    {
        grabbable.OnGrabStatusChanged -= OnGrabStatus;
        doProcessBuffer = false;
        posBuffer.Clear();
        thrownBuffer.Clear();
    }

    /// <summary>
    /// Unsubscribes after the first grab. From then on the owner streams every frame until
    /// StopBuffer.
    /// </summary>
    private void OnGrabStatus(Grabbable who, HandId handid, bool status)
    {
        if (status)
        {
            doProcessBuffer = true;
            grabbable.OnGrabStatusChanged -= OnGrabStatus;
        }
    }

    private void Update()
    {
        if(pv == null)
        {
            return;
        }

        if (doProcessBuffer)
        {
            if (pv.IsMine)
            {
                UpdatePosOwner();
            }
            else
            {
                UpdatePosViewer();
            }
        }
    }

    public void StopBuffer()
    {
        doProcessBuffer = false;
        posBuffer.Clear();
        thrownBuffer.Clear();
    }

    /// <summary>
    /// Owner grabs all move values, calls RPC to send to others
    /// </summary>
    private void UpdatePosOwner()
    {
        if (pv)
        {
            var trans = transform;
            // Sent every frame. The thrown flag is true only while the die is dynamic and still
            // settling.
            pv.RPC("RPCWriteToBuffer", RpcTarget.Others, trans.position, trans.rotation.eulerAngles, rb.velocity, !rb.isKinematic && dice.waitForRigidBodyToRest);
        }
    }

    public void WriteToBuffer(Vector3 pos, Vector3 rot, Vector3 linearVelocity, bool isThrown)
    {
        posBuffer.Add(pos.x);
        posBuffer.Add(pos.y);
        posBuffer.Add(pos.z);
        posBuffer.Add(rot.x);
        posBuffer.Add(rot.y);
        posBuffer.Add(rot.z);
        posBuffer.Add(linearVelocity.x);
        posBuffer.Add(linearVelocity.y);
        posBuffer.Add(linearVelocity.z);
        thrownBuffer.Add(isThrown);

        // Begin moving object
        if (!doProcessBuffer && posBuffer.Count > bufferStartPlaybackFrames * (bufferFloatsPerFrame + 3))
        {
            doProcessBuffer = true;
        }
    }

    /// <summary>
    /// Handle smoothing out +/- motion on viewers, trying to account for any lost frames
    /// </summary>
    int posCounter = 0;


    private void UpdatePosViewer()
    {
        posCounter++;

        // At least one full frame must be buffered before any of it is read.
        if (posBuffer.Count < bufferFloatsPerFrame)
        {
            return;
        }
        // Processing buffer faster than we are receiving to produce smooth motion, skip every other to slow it down
        else if (posBuffer.Count < (bufferSafetyFrames * bufferFloatsPerFrame) && posCounter % 2 == 0)
        {
            return;
        }

        if (MotherbrainGlobalVars.IsInAR)
        {
            // In AR, viewers simulate the throw locally from the sent velocity and stop applying
            // buffered positions. The buffer is still drained.
            if (thrownBuffer[0])
            {
                if (rb.isKinematic)
                {
                    rb.isKinematic = false;
                    rb.useGravity = true;
                    // All rotations are frozen so the locally simulated die takes its orientation
                    // only from the buffered rotations.
                    rb.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezeRotationY;
                    rb.velocity = new Vector3(posBuffer[6], posBuffer[7], posBuffer[8]);
                    RG.Log($"[DiceBufferedNetMove::UpdatePosViewer] Activate physics :: {rb.velocity}");
                }
            }
            else
            {
                rb.constraints = RigidbodyConstraints.None;
                rb.isKinematic = true;
                rb.useGravity = false;
                transform.position = new Vector3(posBuffer[0], posBuffer[1], posBuffer[2]);
            }
        }
        else
        {
            rb.constraints = RigidbodyConstraints.None;

            // Use network position if on floor, otherwise dice is levitating in the middle of desk
            if (posBuffer[1] >= Dice.LOWEST_Y)
            {
                transform.position = new Vector3(posBuffer[0], posBuffer[1], posBuffer[2]);
            }
            else
            {
                transform.position = dice.startPosition;
            }
        }

        transform.rotation = Quaternion.Euler(posBuffer[3], posBuffer[4], posBuffer[5]);

        // Remove first item, processed
        posBuffer.RemoveRange(0, bufferFloatsPerFrame + 3);
        thrownBuffer.RemoveRange(0, 1);
    }

    private void ResetPos()
    {
        posBuffer.Clear();
        posCounter = 0;
        thrownBuffer.Clear();
    }
}
