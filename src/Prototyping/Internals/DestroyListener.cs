using System;
using UnityEngine;

namespace Prototyping.Internals
{
  /// <summary>
  /// Lets other objects poll or subscribe to see whether this GameObject has been destroyed.
  /// </summary>
  public class DestroyListener : MonoBehaviour
  {
    public Action onDestroyed;
    public bool destroyed;

    void OnDestroy()
    {
      // The flag is set before the callback runs, so handlers already see destroyed as true.
      destroyed = true;

      // Invoke the action, if it was registered
      onDestroyed?.Invoke();
    }
  }
}
