// Engine run-time part (typed input): the log lines the game has written, for the typed input's "!until TEXT", which waits
// as a player does who watches the screen (and the log) for something to show before the next input.
using System.Collections.Generic;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// Keeps every log line from the start (Application.logMessageReceivedThreaded); Next finds the first line holding the
    /// text after the line the previous Next found, so a line written before its "!until" line was read still counts once.
    /// </summary>
    static class LogWatch
    {
        static readonly List<string> s_Lines = new List<string>();
        static int s_Cursor;

        // The typed input's own "gave up waiting for a log line with TEXT" is not kept: the next "!until TEXT" would find it.
        internal static void Start() => Application.logMessageReceivedThreaded += (condition, _, __) => { if (!condition.StartsWith("[Player] gave up waiting for")) lock (s_Lines) s_Lines.Add(condition); };

        internal static bool Next(string text)
        {
            lock (s_Lines)
            {
                for (int i = s_Cursor; i < s_Lines.Count; i++)
                    if (s_Lines[i].Contains(text)) { s_Cursor = i + 1; return true; }
                return false;
            }
        }
    }
}
