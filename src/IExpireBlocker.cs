/// <summary>
/// Lets a component stop prototyping clicks or expiry while it reports itself blocked.
/// </summary>
public interface IExpireBlocker
{
    /// <summary>
    /// If the prototyping click/expire should be blocked by this.
    /// </summary>
    bool IsBlocked { get; }
}
