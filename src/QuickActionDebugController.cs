/*
 * Lets a QuickActionMenu be exercised from the inspector, in edit mode as well as play mode.
 * Enabling creates an empty command model and hands it to the menu. Update then turns inspector
 * fields into menu calls: it fills the model with placeholder commands, forwards the selection
 * angle and ticks the menu each frame. Every placeholder command logs its name and first argument
 * when chosen. Disabling clears the model, disposes the menu and zeroes the inspector fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Prototyping.Logging;
using DataKeys;
using Boardgame;
using Boardgame.Data;

[ExecuteInEditMode]
public class QuickActionDebugController : MonoBehaviour
{
    public QuickActionMenu actionMenu;
    public InputConsoleCommandModel debugModel;

    /// <summary>
    /// The range limit of 40 on numItems keeps the loop in Update inside this array.
    /// </summary>
    string[] fakeCommands = new string[]
    {
        "savelog",
        "card",
        "turns",
        "state",
        "me",
        "inventory",
        "endGame",
        "kill",
        "measureTile",
        "revealPOIs",
        "showAllPieces",
        "killAllEnemies",
        "killAllButBoss",
        "giveMeKey",
        "4p",
        "4r",
        "godspeed",
		"mortal",
        "bgHide",
        "bgShow",
        "debugSerQueue",
        "heal",
        "spawnBot",
        "key",
        "downed",
        "teleport",
        "getPiece",
        "msg",
        "gold",
        "saveAIDirectorState",
        "checkStateOn",
        "checkStateOff",
        "dummyText",
        "someCommand",
        "eatFood",
        "test",
        "jump",
        "joinRandomGame",
        "createPrivateGame",
        "listPublicGames",
        "restartLevel",
        "enableTimer",
        "disableTimer",
        "giveEnemyKey",
        "lockExit",
        "resolveDice",
        "spawnWithStatusEffect",
        "a",
        "b",
        "c",
        "d",
        "e",
        "f",
        "g",
        "h",
        "i",
        "j",
        "k",
        "l",
        "m"
    };

    string[] randomHelpTexts = new string[]
    {
        "Handy hint for command",
        "Explanation goes here...",
        "This is such good!",
        "Lorem Ipsum",
        "Description...",
        "Adding clarity!",
        "This command lets you do things!",
        "Really long text here, look how beautifully it wraps"
    };

    string[] secondaryItems = new string[]{"yes","no","maybe","maybe not"};

    [Range(0,40)]
    public int numItems;

    [Range(0,360)]
    public float selectedAngle;

    public bool show;
    bool didShow;

    public bool selectCurrentItem;

    private void OnEnable()
    {
        if (actionMenu == null)
        {
            throw new Exception("No actionMenu assigned");
        }

        debugModel = new InputConsoleCommandModel();

        actionMenu.Setup(debugModel);
    }

    /// <summary>
    /// Returns the enum's value names in the order Enum.GetValues yields them.
    /// </summary>
    string[] ParseEnum<T>() where T:Enum
    {
        var values = Enum.GetValues(typeof(T));

        var valueNames = new List<string>();

        foreach (var item in values)
        {
            valueNames.Add(item.ToString());
        }

        return valueNames.ToArray();
    }

    void CardCallback()
    {
        Debug.Log("cards");
    }

    int lastNumItems;
    float lastSelectedAngle;

    // Update is called once per frame
    void Update()
    {
        if (actionMenu == null) return;

        // Show is passed on only when the checkbox changes, not every frame.
        if (show!=didShow)
        {
            actionMenu.Show(show);
            didShow = show;
        }

        if (lastNumItems != numItems)
        {
            // Changing the count rebuilds the list from scratch: the first numItems placeholders,
            // each with a randomly picked help text.
            debugModel.ClearAllCommands();
            actionMenu.ClearAllItems();

            for (int i=0; i<numItems; ++i)
            {
                // cmd is declared inside the loop body, so each callback captures its own command
                // name rather than the last one.
                string cmd = fakeCommands[i];
                // Only "card" gets the AbilityKey names as hints; every other command offers the
                // same four answers.
                string[] commands = cmd == "card" ? ParseEnum<AbilityKey>() : secondaryItems;

                debugModel.AddCommand(fakeCommands[i], new InputConsole.ConsoleCallback(args => CommandCallback(cmd, args)), helpText:randomHelpTexts[UnityEngine.Random.Range(0, randomHelpTexts.Length)], hints:commands);
            }

            lastNumItems = numItems;
        }

        if (lastSelectedAngle!=selectedAngle)
        {
            actionMenu.SelectedAngle(selectedAngle);
            lastSelectedAngle = selectedAngle;
        }

        actionMenu.Tick();

        // Acts as a one-shot button: the flag is cleared before the selection runs.
        if (selectCurrentItem)
        {
            selectCurrentItem = false;
            actionMenu.SelectItem();
        }
    }

    public void CommandCallback(string command, string[] args)
    {
        string msg = "Callback for command: " + command;

        // Only the first argument is logged; hint selections pass exactly one, the chosen label.
        if (args != null && args.Length > 0)
        {
            msg += " and arg: " + args[0];
        }

        Debug.Log(msg);
    }

    private void OnDisable()
    {
        debugModel.ClearAllCommands();
        actionMenu.Dispose();

        // With the fields zeroed, the next enable starts with no items until the inspector values
        // are changed.
        numItems = 0;
        selectedAngle = 0f;
    }

}
