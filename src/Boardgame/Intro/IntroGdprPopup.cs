/*
 * Empty component marking the consent popup prefab; its button sits on child objects.
 */
namespace Boardgame.Intro {
  using Boardgame;
  using UnityEngine;
  using UnityEngine.UI;
  
  public class IntroGdprPopup : MonoBehaviour {
  }
}
