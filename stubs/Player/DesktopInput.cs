// Engine run-time part (the desktop input prefab): the NonVrInput object with its PlayerInput and the input action asset, built in code.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using static Player.Build;

namespace Player
{
    /// <summary>
    /// The action asset holds the maps and actions that UnityInputProvider looks up by name, with the keyboard and mouse
    /// bindings of the menus and the console; the gamepad stick bindings come first, at the indexes UnityInputProvider overrides (1 is the mouse).
    /// </summary>
    public static class DesktopInput
    {
        // map -> (action, kind, interactions, keyboard/mouse bindings); a binding "2DVector|up=PATH|down=PATH|..." is a composite and its parts
        static readonly Dictionary<string, (string action, InputActionType type, string interactions, string[] bindings)[]> s_Maps = new Dictionary<string, (string, InputActionType, string, string[])[]>
        {
            ["Gameplay_Common"] = new[]
            {
                A("LookFromAvatarHold"), A("LookFromAvatarToggle", "<Gamepad>/rightStickPress"), A("CommonSubmit", "<Keyboard>/enter"), A("CommonCancel", "<Keyboard>/escape"),
                A("NextCardHand"), A("PreviousCardHand"), V("MoveTileHover", "<Gamepad>/leftStick"), A("SwitchDrawMode"), A("SkipTutorial"),
            },
            ["FocusCamera"] = new[]
            {
                V("Move", "<Gamepad>/leftStick"), V("MouseMove", "<Mouse>/delta"), A("EnableMouseMove", "<Mouse>/middleButton"), V("Rotate", "<Gamepad>/rightStick/x"), V("RotateMouse", "<Mouse>/delta/x"),
                A("EnableRotateMouse", "<Mouse>/rightButton"), V("Distance", "<Gamepad>/rightStick/y", "<Mouse>/scroll/y"), V("UpDown"), A("NextTarget"), A("PreviousTarget"),
                A("RefocusTarget"), A("SwitchBehaviour"), A("SlowDownInput", "<Keyboard>/leftShift"),
                A("HeroSlot1", "<Keyboard>/1"), A("HeroSlot2", "<Keyboard>/2"), A("HeroSlot3", "<Keyboard>/3"), A("HeroSlot4", "<Keyboard>/4"),
            },
            ["FixedCamera"] = new[] { V("Look", "<Gamepad>/rightStick", "<Mouse>/delta") },
            ["Interactions"] = new[]
            {
                A("SwitchToPartyView"), A("SwitchToCardsView"), A("SwitchToNPCView"), A("SubmitInteraction", "<Mouse>/leftButton"),
                A("CancelInteraction", "<Mouse>/rightButton"), A("CameraOrTileHighlightContextSwitch"), A("SkipTurn", "<Keyboard>/tab"), A("Draw"), A("Ping"),
            },
            ["Pointer"] = new[] { V("Move", "<Mouse>/position"), A("Interact", "<Mouse>/leftButton"), A("Grab", "<Mouse>/leftButton") },
            ["Menu"] = new[]
            {
                V("Navigate", "2DVector|up=<Keyboard>/upArrow|down=<Keyboard>/downArrow|left=<Keyboard>/leftArrow|right=<Keyboard>/rightArrow"),
                A("Submit", "<Keyboard>/enter"), A("Cancel", "<Keyboard>/escape"), A("Info", "<Keyboard>/i"), A("ViewStatuses"), V("ChangeTab"),
                V("ChangeSelection", "1DAxis|negative=<Keyboard>/q|positive=<Keyboard>/e"), V("Scroll", "<Mouse>/scroll"),
            },
            ["Development"] = new[]
            {
                A("Left Shift", "<Keyboard>/leftShift"), A("Left Alt", "<Keyboard>/leftAlt"), A("Left Control", "<Keyboard>/leftCtrl"),
                A("TestCameraAnimation_FixedFocus"), A("TestCameraAnimation_Entrance"), A("TestCameraAnimation_CustomScene"),
                A("TestCameraAnimation_External"), A("HostMigrationIfMasterClient"), A("DisconnectLocalPlayer"), A("ToggleGameConsole"),
            },
            ["Gameplay_Cards"] = new[]
            {
                A("CardsCancel", "<Keyboard>/escape"), A("CardsMouseCancel", "<Mouse>/rightButton"), A("CardsSubmit", "<Keyboard>/enter"),
                V("CardsNavigate"), V("CardsMove", "<Gamepad>/leftStick"), Hold("CardsTrashing", "<Keyboard>/delete"), A("CardsTrade"),
            },
            ["Gameplay_RollDie"] = new[] { A("RollDie", "<Keyboard>/space"), A("CancelDieRoll", "<Keyboard>/escape") },
            ["Gameplay_PartyUI"] = new[] { V("Navigate"), A("Submit", "<Keyboard>/enter"), A("Cancel", "<Keyboard>/escape") },
            ["Common"] = new[] { A("PushToTalk"), A("Pause", "<Keyboard>/escape") },
        };

        static (string, InputActionType, string, string[]) A(string name, params string[] bindings) => (name, InputActionType.Button, null, bindings);
        static (string, InputActionType, string, string[]) V(string name, params string[] bindings) => (name, InputActionType.Value, null, bindings);
        static (string, InputActionType, string, string[]) Hold(string name, params string[] bindings) => (name, InputActionType.Button, "hold", bindings);

        static InputActionAsset s_Actions;

        /// <summary>The one action asset of the desktop controls (the PlayerInput's and the event system's UI input module's).</summary>
        public static InputActionAsset Actions() => s_Actions ??= CreateActions();

        static InputActionAsset CreateActions()
        {
            var asset = ScriptableObject.CreateInstance<InputActionAsset>();
            asset.name = "DesktopControls";
            foreach (var map in s_Maps)
            {
                var m = asset.AddActionMap(map.Key);
                foreach (var (action, type, interactions, bindings) in map.Value)
                {
                    var a = m.AddAction(action, type, interactions: interactions);
                    foreach (var b in bindings)
                    {
                        var parts = b.Split('|');
                        if (parts.Length == 1) { a.AddBinding(b, groups: Group(b)); continue; }
                        var composite = a.AddCompositeBinding(parts[0]);
                        foreach (var part in parts.Skip(1))
                        {
                            var kv = part.Split('=');
                            composite = composite.With(kv[0], kv[1], Group(kv[1]));
                        }
                    }
                }
            }
            asset.AddControlScheme(new InputControlScheme("Keyboard&Mouse", new[]
            {
                new InputControlScheme.DeviceRequirement { controlPath = "<Keyboard>" },
                new InputControlScheme.DeviceRequirement { controlPath = "<Mouse>" },
            }, "Keyboard&Mouse"));
            asset.AddControlScheme(new InputControlScheme("Gamepad", new[] { new InputControlScheme.DeviceRequirement { controlPath = "<Gamepad>" } }, "Gamepad"));
            return asset;
        }

        static string Group(string path) => path.StartsWith("<Gamepad>") ? "Gamepad" : "Keyboard&Mouse";

        /// <summary>The NonVrInput prefab: NonVrInput, PlayerInput and UnityInputProvider on one object.</summary>
        public static GameObject Prefab()
        {
            var root = PrefabRoot("NonVrInput");
            var actions = Actions();
            var input = Add(root, "Boardgame.NonVR.NonVrInput");
            var player = Add<PlayerInput>(root);
            player.actions = actions;
            player.defaultControlScheme = "Keyboard&Mouse";
            var provider = Add(root, "Boardgame.NonVR.UnityInputProvider");
            Set(provider, "actionAsset", actions);
            if (provider is Behaviour b) b.enabled = false;
            var settings = GameData.Find("DesktopInputSettings");
            // The cursor themes' art is a blank texture.
            if (Get(settings, "cursorThemes") is System.Array themes)
                for (int i = 0; i < themes.Length; i++)
                {
                    var theme = themes.GetValue(i);
                    Set(theme, "texture", new Texture2D(32, 32) { name = "Cursor" + i });
                    themes.SetValue(theme, i);
                }
            Set(input, "inputSettings", settings);
            return Build.Prefab(root);
        }
    }
}
