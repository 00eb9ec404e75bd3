// Engine run-time part (the hand menu): the HandMenuView prefab HandMenuController instantiates, with its pages and popups.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static Player.Build;
using Object = UnityEngine.Object;

namespace Player
{
    public static class HandMenu
    {
        const string Ui = "Boardgame.Ui.", Button = "ClickableButton", Tmp = "TMPro.TextMeshPro", Loc = "Fidelity.Localization.LocalizedText";

        /// <summary>
        /// The hand menu (HandMenuView, config with class defaults): the header texts; the side buttons (ClickableButton with
        /// AnimatedButton, one per page, in page order: party, shop, settings, help, progression); the exit, show cards and
        /// concede buttons; the pages (only the first active, as Initialize leaves them) and the exit and kick popups.
        /// </summary>
        public static GameObject Prefab()
        {
            var root = PrefabRoot("HandMenu");
            var view = Add(root, "HandMenuView");
            Set(view, "config", Asset("HandMenuConfig"));

            var header = Obj("Header", root);
            foreach (var f in new[] { "pageTitleText", "nameText", "rankText", "rankDescription", "floorText", "floorDescription" }) Part(view, f, null, header);

            var side = Obj("SideButtons", root);
            var tabs = new[] { "Party", "Shop", "Settings", "Help", "Progress" }.Select(t => SideButton(side, t + "TabButton")).ToList();
            Set(view, "sideButtons", tabs);
            Set(view, "helpButton", tabs[3]);
            Set(view, "progressButton", tabs[4]);

            var bottom = Obj("BottomButtons", root);
            Btn(view, "exitButton", "ExitButton", bottom);
            Btn(view, "showCardsButton", "ShowCardsButton", bottom);
            Btn(view, "concedeButton", "ConcedeButton", bottom);

            var pages = Obj("Pages", root);
            var player = Obj("PlayerPage", pages);
            var shop = Obj("ShopPage", pages, false);
            var settings = Obj("SettingsPage", pages, false);
            var help = Obj("HelpPage", pages, false);
            var progression = Obj("ProgressionPage", pages, false);
            Set(view, "pages", new[] { player, shop, settings, help, progression });
            PlayerPage(view, player);
            SettingsPage(view, settings);
            HelpPage(view, help);
            ProgressionPage(view, progression);

            var exit = Go(Part(view, "exitPage", null, root, false));
            var exitView = Add(exit, Ui + "ExitPageView");
            Set(view, "exitPageView", exitView);
            Btn(exitView, "acceptExitButton", "AcceptExitButton");
            Btn(exitView, "rejectExitButton", "RejectExitButton");
            KickPage(view, Go(Part(view, "kickPage", null, root, false)));
            return Build.Prefab(root);
        }

        /// <summary>A ClickableButton on the field's child, renamed for `!click` when a name is given.</summary>
        static Component Btn(Component owner, string field, string name = null, GameObject parent = null)
        {
            var button = Part(owner, field, null, parent) as Component;
            if (name != null) button.gameObject.name = name;
            return button;
        }

        /// <summary>A side button: ClickableButton with the AnimatedButton (and its Animator) the view selects.</summary>
        static Component SideButton(GameObject parent, string name)
        {
            var go = Obj(name, parent);
            Add<Animator>(go);
            Add(go, Ui + "AnimatedButton");
            return Add(go, Button);
        }

        /// <summary>A localized 3D text (LocalizedText with its TextMeshPro) on the field.</summary>
        static Component Localized(Component owner, string field, GameObject parent = null)
        {
            var loc = Part(owner, field, Loc, parent) as Component;
            Add<TMPro.TextMeshPro>(loc.gameObject);
            return loc;
        }

        /// <summary>
        /// The party page (PlayerPageView): a HandMenuPlayerInfo per player slot, each with its name and gold texts, the
        /// mute button (with its ToggleButtonVisualisation and on/off states), the kick button with its highlight and
        /// disabled look, six status effect icons, the action point crystals (three) and the corruption point, the four
        /// health bars and the voice indicator.
        /// </summary>
        static void PlayerPage(Component view, GameObject page)
        {
            var pageView = Add(page, "PlayerPageView");
            Set(view, "playerPage", pageView);
            var point = PrefabRoot("Point");
            Add(point, Ui + "PointUI");
            Build.Prefab(point);
            var infos = new List<Component>();
            for (int i = 0; i < 4; i++)
            {
                var info = Add(Obj("PlayerInfo" + i, page), "HandMenuPlayerInfo");
                Part(info, "playerNameText");
                Part(info, "goldText");
                var mute = Btn(info, "muteButton", "MuteButton" + i);
                var toggle = Add(mute.gameObject, Ui + "ToggleButtonVisualisation");
                Set(info, "muteButtonToggle", toggle);
                Part(toggle, "onState");
                Part(toggle, "offState");
                Btn(info, "kickButton", "KickButton" + i);
                Part(info, "kickButtonHighlight");
                Part(info, "kickButtonDisable");
                var status = Obj("statusEffects", info.gameObject);
                Set(info, "statusEffects", Enumerable.Range(0, 6).Select(s => Add<SpriteRenderer>(Obj("StatusEffect" + s, status))).ToList());
                var ap = Obj("APList", info.gameObject);
                Set(info, "APList", Enumerable.Range(0, 3).Select(a => Crystal(Obj("AP" + a, ap))).ToList());
                Set(info, "corruptionAP", Crystal(Obj("corruptionAP", info.gameObject)));
                HealthBar(Part(info, "healthBarUI") as Component, point, false, false);
                HealthBar(Part(info, "healthBarArmoredUI") as Component, point, true, false);
                HealthBar(Part(info, "healthBarMagicUI") as Component, point, false, true);
                HealthBar(Part(info, "healthBarArmoredMagicUI") as Component, point, true, true, true);
                Part(info, "voiceIndicatorImage");
                infos.Add(info);
            }
            Set(pageView, "playerInfos", infos);
        }

        /// <summary>An action point (ActionPoint3dUI) with the crystal it shows and hides.</summary>
        static Component Crystal(GameObject go)
        {
            var ap = Add(go, Ui + "ActionPoint3dUI");
            Part(ap, "crystal");
            return ap;
        }

        /// <summary>
        /// A 3D health bar's children, as its Initialize finds them: "left", "bar", "right", "healthText/text" (TextMeshPro),
        /// "remainingHealthSprite" (SpriteRenderer); armor points "right/armorPoints" and magic armor points
        /// "SongOFResillenceBar/magicArmorPoints" (PointUIController with the point prefab); meshes: "left|bar|right/renderer"
        /// and "arrow" (MeshFilter).
        /// </summary>
        static void HealthBar(Component bar, GameObject point, bool armor, bool magic, bool meshes = false)
        {
            var go = bar.gameObject;
            var parts = new[] { "left", "bar", "right" }.Select(n => Obj(n, go)).ToArray();
            Add<TMPro.TextMeshPro>(Obj("text", Obj("healthText", go)));
            Add<SpriteRenderer>(Obj("remainingHealthSprite", go));
            if (armor) Set(Add(Obj("armorPoints", parts[2]), Ui + "PointUIController"), "pointPrefab", point);
            if (magic) Set(Add(Obj("magicArmorPoints", Obj("SongOFResillenceBar", go)), Ui + "PointUIController"), "pointPrefab", point);
            if (!meshes) return;
            foreach (var p in parts) Add<MeshFilter>(Obj("renderer", p));
            Add<MeshFilter>(Obj("arrow", go));
        }

        /// <summary>
        /// The settings page (HandSettingsPage): header buttons and sub pages (game, audio, other); the game page with restore
        /// defaults, basement, table tilt and privacy rows (value and description texts, previous/next buttons); the audio page
        /// with the volume texts, their increase/decrease buttons and restore defaults; the other page with the vignette row.
        /// </summary>
        static void SettingsPage(Component view, GameObject page)
        {
            var settings = Add(page, "HandSettingsPage");
            Set(view, "settingsPage", settings);
            var headers = Obj("HeaderButtons", page);
            Set(settings, "headerButtons", new[] { "Game", "Audio", "Other" }.Select(h => Add(Obj(h + "SettingsButton", headers), Button)).ToList());
            var game = Obj("GameSettings", page);
            var audio = Obj("AudioSettings", page, false);
            var other = Obj("OtherSettings", page, false);
            Set(settings, "pages", new[] { game, audio, other });

            Btn(settings, "restoreDefaults", "RestoreGameDefaultsButton", game);
            foreach (var f in new[] { "basementVisibilityValueText", "basementDescriptionText", "tableTiltEnabledValueText", "tableDescriptionText" }) Part(settings, f, null, game);
            foreach (var f in new[] { "previousBasementState", "nextBasementState", "previousEnableTableTiltState", "nextEnableTableTiltState" }) Btn(settings, f, null, game);
            var privacy = Go(Part(settings, "privacySetting", null, game));
            foreach (var f in new[] { "privacyValueText", "privacyDescriptionText" }) Part(settings, f, null, privacy);
            foreach (var f in new[] { "previousPrivacyState", "nextPrivacyState" }) Btn(settings, f, null, privacy);

            foreach (var f in new[] { "musicVolumeText", "sfxVolumeText", "voiceChatVolumeText" }) Part(settings, f, null, audio);
            foreach (var f in new[] { "musicIncrease", "musicDecrease", "sfxIncrease", "sfxDecrease", "voiceIncrease", "voiceDecrease" }) Btn(settings, f, null, audio);
            Btn(settings, "resetAudioDefaults", "RestoreAudioDefaultsButton", audio);

            Btn(settings, "resetOtherDefaults", "RestoreOtherDefaultsButton", other);
            foreach (var f in new[] { "vignetteDescriptionText", "vignetteValueText" }) Part(settings, f, null, other);
            foreach (var f in new[] { "previousVignetteState", "nextVignetteState" }) Btn(settings, f, null, other);
        }

        /// <summary>
        /// The help page (HelpPageViewVR): the section buttons group (a button per help category), the navigation group
        /// (previous, next and exit buttons), the page content group (page images, title, main text, which also takes the
        /// glyphs, and page counter) and the section heading (TextMeshPro with its LocalizedText).
        /// </summary>
        static void HelpPage(Component view, GameObject page)
        {
            var help = Add(page, "Boardgame.HelpPageViewVR");
            Set(view, "helpPage", help);
            var sections = Go(Part(help, "sectionButtonGroup"));
            var list = new List<object>();
            foreach (var category in new[] { "Basics", "Cards", "Interfaces", "Controls" })
            {
                var section = Activator.CreateInstance(Type("Boardgame.HelpPageViewVR+VRSectionButton"));
                Set(section, "button", Add(Obj("Help" + category + "Button", sections), Button));
                Set(section, "category", category);
                list.Add(section);
            }
            Set(help, "vrSectionButtons", list);
            var navigation = Go(Part(help, "navigationButtonGroup"));
            Btn(help, "vrLeftButton", "HelpPreviousPageButton", navigation);
            Btn(help, "vrRightButton", "HelpNextPageButton", navigation);
            Btn(help, "vrExitButton", "HelpExitButton", navigation);
            var content = Go(Part(help, "pageContentObjectGroup"));
            foreach (var f in new[] { "pageImageSingle", "pageImageDouble1", "pageImageDouble2" }) Add<SpriteRenderer>(Go(Part(help, f, null, content)));
            Set(help, "helpTextLocalizer", Localized(help, "mainTextLocalizer", content));
            Localized(help, "titleTextLocalizer", content);
            Part(help, "pageCounterText", Tmp, content);
            Add(Go(Part(help, "sectionHeadingText", Tmp)), Loc);
        }

        /// <summary>
        /// The progression page (ProgressionView in the hand menu context): the page arrows and back button, heading and page
        /// number texts, the category cards and item cards (six CosmeticsCard each: sprite, title, button, selected mark) and
        /// the equip page (button, title, description, sprite).
        /// </summary>
        static void ProgressionPage(Component view, GameObject page)
        {
            var progression = Add(page, "ProgressionView");
            Set(progression, "viewContext", "HandMenu");
            Set(view, "progressionView", progression);
            Btn(progression, "leftProgressButton", "ProgressionPreviousButton");
            Btn(progression, "rightProgressButton", "ProgressionNextButton");
            Btn(progression, "backProgressButton", "ProgressionBackButton");
            Part(progression, "heading");
            Part(progression, "numberOfPages");
            foreach (var field in new[] { "menuCards", "cards" })
            {
                var holder = Go(Part(progression, field));
                for (int i = 0; i < 6; i++)
                {
                    var card = Add(Obj("CosmeticsCard" + i, holder), "CosmeticsCard");
                    Part(card, "spriteRenderer");
                    Part(card, "title");
                    Part(card, "button");
                    Part(card, "selected", null, null, false);
                }
            }
            var equip = Go(Part(progression, "equipPage", null, null, false));
            Btn(progression, "equipButton", "EquipButton", equip);
            foreach (var f in new[] { "equipTitle", "equipDescription", "equipSpriteRenderer" }) Part(progression, f, null, equip);
        }

        /// <summary>
        /// The kick popup (KickPlayerPageView): the main view (player name, cancel, kick, kick and ban and report buttons, the
        /// kick buttons' off states) and the report views (player name, a button per report type, the sending and sent views
        /// with the close button).
        /// </summary>
        static void KickPage(Component view, GameObject page)
        {
            var kick = Add(page, "KickPlayerPageView");
            Set(view, "KickPlayerPageView", kick);
            var main = Go(Part(kick, "mainView"));
            Localized(kick, "userNameTextMainView", main);
            Btn(kick, "cancelButton", "KickCancelButton", main);
            Btn(kick, "kickButton", "KickPlayerButton", main);
            Btn(kick, "kickAndBanButton", "KickAndBanButton", main);
            Btn(kick, "reportUserButton", "ReportUserButton", main);
            Part(kick, "kickButtonOffState", null, main);
            Part(kick, "kickAndBanButtonOffState", null, main);
            var report = Go(Part(kick, "reportUserViewAll", null, null, false));
            Localized(kick, "userNameTextReportView", report);
            var select = Go(Part(kick, "reportUserViewMain", null, report));
            var buttons = new List<object>();
            foreach (var type in Enum.GetNames(Type("Boardgame.Networking.UserReportType")))
            {
                var entry = Activator.CreateInstance(Type("KickPlayerPageView+UserReportButtonsArray"));
                Set(entry, "reportType", type);
                Set(entry, "button", Add(Obj("Report" + type + "Button", select), Button));
                buttons.Add(entry);
            }
            Set(kick, "userReportButtons", buttons);
            Part(kick, "reportUserViewSending", null, report, false);
            var sent = Go(Part(kick, "reportUserViewSend", null, report, false));
            Btn(kick, "reportSendCloseButton", "ReportSentCloseButton", sent);
        }
    }
}
