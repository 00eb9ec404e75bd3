// Stand-in for the studio library's telemetry and version info (Fidelity.Telemetry, Fidelity.VersionInfo): events go to the log.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Fidelity.Telemetry
{
    /// <summary>Receives submitted tracking events.</summary>
    public interface ITracker
    {
        void OnEvent(Tracking.TrackingEvent trackingEvent);
    }

    /// <summary>Builds tracking events and hands each submitted one to every registered tracker.</summary>
    public static class Tracking
    {
        static readonly List<ITracker> s_Trackers = new List<ITracker>();

        public static TrackingEvent Track(string eventName) => new TrackingEvent(eventName);

        public static void RegisterTracker(ITracker tracker)
        {
            lock (s_Trackers) if (tracker != null && !s_Trackers.Contains(tracker)) s_Trackers.Add(tracker);
        }

        public static void DeregisterTracker(ITracker tracker)
        {
            lock (s_Trackers) s_Trackers.Remove(tracker);
        }

        internal static void Submit(TrackingEvent ev)
        {
            ITracker[] trackers;
            lock (s_Trackers) trackers = s_Trackers.ToArray();
            foreach (ITracker t in trackers)
            {
                try { t.OnEvent(ev); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        public class TrackingEvent
        {
            readonly List<KeyValuePair<string, object>> m_Parameters = new List<KeyValuePair<string, object>>();

            public TrackingEvent(string name)
            {
                Name = name;
                Time = DateTime.UtcNow;
            }

            public string Name { get; }
            public DateTime Time { get; }
            public bool Submitted { get; private set; }
            public IReadOnlyList<KeyValuePair<string, object>> Parameters => m_Parameters;

            /// <summary>Adds (or replaces) a named value; gives back the event for chaining.</summary>
            public TrackingEvent AddParameter(string name, object value)
            {
                int i = m_Parameters.FindIndex(p => p.Key == name);
                var pair = new KeyValuePair<string, object>(name, value);
                if (i >= 0) m_Parameters[i] = pair; else m_Parameters.Add(pair);
                return this;
            }

            /// <summary>Sends the event to the registered trackers; an event is sent once.</summary>
            public void Submit()
            {
                if (Submitted) return;
                Submitted = true;
                Tracking.Submit(this);
            }

            public override string ToString()
            {
                var sb = new StringBuilder(Name);
                foreach (var p in m_Parameters)
                    sb.Append(' ').Append(p.Key).Append('=').Append(Convert.ToString(p.Value, CultureInfo.InvariantCulture));
                return sb.ToString();
            }
        }
    }

    /// <summary>One named value that a caller attaches to an event it builds.</summary>
    public class TrackingParameter
    {
        public string name;
        public object value;

        public TrackingParameter() { }
        public TrackingParameter(string name, object value) { this.name = name; this.value = value; }

        public void AttachToEvent(Tracking.TrackingEvent trackingEvent) => trackingEvent?.AddParameter(name, value);
    }

    /// <summary>The game's tracker: writes every submitted event to the log with the product and platform.</summary>
    public class SimpleTracking : ITracker
    {
        public class Settings
        {
            public string productName;
            public string platform;
            public string authServiceBaseUrl;
        }

        static SimpleTracking s_Running;

        public Settings CurrentSettings { get; }

        SimpleTracking(Settings settings) { CurrentSettings = settings; }

        /// <summary>Starts tracking with these settings; a second start replaces the first.</summary>
        public static void Start(Settings settings)
        {
            if (s_Running != null) Tracking.DeregisterTracker(s_Running);
            s_Running = new SimpleTracking(settings ?? new Settings());
            Tracking.RegisterTracker(s_Running);
        }

        public void OnEvent(Tracking.TrackingEvent trackingEvent) =>
            Debug.Log($"[Tracking] {CurrentSettings.productName}/{CurrentSettings.platform} {trackingEvent}");
    }

    /// <summary>A debug tracker the console switches on: keeps the recent events it was given, for the port it was set to (opens no socket).</summary>
    public class TrackingHttpLog : MonoBehaviour, ITracker
    {
        public int port;
        const int Capacity = 200;
        readonly List<string> m_Recent = new List<string>();

        public void OnEvent(Tracking.TrackingEvent trackingEvent)
        {
            m_Recent.Add(trackingEvent.ToString());
            if (m_Recent.Count > Capacity) m_Recent.RemoveAt(0);
            Debug.Log($"[TrackingHttpLog:{port}] {trackingEvent}");
        }

        void OnDestroy() => Tracking.DeregisterTracker(this);
    }
}

namespace Fidelity.VersionInfo
{
    public static class VersionInformation
    {
        /// <summary>The application's version string.</summary>
        public static string Version => Application.version;
    }

    /// <summary>The numbers of the application's version ("1.2.3.45": versionArray 1,2,3 and build number 45).</summary>
    public class BuildInformation
    {
        public string versionString;
        public int[] versionArray;
        public int buildNumber;

        /// <summary>Built from Application.version; null when the version has no leading number.</summary>
        public static BuildInformation GetInstance()
        {
            string version = Application.version ?? "";
            var numbers = new List<int>();
            foreach (string part in version.Split('.'))
            {
                string digits = new string(part.TakeWhile(char.IsDigit).ToArray());
                if (digits.Length == 0 || !int.TryParse(digits, out int n)) break;
                numbers.Add(n);
                if (digits.Length != part.Length) break;
            }
            if (numbers.Count == 0) return null;
            int build = 0;
            if (numbers.Count > 3) { build = numbers[3]; numbers.RemoveRange(3, numbers.Count - 3); }
            return new BuildInformation { versionString = version, versionArray = numbers.ToArray(), buildNumber = build };
        }
    }
}
