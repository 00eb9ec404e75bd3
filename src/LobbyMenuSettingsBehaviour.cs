/*
 * When its animator state exits, tells the SettingsSelector on the animator's object to show its
 * current panel.
 */
using Boardgame.Ui.LobbyMenu;
using UnityEngine;

public class LobbyMenuSettingsBehaviour : StateMachineBehaviour
{
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.GetComponent<SettingsSelector>().ShowSettings();
    }
}
