/*
 * Wraps a tutorial chapter's clickable button, exposing it through IBasicButton, and switches
 * between the completed and not-completed checkbox objects so one is active and the other
 * inactive.
 */
using Boardgame;
using Boardgame.Ui;
using UnityEngine;

public class PVPTutorialChaperButton : MonoBehaviour, IPVPTutorialChapterButton
{
    public ClickableButton button;
    public GameObject completedCheckbox;
    public GameObject notCompletedCheckbox;

    public IBasicButton Button => button;

    public void ShowAsCompleted()
    {
        completedCheckbox.SetActive(true);
        notCompletedCheckbox.SetActive(false);
    }

    public void ShowAsNotCompleted()
    {
        completedCheckbox.SetActive(false);
        notCompletedCheckbox.SetActive(true);
    }
}
