/// <summary>
/// Reports through one read-only property whether the implementer is rendering.
/// </summary>
public interface IIsRendering
{
    bool IsRendering { get; }
}
