/*
 * Deactivates the animated GameObject whenever the animator leaves the state carrying this
 * behaviour.
 */
using UnityEngine;

namespace Bowser.GameIntegration
{
  public class PlayerMenuHideStateBehaviour : StateMachineBehaviour
  {
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
      base.OnStateExit(animator, stateInfo, layerIndex);
      animator.gameObject.SetActive(false);
    }
  }
}
