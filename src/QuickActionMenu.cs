/*
 * Shows a command model as a radial menu of labelled items on a circle, with a help text above it.
 * Setup wraps the model in a nested adapter that puts a fixed Close or Back entry at index 0 and
 * can switch to a second level listing one command's hints. Each Tick rebuilds the item objects
 * when the adapter reports changed content, repositions them when the selection angle changes,
 * then clears the adapter's flags. SelectItem either opens the selected command's hints or runs
 * its callback and closes the menu. Hiding destroys everything under the parent holder.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Fidelity.UnityMisc;
using Prototyping;
using Prototyping.Logging;

public class QuickActionMenu : MonoBehaviour
{
    [Header("Menu prefab assets:")]
    public GameObject quickActionMenuItem;
    public GameObject quickActionMenuHelpText;

    [SerializeField] Transform menuParentHolder;

    bool isShowing;

    DataModelAdapter dataModelAdapter;

    List<QuickActionItem> items = new List<QuickActionItem>();

    float selectedAngle = 0f;
    /// <summary>
    /// Holds the last angle the items were laid out for. Tick sets it to -1 after a rebuild so the
    /// fresh items are positioned on the same tick.
    /// </summary>
    float renderedSelectedAngle = -1f;

    TextMeshPro helpText;

    public bool IsShowing
    {
        get
        {
            return isShowing;
        }
    }

    /// <summary>
    /// Must run before any other call that uses the adapter; the Close and Back entries call back
    /// into this menu.
    /// </summary>
    public void Setup(InputConsoleCommandModel commandModel)
    {
        var closeItemData = new InputConsoleCommandModel.InputCommandData
        {
            command = "Close",
            commandShort = "Close",
            callback = new InputConsole.ConsoleCallback(args => CloseMenu()),
            helpText = "Close this menu"
        };

        var backItemData = new InputConsoleCommandModel.InputCommandData
        {
            command = "<< Back",
            commandShort = "<< Back",
            callback = new InputConsole.ConsoleCallback(args => CloseHints()),
            helpText = "Return to main menu"
        };

        dataModelAdapter = new DataModelAdapter(commandModel, closeItemData, backItemData);

        if (menuParentHolder == null)
        {
            menuParentHolder = transform;
        }
    }

    void EnsureSetup()
    {
        if (dataModelAdapter == null)
        {
            throw new System.Exception("QuickActionMenu not properly setup with data model");
        }
    }

    /// <summary>
    /// Turns each hint string into a menu entry whose callback runs the parent command with that
    /// hint as its only argument. For example, the hint "maybe not" under "state" gets the short
    /// label "ma" and the help text "state/maybe not".
    /// </summary>
    void PopulateHintsData(InputConsoleCommandModel.InputCommandData rootItem)
    {
        if (rootItem.hints == null || rootItem.hints.Length == 0)
        {
            return;
        }

        var hints = new List<InputConsoleCommandModel.InputCommandData>();

        for (int i = 0; i < rootItem.hints.Length; ++i)
        {
            var hintLabel = rootItem.hints[i];
            var hint = new InputConsoleCommandModel.InputCommandData
            {
                command = hintLabel,
                commandShort = hintLabel.Substring(0, Mathf.Min(2, hintLabel.Length)),
                callback = new InputConsole.ConsoleCallback(args => rootItem.callback(new string[] { hintLabel })),
                helpText = rootItem.command+"/"+hintLabel,
                hints = null,
            };

            hints.Add(hint);
        }

        dataModelAdapter.SetHints(hints);
    }

    public void SetMenuParentHolder(Transform parent)
    {
        // Hides first, so the children of the old holder are destroyed before the holder is
        // swapped.
        if (isShowing)
        {
            Show(false);
        }

        menuParentHolder = parent;
    }

    public void Show(bool doShow)
    {
        if (doShow == isShowing)
        {
            return;
        }

        RG.HasModalTextInput = doShow;
        isShowing = doShow;

        if (!isShowing)
        {
            // DestroyImmediate removes the child at once, so childCount drops on each pass, and
            // the counter caps the loop at 201 removals. This also destroys the help text when it
            // sits under the holder; Rebuild then sees the field as null and recreates it, since
            // destroyed Unity objects compare equal to null.
            int safetyOverflow = 200;
            while (menuParentHolder.childCount > 0)
            {
                GameObject.DestroyImmediate(menuParentHolder.GetChild(0).gameObject);
                if (--safetyOverflow < 0) break;
            }
            items.Clear();
        }
    }

    public void ClearAllItems()
    {
        EnsureSetup();

        dataModelAdapter.Reset();
    }

    /// <param name="angle">Degrees</param>
    public void SelectedAngle(float angle)
    {
        selectedAngle = angle;
    }

    public void SelectItem()
    {
        var selectNode = dataModelAdapter.SelectedNode;

		if (!selectNode.Exist)
		{
			return;
		}

        // Opening hints rebuilds and lays out the second level right away instead of waiting for
        // the next Tick.
        if (dataModelAdapter.ShouldExpandHints)
        {
            PopulateHintsData(selectNode);

            Rebuild();
            Reposition();
        } else {
            // Callbacks here receive an empty argument array; hint entries supply their label
            // through their own wrapper.
            selectNode.callback(new string[] { });

            if (dataModelAdapter.SelectedIndex > 0) // Don't close when "close menu" is selected
            {
                // Selecting a hint runs the parent command, after which CloseMenu resets the
                // adapter to the root level and hides the menu.
                CloseMenu();
            }
        }
    }

    public void Tick()
    {
        if (!isShowing) return;
        if (dataModelAdapter == null) return;

        // The count check also catches commands added to or removed from the model without a flag
        // being set.
        if (dataModelAdapter.NeedsRebuild || items.Count != dataModelAdapter.Len)
        {
            Rebuild();
            renderedSelectedAngle = -1f;
        }

        if (renderedSelectedAngle != selectedAngle || dataModelAdapter.NeedsRedraw)
        {
            Reposition();
        }

        // Flags are cleared only after both the rebuild and the reposition have seen them.
        dataModelAdapter.Processed();
    }

    /// <summary>
    /// Recreates one item object per adapter entry, in sorted order. With only the Close or Back
    /// entry left, it builds nothing and removes the help text.
    /// </summary>
    void Rebuild()
    {
        foreach (var item in items)
        {
            if (item.main!=null) GameObject.DestroyImmediate(item.main.gameObject);
        }
        items.Clear();

        int slotCount = dataModelAdapter.Len;
        if (slotCount <= 1)
        {
            if (helpText != null)
            {
                GameObject.DestroyImmediate(helpText.gameObject);
                helpText = null;
            }
            
            return;
        }

        if (menuParentHolder == null) menuParentHolder = this.transform;

        if (helpText == null || helpText.transform==null)
        {
            var go = Instantiate(quickActionMenuHelpText, menuParentHolder);
            helpText = Find.ComponentOnGameObject<TextMeshPro>(go.transform, go);
            helpText.text = "";
        }

        // Must sort here; not sure why, but if done
        // later it will be ignored
        dataModelAdapter.SortNodes();

        int numItems = dataModelAdapter.Len;
        for (int i = 0; i < numItems; ++i)
        {
            var go = Instantiate(quickActionMenuItem, menuParentHolder);

            var modelData = dataModelAdapter.Get(i);
            // Each item starts out showing its short label; Highlight switches it to the full one.
            var item = new QuickActionItem().Init(go, modelData.command, modelData.commandShort);
            items.Add(item);
        }
    }

    void Reposition()
    {
        int numItems = dataModelAdapter.Len;

        // Items can lag behind the adapter until the next Rebuild, and laying them out then would
        // index past the list.
        if (items.Count < numItems) return;

        // Example with five entries: slots are 72 degrees apart, the radius is 5 * 0.2 + 0.5 =
        // 1.5, and a selected angle of 100 gives floor(5 * 100 / 360) = 1, so entry 1 is selected.
        float dAngle = 360.0f / numItems;

        float radius = numItems * 0.2f + 0.5f;

        float angle = 0;

        // Wraps the angle into 0..360 and keeps the slot within 0..numItems-1.
        int selectedSlot = Mathf.Min(Mathf.FloorToInt(numItems * (Mathf.Repeat(selectedAngle, 360.0f) / 360.0f)), numItems - 1);

        dataModelAdapter.Select(selectedSlot);

        float dAngleRads = dAngle * Mathf.Deg2Rad;

        if (helpText != null && helpText.transform!=null)
        {
            helpText.transform.localPosition = new Vector3(0f, radius + 1.0f, -0.35f);
        }

        // Item i sits at i * dAngle counter-clockwise from the local x axis, so entry 0 is at
        // angle zero.
        for (int i = 0; i < numItems; ++i)
        {
            var item = items[i];

            float selectedZ = 0f;
            float selectedRadiusOffset = 0f;

            // Render attention to current item
            if (i == dataModelAdapter.SelectedIndex)
            {
                item.Highlight(true);
                helpText.text = dataModelAdapter.Get(i).helpText;

                selectedZ = -0.3f; // Separate in Z
                selectedRadiusOffset = 0.7f; // Move outwards
            } else if (i == dataModelAdapter.PrevSelectedIndex)
            {
                item.Highlight(false);
            }

            item.main.localPosition = new Vector3(
                Mathf.Cos(angle) * (radius+selectedRadiusOffset),
                Mathf.Sin(angle) * (radius+selectedRadiusOffset),
                selectedZ
            );

            angle += dAngleRads;
        }

        renderedSelectedAngle = selectedAngle;
    }

    /// <summary>
    /// Wraps one instantiated menu item prefab: its root transform, its label text, its background,
    /// and a text background shown only while the item is selected.
    /// </summary>
    class QuickActionItem
    {
        public Transform main;
        public TextMeshPro labelTextfield;
        public Transform textBg;
        public Transform bg;

        string label;
        string labelShort;

        public QuickActionItem Init(GameObject go, string label, string labelShort)
        {
            main = go.transform;
            labelTextfield = Find.ComponentOnChild<TextMeshPro>(go.transform, go, "Label");
            bg = Find.ComponentOnChild<Transform>(go.transform, go, "Background");
            textBg = Find.ComponentOnChild<Transform>(go.transform, go, "TextBg");

            var rend = Find.ComponentOnGameObject<Renderer>(textBg);
            var _propertyBlock = new MaterialPropertyBlock();
            // Following Unity's _ST convention, this sets tiling (0.5, 1) and offset (0.5, 0) on
            // the text background through a property block, without creating a new material.
            _propertyBlock.SetVector("_MainTex_ST", new Vector4(0.5f, 1f, 0.5f, 0f));
            rend.SetPropertyBlock(_propertyBlock);

            this.label = label;
            this.labelShort = labelShort;

            textBg.gameObject.SetActive(false); // deactivate initially
            labelTextfield.text = labelShort;

            return this;
        }

        public void Highlight(bool selected)
        {
            if (bg == null) return;

            labelTextfield.text = selected ? label : labelShort;
            bg.localScale = selected ? new Vector3(2.0f, 2.0f, 0.01f) : new Vector3(1.0f, 1.0f, 0.01f);
            textBg.gameObject.SetActive(selected);
        }
    }

    /// <summary>
    /// Returns from hints to the root list and ticks immediately, so the root items are rebuilt
    /// within the same call.
    /// </summary>
    void CloseHints()
    {
        dataModelAdapter.CloseHints();
        Tick();
    }

    public void CloseMenu()
    {
        // When a hint list is open, the adapter goes back to the root level so the next Show
        // starts there.
        if (dataModelAdapter.IsShowingHints)
        {
            dataModelAdapter.Reset();
        }

        Show(false);
    }

    public void Dispose()
    {
        // Cleans up all instances
        // to make no trace of QuickActionMenu prefabs

        if (helpText != null && helpText.transform != null)
        {
            GameObject.DestroyImmediate(helpText.gameObject);
        }

        foreach (var item in items)
        {
            GameObject.DestroyImmediate(item.main.gameObject);
        }

        items.Clear();

        // The adapter returns to the root level with nothing selected and both flags set, so the
        // next Tick rebuilds.
        dataModelAdapter.Reset();

        helpText = null;

        renderedSelectedAngle = 0f;
    }

    /// <summary>
    /// Adapts the narrow InputConsoleCommandModel into something that
    /// enriches it more for use with QuickActionMenu.
    /// </summary>
    class DataModelAdapter
    {
        InputConsoleCommandModel underlyingData;
        
        InputConsoleCommandModel.InputCommandData closeMenuItem;
        InputConsoleCommandModel.InputCommandData backMenuItem;

        List<InputConsoleCommandModel.InputCommandData> hints = new List<InputConsoleCommandModel.InputCommandData>();

        /// <summary>
        /// True while a hint list is shown; every index-based member then works on the hints
        /// instead of the model.
        /// </summary>
        bool isSecondary;

        bool needsRebuild;
        bool needsRedraw;

        /// <summary>
        /// These are adapter indices, where 0 is the Close or Back entry and -1 means nothing is
        /// selected; each level keeps its own.
        /// </summary>
        int rootIndex = -1;
        int secondIndex = -1;
        int prevSelectedIndex = -1;

        public DataModelAdapter(
            InputConsoleCommandModel model,
            InputConsoleCommandModel.InputCommandData closeMenuItem,
            InputConsoleCommandModel.InputCommandData backMenuItem
        )
        {
            underlyingData = model;
            this.closeMenuItem = closeMenuItem;
            this.backMenuItem = backMenuItem;
        }

        public bool NeedsRedraw { get { return needsRedraw; } }
        public bool NeedsRebuild { get { return needsRebuild; } }

        public void Processed()
        {
            needsRebuild = needsRedraw = false;
        }

        public int Len
        {
            get
            {
                if (!isSecondary) return underlyingData.NumCommands + 1; // adjust for extra "close" element
                return hints.Count + 1; // adjust for extra "back" element
            }
        }
        
        public bool IsShowingHints
        {
            get
            {
                return isSecondary;
            }
        }

        /// <summary>
        /// Index 0 is the fixed entry of the current level, and any index i above it maps to model
        /// or hint i - 1. With two commands, Get(2) returns the model's command 1.
        /// </summary>
        public InputConsoleCommandModel.InputCommandData Get(int i)
        {
            if (i == 0)
            {
                if (!isSecondary) return closeMenuItem;
                else return backMenuItem;
            }

            if (!isSecondary)
            {
                return underlyingData.GetCommandAtIndex(i-1);
            } else
            {
                return hints[i-1];
            }
        }

        InputConsoleCommandModel.InputCommandData SelectedRootNode
        {
            get
            {
                if (rootIndex == 0) return closeMenuItem;
                else return underlyingData.GetCommandAtIndex(rootIndex - 1);
            }
        }

        public int SelectedIndex
        {
            get
            {
                return !isSecondary ? rootIndex : secondIndex;
            }
        }

        public int PrevSelectedIndex
        {
            get
            {
                return prevSelectedIndex;
            }
        }

        public InputConsoleCommandModel.InputCommandData SelectedNode
        {
            get
            {
                // Outside hint mode, or with secondIndex unset (-1 right after SetHints) or out of
                // range, the root selection is returned.
                if (!isSecondary || secondIndex < 0 || secondIndex>hints.Count)
                {
                    return SelectedRootNode;
                }

                // Evaluate the secondary node
                if (secondIndex == 0) return backMenuItem;
                return hints[secondIndex - 1];
            }
        }

        public bool ShouldExpandHints
        {
            get
            {
                // Only root-level commands can expand; a hint never opens a further level.
                return !isSecondary ? SelectedNode.HasHints : false;
            }
        }

        /// <summary>
        /// Replacing the hint list moves to the second level with nothing selected and requests a
        /// rebuild; a null list is ignored.
        /// </summary>
        public void SetHints(List<InputConsoleCommandModel.InputCommandData> items)
        {
            if (items==null) return;

            hints = items;
            isSecondary = true;
            secondIndex = -1;

            needsRebuild = true;
            needsRedraw = true;
            prevSelectedIndex = -1;
        }

        public void CloseHints()
        {
            if (!isSecondary) return;

            hints = null;
            isSecondary = false;
            secondIndex = -1;

            needsRebuild = true;
            needsRedraw = true;
            prevSelectedIndex = -1;
        }

        public void SortNodes()
        {
            if (isSecondary)
            {
                // Hints are ordered by their command text. The fixed entry at index 0 belongs to
                // neither list, so it stays first.
                hints.Sort((itemA, itemB) => itemA.command.CompareTo(itemB.command));
            } else {
                underlyingData.Sort();
            }
        }

        /// <summary>
        /// Records the old index as previous only on an actual change, which lets Reposition
        /// unhighlight exactly that item.
        /// </summary>
        public void Select(int index)
        {
            var currentIndex = isSecondary ? secondIndex : rootIndex;
            if (currentIndex == index) return;

            prevSelectedIndex = currentIndex;

            if (isSecondary) secondIndex = index;
            else rootIndex = index;

            needsRedraw = true;
        }

        public void Reset()
        {
            // CloseHints leaves hints null, so a new list is created before clearing.
            if (hints==null) hints = new List<InputConsoleCommandModel.InputCommandData>();
            hints.Clear();
            
            rootIndex = -1;
            secondIndex = -1;

            prevSelectedIndex = -1;

            needsRebuild = true;
            needsRedraw = true;

            isSecondary = false;
        }
    }
}
