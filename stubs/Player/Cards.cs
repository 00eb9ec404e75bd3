// Engine run-time part (cards): the desktop card hand view, character selection and card shop prefabs, and the 2D card face (Card2DGUI) the hand and the shop show.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static Player.Build;
using Object = UnityEngine.Object;

namespace Player
{
    public static class Cards
    {
        const string Ui = "Boardgame.NonVR.Ui.", Shop = "Boardgame.NonVR.CardShop.", Save = "Boardgame.NonVR.Save.", Loc = "Fidelity.Localization.LocalizedText";

        /// <summary>The layout size of a 2D card (card face, hand card and its slot, shop card slots): the code measures cards by their rect.</summary>
        static readonly Vector2 CardSize = new Vector2(120, 168);

        static GameObject Sized(GameObject go)
        {
            go.GetComponent<RectTransform>().sizeDelta = CardSize;
            return go;
        }

        /// <summary>Sets the card hand view and character selection prefabs on the PrefabRegistry.</summary>
        public static void FillPrefabRegistry(Component registry)
        {
            Set(registry, "cardHandViewPrefab", CardHandView());
            Set(registry, "characterSelection", CharacterSelection());
        }


        /// <summary>A localized text (LocalizedText with its TextMeshProUGUI) for the field; textField names the field of its text, if any.</summary>
        static Component Localized(Component owner, string field, string textField = null, GameObject parent = null)
        {
            var loc = P(owner, field, Loc, parent) as Component;
            var text = Add<TMPro.TextMeshProUGUI>(loc.gameObject);
            if (textField != null) Set(owner, textField, text);
            return loc;
        }

        /// <summary>Several children named NAME_i holding the field's element type, set as the array or list field.</summary>
        internal static List<Object> Many(Component owner, string field, int count, GameObject parent = null, string type = null, bool active = true)
        {
            var items = new List<Object>();
            for (int i = 0; i < count; i++)
            {
                var go = Rect($"{field}_{i}", parent ?? owner.gameObject, active);
                items.Add(type == null ? go : Add(go, type));
            }
            Set(owner, field, items);
            return items;
        }


        /// <summary>
        /// The 2D card face (Card2DGUI): visual elements holding the class, chest and lamp holder frames, art, title and
        /// description texts, action point text, icon and its two sprites (0 and 1 point), the replenish/disabled/downed
        /// badges and the card icons row (one NonVRCardIcon per icon type and a fallback).
        /// </summary>
        public static Component Card2D(GameObject parent, string name = "Card2DGUI")
        {
            var gui = Add(Sized(Rect(name, parent)), "Card2DGUI");
            var visual = Go(P(gui, "visualElements"));
            Ps(gui, visual, "classCardFrame", "chestCardFrame", "lampHolderCard", "cardArt");
            Set(gui, "inactiveMaterial", Blank("CardInactive"));
            Set(gui, "downedMaterial", Blank("CardDowned"));
            Localized(gui, "titleText", "titleTextGUI", visual);
            Localized(gui, "descriptionText", "descriptionTextGUI", visual);
            Text(gui, "apText", visual);
            P(gui, "apIcon", null, visual);
            Set(gui, "apSprites", new Sprite[2]);
            Ps(gui, visual, "replenishableIcon", "replenishingIcon", "disabledIcon", "downedIcon");
            var icons = P(gui, "cardIcons", null, visual) as Component;
            var types = Enum.GetValues(Type("Boardgame.Cards.CardIconType")).Cast<object>().Where(t => t.ToString() != "None").ToList();
            var list = Many(icons, "cardIcons", types.Count, null, "NonVRCardIcon");
            for (int i = 0; i < types.Count; i++)
            {
                Set(list[i], "iconType", types[i]);
                Text((Component)list[i], "iconText");
            }
            Text(P(icons, "cardIconFallback") as Component, "iconText");
            return gui;
        }

        /// <summary>A player portrait (NonVrPlayerPortrait): colour, picture, not-chosen marker and check mark.</summary>
        static void Portrait(Component owner, string field, GameObject parent = null)
        {
            var portrait = P(owner, field, Ui + "NonVrPlayerPortrait", parent) as Component;
            Ps(portrait, null, "playerColor", "characterPortrait", "notChosen", "playerCheck");
        }

        /// <summary>The hero switch button beside the cards (SelectPlayerPieceButton with its portrait), on a holder the shop moves.</summary>
        static void PieceButton(Component owner, string field, GameObject parent)
        {
            var button = P(owner, field, null, parent) as Component;
            Portrait(button, "portrait");
        }

        /// <summary>A UIElementSwitcher field with its two objects.</summary>
        static void Switcher(Component owner, string field, GameObject parent = null)
        {
            var switcher = P(owner, field, Ui + "UIElementSwitcher", parent) as Component;
            Ps(switcher, null, "object1", "object2");
        }

        /// <summary>A NonVrButton field whose code drives its animator (shop and save slot buttons).</summary>
        static void AnimatedButton(Component owner, string field, GameObject parent = null, string type = null)
        {
            var button = P(owner, field, type, parent) as Component;
            Add<Animator>(button.gameObject);
        }

        /// <summary>
        /// The desktop card hand (NonVRCardHandView): its hand settings (class defaults, with the card slot and hand card
        /// prefabs), the holder and cards container, the card control prompts, the previewed hero name plate, the hero
        /// switch buttons with their offset markers, and the cards counter.
        /// </summary>
        static GameObject CardHandView()
        {
            var root = PrefabRoot("NonVrCardHandView");
            Add<RectTransform>(root);
            var view = Add(root, "Boardgame.NonVR.Cards.NonVRCardHandView");
            var settings = Asset("Boardgame.NonVR.Cards.NonVRCardHandSettings");
            Set(settings, "cardHolderPrefab", Sized(Views.View("CardSlot")));
            Set(settings, "cardHandCardPrefab", CardHandCard());
            Set(view, "cardHandSettings", settings);

            var holder = Go(P(view, "holderRectTransform"));
            P(view, "cardsContainerRectTransform", null, holder);
            var prompts = Go(P(view, "cardControlPromptsRectTransform", null, holder, false));
            foreach (var f in new[] { "cardUseActionPrompt", "cardOfferActionPrompt", "cardDiscardActionPrompt", "closeActionPrompt" }) Switcher(view, f, prompts);
            P(view, "previousCardPromptTransform", null, holder, false);
            P(view, "nextCardPromptTransform", null, holder, false);

            var plate = Go(P(view, "previewedHeroNameObject", null, null, false));
            Localized(view, "previewedHeroNameLocalizer", "previewedHeroNameText", plate);
            PieceButton(view, "previousPieceSelectButton", Rect("PreviousPieceSelect", holder));
            PieceButton(view, "nextPieceSelectButton", Rect("NextPieceSelect", holder));
            P(view, "cardPieceButtonMinOffsetLeft", null, holder);
            P(view, "cardPieceButtonMinOffsetRight", null, holder);

            var counter = Go(P(view, "cardsCounterParent"));
            Ps(view, null, "cardsCounterVisiblePosition", "cardsCounterHiddenPosition");
            Localized(view, "cardsInHandLocalizer", null, counter);
            return Prefab(root);
        }

        /// <summary>A card in the desktop hand (NonVRCardHandCard): the blurred glow image behind it and its Card2DGUI.</summary>
        static GameObject CardHandCard()
        {
            var root = PrefabRoot("NonVRCardHandCard");
            Sized(Add<RectTransform>(root).gameObject);
            var card = Add(root, "Boardgame.NonVR.Cards.NonVRCardHandCard");
            P(card, "blurredMaskImage");
            Set(card, "card2DGui", Card2D(root));
            return Prefab(root);
        }

        /// <summary>
        /// The party portraits (NonVrPlayerPartyView): the metal bar, the layout group, the portrait popup and its controller,
        /// the gamepad prompt, and one player frame per player slot (4, hidden until the view shows a player in them).
        /// </summary>
        public static void PartyView(Component owner, string field = "playerPartyView")
        {
            var party = P(owner, field, Ui + "NonVrPlayerPartyView") as Component;
            Ps(party, null, "metalBarImage", "partyLayoutGroup", "partyViewControlPrompt");
            var popup = P(party, "portraitPopup") as Component;
            Go(P(popup, "popupElements", null, null, false));
            Text(popup, "playerNameText");
            Ps(popup, null, "muteButton", "unmuteButton", "kickButton", "muteMicIconSwapper", "unmuteMicIconSwapper");
            Switcher(popup, "selectControlPromptSwitcher");
            Set(P(party, "portraitPopupController"), "portraitPopup", popup);
            foreach (Component frame in Many(party, "playerFrames", 4, null, Ui + "NonVrPlayerFrameSimple", false))
            {
                Portrait(frame, "portrait");
                Ps(frame, null, "portraitHoverTracker", "muteToggleButton", "voiceIconUnmutedImage", "voiceIconMutedImage", "voiceIndicatorImage",
                    "mutedMicIconSwapper", "unmutedMicIconSwapper");
            }
        }

        /// <summary>
        /// The desktop hero picker (NonVrCharacterSelectView): party portraits, select and back buttons, action prompt, the
        /// hero scroll view with one SelectCharacterButton3DModel per hero (skin swapper, outline glow with its camera and
        /// image, lock image), the hero description texts, the main preview models (PreviewHeroType with a HeroSkinSwap per
        /// hero) and their setup parent, the vanish effect and the default selection.
        /// </summary>
        static GameObject CharacterSelection()
        {
            var root = PrefabRoot("NonVrCharacterSelection");
            Add<RectTransform>(root);
            var view = Add(root, Ui + "NonVrCharacterSelectView");
            PartyView(view);
            Ps(view, null, "selectButton", "backButton");
            Localized(view, "actionPrompt");
            var scroll = P(view, "heroSelectScrollRect") as UnityEngine.UI.ScrollRect;
            scroll.viewport = Rect("Viewport", scroll.gameObject).GetComponent<RectTransform>();
            scroll.content = Rect("Content", scroll.viewport.gameObject).GetComponent<RectTransform>();
            var description = Go(P(view, "heroDescriptionCanvas"));
            foreach (var f in new[] { "heroTitle", "heroSubTitle", "heroDescription" }) Text(view, f, description);

            var heroes = Game.GetType("MotherbrainGlobalVars").GetMethod("GetAllHeroBoardPieceIds").Invoke(null, null) as System.Collections.IEnumerable;
            var main = Go(P(view, "mainSelectedHeroesHolder"));
            var setup = Go(Part(view, "selectedHeroSetupParent"));
            main.transform.SetParent(setup.transform, false);
            Part(view, "vanishVFX", null, setup);
            foreach (var hero in heroes.Cast<object>())
            {
                var preview = Obj(hero.ToString(), main);
                Set(Add(preview, "Boardgame.PreviewHeroType"), "heroType", hero);
                SkinSwap(preview);

                var button = Add(Rect(hero.ToString(), scroll.content.gameObject), Ui + "SelectCharacterButton3DModel");
                Add<Animator>(button.gameObject);
                Set(button, "buttonId", hero);
                Set(button, "skinSwapper", SkinSwap(Obj("Model", button.gameObject)));
                var image = P(button, "targetImage");
                var glow = Part(button, "characterOutlineEffect") as Component;
                Set(glow, "finalImg", image);
                Part(glow, "cam");
                P(button, "lockImage", null, null, false);
            }
            Set(Part(view, "defaultSelector"), "defaultSelectedObject", Go(Get(view, "selectButton") as Object));
            return Prefab(root);
        }

        /// <summary>A hero model holder (HeroSkinSwap) with the hero figure and baseplate it swaps.</summary>
        static Component SkinSwap(GameObject go)
        {
            var swap = Add(go, "HeroSkinSwap");
            Part(swap, "heroFigure");
            Part(swap, "baseplate");
            return swap;
        }

        /// <summary>
        /// The desktop card shop view (NonVrCardShopView): the shop elements, the buy card grid (12 slots: two rows of the
        /// default six), the close-up card, the customer card prefab and container, gold, portraits, hero name, buttons,
        /// the coin effect parts, the save view (hidden), the leave game dialog and the demo complete view (hidden).
        /// </summary>
        public static GameObject CardShop()
        {
            var root = PrefabRoot("NonVrCardShopGUI");
            Add<RectTransform>(root);
            var view = Add(root, Shop + "NonVrCardShopView");
            PartyView(view);
            Localized(view, "cardsInHandLocalizedText", "cardsInHandText");

            var elements = Go(P(view, "cardShopElements"));
            Portrait(view, "activePortrait", elements);
            Text(view, "activeHeroName", elements);
            Ps(view, elements, "waitingForOtherPlayersMessage", "popupDefaultSelector", "shopControlPrompt",
                "showLeaveGameDialogButton", "showSaveViewButton", "showDemoCompleteViewButton", "readyToExitButton");
            Set(Get(view, "popupDefaultSelector"), "defaultSelectedObject", Go(Get(view, "readyToExitButton") as Object));
            PieceButton(view, "previousPieceSelectButton", Rect("PreviousPieceSelect", elements));
            PieceButton(view, "nextPieceSelectButton", Rect("NextPieceSelect", elements));

            CustomerCard(view, "closeUpCard", elements);
            Set(view, "cardSlotSize", CardSize);
            var grid = Go(P(view, "buyCardGrid", null, elements));
            foreach (Component slot in Many(view, "buyCardSlots", 12, grid, Shop + "NonVrCardShopCardSlot")) ShopCardSlot(slot);
            Set(view, "customerCardPrefab", CustomerCardPrefab());
            P(view, "customerCardsContainerRectTransform", null, elements);
            Text(P(view, "customerGoldView", null, elements) as Component, "goldAmountText");

            var coins = Go(Part(view, "coinParticlesSetupParent"));
            Part(view, "coinParticles", null, coins);
            P(view, "coinParticlesImage", null, coins, false);

            P(view, "demoCompleteInfoText", null, elements);
            var demo = P(view, "demoCompleteView", null, null, false) as Component;
            Ps(demo, null, "previousPageButton", "nextPageButton", "leaveGameButton");
            Set(demo, "pages", new GameObject[0]);

            SaveView(view);
            LeaveGameDialog(view);
            return Prefab(root);
        }

        /// <summary>A card of the customer's hand in the shop (NonVrCardShopCustomerCard): visual elements with the Card2DGUI, and the sell button.</summary>
        internal static Component CustomerCard(Component owner, string field, GameObject parent)
        {
            var card = P(owner, field, null, parent) as Component;
            Sized(card.gameObject);
            FillCustomerCard(card);
            return card;
        }

        static void FillCustomerCard(Component card)
        {
            var visual = Go(P(card, "visualElements"));
            Set(card, "card2DGui", Card2D(visual));
            ShopButton(card, "sellButton");
        }

        static GameObject CustomerCardPrefab()
        {
            var root = PrefabRoot("NonVrCardShopCustomerCard");
            Sized(Add<RectTransform>(root).gameObject);
            FillCustomerCard(Add(root, Shop + "NonVrCardShopCustomerCard"));
            return Prefab(root);
        }

        /// <summary>A buyable shop slot (NonVrCardShopCardSlot): canvas group, visual elements with the Card2DGUI, cost sign, buy button.</summary>
        internal static void ShopCardSlot(Component slot)
        {
            Sized(slot.gameObject);
            P(slot, "canvasGroup");
            var visual = Go(P(slot, "visualElements"));
            Set(slot, "card2DGui", Card2D(visual));
            Text(P(slot, "costSign", null, visual) as Component, "text");
            ShopButton(slot, "buyButton");
        }

        /// <summary>The shop's buy/sell button (NonVrCardShopButton): its NonVrButton (with an animator; named BuyButton/SellButton) and price text.</summary>
        static void ShopButton(Component owner, string field)
        {
            var button = P(owner, field, Shop + "NonVrCardShopButton") as Component;
            AnimatedButton(button, "button", null);
            var clickable = Go(Get(button, "button") as Object);
            clickable.name = char.ToUpperInvariant(field[0]) + field.Substring(1);
            var price = Add(clickable, Loc);
            Add<TMPro.TextMeshProUGUI>(price.gameObject);
            Set(button, "localizedTexts", new[] { price });
        }

        /// <summary>
        /// The save view (NonVrSaveViewController, hidden until shown): settings (class defaults), screen cover, save page
        /// with its texts and buttons, one save slot view per save slot (3) with its off-screen location, and the tween targets.
        /// </summary>
        static void SaveView(Component view)
        {
            var save = P(view, "saveViewController", null, null, false) as Component;
            Set(save, "saveViewSettings", Asset(Save + "NonVrSaveViewSettings"));
            P(save, "screenCoverImage");
            var page = Go(P(save, "savePage"));
            foreach (var f in new[] { "slotSelectionText", "overwriteConfirmationText", "savingText", "saveSuccessText", "saveErrorText" }) Text(save, f, page);
            Ps(save, page, "savePageCloseButton", "overwriteConfirmationOverwriteButton", "overwriteConfirmationCancelButton", "saveSuccessOkButton",
                "saveErrorRetryButton", "saveErrorCancelButton", "savingBusyIndicator", "savingSaveSlotCover", "saveErrorQuestionMarkImage", "saveErrorImage");
            P(save, "savingSaveSlotCoverImage", null, Go(Get(save, "savingSaveSlotCover") as Object));
            int slots = (int)Game.GetType("Boardgame.SaveGameManager").GetMethod("GetSaveSlotCount").Invoke(null, new object[] { false });
            foreach (Component slot in Many(save, "saveSlotViews", slots, page, Save + "NonVrSaveSlotView")) SaveSlot(slot);
            Many(save, "saveSlotOffscreenLocations", slots, page);
            Ps(save, page, "savePageOffscreenLocation", "topCenteredSaveSlotLocation", "middleCenteredSaveSlotLocation");
        }

        /// <summary>
        /// A save slot (NonVrSaveSlotView): its rect, vacant/occupied elements and their hover elements, the adventure
        /// leaflet with one leaflet and background image per adventure (5), the slot texts, party member rows (4), and the
        /// save and overwrite buttons.
        /// </summary>
        internal static void SaveSlot(Component slot)
        {
            Set(slot, "slotRectTransform", slot.transform);
            var vacant = Go(P(slot, "vacantSlotElements"));
            var occupied = Go(P(slot, "occupiedSlotElements", null, null, false));
            P(slot, "vacantSlotHoverElements", null, vacant, false);
            P(slot, "occupiedSlotHoverElements", null, occupied, false);
            AnimatedButton(slot, "saveButton", Go(Get(slot, "vacantSlotHoverElements") as Object));
            AnimatedButton(slot, "overwriteButton", Go(Get(slot, "occupiedSlotHoverElements") as Object));
            var leaflet = Go(P(slot, "adventureLeaflet", null, occupied));
            Many(slot, "adventureLeafletImages", 5, leaflet, "UnityEngine.UI.Image", false);
            Many(slot, "adventureBackgroundImages", 5, occupied, "UnityEngine.UI.Image", false);
            Localized(slot, "slotTitleLocalizedText");
            foreach (var f in new[] { "slotPlayTimeLocalizedText", "slotAdventureLocalizedText", "slotFloorLocalizedText" }) Localized(slot, f, null, occupied);
            foreach (Component member in Many(slot, "slotPartyMembers", 4, occupied, Save + "NonVrSaveSlotPartyMember"))
            {
                Text(member, "nameText");
                Many(member, "characterClassIcons", Enum.GetValues(Type("DataKeys.CharacterClass")).Length - 1, null, null, false);
            }
        }

        /// <summary>The leave game dialog (NonVrAnimatedQueryDialogController): settings (class defaults), screen cover, dialog with its confirm and cancel buttons, off-screen location.</summary>
        static void LeaveGameDialog(Component view)
        {
            var dialog = P(view, "leaveGameDialogController", Ui + "NonVrAnimatedQueryDialogController") as Component;
            Set(dialog, "dialogSettings", Asset(Ui + "NonVrAnimatedQueryDialogSettings"));
            P(dialog, "screenCoverImage");
            var box = Go(P(dialog, "dialogRectTransform"));
            Set(dialog, "buttons", new[] { Add(Rect("LeaveGameConfirmButton", box), Ui + "NonVrButton"), Add(Rect("LeaveGameCancelButton", box), Ui + "NonVrButton") });
            P(dialog, "dialogOffscreenLocation");
        }
    }
}
