/*
 * Builds a hidden level-select menu with one button per scene found under the Levels folder, and
 * each button loads the scene named on its label. Holding the right thumb button for over two
 * seconds opens the menu in front of the right hand, and holding it again while the menu is open
 * closes it. needsRelease makes each toggle wait until the button has been let go.
 */
using System;
using Prototyping;
using UnityEngine;
using Fidelity.UnityMisc;
using UnityEngine.SceneManagement;
using Utils;
using Object = UnityEngine.Object;

public class SceneSwitcher : MonoBehaviour
{
    public int maxButtonsPerRow = 15;
    public GameObject buttonPrefab;
    private Transform buttonsPos;

    public delegate void OnClick(string text);

    public OnClick OnNewLevelClicked;


    private ClickableButton[] buttons;

    private bool initiated;
    private bool isHolding;
    private float startTime;
    private bool needsRelease;
    private GameObject holder;

    private void Awake()
    {
        var buttonHolder = Find.ChildTransformByName(this, "Holder");
        buttonsPos = Find.ChildTransformByName(this, "Holder/Btn");
        holder = buttonHolder.gameObject;
        buttons = new ClickableButton[maxButtonsPerRow];

        for (int i = 0; i < maxButtonsPerRow; i++)
        {
            // Copied on each iteration so each click callback captures its own index rather than
            // the shared loop variable.
            var id = i;
            var buttonObject = Instantiate(buttonPrefab, buttonHolder);
            // Stacks the buttons 40 units apart, downward from the template Btn's local position.
            buttonObject.transform.localPosition = buttonsPos.localPosition - new Vector3(0, i * 40);
            buttonObject.name = "Btn " + i;

            buttonObject.SetActive(false);
            this.buttons[id] = Find.ComponentOnGameObject<ClickableButton>(buttonObject);
            this.buttons[id].clickCallback = () => { OnLoadLevel(id); };
        }

        string[] sceneNames = GetScenes.InFolder("Assets/RG/Scenes/Levels");
        UpdateButtons(sceneNames);
        holder.SetActive(false);
    }

    private void OnLoadLevel(int i)
    {
        var sceneName = buttons[i].GetText();
        RG.Log("Load level: " + sceneName);
        SceneManager.LoadScene(sceneName);
    }

    private void UpdateButtons(string[] levels)
    {
        // Only the first maxButtonsPerRow scenes get buttons, and buttons beyond the scene count
        // stay hidden.
        for (int i = 0; i < maxButtonsPerRow; i++)
        {
            if (i < levels.Length)
                buttons[i].SetText(levels[i]);

            buttons[i].gameObject.SetActive(i < levels.Length);
        }
    }


    void Update()
    {
        if (RG.Input.GetButton(Button.RightThumbDown, ButtonPhase.Holding))
        {
            if (needsRelease) return;
            if (holder.activeSelf)
            {
                holder.SetActive(false);
                needsRelease = true;
                return;
            }

            if (!isHolding)
            {
                isHolding = true;
                needsRelease = false;
                startTime = Time.realtimeSinceStartup;
            }

            // startTime is set on the first held frame, so the menu opens once the hold exceeds 2
            // seconds of real time, regardless of time scale.
            if (Time.realtimeSinceStartup > startTime + 2.0f)
            {
                holder.SetActive(true);
                var hand = RG.GetHandTracking().GetHandInstance(HandType.Right);

                holder.transform.position = hand.transform.position + hand.transform.forward * 6.0f;
                // Points the menu's forward axis along the line from the camera through the menu.
                holder.transform.forward = holder.transform.position - RG.ActiveCamera.transform.position;
                needsRelease = true;
            }
        }
        else
        {
            isHolding = false;
            needsRelease = false;
        }
    }
}
