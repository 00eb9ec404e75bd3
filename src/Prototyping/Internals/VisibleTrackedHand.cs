/*
 * Component whose Awake does nothing; it holds no state or behaviour.
 */
using UnityEngine;

namespace Prototyping.Internals
{
  public class VisibleTrackedHand : MonoBehaviour
  {
    void Awake()
    {

    }
  }
}
