/*
 * Abstract base for cosmetic progression views. Subclasses supply UpdateCosmeticsLists.
 * InitProgressionView stores the state machine and player data controller, and it must run before
 * SetUnlock or IsUnlockEquipped, both of which use them. SetUnlock matches a cosmetic enum's
 * runtime type to a PlayerCosmetics field, writes the value there, hands the result to the player
 * data controller, sends a network event in the hand-menu context, and records tracking. The
 * static helpers translate between cosmetic enum types, PageType pages, localization keys and the
 * equipped value for each page.
 */
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.PlayerData;
using Boardgame.SerializableEvents;
using DataKeys;
using Fidelity.Localization;
using PlayFab.SharedModels;
using Prototyping;
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class ProgressionViewBase : MonoBehaviour, IProgressionView
{
    /// <summary>
    /// ListCosmetics and SkinSubCategory correspond to no cosmetic enum type.
    /// GetEquippedCosmeticForCategory throws for both of them.
    /// </summary>
    public enum PageType
    {
        ListCosmetics               = 0,
        SkinSubCategory             = 1,
        GuardianCosmetics           = 2,
        HunterCosmetics             = 3,
        AssassinCosmetics           = 4,
        SorcererCosmetics           = 5,
        BardCosmetics               = 6,
        WarlockCosmetics            = 7,
        DrawLineCosmetic            = 8,
        GloveCosmetics              = 9,
        BaseplateCosmetics          = 10,
        MaskCosmetics               = 11,
        Dice12Cosmetics             = 12,
        BarbarianCosmetics          = 13,
    }

    /// <summary>
    /// Set in the inspector. In SetUnlock, only HandMenu sends the set-cosmetics event.
    /// </summary>
    public enum ViewContext
    {
        Menu,
        HandMenu,
    }

    [SerializeField]
    protected ViewContext viewContext;

    private GameStateMachine gameStateMachine;
    protected PlayerDataController playerDataController;

    /// <summary>
    /// Subclasses that override this must still call the base, or the controllers used by SetUnlock
    /// and IsUnlockEquipped stay null.
    /// </summary>
    public virtual void InitProgressionView(GameContext gameContext)
    {
        this.gameStateMachine = gameContext.gameStateMachine;
        this.playerDataController = gameContext.playerDataController;
    }

    public abstract void UpdateCosmeticsLists(IReadOnlyList<Enum> unlockedItems);

    public virtual void SetUnlock(Enum cosmetic)
    {
        RG.Log($"Selected new skin of (type:value) : {cosmetic.GetType()?.ToString()} {cosmetic}");

        // An unrecognized enum type logs an error and returns before anything is stored, sent or
        // tracked.
        if (!TryGetUpdatedPlayerCosmetics(playerDataController, cosmetic, out PlayerCosmetics playerCosmetics, out CosmeticType cosmeticType))
        {
            RG.LogError($"Something wrong with the Enum type for the Cosmetics!");
            return;
        }

        playerDataController.UpdatePlayerCosmetics(playerCosmetics);

        // Only in the hand menu is the change broadcast. The event carries the local player ID,
        // the full cosmetics set and the changed category.
        if (viewContext == ViewContext.HandMenu)
        {
            SerializableEvent ev = SerializableEvent.CreateSetPlayerCosmetics(gameStateMachine.networkController.PlayerID, playerCosmetics, cosmeticType);
            gameStateMachine.serializableEventQueue.SendEventRequest(ev);
        }

        // Tracking runs for every recognized cosmetic in both contexts, after the local update.
        MotherTracker.TrackCosmetics(cosmetic, cosmeticType);
    }

    /// <summary>
    /// Looks up the page for the cosmetic's type, reads the value equipped on that page, and
    /// compares with Equals. Boxed enums compare equal only when both type and value match. An
    /// unrecognized type falls back to the Guardian page and so compares unequal.
    /// </summary>
    public bool IsUnlockEquipped(Enum cosmetic)
    {
        PlayerCosmetics playerCosmetics = playerDataController.GetPlayerCosmetics();
        Enum currentlyEquippedCosmetic = GetEquippedCosmeticForCategory(GetCosmeticCategory(cosmetic), playerCosmetics);

        return cosmetic.Equals(currentlyEquippedCosmetic);
    }

    /// <summary>
    /// Matches on the exact runtime enum type. On failure, cosmeticType is set to GuardianCosmetic
    /// only because out parameters must be assigned. The caller must check the return value before
    /// using either output.
    /// </summary>
    protected static bool TryGetUpdatedPlayerCosmetics(PlayerDataController playerDataController, Enum cosmetic, out PlayerCosmetics playerCosmetics, out CosmeticType cosmeticType)
    {
        Type enumUnlockType = cosmetic.GetType();
        playerCosmetics = playerDataController.GetPlayerCosmetics();

        if(enumUnlockType == typeof(GuardianCosmetic))
        {
            playerCosmetics.guardianCosmetic = (GuardianCosmetic)cosmetic;
            cosmeticType = CosmeticType.GuardianCosmetic;
        }
        else if(enumUnlockType == typeof(HunterCosmetic))
        {
            playerCosmetics.hunterCosmetic = (HunterCosmetic)cosmetic;
            cosmeticType = CosmeticType.HunterCosmetic;
        }
        else if (enumUnlockType == typeof(AssassinCosmetic))
        {
            playerCosmetics.assasinCosmetic = (AssassinCosmetic)cosmetic;
            cosmeticType = CosmeticType.AssassinCosmetic;
        }
        else if (enumUnlockType == typeof(SorcererCosmetic))
        {
            playerCosmetics.sorcererCosmetic = (SorcererCosmetic)cosmetic;
            cosmeticType = CosmeticType.SorcererCosmetic;
        }
        else if (enumUnlockType == typeof(BardCosmetic))
        {
            playerCosmetics.bardCosmetic = (BardCosmetic)cosmetic;
            cosmeticType = CosmeticType.BardCosmetic;
        }
        else if (enumUnlockType == typeof(WarlockCosmetic))
        {
            playerCosmetics.warlockCosmetic = (WarlockCosmetic)cosmetic;
            cosmeticType = CosmeticType.WarlockCosmetic;
        }
        else if (enumUnlockType == typeof(BarbarianCosmetic))
        {
            playerCosmetics.barbarianCosmetic = (BarbarianCosmetic)cosmetic;
            cosmeticType = CosmeticType.BarbarianCosmetic;
        }
        else if (enumUnlockType == typeof(DrawLineCosmetic))
        {
            playerCosmetics.drawLineCosmetic = (DrawLineCosmetic)cosmetic;
            cosmeticType = CosmeticType.DrawLineCosmetic;
        }
        else if (enumUnlockType == typeof(GloveCosmetic))
        {
            playerCosmetics.gloveCosmetic = (GloveCosmetic)cosmetic;
            cosmeticType = CosmeticType.GloveCosmetic;
        }
        else if (enumUnlockType == typeof(BaseplateCosmetic))
        {
            playerCosmetics.baseplateCosmetic = (BaseplateCosmetic)cosmetic;
            cosmeticType = CosmeticType.BaseplateCosmetic;
        }
        else if (enumUnlockType == typeof(MaskCosmetic))
        {
            playerCosmetics.maskCosmetic = (MaskCosmetic)cosmetic;
            cosmeticType = CosmeticType.MaskCosmetic;
        }
        else if (enumUnlockType == typeof(Dice12Cosmetic))
        {
            playerCosmetics.dice12Cosmetic = (Dice12Cosmetic)cosmetic;
            cosmeticType = CosmeticType.Dice12Cosmetic;
        }
        else
        {
            cosmeticType = CosmeticType.GuardianCosmetic;
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns true for every page except the top-level list and the draw-line page, so
    /// SkinSubCategory and all the hero and item pages count as listed.
    /// </summary>
    protected static bool IsListedCosmeticCategory(PageType category)
    {
        return category != PageType.ListCosmetics && category != PageType.DrawLineCosmetic;
    }

    /// <summary>
    /// Returns true only for the seven hero pages, Guardian through Barbarian. The item pages, the
    /// list page and the subcategory page return false.
    /// </summary>
    protected static bool IsHeroPage(PageType pageType)
    {
        switch (pageType)
        {
            case PageType.GuardianCosmetics: return true;
            case PageType.HunterCosmetics: return true;
            case PageType.SorcererCosmetics: return true;
            case PageType.AssassinCosmetics: return true;
            case PageType.BardCosmetics: return true;
            case PageType.WarlockCosmetics: return true;
            case PageType.BarbarianCosmetics: return true;
            default:
                return false;
        }
    }

    protected static PageType GetCosmeticCategory(Enum cosmetic)
    {
        return GetCosmeticCategory(cosmetic.GetType());
    }

    protected static PageType GetCosmeticCategory(Type cosmeticEnumType)
    {
        if (cosmeticEnumType == typeof(GuardianCosmetic))       return PageType.GuardianCosmetics;
        if (cosmeticEnumType == typeof(HunterCosmetic))         return PageType.HunterCosmetics;
        if (cosmeticEnumType == typeof(AssassinCosmetic))       return PageType.AssassinCosmetics;
        if (cosmeticEnumType == typeof(SorcererCosmetic))       return PageType.SorcererCosmetics;
        if (cosmeticEnumType == typeof(BardCosmetic))           return PageType.BardCosmetics;
        if (cosmeticEnumType == typeof(WarlockCosmetic))        return PageType.WarlockCosmetics;
        if (cosmeticEnumType == typeof(BarbarianCosmetic))      return PageType.BarbarianCosmetics;
        if (cosmeticEnumType == typeof(DrawLineCosmetic))       return PageType.DrawLineCosmetic;
        if (cosmeticEnumType == typeof(GloveCosmetic))          return PageType.GloveCosmetics;
        if (cosmeticEnumType == typeof(BaseplateCosmetic))      return PageType.BaseplateCosmetics;
        if (cosmeticEnumType == typeof(MaskCosmetic))           return PageType.MaskCosmetics;
        if (cosmeticEnumType == typeof(Dice12Cosmetic))         return PageType.Dice12Cosmetics;

        // @NOTE: Unrecognized cosmetic-types will be put in this category by default.
        return PageType.GuardianCosmetics;
    }

    /// <summary>
    /// Returns the localization key for a page's title. A value outside the enum throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    protected static string GetCosmeticCategoryNameStringId(PageType category)
    {
        switch (category)
        {
            case PageType.ListCosmetics:
                return "Ui/mainMenu/items/title";
            case PageType.SkinSubCategory:      
                return "Cosmetics/category/skinsubcategory/title";
            case PageType.GuardianCosmetics: 
                return "Cosmetics/category/guardiancosmetic/title";
            case PageType.HunterCosmetics:   
                return "Cosmetics/category/huntercosmetic/title";
            case PageType.AssassinCosmetics: 
                return "Cosmetics/category/assassincosmetic/title";
            case PageType.SorcererCosmetics:
                return "Cosmetics/category/sorcerercosmetic/title";
            case PageType.BardCosmetics:     
                return "Cosmetics/category/bardcosmetic/title";
            case PageType.WarlockCosmetics:
               return "Cosmetics/category/warlockcosmetic/title";
            case PageType.BarbarianCosmetics:
                return "Cosmetics/category/barbariancosmetic/title";
            case PageType.DrawLineCosmetic:
                return "Cosmetics/category/drawlinecosmetic/title";
            case PageType.GloveCosmetics:
                return "Cosmetics/category/glovecosmetic/title";
            case PageType.BaseplateCosmetics:
                return "Cosmetics/category/baseplatecosmetic/title";
            case PageType.MaskCosmetics:
                return "Cosmetics/category/maskcosmetic/title";
            case PageType.Dice12Cosmetics:
                return "Cosmetics/category/dice12cosmetic/title";
            default:
                throw new ArgumentOutOfRangeException(nameof(category), category, null);
        }
    }

    /// <summary>
    /// Returns the equipped field for a page boxed as Enum, so callers can compare it with Equals.
    /// ListCosmetics, SkinSubCategory and any undefined value throw.
    /// </summary>
    protected static Enum GetEquippedCosmeticForCategory(PageType category, in PlayerCosmetics playerCosmetics)
    {
        switch (category)
        {
            case PageType.GuardianCosmetics:        return playerCosmetics.guardianCosmetic;
            case PageType.HunterCosmetics:          return playerCosmetics.hunterCosmetic;
            case PageType.AssassinCosmetics:        return playerCosmetics.assasinCosmetic;
            case PageType.SorcererCosmetics:        return playerCosmetics.sorcererCosmetic;
            case PageType.BardCosmetics:            return playerCosmetics.bardCosmetic;
            case PageType.WarlockCosmetics:         return playerCosmetics.warlockCosmetic;
            case PageType.BarbarianCosmetics:       return playerCosmetics.barbarianCosmetic;
            case PageType.DrawLineCosmetic:         return playerCosmetics.drawLineCosmetic;
            case PageType.GloveCosmetics:           return playerCosmetics.gloveCosmetic;
            case PageType.BaseplateCosmetics:       return playerCosmetics.baseplateCosmetic;
            case PageType.MaskCosmetics:            return playerCosmetics.maskCosmetic;
            case PageType.Dice12Cosmetics:          return playerCosmetics.dice12Cosmetic;
            default:
                throw new ArgumentOutOfRangeException(nameof(category), category, null);
        }
    }
    /// <summary>
    /// Performs the same test as IsUnlockEquipped, but on a PlayerCosmetics the caller supplies,
    /// with Equals called on the equipped value. The ref parameter is only read here.
    /// </summary>
    protected static bool IsCosmeticEquipped(Enum cosmetic, ref PlayerCosmetics playerCosmetics)
    {
        return GetEquippedCosmeticForCategory(GetCosmeticCategory(cosmetic), playerCosmetics).Equals(cosmetic);
    }
}
