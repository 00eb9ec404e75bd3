using System.Collections.Generic;

/// <summary>
/// String values kept for the rest of the session under string keys; a missing key reads as the
/// given default.
/// </summary>
public static class SessionStateWrapper
{
    private static readonly Dictionary<string, string> values = new Dictionary<string, string>();

    public static string GetString(string key, string defaultValue)
    {
        return values.TryGetValue(key, out var value) ? value : defaultValue;
    }

    public static void SetString(string key, string value)
    {
        values[key] = value;
    }
}
