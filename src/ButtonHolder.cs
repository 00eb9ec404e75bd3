/*
 * Spawns ClickableButton prefabs loaded from Resources as children of this object and lays them
 * out in a grid of three per column. The children are the only store, so every lookup rescans them
 * and counts only buttons whose Exist is true. Each add gets an id one above the largest current
 * id and returns it, so the caller can later remove that button by id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ButtonHolder : MonoBehaviour
{
    public int AddButton(string text, Action callback)
    {
        return Add(text, callback, false);
    }

    public int AddSelectionButton(string text, Action callback)
    {
        return Add(text, callback, true);
    }

    public void RemoveButton(int id)
    {
        var button = FindButton(id);
        if (button != null)
        {
            Destroy(button.gameObject);
            LayoutButtons();
        }
    }

    public void RemoveAllButtons()
    {
        var buttons = GetAllButtons();
        for (var index = 0; index < buttons.Count; index++)
        {
            Destroy(buttons[index].gameObject);
        }
    }

    private int Add(string text, Action callback, bool selectable)
    {
        var id = GetNextHighestId();
        var btn = Instantiate(Resources.Load<ClickableButton>("Button"), transform);
        btn.InitButton(id, text, callback, selectable);
        LayoutButtons();
        return id;
    }

    private List<ClickableButton> GetAllButtons()
    {
        var buttons = new List<ClickableButton>();
        for (int i = 0; i < transform.childCount; i++)
        {
            var button = transform.GetChild(i).GetComponent<ClickableButton>();
            if (button != null && button.Exist)
            {
                buttons.Add(button);
            }
        }

        return buttons;
    }
    
    private ClickableButton FindButton(int id)
    {
        var buttons = GetAllButtons();

        for (var index = 0; index < buttons.Count; index++)
        {
            if (buttons[index].id == id)
            {
                return buttons[index];
            }
        }

        return null;
    }

    /// <summary>
    /// Starts at 1 and tracks the largest id seen, so ids 1 and 3 yield 4, and an empty holder
    /// yields 1.
    /// </summary>
    private int GetNextHighestId()
    {
        var buttons = GetAllButtons();
        var wantedId = 1;
        for (int i = 0; i < buttons.Count; i++)
        {
            if (buttons[i].id >= wantedId)
            {
                wantedId = buttons[i].id + 1;
            }
        }

        return wantedId;
    }

    private void LayoutButtons()
    {
        // index / nrPerRow is integer division, so each group of three stacks at 30-unit steps and
        // the next group moves 250 units right: index 4 lands at (250, 30).
        int nrPerRow = 3;
        float colSpacing = 250;
        float rowSpacing = 30;
        var buttons = GetAllButtons();
        for (int index = 0; index < buttons.Count; index++)
        {
            buttons[index].transform.localPosition = new Vector3(colSpacing * Mathf.Floor(index / nrPerRow),
                rowSpacing * (index % nrPerRow), 0);
        }
    }
}
