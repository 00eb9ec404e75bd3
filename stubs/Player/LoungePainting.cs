// Engine run-time part (the lounge's painting room): the objects of the hobby shop's painting room (PaintingRoomData) as
// blank art: its door, one table slot with its seat, brush, palette, model base and canvas, the one canvas model (a flat
// plane) and the colour table; and a log line whenever the painted part of a canvas changes.
using System.Collections.Generic;
using System.Linq;
using Bowser.PaintingRoom;
using UnityEngine;
using static Player.Build;

namespace Player
{
    public static class LoungePainting
    {
        /// <summary>Where the painting room stands (made up): 20 m to the left of the shop's centre; its door 6 m to the left.</summary>
        static readonly Vector3 Room = new Vector3(-20f, 0f, 0f);
        static readonly Vector3 DoorAt = new Vector3(-6f, 0f, 0f);
        /// <summary>The layer of the floors the teleport beam lands on (the lounge's `Environment` layer; made up).</summary>
        public const int FloorLayer = 8;

        /// <summary>Fills the painting room's data, which Lounge.Deep has made blank, with one working table slot.</summary>
        public static void Build(PaintingRoomData data, GameObject shop)
        {
            var room = data.gameObject;
            room.transform.position = Room;
            // The door into the room (a trigger over a floor mat in the shop) and the door out (in the room).
            Door(data.enterTrigger, "PaintingRoomDoor", shop.transform.position + DoorAt);
            Door(data.exitTrigger, "PaintingRoomExit", Room + new Vector3(0f, 0f, -3f));
            data.spawnPoint.position = Room;
            data.exitPoint.position = DoorAt + new Vector3(1.5f, 0f, 0f);
            // A canvas of 256 x 256 pixels (16 patches), painted where the canvas collider is hit.
            data.canvasSizeData.canvasResolution = 256;
            data.managerData.paintingLayerMask = 1 << 0;
            Colors(data.colorData);
            // The one canvas model: a flat plane half a metre wide, 25 cm above its base, facing the seat.
            var model = Canvas(Obj("PlaneModel", room, false), true);
            model.transform.localPosition = new Vector3(0f, 0.25f, 0f);
            data.canvasSpawnerData.modelPrefabs = new[] { model };
            // One table slot: its seat (a world button), its tools, its model base, and the slot's network data.
            var slot = TableSlot(room);
            data.tableSlots = new[] { slot };
            var seat = Obj("PaintingSeat0", room);
            seat.transform.position = Room + new Vector3(0f, 0.5f, 0.3f);
            Add<BoxCollider>(seat).size = Vector3.one * 0.3f;
            Add<global::Bowser.Interaction.Selectable3D>(seat);
            // The slot claims go to every player through the ownership data's own view.
            Add<Photon.Pun.PhotonView>(data.SlotOwnershipManagerData.gameObject);
            data.slotChairHandlerData.groups = new[] { new global::Bowser.SeatSystem.SeatGroup { seats = new[] { seat.transform } } };
            var network = Add<CanvasNetworkData>(Obj("canvasNetworkData0", room));
            Lounge.Deep(network, network.gameObject, 1);
            data.canvasNetworkData = new[] { network };
            Add<CanvasLog>(room).data = data;
        }

        static void Door(global::Bowser.DoorTriggerData door, string name, Vector3 at)
        {
            door.name = name;
            door.transform.position = at;
            var trigger = Add<BoxCollider>(door.gameObject);
            trigger.size = new Vector3(1f, 2f, 1f);
            trigger.isTrigger = true;
            door.triggerCollider = trigger;
            var mat = Obj(name + "Mat", door.gameObject);
            mat.layer = FloorLayer;
            mat.transform.localPosition = new Vector3(0f, -0.01f, 0f);
            Add<BoxCollider>(mat).size = new Vector3(1f, 0.02f, 1f);
        }

        /// <summary>The colour table (made up): index i a colour of its own, the white (15) and the canvas colour (248) white.</summary>
        static void Colors(ColorData colors)
        {
            colors.colors = Enumerable.Range(0, 256).Select(i => new Color32((byte)(i * 37), (byte)(i * 91), (byte)(i * 173), 255)).ToArray();
            colors.colors[colors.whiteColorIndex] = colors.colors[colors.defaultColorIndex] = new Color32(255, 255, 255, 255);
            colors.fullPalette = Enumerable.Range(0, 256).ToArray();
            colors.smallPalette = Enumerable.Range(0, 16).ToArray();
            colors.palettes = new Dictionary<PaletteType, int[]> { { PaletteType.FullPalette, colors.fullPalette }, { PaletteType.SmallPalette, colors.smallPalette } };
        }

        /// <summary>A canvas: its renderer, mesh and mesh collider on its own object (a model's hold the plane's mesh).</summary>
        static CanvasData Canvas(GameObject go, bool plane)
        {
            var canvas = Add<CanvasData>(go);
            canvas.meshFilter = Add<MeshFilter>(go);
            canvas.canvasRenderer = Add<MeshRenderer>(go);
            canvas.canvasCollider = Add<MeshCollider>(go);
            canvas.grabCollider = Obj("grabCollider", go);
            if (plane)
            {
                var mesh = new Mesh { name = "Plane" };
                mesh.vertices = new[] { new Vector3(-0.25f, -0.25f, 0f), new Vector3(-0.25f, 0.25f, 0f), new Vector3(0.25f, 0.25f, 0f), new Vector3(0.25f, -0.25f, 0f) };
                mesh.uv = new[] { new Vector2(0f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(1f, 0f) };
                mesh.triangles = new[] { 0, 1, 2, 0, 2, 3 };
                mesh.RecalculateBounds();
                canvas.meshFilter.sharedMesh = mesh;
                canvas.canvasCollider.sharedMesh = mesh;
                canvas.canvasRenderer.sharedMaterials = new[] { Blank("PlaneCanvas") };
                canvas.modelType = PaintingModelType.Plane;
            }
            Lounge.Deep(canvas, go, 2);
            return canvas;
        }

        /// <summary>
        /// A table slot before the seat (made up layout, from the seat's view): the model base 1.2 m ahead, the brush to its right,
        /// the palette with its undo and redo buttons to its left.
        /// </summary>
        static TableSlotData TableSlot(GameObject room)
        {
            var go = Obj("TableSlot0", room, false);
            var slot = Add<TableSlotData>(go);
            var modelBase = Add<ModelBaseData>(Obj("ModelBase0", go));
            modelBase.transform.position = Room + new Vector3(0f, 1f, 1.2f);
            Grabbable(modelBase, new Vector3(0.1f, 0.05f, 0.1f));
            modelBase.canvasData = Canvas(Obj("Canvas0", modelBase.gameObject), false);
            slot.modelBase = modelBase;
            var brush = Add<PaintingToolData>(Obj("Brush0", go));
            brush.transform.position = Room + new Vector3(0.4f, 1f, 0.8f);
            brush.requiresInputToActivate = true;
            brush.raycastOrigin = Obj("Tip", brush.gameObject).transform;
            brush.raycastOrigin.localPosition = new Vector3(0f, 0f, -0.01f);
            Grabbable(brush, Vector3.one * 0.05f);
            slot.paintingTools = new ToolData[] { brush };
            var palette = Add<PaletteToolData>(Obj("Palette0", go));
            palette.transform.position = Room + new Vector3(-0.5f, 1f, 0.8f);
            palette.undoButton = Button(palette.gameObject, "undoButton", new Vector3(0f, 0.1f, 0f));
            palette.redoButton = Button(palette.gameObject, "redoButton", new Vector3(0.1f, 0.1f, 0f));
            palette.togglePaletteButton = Button(palette.gameObject, "togglePaletteButton", new Vector3(0.2f, 0.1f, 0f));
            var colors = Add<PaletteColorsSetData>(Obj("SmallPalette", palette.gameObject));
            colors.type = PaletteType.SmallPalette;
            colors.colorsAmountHorizontal = colors.colorsAmountVertical = 4;
            Lounge.Deep(colors, colors.gameObject, 2);
            palette.paletteColorSets = new[] { colors };
            // Four recent-colour slots, each with its own pick collider.
            palette.recentColorSlots = Enumerable.Range(0, 4).Select(i =>
            {
                var recent = Add<PaletteToolRecentColorData>(Obj("RecentColor" + i, palette.gameObject));
                recent.transform.localPosition = new Vector3(0.05f * i, 0f, -0.1f);
                var pick = Add<BoxCollider>(recent.gameObject);
                pick.size = Vector3.one * 0.03f;
                recent.pickCollider = pick;
                Lounge.Deep(recent, recent.gameObject, 2);
                return recent;
            }).ToArray();
            Grabbable(palette, new Vector3(0.2f, 0.02f, 0.15f));
            slot.paletteTool = palette;
            Lounge.Deep(slot, go, 1);
            go.SetActive(true);
            return slot;
        }

        /// <summary>A slot object that is grabbed as a whole: its grabbable and collider on its own object.</summary>
        static void Grabbable(TableSlotObject part, Vector3 size)
        {
            Add<BoxCollider>(part.gameObject).size = size;
            part.grabbable = Add<global::Bowser.Core.GrabbableData>(part.gameObject);
            Lounge.Deep(part.grabbable, part.gameObject, 2);
            Lounge.Deep(part, part.gameObject, 1);
        }

        static global::Bowser.Interaction.Selectable3D Button(GameObject parent, string name, Vector3 at)
        {
            var go = Obj(name, parent);
            go.transform.localPosition = at;
            Add<BoxCollider>(go).size = Vector3.one * 0.05f;
            return Add<global::Bowser.Interaction.Selectable3D>(go);
        }

        /// <summary>Logs the number of painted pixels (not the canvas colour) of each slot's canvas whenever it changes.</summary>
        class CanvasLog : MonoBehaviour
        {
            public PaintingRoomData data;
            readonly Dictionary<CanvasData, int> painted = new Dictionary<CanvasData, int>();

            void Update()
            {
                if (data == null || data.tableSlots == null) return;
                foreach (var slot in data.tableSlots)
                {
                    var canvas = slot != null && slot.modelBase != null ? slot.modelBase.canvasData : null;
                    if (canvas == null || canvas.patchCanvasData == null || canvas.modelType == PaintingModelType.None) continue;
                    int n = canvas.patchCanvasData.Sum(patch => patch.Count(c => c != data.colorData.defaultColorIndex));
                    if (painted.TryGetValue(canvas, out int was) && was == n) continue;
                    painted[canvas] = n;
                    Debug.Log($"[Player] canvas {canvas.name} ({canvas.modelType}): {n} pixels painted");
                }
            }
        }
    }
}
