/// <summary>
/// Log category names; nameof makes each constant equal to its own name, so Network is "Network".
/// </summary>
public static class LogCat
{
    public const string General = nameof(General);
    public const string Network = nameof(Network);
    public const string Rules = nameof(Rules);
}
