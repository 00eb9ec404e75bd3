/*
 * Shows debug console commands as a grid of buttons under this object and rebuilds the grid
 * whenever the page changes. A command without hints runs at once with no arguments. A command
 * with hints opens a page holding a back button and one button per hint; each hint button runs the
 * command with that hint as its only argument and returns to the list. The component destroys
 * itself when debug tools are disallowed. Setup must supply a command model before any buttons
 * appear.
 */
using System;
using System.Collections.Generic;
using Boardgame;
using Boardgame.BoardEntities;
using DataKeys;
using Prototyping.Logging;
using TMPro;
using UnityEngine;

public class InputConsoleMenu : MonoBehaviour
{
    public GameObject inputConsoleButton;
    public GameContext gameContext;

    public int maxColumns = 10;
    public float spacing = 3;
    
    readonly List<GameObject> InstantiatedButtons = new List<GameObject>();

    private InputConsoleCommandModel commands;
    /// <summary>
    /// Null shows the command list; a value shows that command's hint page.
    /// </summary>
    private InputConsoleCommandModel.InputCommandData? SelectedCommand;

    private void Awake()
    {
        if (!MotherbrainGlobalVars.IsDebugToolsAllowed)
        {
            Destroy(gameObject);
            return;
        }
    }

    public void Setup(InputConsoleCommandModel commands)
    {
        this.commands = commands;
        BuildList();
    }

    private void BuildList()
    {
        var col = 0;
        var row = 0;

        // The local helper shares col and row with the method, so each call places the next button
        // and then moves the grid position on.
        void AddButton(string text, Action callback)
        {
            var button = Instantiate(inputConsoleButton, transform);
            InstantiatedButtons.Add(button);
            // An exception from a callback is logged rather than propagated out of the click.
            button.GetComponent<ClickableButton>().clickCallback = () =>
            {
                try
                {
                    callback.Invoke();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            };

            button.GetComponentInChildren<TextMeshPro>().text = text;

            var t = button.transform;
            // Offsets by half a cell so positions mark cell centres. With spacing 3, the first
            // button sits at (1.5, -0.85).
            t.localPosition = new Vector3((col + .5f) * spacing, -(row + .5f) * 1.7f, 0);
            t.localRotation = Quaternion.identity;

            col++;
            if (col >= maxColumns)
            {
                col = 0;
                row++;
            }
        }

        // The old buttons are removed before rebuilding. Destroy takes effect at the end of the
        // frame, so both sets briefly exist together.
        if (InstantiatedButtons.Count > 0)
        {
            foreach (var btn in InstantiatedButtons)
            {
                Destroy(btn);
            }

            InstantiatedButtons.Clear();
        }

        if (!SelectedCommand.HasValue)
        {
            // The commands are sorted again each time the main list is shown.
            commands.Sort();
            for (var i = 0; i < commands.NumCommands; i++)
            {
                var command = commands.GetCommandAtIndex(i);
                if (command.HasHints)
                {
                    AddButton(command.command, () =>
                    {
                        SelectedCommand = command;
                        BuildList();
                    });
                }
                else
                {
                    AddButton(command.command, () => { command.callback.Invoke(Array.Empty<string>()); });
                }
            }
        }
        else
        {
            var command = SelectedCommand.Value;
            AddButton("<< back <<", () =>
            {
                SelectedCommand = null;
                BuildList();
            });
            foreach (var hint in command.hints)
            {
                AddButton(hint, () =>
                {
                    // The command runs before the page resets. If it throws, the wrapper logs the
                    // exception and the hint page stays open.
                    command.callback(new []{hint});
                    SelectedCommand = null;
                    BuildList();
                });
            }
        }
    }
}
