/*
 * Shared base for the PvP shop view that the shop controller talks to, declaring every display
 * operation as abstract. It also holds the shop and placement timer views, keeps the cosmetics art
 * config passed to Init, and builds localized piece stats used by the unit buy buttons.
 */
using System;
using System.Collections.Generic;
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.BoardPiece;
using Boardgame.Cards;
using DataKeys;
using Fidelity.Localization;
using Fidelity.Singleton;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public abstract class PVPShopViewBase : MonoBehaviour {
    public PVPTimerViewBase shopTimerView;
    public PVPTimerViewBase placeUnitsTimerView;

    public struct PieceStats {
        public string name;
        public string lore;
        public int health;
        public int moveRange;
        public int attackDamage;
        public List<string> immunities;
        public List<Ability> abilities;
    }

    /// <summary>
    /// The derived view's ChangeShopStatus shows one sign per status, and none for Waiting.
    /// </summary>
    public enum ShopStatus {
        Waiting,
        Shopping,
        FinishedShopping,
        PlacingUnits,
        Ready
    }

    /// <summary>
    /// Set only through Init, and null until it is called; the derived view reads it for name tag
    /// portraits.
    /// </summary>
    protected CosmeticsArtConfig CosmeticsArtConfig { get; private set; }

    public virtual void Init(CosmeticsArtConfig cosmeticsArtConfig) {
        this.CosmeticsArtConfig = cosmeticsArtConfig;
    }

    /// <summary>
    /// Reads the piece's config for the current global config and copies health, move range and
    /// attack damage. Both lists are always created, so they are empty rather than null when
    /// nothing applies.
    /// </summary>
    public PieceStats GetPieceStats(BoardPieceId boardPieceId, IPieceConfigProvider pieceConfigProvider) {
        var piece = pieceConfigProvider.GetPieceConfig(boardPieceId, MotherbrainGlobalVars.CurrentConfig);
        PieceStats pieceStats = new PieceStats();
        pieceStats.immunities = new List<string>();
        pieceStats.abilities = new List<Ability>();
        pieceStats.name = PieceDataUtil.GetLocalizedPieceNameById(boardPieceId, pieceConfigProvider);
        pieceStats.health = piece.StartHealth;
        pieceStats.moveRange = piece.MoveRange;
        pieceStats.attackDamage = piece.AttackDamage;

        // Lore stays null when the piece has no lore key.
        if (!string.IsNullOrEmpty(piece.LoreLocalizationKey)) {
            pieceStats.lore = Singleton<Locale>.Instance.GetString(piece.LoreLocalizationKey);
        }

        foreach (var statusEffect in piece.ImmuneToStatusEffects) {
            pieceStats.immunities.Add(StatusEffectsConfig.GetLocalizedTitle(statusEffect));
        }

        foreach (var abilityKey in piece.Abilities) {
            // Abilities the factory cannot resolve are skipped rather than added.
            if (AbilityFactory.TryGetAbility(abilityKey, out var ability)) {
                pieceStats.abilities.Add(ability);
            }
        }

        return pieceStats;
    }

    public abstract void Refresh(CardShopEntry[] entries, List<PVPShopController.BuyableUnitData> shopUnits, ICardCategoryProvider cardCategoryProvider, IPieceConfigProvider pieceConfigProvider);
    public abstract void Show(PVPShopController.PVPViewShowContainer container);
    public abstract void Hide();
    public abstract void ShowSpectatorShop();
    public abstract void RotateViewToPlayer();
    public abstract void SetNameTag(int nameTagSlot, string nickname, Color color, BoardPieceId icon);
    public abstract void OnDoneShopping();
    public abstract void OnReadyToExit();
    public abstract void UpdateMoneySign(int gold);
    public abstract void TogglePlayerShoppingHighlight(int slot, bool isShopping);
    public abstract void ChangeShopStatus(int slot, ShopStatus shopStatus);
    public abstract void UpdateCanAfford(int myGoldAmount);
    public abstract void UpdateCardCount(int myCardCount, int maxCards);
    public abstract void UpdateBuyEnemyButtons(int myGoldAmount);
    public abstract void UpdateMulliganButton(int mulliganAmmount, bool showMulliganButton, bool wasPurchased = false);
    public abstract Transform GetCardSellTransform();
    public abstract void UpdateLockedState(bool[] lockedCardState, bool[] lockedUnitsState);
    public abstract void ShowCoinFlip(Team startingTeam, Action onDone);
    public abstract void HideCoinFlip();
    public abstract void UpdateLimitedCard(CardShopEntry limitedShopCard, ICardCategoryProvider categoryProvider);
    public abstract void HideLimitedCard();

    /// <summary>
    /// Default does nothing; views with background objects override this and
    /// DisableBackgroundObjects.
    /// </summary>
    public virtual void EnableBackgroundObjects() { }

    public virtual void DisableBackgroundObjects() { }
}
