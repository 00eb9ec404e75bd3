// Engine run-time part (the VR lobby menu prefab): AnimatedLobbyMenuView and LobbyMenuController with a 3D button for every button id.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using static Player.Build;
using Object = UnityEngine.Object;

namespace Player
{
    public static class VrLobbyMenu
    {
        static int s_Buttons;
        const string Menu = "Boardgame.Ui.LobbyMenu.";

        /// <summary>
        /// The menu the VR lobby puts in front of the player: the view's serialized parts (texts, animators, selection
        /// effects, ...) as blank children, and one LobbyMenuButton (a ClickableButton on a box collider the laser hits)
        /// for each LobbyMenu.ButtonId, named after the id ("SinglePlayer", "ConfirmSkirmishButton", ...), laid out in a
        /// grid on the menu's plane. The buttons sit on the root, so each can be pressed whatever page is shown.
        /// </summary>
        public static GameObject Prefab()
        {
            var root = PrefabRoot("VrLobbyMenu");
            var view = Add(root, Menu + "AnimatedLobbyMenuView");
            Add(root, Menu + "LobbyMenuController");
            var parts = Obj("Parts", root);
            FillParts(view, parts, 6);
            var sideButtons = (Component)Get(view, "sideButtons");
            FillParts(sideButtons, sideButtons.gameObject, 1);

            // The news page shown over the menu (NewsFlashView), hidden until news are opened.
            FillParts(Add(Obj("NewsFlash", root, false), "NewsFlash.NewsFlashView"), null, 1);

            var ids = Enum.GetValues(Type(Menu + "LobbyMenu+ButtonId"));
            int i = 0;
            foreach (var id in ids)
            {
                var go = Obj(id.ToString(), root);
                go.transform.localPosition = new Vector3(-1f + (i % 9) * 0.25f, 0.8f - (i / 9) * 0.12f, 0f);
                Add<BoxCollider>(go).size = new Vector3(0.2f, 0.08f, 0.02f);
                Add<TMPro.TextMeshPro>(Obj("Text", go));
                Add(go, "ClickableButton");
                Set(Add(go, Menu + "LobbyMenuButton"), "buttonId", id);
                i++;
            }
            // The animated buttons (AnimatedButton) play their states on the Animator beside them.
            foreach (var c in root.GetComponentsInChildren(Type("Boardgame.Ui.AnimatedButton"), true)) Add<Animator>(c.gameObject);
            return Build.Prefab(root);
        }

        /// <summary>
        /// Each serialized field of an engine-object type that holds nothing gets a blank child part (arrays: count parts);
        /// the game's own components made so get their parts the same way, three levels down. Buttons are
        /// spread out on a grid, so the laser can tell them apart.
        /// </summary>
        public static void FillParts(Component owner, GameObject parent, int count, int depth = 0)
        {
            if (owner == null) return;
            for (var t = owner.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsPublic == false && f.GetCustomAttribute<SerializeField>() == null) continue;
                    var ft = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType;
                    // Abstract fields take the 3D kind the VR views use: text meshes, the VR progress bar.
                    if (ft == typeof(TMPro.TMP_Text)) ft = typeof(TMPro.TextMeshPro);
                    if (ft.Name == "ProgressBarControllerBase") ft = Type("ProgressBarController");
                    if (ft.Name == "BasePlayerPartyView") ft = Type("VrPlayerPartyShopView");
                    if (!(typeof(Component).IsAssignableFrom(ft) || ft == typeof(GameObject)) || ft.IsAbstract) continue;
                    var value = f.GetValue(owner);
                    if (value != null && !(value is Array a && a.Length == 0)) continue;
                    var items = Enumerable.Range(0, f.FieldType.IsArray ? count : 1).Select(n =>
                    {
                        var go = Obj(f.Name + (f.FieldType.IsArray ? n.ToString() : ""), parent ?? owner.gameObject);
                        if (ft == typeof(GameObject)) return (object)go;
                        var c = go.GetComponent(ft) ?? go.AddComponent(ft);
                        Fill(c);
                        // A button is pressed by the laser hitting its collider.
                        if (ft.Name == "ClickableButton")
                        {
                            go.AddComponent<BoxCollider>().size = new Vector3(0.2f, 0.08f, 0.02f);
                            go.transform.localPosition = new Vector3(0.25f * (s_Buttons % 8), 0.12f * (s_Buttons / 8 % 8) + 0.5f, 0f);
                            s_Buttons++;
                        }
                        if (depth < 3 && ft.Assembly == Game) FillParts(c, go, count, depth + 1);
                        return c;
                    }).ToList();
                    Set(owner, f.Name, f.FieldType.IsArray ? items : items[0]);
                }
        }
    }
}
