/*
 * Keeps an inner physics body inside a grabbed shaker and buzzes the left controller when that
 * body collides. Awake adds a Shaker to the inner body. Grabbing installs a callback that records
 * the frame of each collision, and Update turns recent collisions into haptic pulses on Quest or
 * Rift.
 */
using UnityEngine;
using Prototyping;

public class TestDiceScript : MonoBehaviour
{
    public GameObject innerShaker;
    public Grabbable grabbable;
    public Renderer[] toHideOnGrab;
    
    private Rigidbody innerShakerRB;
    private Shaker shaker;

    private void Awake()
    {
        // The inner body is simulated by physics, without gravity.
        innerShakerRB = innerShaker.GetComponent<Rigidbody>();
        innerShakerRB.useGravity = false;
        innerShakerRB.isKinematic = false;
        shaker = innerShaker.AddComponent<Shaker>();
        grabbable.OnGrabStatusChanged += OnGrabStatusChanged;
    }

    private int lastFrameCollision;
    private int vibrationFrameTime;
    private void Update()
    {
        // A collision in this frame keeps vibration on through the next two frames.
        if (lastFrameCollision == Time.frameCount)
        {
            vibrationFrameTime =  Time.frameCount + 2;
        }

        if (MotherbrainGlobalVars.IsRunningOnQuestOrRift)
        {
            if (vibrationFrameTime >= Time.frameCount)
            {
                // Amplitude 1 with duration 1 while the vibration window is open; amplitude 0
                // otherwise.
                RG.Input.GetDeviceAtNode(UnityEngine.XR.XRNode.LeftHand).SendHapticImpulse(0, 1, 1);
            }
            else
            {
                RG.Input.GetDeviceAtNode(UnityEngine.XR.XRNode.LeftHand).SendHapticImpulse(0, 0, 0);
            }
        }

        if (grabbable.IsGrabbing)
        {
            var outerPos = transform.localPosition;
            var innerPos = innerShaker.transform.localPosition;
            // If the inner body gets more than 3 units away in local space, it is put back on the
            // outer position.
            if ((outerPos - innerPos).magnitude > 3)
            {
                innerShaker.transform.localPosition = outerPos;
            }
        }
    }

    private void OnGrabStatusChanged(Grabbable who, HandId handid, bool status)
    {
        // Both grab and release recenter the inner body and clear its motion. Collisions are
        // recorded only while the shaker is held, and release also stops the pulse.
        innerShaker.transform.localPosition = transform.localPosition;
        innerShakerRB.velocity = Vector3.zero;
        innerShakerRB.angularVelocity = Vector3.zero;
        if (status)
        {
            shaker.OnCollision = () => { lastFrameCollision = Time.frameCount; };
        }
        else
        {
            shaker.OnCollision = null;

            if (MotherbrainGlobalVars.IsRunningOnQuestOrRift)
            {
                RG.Input.GetDeviceAtNode(UnityEngine.XR.XRNode.LeftHand).SendHapticImpulse(0, 0, 0);
            }
        }
    }
}
