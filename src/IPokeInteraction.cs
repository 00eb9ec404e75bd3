/// <summary>
/// Decides whether a poke is a click and whether the prototype or a more specific behaviour handles
/// hover.
/// </summary>
public interface IPokeInteraction
{
    /// <summary>
    /// Is the current interaction a click?
    /// </summary>
    bool IsClick();
    
    /// <summary>
    /// Should the prototype currently handle hovering, or should it pass down to more specific behavior.
    /// </summary>
    /// <param name="newState">Has the hoverstate changed?</param>
    bool ShouldHandleNewHoverState(out bool newState);
}
