// Engine run-time part (VR input devices): turns typed lines into poses and buttons of the simulated XR controllers.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.XR;
using static Player.Build;

namespace Player
{
    /// <summary>
    /// Typed lines for the simulated controllers (read by the game through UnityEngine.XR as a headset's are):
    ///   !vrpoint left|right NAME   aims the controller's laser at the active object of that name (at its collider)
    ///   !vrpoint left|right X Y    aims it at board tile (X, Y) of the level on the table
    ///   !vrtouch left|right NAME   puts the controller itself at the object (a hand reaching into it)
    ///   !vrmove left|right X Y Z   moves the controller by that many metres in its rig's space (x right, y up, z ahead), keeping its aim
    ///   !vrpress left|right BUTTON presses and holds trigger, grip, a, b, x, y or stick (released by !vrrelease)
    ///   !vrrelease left|right BUTTON
    /// Aiming places the controller Reach metres back from the target along a fixed downward-forward line and turns it
    /// to face the target, so what the hand holds keeps its offset: a piece grabbed with the laser from there is carried
    /// onto the tile the laser is then aimed at.
    /// </summary>
    public static class VrInput
    {
        const float Reach = 0.6f;
        static readonly Vector3 Line = new Vector3(0f, -1f, 1f).normalized;

        public static void Point(TypedInput input, string arg, float reach = Reach)
        {
            var parts = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var device = Device(parts.FirstOrDefault());
            if (device == null || parts.Length < 2) { Debug.LogWarning("[Player] usage: !vrpoint left|right NAME | X Y"); return; }
            Func<Vector3?> target = parts.Length == 3 && int.TryParse(parts[1], out var x) && int.TryParse(parts[2], out var y)
                ? () => Tile(x, y)
                : (Func<Vector3?>)(() => Named(string.Join(" ", parts.Skip(1))));
            input.WaitFor(() => target() != null && Hand(parts[0]) != null, "a target " + arg);
            input.Step(() =>
            {
                var at = target();
                var hand = Hand(parts[0]);
                if (at == null || hand == null) return;
                Aim(device, hand, at.Value, reach);
                Debug.Log($"[Player] {parts[0]} controller {(reach > 0f ? "aims at" : "touches")} {string.Join(" ", parts.Skip(1))} {at.Value}");
            });
        }

        public static void Move(TypedInput input, string arg)
        {
            var parts = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var device = Device(parts.FirstOrDefault());
            var by = parts.Skip(1).Select(p => float.TryParse(p, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : float.NaN).ToArray();
            if (device == null || by.Length != 3 || by.Any(float.IsNaN)) { Debug.LogWarning("[Player] usage: !vrmove left|right X Y Z"); return; }
            input.Step(() =>
            {
                device.position += new Vector3(by[0], by[1], by[2]);
                Debug.Log($"[Player] {parts[0]} controller moves by ({by[0]}, {by[1]}, {by[2]})");
            });
        }

        public static void Press(TypedInput input, string arg, bool down)
        {
            var parts = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var device = Device(parts.FirstOrDefault());
            var usage = parts.Length < 2 ? null : Usage(parts[1]);
            if (device == null || usage == null) { Debug.LogWarning("[Player] usage: !vrpress|!vrrelease left|right trigger|grip|a|b|x|y|stick"); return; }
            input.Step(() => XRSimulation.SetButton(device, usage, down));
        }

        static XRSimulation.Device Device(string hand) =>
            hand == "left" ? XRSimulation.LeftHand : hand == "right" ? XRSimulation.RightHand : null;

        static string Usage(string button)
        {
            switch (button)
            {
                case "trigger": return CommonUsages.trigger.name;
                case "grip": return CommonUsages.grip.name;
                case "a": case "x": return CommonUsages.primaryButton.name;
                case "b": case "y": return CommonUsages.secondaryButton.name;
                case "stick": return CommonUsages.primary2DAxisClick.name;
                default: return null;
            }
        }

        /// <summary>
        /// The hand the game's hand tracking module drives for that side (RG.GetHandTracking().GetHandInstance); in the lounge,
        /// the controller its XR layer puts under the camera rig (LeftController, RightController).
        /// </summary>
        static Transform Hand(string side)
        {
            var rg = Type("Prototyping.RG");
            var tracking = rg?.GetMethod("GetHandTracking")?.Invoke(null, null);
            var get = tracking?.GetType().GetMethod("GetHandInstance");
            var instance = get?.Invoke(tracking, new[] { Enum.Parse(get.GetParameters()[0].ParameterType, side, true) }) as Component;
            if (instance != null) return instance.transform;
            var controller = GameObject.Find(side == "left" ? "LeftController" : "RightController");
            return controller != null ? controller.transform : null;
        }

        /// <summary>The active object of that name (or path end, "Parent/Child"): the centre of its collider, else its position.</summary>
        static Vector3? Named(string name)
        {
            var go = UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject)
                .Where(g => g.activeInHierarchy && EndsWith(g.transform, name)).OrderBy(g => g.GetComponent<Collider>() == null).FirstOrDefault();
            if (go == null) return null;
            var collider = go.GetComponent<Collider>();
            return collider != null ? collider.bounds.center : go.transform.position;
        }

        static bool EndsWith(Transform t, string path)
        {
            var names = path.Split('/');
            for (int i = names.Length - 1; i >= 0; i--, t = t.parent)
                if (t == null || t.name != names[i]) return false;
            return true;
        }

        /// <summary>A board tile's centre in the world: the board model's local tile position, in the space of the level's pieces.</summary>
        static Vector3? Tile(int x, int y)
        {
            var startup = UnityEngine.Object.FindObjectOfType(Type("Boardgame.GameStartup"));
            var context = Get(startup, "gameContext");
            var board = context?.GetType().GetProperty("boardModel")?.GetValue(context);
            var point = Activator.CreateInstance(Type("Boardgame.Data.IntPoint2D"), x, y);
            if (!(board?.GetType().GetMethod("GetLocalPosForTile")?.Invoke(board, new[] { point }) is Vector3 local)) return null;
            var piece = UnityEngine.Object.FindObjectsOfType(Type("Boardgame.BoardPiece.BaseGrabbableMiniature")).OfType<Component>().FirstOrDefault();
            var space = piece == null ? null : piece.transform.parent;
            return space == null ? local : space.TransformPoint(local);
        }

        /// <summary>Sets the controller's tracked pose (in the space of the hand's parent) so the hand stands Reach back from the target, facing it.</summary>
        static void Aim(XRSimulation.Device device, Transform hand, Vector3 target, float reach)
        {
            var position = target - Line * reach;
            var rotation = Quaternion.LookRotation(Line, Vector3.up);
            var space = hand.parent;
            device.position = space == null ? position : space.InverseTransformPoint(position);
            device.rotation = space == null ? rotation : Quaternion.Inverse(space.rotation) * rotation;
        }
    }
}
