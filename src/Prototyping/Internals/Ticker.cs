/*
 * Relays Unity's per-frame Update, focus-change and quit messages to optional delegates, so code
 * that assigns them receives those events. Any delegate left null is skipped.
 */
using System;
using UnityEngine;

namespace Prototyping.Internals
{
  public class Ticker : MonoBehaviour
  {
    public Action onTick;
    public Action<bool> onApplicationFocus;
    public Action onApplicationQuit;

    private void Update()
    {
      if (onTick != null)
      {
        onTick.Invoke();
      }
    }

    private void OnApplicationFocus(bool hasFocus)
    {
      if (onApplicationFocus != null)
      {
        onApplicationFocus.Invoke(hasFocus);
      }
    }

    private void OnApplicationQuit()
    {        
      if (onApplicationQuit != null)
      {
        onApplicationQuit.Invoke();
      }
    }
  }
}
