/*
 * Production clock backed by Unity's Time.time and the local DateTime.Now.
 */
using System;
using UnityEngine;

namespace EvbeDex.PlayFab
{
  public class RealTimeProvider : ITimeProvider
  {
    public float GetTime()
    {
      return Time.time;
    }

    public DateTime GetDateTimeNow()
    {
      return DateTime.Now;
    }
  }
}
