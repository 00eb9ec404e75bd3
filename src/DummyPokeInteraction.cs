/*
 * A poke interaction that never reports a click and never asks for a hover change. The button
 * passed to its constructor is ignored.
 */
using Prototyping;
using UnityEngine;

public class DummyPokeInteraction : IPokeInteraction
{
    public DummyPokeInteraction(ClickableButton clickableButton)
    {
    }

    public bool IsClick()
    {
        return false;
    }

    public bool ShouldHandleNewHoverState(out bool newState)
    {
        newState = false;
        return false;
    }
}
