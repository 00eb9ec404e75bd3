// Engine run-time part (the common registry): the prefabs and engine assets the CommonRegistry data asset names.
using System.Collections;
using UnityEngine;
using static Player.Build;

namespace Player
{
    public static class Registry
    {
        /// <summary>
        /// Prefabs and engine assets src/GameData/CommonRegistry.json names, each holding what the game's code reads on it
        /// (art is blank: materials without a shader, 1x1 sprites). The card shop configuration container gets its configs.
        /// </summary>
        public static void RegisterPrefabs()
        {
            GameData.Built["LobbyBounds"] = () => Prefab("LobbyBounds", "Boardgame.LobbyBounds");
            GameData.Built["OutOfBoundsNotification"] = OutOfBoundsNotification;
            GameData.Built["AmbientEventProvider"] = () => Prefab("AmbientEventProvider", "Boardgame.AmbientEvents.AmbientEventProvider");
            GameData.Built["NotificationPrompt"] = NotificationPrompt;
            GameData.Built["CameraMessageText"] = CameraMessageText;
            GameData.Built["TileHighlight"] = TileHighlight;
            GameData.Built["CardArtSpriteRenderer"] = () => { var quad = PrefabRoot("CardArt"); Add<SpriteRenderer>(quad); return Prefab(quad); };
            GameData.Built["Card"] = Card;
            GameData.Built["DebugDisplayTile"] = DebugDisplayTile;
            GameData.Built["ModdingMenu"] = ModdingMenu;
            foreach (var name in new[] { "PieceGhostMaterial", "OutlineMaterialInteractable", "OutlineMaterialEnemy" })
                GameData.Built[name] = () => Blank(name);
            foreach (var name in new[] { "FallbackCardIcon", "CardIconDice", "CardIconReplenishable" })
                GameData.Built[name] = () => Icon(name);
            // The base font the news flash makes its font assets from (no font file: a blank font).
            GameData.Built["NewsFlashBaseFont"] = () => new Font("NewsFlashBaseFont");

            // The container's entries point at the configuration assets named by their game type (CardShopConfiguration_TYPE).
            if (GameData.Find("CardShopConfigurationContainer") is Object container && Get(container, "entries") is IList entries)
                for (int i = 0; i < entries.Count; i++)
                {
                    var entry = entries[i];
                    Set(entry, "config", GameData.Find("CardShopConfiguration_" + Get(entry, "gameConfigType")));
                    entries[i] = entry;
                }
        }


        static Sprite Icon(string name)
        {
            var sprite = Sprite.Create(new Texture2D(1, 1) { name = name }, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
            sprite.name = name;
            return sprite;
        }

        /// <summary>
        /// The installed mods board (ModdingMenuReferences): the installed count and page texts, one row of name, author and
        /// version texts for each of the three mods a page shows, and the previous and next page buttons.
        /// </summary>
        static Component ModdingMenu()
        {
            var root = PrefabRoot("ModdingMenu");
            var menu = Add(root, "ModdingMenuReferences");
            Parts(menu, "numberOfModsInstalledText", "pageNumberText", "previousPageButton", "nextPageButton");
            var rows = new System.Collections.Generic.List<object>();
            for (int i = 0; i < 3; i++)
            {
                var row = Obj("Mod" + i, root);
                var info = System.Activator.CreateInstance(Type("ModdingMenuReferences+ModMenuInformation"));
                foreach (var field in new[] { "name", "author", "version" }) Set(info, field, Add<TMPro.TextMeshPro>(Obj(field, row)));
                rows.Add(info);
            }
            Set(menu, "modsReferences", rows);
            Prefab(root);
            return menu;
        }

        /// <summary>The out-of-bounds countdown notice (OutOfBoundsController): a localized text somewhere below its root.</summary>
        static GameObject OutOfBoundsNotification()
        {
            var root = PrefabRoot("OutOfBoundsNotification");
            var text = Obj("Text", root);
            Add<TMPro.TextMeshPro>(text);
            Add<Fidelity.Localization.LocalizedText>(text);
            return Prefab(root);
        }

        /// <summary>The floating prompt (NotificationPromptController): its visuals and, in them, the localized text with its TextMeshPro; no button layouts.</summary>
        static Component NotificationPrompt()
        {
            var root = PrefabRoot("NotificationPrompt");
            var prompt = Add(root, "Boardgame.Ui.NotificationPromptController");
            var visuals = (GameObject)Part(prompt, "visuals");
            var text = Part(prompt, "text", null, visuals) as Component;
            Add<TMPro.TextMeshPro>(text.gameObject);
            Prefab(root);
            return prompt;
        }

        /// <summary>
        /// The message text in front of the camera (UiMessageText): a canvas with its CanvasGroup and TextMeshProUGUI, and the
        /// debug markers Near, Far and Hit; the text sits between 5 and 15 units (at avatar scale 30) in front of the camera.
        /// </summary>
        static GameObject CameraMessageText()
        {
            var root = PrefabRoot("CameraMessageText");
            var message = Add(root, "UiMessageText");
            Set(message, "minDist", 5f);
            Set(message, "maxDist", 15f);
            var canvas = Obj("Canvas", root);
            Add<Canvas>(canvas);
            Add<CanvasGroup>(canvas);
            Add<TMPro.TextMeshProUGUI>(Obj("Text", canvas));
            foreach (var marker in new[] { "Near", "Far", "Hit" }) Obj(marker, root);
            return Prefab(root);
        }

        /// <summary>
        /// The tile highlight (TileHighlight): the move tile it copies for its layer mesh (mesh filter and renderer), one blank
        /// material per highlight layer, and its TileMarkers with a prefab per marker type.
        /// </summary>
        static Component TileHighlight()
        {
            var root = PrefabRoot("TileHighlight");
            var highlight = Add(root, "Boardgame.Ui.TileHighlight");
            var tile = PrefabRoot("MoveTile");
            Add<MeshFilter>(tile);
            Add<MeshRenderer>(tile);
            Set(highlight, "moveTile", Prefab(tile));
            foreach (var m in new[] { "moveMaterial", "moveOriginMaterial", "interactMaterial", "attackMaterial", "abilityRangeMaterial",
                         "areaOfAffectMaterial", "npcInteractionMaterial", "elvenKingShockwaveMaterial" })
                Set(highlight, m, Blank(m));
            var markers = Part(highlight, "tileMarkers") as Component;
            foreach (var m in new[] { "movementMarker", "movementOriginMarker", "combatMarker", "interactMarker", "reviveMarker", "unavailableMarker" })
                Set(markers, m, Prefab(PrefabRoot(m)));
            Prefab(root);
            return highlight;
        }

        /// <summary>
        /// The 3D card (Card.BuildCard and CardUI): Grabbable with its collider, CardUI with the card and AP icon renderers and
        /// the normal and special materials; Canvas with the icon, headline, stats and AP cost texts, the overlays, the icon
        /// slots, cancel and trash; the selected glow, the put-back outline, and the target pointer line.
        /// </summary>
        static GameObject Card()
        {
            var root = PrefabRoot("Card");
            Add<BoxCollider>(root);
            Add(root, "Prototyping.Grabbable");
            var ui = Add(root, "Boardgame.Cards.CardUI");
            Set(ui, "normalMat", Blank("CardNormal"));
            Set(ui, "specialMat", Blank("CardSpecial"));
            Set(ui, "cardRenderer", Add<MeshRenderer>(Obj("CardMesh", root)));
            Set(ui, "apIcon", Add<MeshRenderer>(Obj("APIcon", root)));

            var canvas = Obj("Canvas", root);
            Add<Canvas>(canvas);
            Add<UnityEngine.UI.Image>(Obj("Icon", canvas));
            foreach (var name in new[] { "Headline(Mesh)", "Stats(Mesh)" })
            {
                var text = Obj(name, canvas);
                Add<TMPro.TextMeshPro>(text);
                Add<Fidelity.Localization.LocalizedText>(text);
            }
            Add<TMPro.TextMeshPro>(Obj("APCost(Mesh)", canvas));
            foreach (var name in new[] { "ReplenishingOverlay", "DisabledOverlay", "Cancel", "Trash" }) Obj(name, canvas);
            var icons = Obj("Icons", canvas);
            for (int i = 0; i < 3; i++) Add<UnityEngine.UI.Image>(Obj("IconSlot" + i, icons));

            Obj("BackGroundGlow", root);
            Add<MeshRenderer>(Obj("PutBackOutline", root));
            var pointer = Obj("TargetPointer", root);
            Add<LineRenderer>(pointer);
            Add(pointer, "CardTargetPointer");
            return Prefab(root);
        }

        /// <summary>The debug cube the console's measureTile spawns (DebugDisplayTile): a Grabbable and the text Canvas/Text.</summary>
        static GameObject DebugDisplayTile()
        {
            var root = PrefabRoot("DebugDisplayTile");
            Add(root, "Prototyping.Grabbable");
            Add(root, "DebugDisplayTile");
            var canvas = Obj("Canvas", root);
            Add<Canvas>(canvas);
            Add<TMPro.TextMeshProUGUI>(Obj("Text", canvas));
            return Prefab(root);
        }
    }
}
