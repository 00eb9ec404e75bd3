// Stand-in for Unity.Profiling (profiler markers and counters): keeps names and values, records nothing.
using System;

namespace Unity.Profiling
{
    /// <summary>
    /// Each type only copies its constructor arguments into read-only properties, and the counter's
    /// Value is an ordinary settable property, so setting it has no effect outside the object.
    /// </summary>
    public readonly struct ProfilerCategory
    {
        public string Name { get; }

        public ProfilerCategory(string categoryName) { Name = categoryName; }

        public static ProfilerCategory Scripts => new ProfilerCategory("Scripts");
        public static ProfilerCategory Network => new ProfilerCategory("Network");

        public override string ToString() => Name;
    }

    public enum ProfilerMarkerDataUnit : byte
    {
        Undefined = 0,
        TimeNanoseconds = 1,
        Bytes = 2,
        Count = 3,
        Percent = 4,
        FrequencyHz = 5
    }

    [Flags]
    public enum ProfilerCounterOptions : ushort
    {
        None = 0,
        FlushOnEndOfFrame = 1 << 1,
        ResetToZeroOnFlush = 1 << 2
    }

    public struct ProfilerMarker
    {
        public string Name { get; }

        public ProfilerMarker(string name) { Name = name; }
    }

    // A counter that keeps its value; nothing reads it out or flushes it.
    public class ProfilerCounterValue<T> where T : unmanaged
    {
        public ProfilerCategory Category { get; }
        public string Name { get; }
        public ProfilerMarkerDataUnit DataUnit { get; }
        public ProfilerCounterOptions Options { get; }
        public T Value { get; set; }

        public ProfilerCounterValue(ProfilerCategory category, string name, ProfilerMarkerDataUnit dataUnit, ProfilerCounterOptions counterOptions)
        {
            Category = category;
            Name = name;
            DataUnit = dataUnit;
            Options = counterOptions;
        }
    }
}
