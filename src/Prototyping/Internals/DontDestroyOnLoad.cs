/*
 * Keeps its GameObject alive across scene loads from Awake onward.
 */
using UnityEngine;

namespace Prototyping.Internals
{
  public class DontDestroyOnLoad : MonoBehaviour
  {
    void Awake()
    {
      DontDestroyOnLoad(gameObject);
    }
  }
}
