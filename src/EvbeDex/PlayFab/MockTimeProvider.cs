/*
 * Controllable clock: time starts at zero, dateTime at construction, and neither moves until a
 * caller sets the public fields.
 */
using System;

namespace EvbeDex.PlayFab
{
  public class MockTimeProvider : ITimeProvider
  {
    public float time;
    public DateTime dateTime;

    public MockTimeProvider()
    {
      dateTime = DateTime.Now;
    }

    public float GetTime()
    {
      return time;
    }

    public DateTime GetDateTimeNow()
    {
      return dateTime;
    }
  }
}
