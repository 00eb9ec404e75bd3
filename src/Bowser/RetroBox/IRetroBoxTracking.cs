/*
 * Declares a tracking call that sends a named event with a parameter dictionary.
 */
using System.Collections.Generic;

namespace Bowser.RetroBox
{
    public interface IRetroBoxTracking
    {
        void TrackRetroBox(string eventName, Dictionary<string, object> parameters);
    }
}
