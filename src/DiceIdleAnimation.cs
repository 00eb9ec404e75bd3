/*
 * Floats and slowly spins a die until it is grabbed. Assembly records the start position and a
 * random spin axis. Update bobs the die with Perlin noise and rotates it, and a grab event sends
 * an RPC to all clients to disable the animation and hide the idle particles.
 */
using UnityEngine;
using System;
using Utils;
using Fidelity.UnityMisc;
using Photon.Pun;
using Prototyping;
using UnityEngine.Events;
using UnityEngine.Rendering;

public class DiceIdleAnimation : MonoBehaviour, AssembleDice.IAssembleDiceComponent
{
    [Header("Components")]
    private Grabbable grab = null;
    public PhotonView photonView;
    
    [HideInInspector] public float time = 0f; //for generability
    private float rotationalTime;
    protected Vector3 startPosition = Vector3.zero;
    private Quaternion oldRotation = Quaternion.identity; //for generability
    private Quaternion newRotation = Quaternion.identity; //for generability
    protected Vector3 rotationDelta = Vector3.zero; //for generability
    public ParticleSystem vfx;

    public virtual void OnAssemble(AssembleDice.DiceContext context)
    {
        enabled = true;

        grab = context.grabbable;
        grab.OnGrabStatusChanged += OnGrab;

        startPosition = transform.localPosition;

        oldRotation = transform.localRotation;
        var rnd = Rnd.NetworkUnsafeRandom();
        // Each axis component lies between 0.1 and 1, so after normalizing and scaling, the die
        // turns at 30 degrees per second about a random axis with all-positive components.
        rotationDelta = new Vector3(rnd.Range(0.1f, 1), rnd.Range(0.1f, 1f), rnd.Range(0.1f, 1f));
        rotationDelta.Normalize();

        rotationDelta *= 30;

        vfx = context.diceAssets.idleDiceParticleSystem;
    }

    public virtual void OnDisassemble()
    {
        if (grab == null)
        {
            return;
        }

        grab.OnGrabStatusChanged -= OnGrab;
        grab = null;
    }

    private void OnGrab(Grabbable who, HandId handId, bool status)
    {
        // Fires on both grab and release, but once enabled is false, further events send nothing.
        if(enabled && photonView)
        {
            photonView.RPC("RPCDisableIdleAnimation", RpcTarget.All);
        }
    }

    protected virtual void Update()
    {
        time += Time.deltaTime;
        rotationalTime -= Time.deltaTime;
        // Perlin noise gives an offset of roughly 0 to 1 unit above the start position.
        transform.localPosition = startPosition + (Vector3.up * Mathf.PerlinNoise(time, Mathf.Sin(time)));
        transform.Rotate(rotationDelta * Time.deltaTime);
    }

    public void DisableIdleAnimation()
    {
        enabled = false;
        if (vfx)
            vfx.gameObject.SetActive(false);
    }
}
