// Engine run-time part (the desktop views): the NonVrPrefabRegistry prefab and the view prefabs it holds, which GameStartup spawns on the global canvas.
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using static Player.Build;
using Object = UnityEngine.Object;

namespace Player
{
    public static class Views
    {
        const string Ui = "Boardgame.NonVR.Ui.";
        const string Settings = Ui + "Settings.";
        const string ButtonType = Ui + "NonVrButton";
        static readonly string Localized = typeof(Fidelity.Localization.LocalizedText).FullName;

        /// <summary>The desktop prefab registry with the views GameStartup.InitializeGame spawns and the settings row prefabs.</summary>
        public static Object NonVrPrefabRegistry()
        {
            var registry = PrefabOf("NonVrPrefabRegistry", "Boardgame.NonVR.PrefabRegistries.NonVrPrefabRegistry");
            Set(registry, "pauseView", PauseView());
            Set(registry, "hudBackView", HudBackView());
            Set(registry, "gameHUDView", HudView());
            Set(registry, "winScreenView", WinScreenView());
            Set(registry, "kickPlayerDialog", KickPlayerDialog());
            Set(registry, "backgroundView", View("NonVrBackgroundView"));
            Set(registry, "fpsView", FpsView());
            Set(registry, "tutorialView", TutorialView());
            Set(registry, "tutorialHighlightTile", Onboarding.HighlightTile());
            Set(registry, "settingButtonLeftRight", SettingPrefab("LeftRight", Settings + "NonVrSettingLeftRight"));
            Set(registry, "settingButtonDropDown", SettingPrefab("DropDown", Settings + "NonVrSettingDropdown"));
            Set(registry, "settingButtonSlider", SettingPrefab("Slider", Settings + "NonVrSettingSlider"));
            Set(registry, "settingButtonPress", SettingPrefab("Press", Settings + "NonVrSettingButton"));
            Set(registry, "settingButtonControlMapping", SettingPrefab("ControlMapping", Settings + "NonVrSettingControlMapping"));
            Set(registry, "settingSectionLabel", SettingPrefab("SectionLabel", Settings + "NonVrSettingBase"));
            Set(registry, "settingSpacer", View("SettingSpacer"));
            Set(registry, "defaultPostProcessVolume", DefaultPostProcessVolume());
            EffectsSettings();
            return registry;
        }

        /// <summary>The default post-processing volume (GraphicsSettingsController instantiates it): global, its profile holding the effects the graphics settings switch.</summary>
        static PostProcessVolume DefaultPostProcessVolume()
        {
            var root = PrefabRoot("DefaultPostProcessVolume");
            var volume = Add<PostProcessVolume>(root);
            volume.isGlobal = true;
            volume.sharedProfile = Profile("DefaultPostProcessProfile");
            Prefab(root);
            return volume;
        }

        /// <summary>A post-processing profile holding the effects the graphics settings switch (values at their defaults).</summary>
        static PostProcessProfile Profile(string name)
        {
            var profile = ScriptableObject.CreateInstance<PostProcessProfile>();
            profile.name = name;
            profile.AddSettings<ColorGrading>();
            profile.AddSettings<MotionBlur>();
            profile.AddSettings<Bloom>();
            profile.AddSettings<AmbientOcclusion>();
            profile.AddSettings<Vignette>();
            profile.AddSettings<TorneRen.TiltShift>();
            return profile;
        }

        /// <summary>
        /// The effects settings' asset references, which the data file cannot hold: blank outline mask and fill materials,
        /// and a profile (as the default volume's) for each game type the post-processing bindings list.
        /// </summary>
        static void EffectsSettings()
        {
            var effects = GameData.Find("NonVREffectsSettings");
            if (effects == null) return;
            var outlines = Get(effects, "outlines");
            foreach (var f in new[] { "defaultOutlineMaskMaterial", "defaultOutlineFillMaterial", "animatedOutlineMaskMaterial", "animatedOutlineFillMaterial" })
                Set(outlines, f, Blank(char.ToUpperInvariant(f[0]) + f.Substring(1)));
            Set(effects, "outlines", outlines);
            if (Get(Get(effects, "postProcessing"), "profilesBindings") is Array bindings)
                for (int i = 0; i < bindings.Length; i++)
                {
                    var binding = bindings.GetValue(i);
                    Set(binding, "profile", Profile(Get(binding, "gameType") + "PostProcessProfile"));
                    bindings.SetValue(binding, i);
                }
        }

        /// <summary>A view prefab made from a root built under PrefabRoot: the game's buttons and toggles get the Animator they drive their looks through.</summary>
        static GameObject UiPrefab(GameObject root)
        {
            foreach (var s in root.GetComponentsInChildren<Selectable>(true))
                if (s.GetType().Namespace == "Boardgame.NonVR.Ui") Add<Animator>(s.gameObject);
            return Prefab(root);
        }

        /// <summary>A card shown in the received-cards popup (PlayerReceivedCardView): its canvas group, the receiver's name, the hand-full label and the 2D card face.</summary>
        static Component ReceivedCard()
        {
            var root = PrefabRoot("PlayerReceivedCardView");
            Add<RectTransform>(root);
            var view = Add(root, "Boardgame.NonVR.Cards.PlayerReceivedCardView");
            Set(view, "canvasGroup", Add<CanvasGroup>(root));
            Set(view, "userName", Add<TMPro.TextMeshProUGUI>(Obj("userName", root)));
            Set(view, "cardHandFull", Add<TMPro.TextMeshProUGUI>(Obj("cardHandFull", root)));
            Set(view, "cardUI", Cards.Card2D(root));
            Prefab(root);
            return view;
        }

        /// <summary>A UI view prefab: a rect transform root holding the named components.</summary>
        public static GameObject View(string name, params string[] components)
        {
            var root = PrefabRoot(name);
            Add<RectTransform>(root);
            foreach (var c in components) Add(root, c);
            return Prefab(root);
        }

        // ---- small parts ----

        static GameObject UiObj(string name, GameObject parent, bool active = true)
        {
            var go = Obj(name, parent, active);
            Add<RectTransform>(go);
            return go;
        }

        /// <summary>A text: a LocalizedText with the TextMeshPro text it writes to.</summary>
        public static Component Text(GameObject parent, string name)
        {
            var go = UiObj(name, parent);
            Add<TextMeshProUGUI>(go);
            return Add(go, Localized);
        }

        /// <summary>A clickable NonVrButton named as the player knows it (the `!click NAME` name), with a label when asked.</summary>
        public static Component Button(GameObject parent, string name, bool label = false)
        {
            var go = UiObj(name, parent);
            var b = Add(go, ButtonType);
            if (label) Text(go, "Label");
            return b;
        }

        /// <summary>
        /// Part under a rect transform: a child named after the field, holding the field's component (a TMP_Text field gets a
        /// TextMeshProUGUI, a LocalizedText also the text it writes to); returns the component (or the object for GameObject fields).
        /// </summary>
        static Component P(Component owner, string field, GameObject parent = null, string type = null, bool active = true)
        {
            if (owner == null) return null;
            var ft = FieldType(owner, field);
            if (type == null && ft == typeof(TMP_Text)) type = typeof(TextMeshProUGUI).FullName;
            if (type == null && ft == typeof(Transform)) type = typeof(RectTransform).FullName;
            var part = Part(owner, field, type, parent, active);
            var go = part is Component c ? c.gameObject : part as GameObject;
            if (go == null) return null;
            Add<RectTransform>(go);
            if (part is Component l && l.GetType().Name == "LocalizedText") Add<TextMeshProUGUI>(go);
            return part as Component ?? go.transform;
        }

        static Type FieldType(object owner, string field)
        {
            for (var t = owner.GetType(); t != null; t = t.BaseType)
                if (t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly) is { } f)
                    return f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType;
            return null;
        }

        /// <summary>P for each named field, under the owner (GameObject fields get an active child object).</summary>
        static void Fields(Component owner, params string[] fields)
        {
            foreach (var f in fields) P(owner, f);
        }

        static Component Btn(Component owner, string field, GameObject parent, bool label = false)
        {
            var b = P(owner, field, parent);
            if (label && b != null) Text(b.gameObject, "Label");
            return b;
        }

        static Component Tmp(Component owner, string field, GameObject parent = null) => P(owner, field, parent);

        static Component Loc(Component owner, string field, GameObject parent = null) => P(owner, field, parent);

        static GameObject Go(Component owner, string field, GameObject parent = null, bool active = true)
        {
            var go = Obj(field, parent ?? owner.gameObject, active);
            Add<RectTransform>(go);
            Set(owner, field, go);
            return go;
        }

        static Component Selector(GameObject on, Component selected)
        {
            var s = Add(on, Ui + "DefaultSelection");
            Set(s, "defaultSelectedObject", selected == null ? null : selected.gameObject);
            return s;
        }

        /// <summary>A [Serializable] struct or class of the game (nested names with '+'), its fields set.</summary>
        static object Entry(string typeName, params (string field, object value)[] fields)
        {
            var t = Type(typeName);
            if (t == null) return null;
            var o = Activator.CreateInstance(t, true);
            Fill(o);
            foreach (var (f, v) in fields) Set(o, f, v);
            return o;
        }

        // ---- pause menu ----

        /// <summary>
        /// NonVrPauseMenuView: the menu column of buttons (resume, cosmetics, settings, help, report bug, leave), the main
        /// page (player name, floor, version) shown for the None sub-view, and one page per sub-view it switches between.
        /// </summary>
        static GameObject PauseView()
        {
            var root = PrefabRoot("NonVrPauseMenuView");
            Add<RectTransform>(root);
            var view = Add(root, Ui + "NonVrPauseMenuView");
            var menu = UiObj("Menu", root);
            var close = Btn(view, "closeMenuButton", menu, true);
            var cosmeticsButton = Btn(view, "showCosmeticsViewButton", menu, true);
            if (cosmeticsButton != null) Go(view, "cosmeticsViewButtonLock", cosmeticsButton.gameObject, false);
            var settingsButton = Button(menu, "showSettingsViewButton", true);
            var helpButton = Button(menu, "showHelpViewButton", true);
            var reportButton = Btn(view, "showReportBugPageButton", menu, true);
            var exitButton = Btn(view, "showExitPageButton", menu, true);

            var main = Go(view, "defaultSubView", root);
            main.name = "MainPage";
            Set(view, "defaultSubViewType", "None");
            Tmp(view, "playerNameText", main);
            Loc(view, "floorNameLocalizer", main);
            Loc(view, "floorNumberLocalizer", main);
            var version = P(view, "versionNumber", main);
            if (version != null) { Add<TextMeshProUGUI>(version.gameObject); Set(Add(version.gameObject, Localized), "stringID", "Ui/versionControl/versionText"); }

            var cosmetics = UiObj("CosmeticsPage", root, false);
            Set(view, "cosmeticsViewController", CosmeticsView(cosmetics));
            var settings = UiObj("SettingsPage", root, false);
            Set(view, "settingsViewController", SettingsView(settings));
            var help = UiObj("HelpPage", root, false);
            Set(view, "helpPageView", HelpPage(help));
            var report = UiObj("ReportBugPage", root, false);
            Loc(view, "reportBugPageText", report);
            Btn(view, "confirmReportBugButton", report, true);
            Btn(view, "cancelReportBugButton", report, true);
            var quit = UiObj("QuitPage", root, false);
            Btn(view, "acceptExitButton", quit, true);
            Btn(view, "rejectExitButton", quit, true);

            Set(view, "defaultSelector", Selector(root, close));
            const string sub = Ui + "NonVrPauseMenuView+SubViewData";
            Set(view, "subViewsData", new[]
            {
                Entry(sub, ("viewType", "Cosmetics"), ("viewObject", cosmetics), ("navigationButton", cosmeticsButton)),
                Entry(sub, ("viewType", "Settings"), ("viewObject", settings), ("navigationButton", settingsButton)),
                Entry(sub, ("viewType", "Help"), ("viewObject", help), ("navigationButton", helpButton)),
                Entry(sub, ("viewType", "ReportBug"), ("viewObject", report), ("navigationButton", reportButton)),
                Entry(sub, ("viewType", "Quit"), ("viewObject", quit), ("navigationButton", exitButton)),
            });
            return UiPrefab(root);
        }

        /// <summary>
        /// NonVrCosmeticsViewController: the category and item pages with their scrollers and grids, the item info panel,
        /// the tile prefabs it pools (category, item, empty slot) and a blank art config.
        /// </summary>
        public static Component CosmeticsView(GameObject on)
        {
            var c = Add(on, Ui + "Cosmetics.NonVrCosmeticsViewController");
            if (c == null) return null;
            Set(c, "nonVrCosmeticsArtConfig", ScriptableObject.CreateInstance(Type(Ui + "Cosmetics.NonVrCosmeticsArtConfig")));
            Set(c, "cosmeticCategoryPrefab", CosmeticTile("CosmeticCategory", Ui + "Cosmetics.NonVrCosmeticCategory"));
            Set(c, "cosmeticItemPrefab", CosmeticTile("CosmeticItem", Ui + "Cosmetics.NonVrCosmeticItem"));
            Set(c, "emptySlotPrefab", View("CosmeticEmptySlot"));
            foreach (var page in new[] { "Categories", "Items" })
            {
                var go = Go(c, $"cosmetic{page}Page", on);
                var scroller = P(c, $"cosmetic{page}Scroller", go) as ScrollRect;
                var viewport = UiObj("Viewport", scroller.gameObject);
                scroller.viewport = viewport.GetComponent<RectTransform>();
                var grid = P(c, $"cosmetic{page}Grid", viewport) as GridLayoutGroup;
                grid.constraintCount = 4;
                scroller.content = grid.GetComponent<RectTransform>();
            }
            var items = (GameObject)Get(c, "cosmeticItemsPage");
            Set(c, "cosmeticItemsToggleGroup", Add<ToggleGroup>(items));
            var info = P(c, "cosmeticItemInfo", items);
            Go(info, "infoElements");
            Go(info, "noInfoElements");
            P(info, "image");
            Loc(info, "titleLocalizer");
            Loc(info, "descriptionLocalizer");
            Btn(info, "equipButton", info.gameObject, true);
            Btn(c, "backToCategoriesButton", items, true);
            Loc(c, "cosmeticCategoryNameLocalizedText", items);
            Go(c, "selectControlPrompt", on);
            Go(c, "equipControlPrompt", on);
            Set(c, "defaultCategorySelector", Add(on, Ui + "DefaultSelection"));
            return c;
        }

        /// <summary>A cosmetic tile prefab: its title texts and images, and the button or toggle the view selects.</summary>
        static GameObject CosmeticTile(string name, string type)
        {
            var root = PrefabRoot(name);
            Add<RectTransform>(root);
            CosmeticTileParts(root, type);
            return UiPrefab(root);
        }

        static Component CosmeticTileParts(GameObject root, string type)
        {
            var tile = Add(root, type);
            Set(tile, "localizers", new[] { Text(root, "Title") });
            Set(tile, "normalImages", new[] { Add<Image>(UiObj("Image", root)) });
            if (type.EndsWith("Category"))
            {
                Set(tile, "highlightedImages", new[] { Add<Image>(UiObj("HighlightedImage", root)) });
                Btn(tile, "button", root);
            }
            else
            {
                P(tile, "toggleButton", root);
                Go(tile, "equippedDecoration", root, false);
                Go(tile, "newDecoration", root, false);
            }
            return tile;
        }

        /// <summary>
        /// NonVrSettingsViewController: one page per settings category (page controller, category button, toggle marker),
        /// the page title, the help box and the category selector.
        /// </summary>
        public static Component SettingsView(GameObject on)
        {
            var c = Add(on, Settings + "NonVrSettingsViewController");
            if (c == null) return null;
            var categories = UiObj("Categories", on);
            var data = new[] { "game", "audio", "graphics", "controls", "accessibility" }.Select(category =>
            {
                var page = SettingsPage(c, category + "SettingsPageController", on, category);
                var button = Button(categories, category + "SettingsButton", true);
                var toggle = UiObj("Selected", button.gameObject, false);
                return Entry(Settings + "NonVrSettingsViewController+PageData", ("category", category), ("page", page), ("button", button), ("toggleTarget", toggle));
            }).ToArray();
            Set(c, "pages", data);
            Loc(c, "pageTitleLocalizedText", on);
            var helpBox = Go(c, "helpBox", on, false);
            Loc(c, "helpTitleLocalizedText", helpBox);
            Loc(c, "helpDescriptionLocalizedText", helpBox);
            Set(c, "defaultCategorySelector", Selector(categories, ((Component)Get(data[0], "button"))));
            return c;
        }

        /// <summary>A settings page: its scroll view and the parent of its rows, with the fixed rows the page's own code drives.</summary>
        static Component SettingsPage(Component view, string field, GameObject parent, string category)
        {
            var page = P(view, field, parent, null, false);
            var scroll = P(page, "scrollRect") as ScrollRect;
            var rows = UiObj("settingsParent", UiObj("Viewport", scroll.gameObject));
            scroll.viewport = rows.transform.parent.GetComponent<RectTransform>();
            scroll.content = rows.GetComponent<RectTransform>();
            Set(page, "settingsParent", rows.transform);
            if (category == "game")
            {
                foreach (var f in new[] { "roomPrivacySetting", "showRoomCodeSetting", "showBasementSetting", "crossplayStateSetting" })
                    Set(page, f, SettingRow(UiObj(f, rows), Settings + "NonVrSettingLeftRight"));
                Set(page, "selectLanguageSetting", SettingRow(UiObj("selectLanguageSetting", rows), Settings + "NonVrSettingDropdownLocale"));
            }
            if (category == "audio")
                foreach (var f in new[] { "musicVolumeSetting", "sfxVolumeSetting", "voiceChatVolumeSetting" })
                    Set(page, f, SettingRow(UiObj(f, rows), Settings + "NonVrSettingSlider"));
            return page;
        }

        /// <summary>A settings row prefab of the registry (GetSettingButton).</summary>
        static Component SettingPrefab(string name, string type)
        {
            var root = PrefabRoot("Setting" + name);
            Add<RectTransform>(root);
            var row = SettingRow(root, type);
            UiPrefab(root);
            return row;
        }

        /// <summary>
        /// One settings row (NonVrSettingBase or a subclass): its rect, label and selection marker, and what its kind reads:
        /// left/right buttons and value text, dropdown and captions, slider and value text, press button, or prompt glyph.
        /// </summary>
        static Component SettingRow(GameObject go, string type)
        {
            var row = Add(go, type);
            if (row == null) return null;
            Set(row, "rectTransform", Add<RectTransform>(go));
            Tmp(row, "labelText");
            Go(row, "selectedIndicator", null, false);
            var t = row.GetType().Name;
            if (t == "NonVrSettingLeftRight")
            {
                Btn(row, "leftButton", go);
                Btn(row, "rightButton", go);
                Tmp(row, "valueText");
            }
            else if (t.StartsWith("NonVrSettingDropdown"))
            {
                var dd = P(row, "dropdown", go, typeof(TMP_Dropdown).FullName);
                if (dd is TMP_Dropdown dropdown) DropdownTemplate(dropdown);
                Tmp(row, "currentItem");
                // The row's caption is the dropdown's own caption label, which shows the current option.
                Set(row, "customCaptionText", (dd as TMP_Dropdown)?.captionText);
                if (t == "NonVrSettingDropdown") P(row, "widthControl");
            }
            else if (t == "NonVrSettingSlider")
            {
                P(row, "slider");
                Tmp(row, "sliderValue");
            }
            else if (t == "NonVrSettingButton") Btn(row, "button", go, true);
            else if (t == "NonVrSettingControlMapping")
            {
                var loc = Loc(row, "controlMappingLocalizer");
                Set(P(row, "controlPromptGlyph"), "promptLocalizer", loc);
            }
            return row;
        }

        /// <summary>HelpPageViewNonVR: a section button per help category, page arrows, the page texts, counter and images.</summary>
        public static Component HelpPage(GameObject on)
        {
            var c = Add(on, Ui + "HelpPageViewNonVR");
            if (c == null) return null;
            var sections = UiObj("Sections", on);
            var category = Type("Boardgame.BaseHelpPageView+HelpCategory");
            Set(c, "nonVrSectionButtons", Enum.GetNames(category).Select(n =>
            {
                var b = Button(sections, n + "HelpButton", true);
                return Entry(c.GetType().FullName + "+NonVRSectionButton", ("button", b), ("toggleTarget", UiObj("Selected", b.gameObject, false)), ("category", n));
            }).ToArray());
            Btn(c, "nonVrLeftButton", on);
            Btn(c, "nonVrRightButton", on);
            Loc(c, "mainTextLocalizer", on);
            Loc(c, "titleTextLocalizer", on);
            Tmp(c, "pageCounterText", on);
            var heading = Tmp(c, "sectionHeadingText", on);
            if (heading != null) Add(heading.gameObject, Localized);
            foreach (var f in new[] { "pageImageSingle", "pageImageDouble1", "pageImageDouble2" }) P(c, f, on);
            return c;
        }

        // ---- the other views ----

        /// <summary>
        /// NonVrHudView: the left sidebar (turn message, party group view), the right sidebar (pause and concede buttons,
        /// powder meter), the piece info panel and its pivots, the popups (received cards, dice outcome, event indicator),
        /// the NPC trade slots, interaction dialogs (hidden) and prompt, and the control prompts and gamepad crosshair.
        /// </summary>
        static GameObject HudView()
        {
            var root = PrefabRoot("NonVrHudView");
            Add<RectTransform>(root);
            var hud = Add(root, "Boardgame.NonVR.NonVrHudView");
            if (hud == null) return Prefab(root);
            var topLeft = Go(hud, "topLeft", root);
            var message = P(hud, "messageView", topLeft);
            Set(P(message, "controlPrompt"), "promptLocalizer", P(message, "localizer"));
            // The message view's prompt names the skip-turn key (NonVrHudMessageView's "Ui/controlPrompts/gameplay/skipTurn").
            Set(P(message, "controlPrompt"), "actionToDisplay", "GameplaySkipTurn");
            GroupView(P(hud, "groupView", topLeft));

            var bottomRight = Go(hud, "bottomRight", root);
            // The group sits in the screen's bottom right corner (the powder bar's discard zone away from the card hand).
            bottomRight.transform.localPosition = new Vector3(Screen.width - 200, 150, 0);
            Btn(hud, "showPauseMenuButton", bottomRight);
            Btn(hud, "concedeButton", bottomRight, true);
            Fields(P(hud, "powderBar", bottomRight), "fillImage", "fillPreviewImage", "defaultFractionText", "discardFractionText", "defaultGroup", "discardGroup", "discardTargetRect");

            InfoPanel(P(hud, "infoPanelView", root));
            Fields(hud, "infoPanelRightPivot", "infoPanelRightTradePivot", "infoPanelLeftPivot");

            var received = P(hud, "receivedCardsView", root);
            Set(received, "canvasGroup", Add<CanvasGroup>(received.gameObject));
            Fields(received, "view", "cardsParent", "gridParent", "titleLocalizer");
            Btn(received, "continueButton", received.gameObject, true);
            Set(received, "receivedCardSlotPrefab", View("ReceivedCardSlot").GetComponent<RectTransform>());
            Set(received, "cardPrefab", ReceivedCard());
            var dice = P(hud, "diceOutcomeView", root);
            Add<Animator>(dice.gameObject);
            Fields(dice, "particlesParent");
            // The dice outcome's particle camera and the critical, miss and hit effects it plays.
            Part(dice, "particleCamera", null, null, false);
            foreach (var f in new[] { "particleCrit", "particleMiss", "particleHit" }) Part(dice, f, null, null, false);
            var events = P(hud, "eventView", root);
            Add<CanvasGroup>(events.gameObject);
            Fields(events, "skipTurnPopup", "skipTurnStatusIcon", "skipTurnReasonLocalizer", "skipTurnReasonText", "deathPopup");

            Fields(P(hud, "merchantTradeCardSlot", root), "defaultGroup", "tradingGroup", "tradingTargetRect");
            Fields(P(hud, "beggarTradeCardSlot", root), "tradingTargetRect");
            NpcDialogs(hud, root);
            var prompt = P(hud, "npcInteractionPrompt", root);
            Fields(prompt, "npcName", "npcDescription");
            Add<Animator>(Btn(prompt, "interactButton", prompt.gameObject, true).gameObject);

            var cancel = P(hud, "cancelMoveView", root);
            Set(P(cancel, "glyphProvider"), "promptLocalizer", P(cancel, "localizer"));
            var cursor = P(hud, "contextualControlPromptView", root);
            Set(cursor, "messageView", message);
            Set(cursor, "cancelActionPrompt", cancel);
            Fields(cursor, "changeContextPrompt", "recenterCameraPrompt", "cursorControlPromptsHolder", "pieceControlPrompts", "pieceControlPromptActionPositiveLocalizer",
                "pieceControlPromptActionNegativeLocalizer", "cardControlPrompts", "cardControlPromptActionPositiveLocalizer", "cardControlPromptActionNegativeLocalizer");
            Go(hud, "gamepadPickUpPrompt", root, false);
            Go(hud, "gamepadCancelPrompt", root, false);
            P(hud, "gamepadCrosshair", root);
            return UiPrefab(root);
        }

        /// <summary>
        /// The NPC dialogs (hidden until an interaction): each with its fade image and the buttons its Init wires; the merchant
        /// also with its trade slot, requested card, the ten offered cards (each with its card face) and player icons it arranges,
        /// and the trader and non-trader anchors it places its root by.
        /// </summary>
        static void NpcDialogs(Component hud, GameObject parent)
        {
            var merchant = P(hud, "nonVrMerchantTradeUI", parent, null, false);
            var sellsword = P(hud, "nonVrSellswordInteractionUI", parent, null, false);
            var villager = P(hud, "nonVrVillagerInteractionUI", parent, null, false);
            var beggar = P(hud, "nonVrBeggarInteractionUI", parent, null, false);
            var lore = P(hud, "nonVrLoreDispenserInteractionUI", parent, null, false);
            foreach (var d in new[] { merchant, sellsword, villager, beggar, lore })
            {
                Add<Image>(d.gameObject);
                Btn(d, "exitButton", d.gameObject, true);
            }
            Fields(P(merchant, "tradeCardSlot"), "defaultGroup", "tradingGroup", "tradingTargetRect");
            Set(merchant, "cardRequestedGUI", Cards.Card2D(merchant.gameObject, "cardRequestedGUI"));
            P(merchant, "cardRequested");
            var offered = UiObj("OfferedCards", merchant.gameObject);
            var cards = Enumerable.Range(0, 10).Select(i => Child(offered, "OfferedCard" + i, "Boardgame.NonVR.Cards.NonVRCardHandCard")).ToArray();
            foreach (var card in cards) { P(card, "blurredMaskImage"); Set(card, "card2DGui", Cards.Card2D(card.gameObject)); }
            Set(merchant, "cardOffered", cards);
            Set(merchant, "cardsOfferedGUISortedByPlayerID", cards.Select(c => Get(c, "card2DGui")).ToArray());
            Set(merchant, "playerIcon", Enumerable.Range(0, 10).Select(i => Add<Image>(UiObj("PlayerIcon" + i, offered))).ToArray());
            Set(merchant, "playerIconColor", Enumerable.Range(0, 10).Select(i => Add<Image>(UiObj("PlayerIconColor" + i, offered))).ToArray());
            Fields(merchant, "traderAnchor", "nonTraderAnchor", "root");
            Btn(sellsword, "hireButton", sellsword.gameObject, true);
            Btn(villager, "acceptButton", villager.gameObject, true);
            Btn(beggar, "confirmButton", beggar.gameObject, true);
            Go(beggar, "receievedCardGO");
        }

        /// <summary>NonVrGroupView: the party frames, the enemy and friend frames, the turn meter arrow, prompts and popups.</summary>
        static void GroupView(Component group)
        {
            var go = group.gameObject;
            // The frames stand one below the other, as the view's layout places them.
            Set(group, "playerFrames", Enumerable.Range(1, 4).Select(i => PlayerFrame(UiObj("GroupFrame" + i, go), Ui + "NonVrGroupFrame")).ToArray());
            for (int i = 0; i < 4; i++) go.transform.Find("GroupFrame" + (i + 1)).localPosition = new Vector3(0, -120 * i, 0);
            foreach (var f in new[] { "enemyFrame", "friendFrame" }) Fields(P(group, f), "turnMeterArrowPosition");
            Fields(group, "turnMeterArrow", "controlPromptsHolder", "controlPrompts");
            var switcher = P(group, "statusControlPromptSwitcher");
            Fields(switcher, "object1", "object2");
            PortraitPopup(group, go);
            Fields(P(group, "statusEffectPopup"), "iconImage", "overlayText", "titleText", "descriptionText", "valueHolder", "valueText", "durationIcon", "attackIcon");
            // The current player's action points (a crystal and corruption crystal per slot, 4 slots), their text and the gold view.
            var ap = Go(group, "currentPlayerActionPointsGO", go, false);
            Set(group, "currentPlayerActionPoints", Enumerable.Range(0, 4).Select(i =>
            {
                var slot = Add(UiObj("ActionPoint" + i, ap), "NonVrActionPoint");
                Go(slot, "crystal");
                Go(slot, "corruptionCrystal", null, false);
                return slot;
            }).ToArray());
            Tmp(group, "currentPlayerActionPointsText", ap);
            Tmp(P(group, "currentPlayerGoldView", go, null, false), "goldAmountText");
        }

        /// <summary>NonVrInfoPanelView: name, stats and list texts and panels, the grids, health bar, effect popup and the panel's pivot and scale rects.</summary>
        static void InfoPanel(Component info)
        {
            Set(info, "canvasGroup", Add<CanvasGroup>(info.gameObject));
            Fields(info, "pivotTransform", "scaleTransform", "critPanel", "statusEffectsGrid", "mainGrid", "pieceName", "attackDamageLocalizer", "critAttackDamageLocalizer",
                "moveRangeLocalizer", "abilitiesValues", "immunitiesValues", "immunitiesPanel", "abilitiesPanel", "statusEffectsPanel", "closeButton",
                "abilitiesListScalableCanvas", "immunitiesListScalableCanvas", "background", "nameOnlyBackground", "statsTitle");
            HealthBar(P(info, "healthBar"));
            Fields(P(info, "effectPopup"), "iconImage", "overlayText", "titleText", "descriptionText", "valueHolder", "valueText", "durationIcon", "attackIcon");
            var panel = PrefabRoot("NonVrStatusEffectPanel");
            Add<RectTransform>(panel);
            var c = Add(panel, Ui + "NonVrStatusEffectPanel");
            Fields(c, "statusImage", "overlayText", "statusName", "background", "valueHolder", "valueText", "durationIcon", "attackIcon");
            Prefab(panel);
            Set(info, "statusEffectPanelPrefab", c);
        }

        /// <summary>NonVrPlayerHealthBar: the pivot, the state element groups, fill image, numbers, the armour backgrounds and the minion experience meter (one blank level entry).</summary>
        static void HealthBar(Component bar)
        {
            Fields(bar, "healthBarPivot", "aliveHealthBarElements", "aliveIndependentElements", "downedElements", "deadElements", "healthFillImage", "healthNumbersText",
                "unarmoredBackground", "armorGoneBackground", "armorRemainingBackground", "magicArmorBackground", "magicAndNormalArmorBackground", "magicArmorOverlay",
                "barkArmorBackground", "barkArmorOverlay");
            var meter = P(bar, "minionExperienceMeter");
            Fields(meter, "fillImage", "fillPreviewImage", "defaultFractionText", "currentLevelIcon", "nextLevelIcon", "meterGroup");
            // One level's cosmetics (blank icons, the default effect's colour): GetCosmeticsForLevel falls back to the first entry, and needs one.
            Set(meter, "cosmeticsByLevel", new[] { Entry(Ui + "NonVrFillableMeterMinionExperience+LevelCosmetics") });
        }

        /// <summary>
        /// DesktopTutorialView (found by the onboarding under the global canvas): the children it finds by name (text box with its
        /// text, arrow and check mark; the portrait card's expressions; the image holder; the darkening; the glyph manager) and the
        /// current goal display (DesktopTutorialCurrentGoalDisplay) with its text, headline, image and button.
        /// </summary>
        static GameObject TutorialView()
        {
            var root = PrefabRoot("NonVrTutorialView");
            Add<RectTransform>(root);
            var tutorial = Add(root, "Onboarding.DesktopTutorialView");
            var textBox = UiObj("Textbox", root);
            Text(textBox, "Text");
            UiObj("NextArrow", textBox, false);
            UiObj("Checkmark", textBox, false);
            var card = UiObj("Card", UiObj("CharacterPortrait", root));
            foreach (var e in new[] { "ExpressionDefault", "ExpressionOuch", "ExpressionYaay" }) UiObj(e, card);
            Add<Image>(UiObj("ImageSprite", UiObj("ImageHolder", root)));
            UiObj("DarkenBackground", root);
            var glyphs = Add(UiObj("GlyphManager", root), Ui + "DesktopTutorialGlyphManager");
            var goal = Add(UiObj("CurrentGoal", root), "Boardgame.NonVR.DesktopTutorialCurrentGoalDisplay");
            Set(goal, "glyphManager", glyphs);
            Fields(goal, "textLocalizer", "headline", "image", "gamepadControlPrompts");
            Btn(goal, "button", goal.gameObject, true);
            // The skip prompt (hold the skip key), the exit button and the hidden gamepad notice; the skip view under the view.
            Fields(P(tutorial, "skipOnboardingInfo"), "canvasGroup", "holdButtonToLeaveLocalizedText");
            P(tutorial, "gamepadDisconnectPopup", null, null, false);
            Btn(tutorial, "exitTutorialButton", root, true);
            Fields(Add(UiObj("SkipOnboarding", root), "Boardgame.Onboarding.SkipOnboardingView"), "canvasGroup", "skipPromptText", "skipProcessText", "buttonCancel");
            return UiPrefab(root);
        }

        /// <summary>NonVrHudBackView: the pause button.</summary>
        static GameObject HudBackView()
        {
            var root = PrefabRoot("NonVrHudBackView");
            Add<RectTransform>(root);
            Btn(Add(root, Ui + "NonVrHudBackView"), "pauseButton", root);
            return UiPrefab(root);
        }

        /// <summary>The FPS readout (FPSView, which GlobalCanvasSystem and the camera and graphics systems look up): its texts, background and view.</summary>
        static GameObject FpsView()
        {
            var root = PrefabRoot("NonVrFpsView");
            Add<RectTransform>(root);
            var fps = Add(root, Ui + "FPSView");
            var view = Go(fps, "view", root);
            Tmp(fps, "fpsValue", view);
            Tmp(fps, "fpsTitle", view);
            P(fps, "background", view);
            return Prefab(root);
        }

        /// <summary>
        /// NonVrWinScreenView: the play-again and main menu buttons of both pages, the podium page (the player party portraits, a podium per
        /// player slot with its name texts and figure spot), the progression page, the host and skirmish setup panels (with
        /// the skirmish replay texts and panels), the demo complete view (hidden), and the selectors of both pages.
        /// </summary>
        static GameObject WinScreenView()
        {
            var root = PrefabRoot("NonVrWinScreenView");
            Add<RectTransform>(root);
            var view = Add(root, Ui + "NonVrWinScreenView");
            var baseView = Go(view, "winscreenBaseView", root);
            var podiums = Go(view, "winscreenViewPodiumsState", baseView);
            var progression = Go(view, "winscreenViewProgressionState", baseView, false);
            foreach (var f in new[] { "titleText", "floorDescriptionText", "floorText", "playerNameText", "earnedXPText" }) Tmp(view, f, podiums);
            var playAgain = Btn(view, "showPlayAgainButton", baseView, true);
            Btn(view, "mainMenuButton", baseView, true);
            Btn(view, "podiumsViewContinueButton", podiums, true);
            Set(view, "defaultSelector", Selector(podiums, playAgain));
            var progressionContinue = Button(progression, "progressionContinueButton", true);
            Set(view, "defaultProgressionSelector", Selector(progression, progressionContinue));
            var bar = P(view, "progressBarController", progression, Ui + "NonVrProgressBarController");
            ProgressBar(bar);
            foreach (var b in new[] { "leftProgressButton", "rightProgressButton" }) Btn(bar, b, bar.gameObject);
            var equip = Go(bar, "equipPage", null, false);
            Btn(bar, "equipButton", equip, true);
            foreach (var f in new[] { "equipTitleLocalizer", "equipDescriptionLocalizer", "equipImage" }) P(bar, f, equip);
            Set(bar, "defaultSelector", Selector(bar.gameObject, Btn(bar, "cancelEquipButton", equip, true)));
            Go(view, "gamePadPrompts", root, false);
            Go(view, "gameSetupBackground", root, false);
            PlayerParty(view, "playerParty", podiums);
            Set(view, "podiums", Enumerable.Range(0, 4).Select(i =>
            {
                var podium = Add(UiObj("Podium" + i, podiums), "Boardgame.NonVR.NonVRWinScreenPodium");
                Fields(podium, "pieceNameText", "playerNameText");
                Part(podium, "spawnSpot");
                return podium;
            }).ToArray());
            Go(view, "hostGameViewHolder", root, false);
            Go(view, "skirmishViewHolder", root, false);
            // The skirmish setup panel is the lobby menu's own (NonVrSkirmishSetupViewController), on the win screen's field.
            Lobby.SkirmishSetup(view, (GameObject)Get(view, "skirmishViewHolder"));
            foreach (var (holder, kind) in new[] { ("hostGameViewHolder", "Host"), ("skirmishViewHolder", "Skirmish") })
            {
                Btn(view, "playAgainButton" + kind, (GameObject)Get(view, holder), true);
                Btn(view, "backButton" + kind, (GameObject)Get(view, holder), true);
            }
            // The skirmish replay settings the post-game controller writes (adventure, player count and hero texts, hero labels, panels).
            var skirmish = (GameObject)Get(view, "skirmishViewHolder");
            foreach (var f in new[] { "adventureText", "skirmishAdventureText", "skirmishPlayersText", "selectedHero2Text", "selectedHero3Text", "selectedHero4Text" }) Tmp(view, f, skirmish);
            Set(view, "skirmishHeroesLabels", Enumerable.Range(2, 3).Select(i => UiObj("SkirmishHero" + i + "Label", skirmish)).ToArray());
            foreach (var b in new[] { "adventureDownButtonSkirmish", "adventureUpButtonSkirmish" }) Btn(view, b, skirmish, true);
            Go(view, "playAgainScreen", root, false);
            Go(view, "skirmishSettings", skirmish, false);
            var demo = P(view, "demoCompleteView", root, null, false);
            foreach (var b in new[] { "previousPageButton", "nextPageButton", "leaveGameButton" }) Btn(demo, b, demo.gameObject, true);
            var host = P(view, "hostSetupView", (GameObject)Get(view, "hostGameViewHolder"), Ui + "NonVrMultiplayerSetupViewController");
            var leaflets = Go(host, "adventureLeafletHolder");
            Set(host, "defaultSelector", Selector(host.gameObject, Btn(host, "advancePageButton", leaflets, true)));
            return UiPrefab(root);
        }

        /// <summary>
        /// NonVrProgressBarController: the moving XP text, indicator and arrows, the XP mask, rank texts, unlock effect, the equip
        /// page's texts and image, and the rank cards (NonVrWinScreenCosmeticCard, 5): rank elements and texts, rank images,
        /// empty slot and the cosmetic card (category images, concealed overlay, unlock animator, its cosmetic item).
        /// </summary>
        static void ProgressBar(Component bar)
        {
            Fields(bar, "movingXPText", "movingXPIndicator", "movingXPLeftArrow", "movingXPRightArrow", "xpMask", "rankText", "rankDescriptionLocalizedText", "unlockVFX");
            var cards = UiObj("RankCards", bar.gameObject);
            Set(bar, "winScreenCosmeticCards", Enumerable.Range(0, 5).Select(i =>
            {
                var slot = Add(UiObj("RankCard" + i, cards), Ui + "NonVrWinScreenCosmeticCard");
                var rank = Go(slot, "rankElements");
                Tmp(slot, "rankText", rank);
                Loc(slot, "xpLocalizedText", rank);
                Fields(slot, "lockedRank", "unlockedRank");
                Go(slot, "emptySlot", null, false);
                var card = P(slot, "card");
                var single = Go(card, "categoryImageHolderSingle");
                P(card, "categoryImageSingle", single);
                P(card, "categoryImageDouble");
                Go(card, "concealedOverlay");
                Set(card, "unlockAnimator", Add<Animator>(card.gameObject));
                Set(card, "cosmeticItem", CosmeticTileParts(UiObj("cosmeticItem", card.gameObject), Ui + "Cosmetics.NonVrCosmeticItem"));
                return slot;
            }).ToArray());
        }

        /// <summary>NonVrPlayerPartyView: the portrait frames row with its layout group, and the portrait popup with its controller.</summary>
        public static Component PlayerParty(Component owner, string field, GameObject parent)
        {
            var party = P(owner, field, parent);
            var go = party.gameObject;
            Set(party, "partyLayoutGroup", Add<HorizontalLayoutGroup>(go));
            P(party, "metalBarImage", go);
            // The frames stay hidden until the party view shows a player in them.
            Set(party, "playerFrames", Enumerable.Range(1, 4).Select(i => PlayerFrame(UiObj("PlayerFrame" + i, go, false), Ui + "NonVrPlayerFrameSimple")).ToArray());
            Set(party, "portraitPopup", Get(PortraitPopup(party, go), "portraitPopup"));
            P(party, "partyViewControlPrompt", go);
            return party;
        }

        /// <summary>The owner's NonVrPortraitPopupController and the popup it shows (player name, mute, unmute and kick buttons, icons, prompt switcher).</summary>
        static Component PortraitPopup(Component owner, GameObject parent)
        {
            var controller = P(owner, "portraitPopupController", parent);
            var popup = P(controller, "portraitPopup", parent);
            var elements = Go(popup, "popupElements", null, false);
            Tmp(popup, "playerNameText", elements);
            foreach (var b in new[] { "muteButton", "unmuteButton", "kickButton" }) Btn(popup, b, elements, true);
            P(popup, "muteMicIconSwapper", elements);
            P(popup, "unmuteMicIconSwapper", elements);
            Fields(P(popup, "selectControlPromptSwitcher", elements), "object1", "object2");
            return controller;
        }

        /// <summary>
        /// A portrait frame (NonVrPlayerFrameSimple, or NonVrGroupFrame with its glow, health bar, status grid and turn arrow
        /// target): the portrait (colour, character image, markers), hover tracker, mute button and voice icons.
        /// </summary>
        static Component PlayerFrame(GameObject go, string type)
        {
            var frame = Add(go, type);
            var portrait = P(frame, "portrait", go);
            P(portrait, "playerColor");
            Set(portrait, "playerColorImages", new[] { Get(portrait, "playerColor") });
            P(portrait, "characterPortrait");
            Go(portrait, "notChosen");
            Go(portrait, "playerCheck", null, false);
            P(frame, "portraitHoverTracker", go);
            Btn(frame, "muteToggleButton", go);
            foreach (var f in new[] { "voiceIconUnmutedImage", "voiceIconMutedImage", "voiceIndicatorImage" }) P(frame, f, go);
            foreach (var f in new[] { "mutedMicIconSwapper", "unmutedMicIconSwapper" })
                Set(P(frame, f, go), "images", new[] { Get(frame, f.StartsWith("muted") ? "voiceIconMutedImage" : "voiceIconUnmutedImage") });
            if (type.EndsWith("NonVrGroupFrame"))
            {
                Fields(frame, "glowImage", "statusEffectsGrid", "turnMeterArrowTargetImage");
                HealthBar(P(frame, "healthBar"));
                Set(frame, "statusEffectPrefab", StatusEffectIcon());
            }
            return frame;
        }

        /// <summary>A party frame's status effect icon prefab (NonVrStatusEffectIcon): its icon image and value text.</summary>
        static GameObject StatusEffectIcon()
        {
            var root = PrefabRoot("GroupFrameStatusEffect");
            Add<RectTransform>(root);
            Fields(Add(root, Ui + "NonVrStatusEffectIcon"), "iconImage", "valueText");
            return Prefab(root);
        }

        /// <summary>
        /// NonVrKickPlayerDialog: the main dialog (player name; kick, kick and ban, report and cancel buttons) and the
        /// report pages (a button per report type; sending; sent with its close button), each page with its selector.
        /// </summary>
        static GameObject KickPlayerDialog()
        {
            var root = PrefabRoot("NonVrKickPlayerDialog");
            Add<RectTransform>(root);
            var d = Add(root, Ui + "NonVrKickPlayerDialog");
            var main = Go(d, "dialogMainView", root);
            Loc(d, "playerNameMainView", main);
            var kick = Btn(d, "kickButton", main, true);
            Btn(d, "kickAndBanButton", main, true);
            Btn(d, "reportUserButton", main, true);
            Btn(d, "cancelButton", main, true);
            Set(d, "defaultSelectionMainView", Selector(main, kick));
            var all = Go(d, "dialogReportUserViewAll", root, false);
            Loc(d, "playerNameReportView", all);
            var select = Go(d, "dialogReportUserViewMain", all);
            var reportType = Type("Boardgame.Networking.UserReportType");
            var buttons = Enum.GetNames(reportType).Select(n => (n, b: Button(select, n + "ReportButton", true))).ToList();
            Set(d, "userReportButtons", buttons.Select(x => Entry(Ui + "NonVrKickPlayerDialog+UserReportButtonsArray", ("reportType", x.n), ("button", x.b))).ToArray());
            Set(d, "defaultSelectionUserReportView", Selector(select, buttons.Select(x => x.b).FirstOrDefault()));
            Go(d, "dialogReportUserViewSending", all, false);
            var sent = Go(d, "dialogReportUserViewSend", all, false);
            Set(d, "defaultSelectionUserReportSendView", Selector(sent, Btn(d, "reportSendCloseButton", sent, true)));
            return UiPrefab(root);
        }
    }
}
