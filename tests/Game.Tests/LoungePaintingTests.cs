using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Bowser.PaintingRoom;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The lounge's painting room (child players): a stroke painted with the brush is undone, painted again, saved and loaded back.</summary>
    public class LoungePaintingTests
    {
        const int Step = 120;
        const string File = "PaintingRoom_Plane.txt";

        [Fact]
        public void APaintingIsSavedToTheDataFolderAndLoadedBack()
        {
            byte[] saved;
            int painted;
            using (var painter = ChildPlayer.Lounge(null, 1, "Painter"))
            {
                EnterAndSit(painter);
                painter.WaitFor("canvas CanvasData[0] (Plane): 0 pixels painted", Step);
                painter.Type("!vrpoint right Brush0", "!vrpress right grip", "!wait 10", "!vrpoint right CanvasData[0]", "!wait 5");
                Stroke(painter);
                painted = Painted(painter, 1);
                Assert.True(painted > 0);
                // The palette's undo button takes the stroke back.
                painter.Type("!vrpoint left undoButton", "!vrpress left trigger", "!wait 5", "!vrrelease left trigger");
                Assert.Equal(0, Painted(painter, 2));
                Stroke(painter);
                Assert.Equal(painted, Painted(painter, 3));
                // Leaving the room by its exit saves the canvas: one colour index a pixel, patch after patch.
                painter.Type("!vrpoint left PaintingRoomExitMat", "!vrpress left stick", "!wait 5", "!vrrelease left stick");
                painter.WaitFor("CleanupAfterRemotePlayer", Step);
                var path = Path.Combine(painter.DataPath, File);
                var clock = System.Diagnostics.Stopwatch.StartNew();
                do saved = Read(path); while (Count(saved) != painted && clock.Elapsed.TotalSeconds < 30 && Sleep());
                Assert.Equal(painted, Count(saved));
            }
            // Another visit with that file in its data folder: taking the seat loads the painting onto the canvas.
            using var visitor = ChildPlayer.Lounge(null, 1, "Painter");
            System.IO.File.WriteAllBytes(Path.Combine(visitor.DataPath, File), saved);
            EnterAndSit(visitor);
            visitor.WaitFor($"canvas CanvasData[0] (Plane): {painted} pixels painted", Step);
        }

        /// <summary>The painting room's undo history alone, in-process; in the RulesEngine collection, so it runs apart from the in-process game.</summary>
        [Collection("RulesEngine")]
        public class History
        {
            /// <summary>
            /// A fill bucket used while the brush's stroke is still open, then the brush laid down: one undo takes back the
            /// fill, leaving the stroke, rather than punching the stroke's old colours into the filled canvas (a 4x4 canvas
            /// of one patch).
            /// </summary>
            [Fact]
            public void UndoAfterAFillOverAnOpenStrokeTakesBackTheFill()
            {
                var canvas = new GameObject("canvas").AddComponent<CanvasData>();
                canvas.patchCanvasData = new[] { new byte[16] };
                canvas.patchColorData = new[] { new Color32[16] };
                var brush = new GameObject("brush").AddComponent<PaintingToolData>();
                brush.strokeEnabled = false;
                var tools = new Tools { Right = brush };
                var pixels = new Pixels(canvas);
                var history = new HistoryManager(tools, pixels, pixels, 4, 1, 16);

                history.Tick(0.1f);
                history.SetActiveToolToRecord(brush);
                for (int x = 0; x < 4; x++)
                {
                    history.RecordFillPixel(x, 0, 1, canvas);
                    pixels.SetPixel(canvas, x, 0, 1, default);
                }
                history.RecordFill(canvas, 2);
                pixels.FillCanvas(canvas, 2);
                tools.Right = null;
                history.Tick(0.1f);

                history.Undo();
                Assert.Equal(new byte[] { 1, 1, 1, 1, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0 }, canvas.patchCanvasData[0]);
            }

            class Tools : IPaintingToolsHandler
            {
                public PaintingToolData Right;
                public PaintingToolData LeftHandPaintingTool => null;
                public PaintingToolData RightHandPaintingTool => Right;
            }

            /// <summary>The canvas's colour indices, row after row, in its one patch.</summary>
            class Pixels : ICanvasHandler, IColorManager
            {
                public Pixels(CanvasData canvas) => ActiveCanvas = canvas;
                public CanvasData ActiveCanvas { get; }
                public bool SetPixel(CanvasData canvasData, int x, int y, byte colorIndex, Color32 color)
                {
                    canvasData.patchCanvasData[0][y * 4 + x] = colorIndex;
                    return true;
                }
                public byte GetPixelColorIndex(CanvasData canvasData, int x, int y) => canvasData.patchCanvasData[0][y * 4 + x];
                public void SetAllPixels(CanvasData canvasData, byte[][] indices, Color32[][] colors) => indices[0].CopyTo(canvasData.patchCanvasData[0], 0);
                public void FillCanvas(CanvasData canvasData, byte colorIndex) => System.Array.Fill(canvasData.patchCanvasData[0], colorIndex);
                public Color32 GetColor(byte colorIndex) => default;
            }
        }

        /// <summary>Into the hobby shop, through the painting room's door (a teleport onto its mat) and onto the slot's seat.</summary>
        static void EnterAndSit(ChildPlayer player)
        {
            player.Type("!click CreatePublicRoomButton");
            player.WaitFor("[GameStateHobbyShop] started", Step);
            player.Type("!vrpoint right PaintingRoomDoorMat", "!vrpress right stick", "!wait 5", "!vrrelease right stick", "!wait 30");
            player.WaitFor("[Teleport] Right to PaintingRoomDoorMat", Step);
            player.Type("!vrpoint right PaintingSeat0", "!vrpress right trigger", "!wait 5", "!vrrelease right trigger");
        }

        static void Stroke(ChildPlayer player) => player.Type("!vrpress right trigger", "!wait 30", "!vrrelease right trigger", "!wait 10");

        /// <summary>The painted pixel count of the nth change of the canvas after its first (blank) state.</summary>
        static int Painted(ChildPlayer player, int nth)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (true)
            {
                var counts = player.Log.Select(l => Regex.Match(l, @"canvas CanvasData\[0\] \(Plane\): (\d+) pixels painted")).Where(m => m.Success).ToArray();
                if (counts.Length > nth) return int.Parse(counts[nth].Groups[1].Value);
                Assert.True(clock.Elapsed.TotalSeconds < Step, "the canvas did not change; the log ends:\n" + string.Join("\n", player.Log.TakeLast(40)));
                Sleep();
            }
        }

        /// <summary>The painted pixels of a saved file: the 16 patches of a 256-pixel canvas not of the canvas colour (248).</summary>
        static int Count(byte[] file) => file == null ? -1 : file.Take(256 * 256).Count(b => b != 248);

        static byte[] Read(string path)
        {
            try { return System.IO.File.ReadAllBytes(path); }
            catch (IOException) { return null; }
        }

        static bool Sleep()
        {
            System.Threading.Thread.Sleep(100);
            return true;
        }
    }
}
