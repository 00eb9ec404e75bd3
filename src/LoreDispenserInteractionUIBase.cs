/*
 * Abstract base for lore dispenser panels that declares the init, show, hide and tilt calls every
 * subclass must provide. TryAccept and TryClose return false by default and
 * SetAcceptButtonHighlight does nothing, so the panel handles neither input unless a subclass
 * overrides them.
 */
using System;
using UnityEngine;

public abstract class LoreDispenserInteractionUIBase : MonoBehaviour, INPCView
{
    public abstract void Init(Boardgame.GameContext gameContext, Action cancelInteraction);

    public abstract void OnInteractionStarted(int textVariant, Boardgame.LoreDispenser loreDispenser, PlayerId currentInteractingPlayerId);
    public abstract void Hide(bool playAnimation = true);
    public abstract void OnVRCameraTilted(float tiltAngle);

    public virtual bool TryAccept()
    {
        return false;
    }

    public virtual bool TryClose()
    {
        return false;
    }

    public virtual void SetAcceptButtonHighlight(bool isHighlighted)
    {
    }
}
