using UnityEngine;

/// <summary>
/// This is a small helper class that can be called from several places during the boot process to track the startup time. See usage in BootLoader. 
/// </summary>
public static class StartupTimeTracker
{
    public static bool HasBeenTracked { get; private set; }

    /// <summary>
    /// Only the first call records; later calls with other tags are ignored for the rest of the
    /// session.
    /// </summary>
    public static void TrackStartupTimeOnce(string trackingTag)
    {
        if (!HasBeenTracked)
        {
            HasBeenTracked = true;
            MotherTracker.TrackStartupTime(trackingTag, Time.realtimeSinceStartup);
        }
    }
}
