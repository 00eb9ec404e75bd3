/*
 * Base for table objects that forward ownership changes on their grabbable's PhotonView to one
 * registered callback, passing the new owner's actor number and the grabbable.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using Bowser.Core;
using Photon.Pun;
using Photon.Realtime;

public abstract class TableSlotObject : MonoBehaviour, IOnPhotonViewOwnerChange
{
    [FormerlySerializedAs("grabbable")] public GrabbableData grabbable;

    private Action<int, GrabbableData> onNewOwner;

    public void RegisterOwnerChangeListener(Action<int, GrabbableData> onNewOwner)
    {
        // Only one listener is kept; registering again replaces the previous callback.
        this.onNewOwner = onNewOwner;
        grabbable.photonView.AddCallbackTarget(this);
    }

    public void RemoveOwnerChangeListener()
    {
        onNewOwner = null;
        grabbable.photonView.RemoveCallbackTarget(this);
    }

    public void OnOwnerChange(Player newOwner, Player previousOwner)
    {
        // Does nothing once the listener has been removed.
        onNewOwner?.Invoke(newOwner.ActorNumber, grabbable);
    }

    public void Stop()
    {
        // Stopping detaches the callback and unregisters from the PhotonView.
        RemoveOwnerChangeListener();
    }
}
