/*
 * Holds the button and dread id for one lobby dread-level entry and lets callers set its title and
 * description text; RequireComponent makes Unity add a ClickableButton alongside it.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using Boardgame.Ui.LobbyMenu;

[RequireComponent(typeof(ClickableButton))]
public class LobbyDreadLevelButton : MonoBehaviour
{
    public ClickableButton button;
    public int dreadId;

    [SerializeField]
    private TextMeshPro titleText;
    [SerializeField]
    private TextMeshPro descriptionText;

    public void SetTitleText(string text)
    {
        titleText.text = text;
    }

    public void SetDescriptionText(string text)
    {
        descriptionText.text = text;
    }
}
