/*
 * Drives a paged cosmetics book: a top list of categories, a sub-list of hero skin categories, one
 * page of unlocked items per cosmetic type, and an equip page for a single cosmetic.
 * InitProgressionView registers the view with the progression data controller and fills the pages.
 * UpdateCosmeticsLists rebuilds the category lists, sorts each unlocked cosmetic into its type's
 * page and resets to the top list. ShowNewPage picks the list for a page type, sets the heading
 * and calls UpdatePage, which fills the visible cards from activePage starting at pageIndex.
 * pageIndex is an item offset, not a page number, and prevPage holds one saved offset for a single
 * step back.
 */
using System;
using System.Collections.Generic;
using Boardgame;
using Fidelity;
using Fidelity.Localization;
using Fidelity.Singleton;
using TMPro;
using UnityEngine;

public class ProgressionView : ProgressionViewBase
{
    
    private enum RewardDirection
    {
        Left = 0,
        Right = 1
    }

    /// <summary>
    /// Set in InitProgressionView and read for card art, so no page can be drawn before that call.
    /// </summary>
    private GameContext gameContext;

    public ClickableButton leftProgressButton;
    public ClickableButton rightProgressButton;
    public ClickableButton backProgressButton;
    public TextMeshPro heading;
    public TextMeshPro numberOfPages;
    public GameObject menuCards;
    public GameObject cards;
    public GameObject equipPage;
    public ClickableButton equipButton;
    public TextMeshPro equipTitle;
    public TextMeshPro equipDescription;
    public SpriteRenderer equipSpriteRenderer;
    /// <summary>
    /// Cards of whichever container is showing; UpdatePage reassigns it, and its Length is the
    /// screen size used by all the paging arithmetic.
    /// </summary>
    private CosmeticsCard[] cosmeticsCards;

    /// <summary>
    /// Stays false until InitProgressionView runs, so OnEnable does not draw pages before
    /// gameContext and the lists exist.
    /// </summary>
    private bool isInited;

    /// <summary>
    /// Points at one of the lists below rather than a copy, so refilling that list changes what the
    /// next UpdatePage draws.
    /// </summary>
    private List<Enum> activePage = new List<Enum>();
    /// <summary>
    /// The two menu lists hold PageType values stored as Enum, which UpdatePage casts back to open
    /// a category.
    /// </summary>
    private readonly List<Enum> listCosmeticsPage = new List<Enum>();
    private readonly List<Enum> skinSubCosmeticsPage = new List<Enum>();
    /// <summary>
    /// Item pages, one per cosmetic type, filled by AddCosmeticItem from the unlocked set.
    /// </summary>
    private readonly List<Enum> guardianCosmeticsPage = new List<Enum>();
    private readonly List<Enum> hunterCosmeticsPage = new List<Enum>();
    private readonly List<Enum> bardCosmeticsPage = new List<Enum>();
    private readonly List<Enum> warlockCosmeticsPage = new List<Enum>();
    private readonly List<Enum> assassinCosmeticsPage = new List<Enum>();
    private readonly List<Enum> sorcererCosmeticsPage = new List<Enum>();
    private readonly List<Enum> barbarianCosmeticsPage = new List<Enum>();
    private readonly List<Enum> drawLineCosmeticsPage = new List<Enum>();
    private readonly List<Enum> gloveCosmeticsPage = new List<Enum>();
    private readonly List<Enum> baseplateCosmeticPage = new List<Enum>();
    private readonly List<Enum> maskCosmeticsPage = new List<Enum>();
    private readonly List<Enum> dice12CosmeticsPage = new List<Enum>();

    private PageType activePageType;
    /// <summary>
    /// Offset of the first shown item in activePage; it moves by whole screens of cards.
    /// </summary>
    private int pageIndex;
    /// <summary>
    /// The offset saved by the last forward ShowNewPage, restored by one step back.
    /// </summary>
    private int prevPage;

    /// <summary>
    /// Reopening always returns to the top list at offset 0.
    /// </summary>
    private void OnEnable()
    {
        if (!isInited)
            return;
        activePage = listCosmeticsPage;
        activePageType = PageType.ListCosmetics;
        pageIndex = 0;
        prevPage = 0;
        ShowNewPage(activePageType, false);
    }

    public override void InitProgressionView(GameContext gameContext)
    {
        base.InitProgressionView(gameContext);
        this.gameContext = gameContext;
        isInited = true;
        // A hand-menu view takes the handMenu slot if it is free; any other view, or a second
        // hand-menu view, takes lobbyMenu if that is free. A view that gets neither slot is filled
        // only by the call below and gets no later refreshes from the controller.
        if (viewContext == ViewContext.HandMenu && gameContext.progressionDataController.handMenu == null)
        {
            gameContext.progressionDataController.handMenu = this;
            cosmeticsCards = cards.GetComponentsInChildren<CosmeticsCard>(true);
        }
        else if (gameContext.progressionDataController.lobbyMenu == null)
        {
            gameContext.progressionDataController.lobbyMenu = this;
        }

        // gameContext is assigned above first because this fill ends in UpdatePage, which reads
        // the art registry from it.
        UpdateCosmeticsLists(gameContext.progressionDataController.GetUnlockedItems());
    }

    public override void UpdateCosmeticsLists(IReadOnlyList<Enum> unlockedItems)
    {
        listCosmeticsPage.Clear();
        skinSubCosmeticsPage.Clear();
        // Callbacks are assigned, not added, so repeated calls do not stack handlers.
        leftProgressButton.clickCallback = () => UpdateCurrentUnlockPosition(RewardDirection.Left);
        rightProgressButton.clickCallback = () => UpdateCurrentUnlockPosition(RewardDirection.Right);
        backProgressButton.clickCallback = () =>
        {
            // Leaving the equip page keeps the current offset and brings back only the item cards,
            // since the equip page opens only from an item page; the arrows that ShowEquipPage hid
            // are restored.
            if (equipPage.activeSelf)
            {
                equipPage.SetActive(false);
                cards.SetActive(true);
                UpdateSideButtons();
                return;
            }

            // Back from a hero item page goes to the skin sub-list, otherwise to the top list,
            // restoring the offset saved in prevPage.
            if (IsHeroPage(activePageType))
            {
                ShowNewPage(PageType.SkinSubCategory, true);
            }
            else
            {
                ShowNewPage(PageType.ListCosmetics, true);
            }
        };
        // Every PageType value that IsListedCosmeticCategory accepts becomes a menu entry, in the
        // order Enum.GetValues returns them; hero categories go to the skin sub-list.
        foreach (PageType category in Enum.GetValues(typeof(PageType)))
        {
            if (IsListedCosmeticCategory(category))
            { 
                if (IsHeroPage(category))
                {
                    skinSubCosmeticsPage.Add(category);
                }
                else
                {
                    listCosmeticsPage.Add(category);
                }
            }
        }
        // Item pages are emptied before refilling so that repeated refreshes do not duplicate
        // entries.
        ClearHeroCosmeticsPages();
        ClearMiscCosmeticsPages();
        
        foreach (Enum cosmetic in unlockedItems)
        {
            AddCosmeticItem(cosmetic);
        }

        // Each refresh resets the view to the top list at offset 0.
        activePage = listCosmeticsPage;
        activePageType = PageType.ListCosmetics;
        pageIndex = 0;
        prevPage = 0;
        ShowNewPage(activePageType, false);
    }

    /// <summary>
    /// Sorts by exact runtime type into the matching item page, and a value of any other type is
    /// dropped; for example GloveCosmetic.PlayerGloveSilver lands in gloveCosmeticsPage.
    /// </summary>
    private void AddCosmeticItem(Enum cosmetic)
    {
        if (cosmetic.GetType() == typeof(DataKeys.GuardianCosmetic))
        {
            guardianCosmeticsPage.Add((DataKeys.GuardianCosmetic)cosmetic);
        }
        else if (cosmetic.GetType() == typeof(DataKeys.HunterCosmetic))
        {
            hunterCosmeticsPage.Add((DataKeys.HunterCosmetic)cosmetic);
        }
        else if (cosmetic.GetType() == typeof(DataKeys.AssassinCosmetic))
        {
            assassinCosmeticsPage.Add((DataKeys.AssassinCosmetic)cosmetic);
        }
        else if (cosmetic.GetType() == typeof(DataKeys.SorcererCosmetic))
        {
            sorcererCosmeticsPage.Add((DataKeys.SorcererCosmetic)cosmetic);
        }
        else if (cosmetic.GetType() == typeof(DataKeys.BardCosmetic))
        {
            bardCosmeticsPage.Add((DataKeys.BardCosmetic)cosmetic);
        }
        else if (cosmetic.GetType() == typeof(DataKeys.WarlockCosmetic))
        {
            warlockCosmeticsPage.Add((DataKeys.WarlockCosmetic)cosmetic);
        }
        else if (cosmetic.GetType() == typeof(DataKeys.BarbarianCosmetic))
        {
            barbarianCosmeticsPage.Add((DataKeys.BarbarianCosmetic)cosmetic);
        }  
        else if (cosmetic.GetType() == typeof(DataKeys.DrawLineCosmetic))
        {
            drawLineCosmeticsPage.Add((DataKeys.DrawLineCosmetic)cosmetic);
        }  
        else if (cosmetic.GetType() == typeof(DataKeys.GloveCosmetic))
        {
            gloveCosmeticsPage.Add((DataKeys.GloveCosmetic)cosmetic);
        }  
        else if (cosmetic.GetType() == typeof(DataKeys.BaseplateCosmetic))
        {
            baseplateCosmeticPage.Add((DataKeys.BaseplateCosmetic)cosmetic);
        }  
        else if (cosmetic.GetType() == typeof(DataKeys.MaskCosmetic))
        {
            maskCosmeticsPage.Add((DataKeys.MaskCosmetic)cosmetic);
        }  
        else if (cosmetic.GetType() == typeof(DataKeys.Dice12Cosmetic))
        {
            dice12CosmeticsPage.Add((DataKeys.Dice12Cosmetic)cosmetic);
        }
    }
    
    private void ClearMiscCosmeticsPages()
    {
        drawLineCosmeticsPage.Clear();
        gloveCosmeticsPage.Clear();
        baseplateCosmeticPage.Clear();
        maskCosmeticsPage.Clear();
        dice12CosmeticsPage.Clear();
    }

    private void ClearHeroCosmeticsPages()
    {
        guardianCosmeticsPage.Clear();
        hunterCosmeticsPage.Clear();
        assassinCosmeticsPage.Clear();
        sorcererCosmeticsPage.Clear();
        bardCosmeticsPage.Clear();
        warlockCosmeticsPage.Clear();
        barbarianCosmeticsPage.Clear();
    }
    
    private void UpdatePage()
    {
        // Menu pages draw on menuCards and item pages on cards, and each container supplies its
        // own card count.
        if (activePageType == PageType.SkinSubCategory || activePageType == PageType.ListCosmetics)
        {
            cosmeticsCards = menuCards.GetComponentsInChildren<CosmeticsCard>(true);
        }
        else
        {
            cosmeticsCards = cards.GetComponentsInChildren<CosmeticsCard>(true);
        }

        // Both numbers are ceilings over the card count: with 6 cards, 14 items and offset 12 it
        // shows 3/3, from 13/6 and 14/6 rounded up.
        numberOfPages.text = Mathf.CeilToInt((float)(pageIndex + 1) / (float)cosmeticsCards.Length) + "/" + Mathf.CeilToInt((float)activePage.Count / (float)cosmeticsCards.Length);
        
        UpdateSideButtons();
        
        for (int i = 0; i < cosmeticsCards.Length; i++)
        {
            CosmeticsCard card = cosmeticsCards[i];
            // Card i shows item pageIndex + i; cards past the end of the list are hidden.
            if (i + pageIndex < activePage.Count)
            {
                // Declared inside the loop so each callback captures its own index; the callbacks
                // read activePage when clicked, and every page switch rebinds them through this
                // method.
                int page = i + pageIndex;
                CosmeticsArtConfig.CosmeticsArt cosmeticsArt = gameContext.commonRegistry.cosmeticsArtConfigRegistry.GetArtForCosmetic(activePage[page], false);
                card.spriteRenderer.sprite = cosmeticsArt.sprite;
                card.title.text = cosmeticsArt.title;
                if (activePageType == PageType.ListCosmetics || activePageType == PageType.SkinSubCategory)
                {
                    // Menu entries are PageType values, so a click opens that category as a
                    // forward step.
                    card.button.clickCallback = () => ShowNewPage((PageType)activePage[page], false);
                }
                else
                {
                    // Item cards mark the equipped cosmetic and open the equip page on click.
                    SetSelectedUnlock(activePage[page], card);
                    card.button.clickCallback = () => ShowEquipPage(activePage[page]);
                }
                card.gameObject.SetActive(true);
            }
            else
            {
                card.gameObject.SetActive(false);
            }
        }
    }
    
    /// <summary>
    /// Reads the player's current cosmetics and shows the card's selected marker only when this
    /// cosmetic is equipped.
    /// </summary>
    private void SetSelectedUnlock(Enum cosmetic, CosmeticsCard card)
    {
        DataKeys.PlayerCosmetics cosmetics = playerDataController.GetPlayerCosmetics();
        bool selected = IsCosmeticEquipped(cosmetic, ref cosmetics);

        card.selected.SetActive(selected);
    }

    /// <summary>
    /// Hides both card containers and the paging arrows, then fills the equip panel, which unlike a
    /// card also shows the description.
    /// </summary>
    private void ShowEquipPage(Enum cosmetic)
    {
        menuCards.SetActive(false);
        cards.SetActive(false);
        CosmeticsArtConfig.CosmeticsArt cosmeticsArt = gameContext.commonRegistry.cosmeticsArtConfigRegistry.GetArtForCosmetic(cosmetic, false);
        equipSpriteRenderer.sprite = cosmeticsArt.sprite;
        equipTitle.text = cosmeticsArt.title;
        equipDescription.text = cosmeticsArt.description;
        
        // After SetUnlock the view jumps to the top list; prevPage is cleared afterwards because
        // ShowNewPage has just saved the item page's offset into it.
        equipButton.clickCallback = () =>
        {
            SetUnlock(cosmetic);

            ShowNewPage(PageType.ListCosmetics, false);
            prevPage = 0;
        };
        leftProgressButton.gameObject.SetActive(false);
        rightProgressButton.gameObject.SetActive(false);
        
        equipPage.SetActive(true);
    }
    
    /// <summary>
    /// Forward steps save the current offset in prevPage and start at 0, while a back step restores
    /// and clears it, so only one level is remembered. For example, going from the top list at
    /// offset 6 to the skin sub-list and then to a hero page overwrites the saved 6 with 0.
    /// </summary>
    private void ShowNewPage(PageType page, bool back)
    {
        if (page == PageType.ListCosmetics || page == PageType.SkinSubCategory)
        {
            menuCards.SetActive(true);
            cards.SetActive(false);
        }
        else
        {
            menuCards.SetActive(false);
            cards.SetActive(true);
        }
        equipPage.SetActive(false);
        activePageType = page;
        
        if (back)
        {
            pageIndex = prevPage;
            prevPage = 0;
        }
        else
        {
            prevPage = pageIndex;
            pageIndex = 0;
        }
        List<Enum> active;
        switch (page)
        {
            case PageType.ListCosmetics:
                active = listCosmeticsPage;
                break;
            case PageType.GuardianCosmetics:
                active = guardianCosmeticsPage;
                break;
            case PageType.HunterCosmetics:
                active = hunterCosmeticsPage;
                break;
            case PageType.AssassinCosmetics:
                active = assassinCosmeticsPage;
                break;
            case PageType.SorcererCosmetics:
                active = sorcererCosmeticsPage;
                break;
            case PageType.BardCosmetics:
                active = bardCosmeticsPage;
                break;
            case PageType.WarlockCosmetics:
                active = warlockCosmeticsPage;
                break;
            case PageType.BarbarianCosmetics:
                active = barbarianCosmeticsPage;
                break;
            case PageType.DrawLineCosmetic:
                active = drawLineCosmeticsPage;
                break;
            case PageType.GloveCosmetics:
                active = gloveCosmeticsPage;
                break;
            case PageType.BaseplateCosmetics:
                active = baseplateCosmeticPage;
                break;
            case PageType.MaskCosmetics:
                active = maskCosmeticsPage;
                break;
            case PageType.Dice12Cosmetics:
                active = dice12CosmeticsPage;
                break;
            case PageType.SkinSubCategory:
                active = skinSubCosmeticsPage;
                break;
            default:
                // Any PageType without a case here throws, so a new page type needs its own list
                // and case.
                throw new ArgumentOutOfRangeException(nameof(page), page, null);
        }

        activePage = active;
        // The heading comes from the localized string for the category's id.
        string heading = GetCosmeticCategoryNameStringId(page);
        this.heading.text = Singleton<Locale>.Instance.GetString(heading);
        UpdatePage();
    }
    
    private void UpdateCurrentUnlockPosition(RewardDirection direction)
    {
        // Paging is ignored while the equip page is up.
        if (equipPage.activeSelf)
            return;
        if (direction == RewardDirection.Left)
        {
            // Steps back one screen, clamped at 0: with 6 cards, offset 6 becomes 0 and offset 0
            // stays 0.
            pageIndex = Math.Max(pageIndex - cosmeticsCards.Length, 0);
        }
        else if (!IsLastPage())
        {
            // Moves forward one screen unless already on the last page, never past the last item
            // index; with 6 cards and 14 items, 0 goes to 6 and then 12, where the last-page check
            // stops it.
            pageIndex = Math.Min(pageIndex + cosmeticsCards.Length, Math.Max(0, activePage.Count - 1));
        }
        UpdatePage();
    }
    
    private bool IsLastPage()
    {
        // Compares the current page number with the total, using the same rounding as the page
        // counter. For an empty list these are 1 and 0, so it returns false; a right press then
        // stays at offset 0 through the clamp in UpdateCurrentUnlockPosition.
        if (Mathf.CeilToInt((float)(pageIndex + 1) / (float)cosmeticsCards.Length) !=
            Mathf.CeilToInt((float)activePage.Count / (float)cosmeticsCards.Length))
            return false;
        
        return true;
    }
    
    /// <summary>
    /// Updates whether side buttons are active depending on position in the progression book
    /// </summary>
    private void UpdateSideButtons()
    {
        if (pageIndex == 0)
        {
            leftProgressButton.gameObject.SetActive(false);
        }
        else
        {
            leftProgressButton.gameObject.SetActive(true);
        }

        if (IsLastPage())
        {
            rightProgressButton.gameObject.SetActive(false);
        }
        else
        {
            rightProgressButton.gameObject.SetActive(true);
        }

        // The back button is hidden only on the top list, so it shows on the skin sub-list and on
        // item pages.
        if (activePageType == PageType.ListCosmetics)
        {
            backProgressButton.gameObject.SetActive(false);
        }
        else
        {
            backProgressButton.gameObject.SetActive(true);
        }
    }
}
