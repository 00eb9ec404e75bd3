/*
 * Defines the shared contracts, constants and records of a painting room. Canvases are addressed
 * by pixel, and color indices stored as bytes are resolved to Color32 through a color manager. The
 * file covers undo history, a painting tool for each hand, and network messages that sync canvas
 * patches and remote players' canvases by slot. Patch size and index count are fixed constants.
 * Painting tools cast a chosen shape at a surface, and the cast results feed paint operations that
 * fill UV polygons.
 */
using UnityEngine;

namespace Bowser.PaintingRoom
{
    public interface ICanvasHandler
    {
        CanvasData ActiveCanvas { get; }
        /// <summary>
        /// Writes both the byte color index and its Color32 value for one pixel.
        /// </summary>
        bool SetPixel(CanvasData canvasData, int canvasX, int canvasY, byte colorIndex, Color32 color);
        byte GetPixelColorIndex(CanvasData canvasData, int canvasX, int canvasY);
        /// <summary>
        /// Takes jagged arrays that pair color indices with their Color32 values.
        /// </summary>
        void SetAllPixels(CanvasData canvasData, byte[][] sourcePatchCanvasData, Color32[][] sourcePatchColorData);
        void FillCanvas(CanvasData canvasData, byte colorIndex);
    }

    public interface IColorChangeable
    {
        Renderer[] GetColorTintedRenderers();
        int GetSlotIndex();
    }

    public interface IColorManager
    {
        Color32 GetColor(byte colorIndex);
    }

    public interface IHistoryManager
    {
        void Tick(float deltaTime);
        void SetActiveToolToRecord(PaintingToolData paintingToolData);
        void RecordFillPixel(int x, int y, byte colorIndex, CanvasData canvasData);
    }

    public interface IPaintingRoomCanvasDataSource
    {
        int CanvasResolution { get; }
        int PatchResolution { get; }
    }

    public interface IPaintingRoomTracking
    {
        void TrackMiniatureChanged(PaintingModelType type);
        void OnPaintingPaletteSwitched(PaletteType type);
        void TrackFillBucketUsed(FillBucketData.FillType type);
        void OnPaintingColorSelected(PaintingRoomSelectColorSource source, PaintingRoomSelectColorTool selectionTool, Color32 color);
        void OnPaintingUndoRedoPressed(bool wasUndo);
        void OnRelinquishSlotPressed();
        void TrackGoingToPaintingRoom(int numberOfAvailableSlots);
        void TrackingLeavingPaintingRoom();

        /// <summary>
        /// Nested inside the interface, so other code refers to it as
        /// IPaintingRoomTracking.PaintingRoomSelectColorSource.
        /// </summary>
        public enum PaintingRoomSelectColorSource
        {
            FromSimplePalette,
            FromAdvancedPalette,
            FromRecentColor,
            FromThinner,
        }

        public enum PaintingRoomSelectColorTool
        {
            ByHand,
            ByPaintingTool,
        }
    }

    public interface IPaintingToolsHandler
    {
        PaintingToolData LeftHandPaintingTool { get; }
        PaintingToolData RightHandPaintingTool { get; }
    }

    public interface IPatchNetworkMessage
    {
        NetworkMessageType MessageType { get; }
        int TotalBytes { get; }
    }

    public interface IRemotePlayerCanvasManager
    {
        void CreateCanvasForRemotePlayer(int slotIndex, int canvasId);
        void SwitchCanvasForRemotePlayer(int slotIndex, int canvasId);
    }

    public interface ISyncedSlotColor
    {
        byte GetSyncedColor();
    }

    public static class NetworkConstants
    {
        /// <summary>
        /// PATCH_INDICES_COUNT equals PATCH_RESOLUTION squared, 64 × 64 = 4096, so the two must
        /// stay in step.
        /// </summary>
        public const byte PAINTING_ROOM_INTEREST_GROUP = 8;
        public const short PATCH_RESOLUTION = 64;
        public const short PATCH_INDICES_COUNT = 4096;
    }

    /// <summary>
    /// Backed by a byte so the type fits in one byte of a message; None is 0.
    /// </summary>
    public enum NetworkMessageType : byte
    {
        None,
        UncompressedPatch,
        RepeatedColorsCompressedPatch,
        CanvasFill,
        LowFidelityCanvas,
    }

    /// <summary>
    /// fillUVPointCount says how many leading entries of fillUVPoints are in use, so the array can
    /// be longer than the count.
    /// </summary>
    public struct PaintOperationData
    {
        public bool willPaint;
        public Vector2 centerUV;
        public Vector2[] fillUVPoints;
        public int fillUVPointCount;
    }

    /// <summary>
    /// Three points is the fewest that enclose an area; hulls are capped at 24 points.
    /// </summary>
    public static class PaintingConstants
    {
        public const int MIN_POINTS_IN_POLYGON = 3;
        public const int MAX_HULL_POINT_COUNT = 24;
    }

    /// <summary>
    /// None is -1, so default(PaintingModelType) is Plane.
    /// </summary>
    public enum PaintingModelType
    {
        None = -1,
        Plane = 0,
        Goblin = 1,
        GoblinMerchant = 2,
        SpiderEgg = 3,
        Troll = 4,
        Cultist = 5,
        ElvenArcher = 6,
        MotherCy = 7,
        RatKing = 8,
    }

    public struct PaintingToolCastResult
    {
        public bool hit;
        public float distanceToHitPoint;
        public Vector3 surfaceNormal;
        public Vector3 surfaceWorldPosition;
    }

    /// <summary>
    /// Like PaintingToolCastResult, but it adds whether paint was applied and whether the tool
    /// touches the surface.
    /// </summary>
    public struct PaintingToolOperationData
    {
        public bool didPaint;
        public bool isToolInContact;
        public float distanceToSurface;
        public Vector3 surfaceNormal;
        public Vector3 surfaceWorldPosition;
    }

    public enum PaletteType
    {
        FullPalette,
        SmallPalette,
    }

    public enum PolygonReconstructType
    {
        None,
        AddOneOpposite,
        AddAllOpposite,
    }

    public enum ToolCastShape
    {
        Cone,
        Circle,
        ReverseCone,
        TaperedRectangle,
    }
}
