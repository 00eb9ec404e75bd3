/*
 * Gives the time as a float and the current moment as a DateTime.
 */
using System;

namespace EvbeDex.PlayFab
{
    public interface ITimeProvider
    {
        float GetTime();
        DateTime GetDateTimeNow();
    }
}
