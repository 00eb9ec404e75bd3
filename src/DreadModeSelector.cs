/*
 * Builds a paged list of the player's unlocked dread levels from a hidden template row and lets
 * the player pick one as the active dread mode. Init stores the controllers and finds the template
 * and page controls, so it must run before the object is enabled, because OnEnable reads the
 * player data through them. Each render destroys the previous rows, clones up to six new ones, and
 * wires each unlocked row to OnDreadSelected, which moves the selection marker and writes the id
 * to the shared DreadModel.
 */
using Boardgame;
using Boardgame.Networking;
using Boardgame.PlayerData;
using Fidelity.Singleton;
using Fidelity.UnityMisc;
using TMPro;
using UnityEngine;

public class DreadModeSelector : MonoBehaviour
{
    /// <summary>
    /// The row found under the name DreadItem; it stays hidden and serves only as the clone source
    /// and the position anchor for page rows.
    /// </summary>
    private DreadItem dreadItemTemplate;
    private DreadItem[] items;

    private PlayerDataController playerDataController;
    private GameDataAPI gameData;
    private DreadModel dreadModel;

    private const int ITEMS_PER_PAGE = 6;
    /// <summary>
    /// Vertical step between rows in the parent's local space: row i sits i times this below the
    /// template, so row 2 is 600 units lower.
    /// </summary>
    private const int ITEM_SPACE = -300;

    private int currentPage;
    private int maxPages;
    private DreadLevelsData[] unlockedDreadLevels;

    private ClickableButton prevPage;
    private ClickableButton nextPage;
    private TextMeshProUGUI pageText;

    private struct DreadItem
    {
        public GameObject holder;
        public GameObject completed;
        public TextMeshProUGUI textField;
        public GameObject selected;
        public ClickableButton selectButton;

        public int dreadId;

        public void SetData(string text, bool isSelected, bool isCompleted, bool canSelect, int dreadId)
        {
            textField.text = text;
            selected.SetActive(isSelected);
            completed.SetActive(isCompleted);
            selectButton.gameObject.SetActive(canSelect);
            this.dreadId = dreadId;
        }

        /// <summary>
        /// Runs after the row's object is destroyed: it drops every reference and the click
        /// callback and sets the id to -1, so the slot reads as empty.
        /// </summary>
        public void Clear()
        {
            holder = null;
            completed = null;
            textField = null;
            selected = null;
            selectButton.clickCallback = null;
            selectButton = null;
            selected = null;
            dreadId = -1;
        }
    }

    public void Init(PlayerDataController controller, GameDataAPI gameData, DreadModel dreadModel)
    {
        playerDataController = controller;
        this.dreadModel = dreadModel;

        dreadItemTemplate = new DreadItem() { };
        // The template's own child references are filled in by ref, then it is hidden so only the
        // clones show.
        CreateDreadItem(Find.ChildByName(this, "DreadItem"), ref dreadItemTemplate);
        dreadItemTemplate.holder.SetActive(false);

        items = new DreadItem[ITEMS_PER_PAGE];

        prevPage = Find.ComponentOnChild<ClickableButton>(this, "PrevPage");
        nextPage = Find.ComponentOnChild<ClickableButton>(this, "NextPage");
        pageText = Find.ComponentOnChild<TextMeshProUGUI>(this, "PageNum");

        prevPage.clickCallback = PrevPage;
        nextPage.clickCallback = NextPage;
    }

    void OnEnable()
    {
        // Reloads the unlocked list each time the panel opens and starts again on the first page.
        SyncData();
        RenderDreads(0);
    }

    private void SyncData()
    {
        bool ascending = true;
        unlockedDreadLevels = playerDataController.GetUnlockedDreadItems(ascending);

        // Rounds up so a partial last page counts: 13 unlocked levels give ceil(13 / 6) = 3 pages,
        // and none give 0.
        maxPages = Mathf.CeilToInt(unlockedDreadLevels.Length / (float)ITEMS_PER_PAGE);

        if (currentPage > maxPages)
        {
            currentPage = 0;
        }
    }

    public void DebugRedraw()
    {
        SyncData();
        RenderDreads(currentPage);
    }

    private void RenderDreads(int page)
    {
        // Destroys the previous page's rows first, so slots that a shorter page leaves unused do
        // not keep old rows.
        for (int i = 0; i < ITEMS_PER_PAGE; ++i)
        {
            if (items[i].holder != null)
            {
                Destroy(items[i].holder);
                items[i].Clear();
            }
        }

        currentPage = page;

        // Prev shows on any page after the first and Next on any page before the last; with 3
        // pages, index 1 shows both and the label reads Page 2/3.
        prevPage.gameObject.SetActive(page > 0);
        nextPage.gameObject.SetActive(page < maxPages - 1);
        pageText.text = string.Format("Page {0}/{1}", currentPage + 1, maxPages);

        GameObject holder = dreadItemTemplate.holder;

        Transform parent = holder.transform.parent;
        Vector3 localPosition = holder.transform.localPosition;

        for (int i = 0; i < ITEMS_PER_PAGE; ++i)
        {
            int indexWithOffset = (currentPage * ITEMS_PER_PAGE) + i;

            // Stops at the end of the list, so with 13 entries page index 2 shows only entry 12
            // and slots 1 to 5 stay empty.
            if (indexWithOffset >= unlockedDreadLevels.Length)
            {
                return;
            }

            var dreadItem = unlockedDreadLevels[indexWithOffset];

            int dreadId = dreadItem.DreadLevel;

            GameObject go = Instantiate(holder, parent);
            go.SetActive(true);
            items[i] = new DreadItem();
            CreateDreadItem(go, ref items[i]);

            bool isThisDreadSelected = dreadModel.DreadModeId == dreadId;
            bool isThisDreadCompleted = playerDataController.DreadIsCompleted(dreadId);
            bool canSelect = true;

            items[i].SetData(dreadItem.Name + ": " + dreadItem.Description, isThisDreadSelected, isThisDreadCompleted, canSelect, dreadId);
            items[i].holder.transform.localPosition = new Vector3(localPosition.x, localPosition.y + (ITEM_SPACE * i), localPosition.z);

            // Rows for locked levels hide their select button, overriding the canSelect value
            // given to SetData; unlocked rows get a callback that captures this iteration's id.
            if (playerDataController.DreadIsUnlocked(dreadId))
            {
                items[i].selectButton.clickCallback = () => OnDreadSelected(dreadId);

                if (dreadModel.DreadModeId == dreadId)
                {
                    items[i].selected.SetActive(true);
                }
            }
            else
            {
                items[i].selectButton.gameObject.SetActive(false);
            }
        }
    }

    private void NextPage()
    {
        RenderDreads(currentPage + 1);
    }

    private void PrevPage()
    {
        RenderDreads(currentPage - 1);
    }

    /// <summary>
    /// Shows the selected marker only on the row whose id matches, and the null check skips empty
    /// slots. The choice is stored on the shared DreadModel, which is read again when a page is
    /// next rendered.
    /// </summary>
    private void OnDreadSelected(int dreadId)
    {
        for (int i = 0; i < items.Length; ++i)
        {
            if (items[i].selected != null)
            {
                items[i].selected.SetActive(items[i].dreadId == dreadId);
            }
        }

        dreadModel.DreadModeId = dreadId;
    }

    /// <summary>
    /// Fills an item by ref with the row object and its Completed, Selected, Text and SelectButton
    /// children, so the template and every clone must have children with these names.
    /// </summary>
    void CreateDreadItem(GameObject go, ref DreadItem item)
    {
        item.holder = go;
        item.completed = Find.ChildByName(this, go, "Completed");
        item.selected = Find.ChildByName(this, go, "Selected");
        item.textField = Find.ComponentOnChild<TextMeshProUGUI>(this, go, "Text");
        item.selectButton = Find.ComponentOnChild<ClickableButton>(this, go, "SelectButton");
    }
}
