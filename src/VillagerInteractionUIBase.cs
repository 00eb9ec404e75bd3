/*
 * Abstract base for villager dialogue panels. It declares init with cancel and finalize actions
 * and the start, hide and tilt calls. TryAccept and TryClose return false by default and
 * SetAcceptButtonHighlight does nothing, so a panel handles those inputs only if a subclass
 * overrides them.
 */
using System;
using UnityEngine;

public abstract class VillagerInteractionUIBase : MonoBehaviour, INPCView
{
    public abstract void Init(Boardgame.GameContext gameContext, Action cancelInteraction, Action finalizeInteraction);

    public abstract void OnInteractionStarted(int textVariant, Boardgame.Villager villager, PlayerId currentInteractingPlayerId);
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
