/*
 * Keeps one ActionMarker per marker type in an array indexed by casting MarkerType to int. Awake
 * builds each slot from a serialized prefab and this transform. SetMarker places markers on tiles,
 * reusing existing instances. Show, Clear and ShowMarkers toggle them, and GetMarkerTypeAtTile
 * queries them in a fixed priority order. Update forwards every frame to each marker, so Awake
 * must run before any per-type call.
 */
using UnityEngine;

namespace Boardgame.Ui
{
    public class TileMarkers : MonoBehaviour
    {
        public enum MarkerType
        {
            Move,
            MoveOrigin,
            Interact,
            Attack,
            Invalid,
            Revive,
            /// <summary>
            /// Count sizes the array. NoMarker sits after it and has no slot, so it serves only as
            /// a result of GetMarkerTypeAtTile. Passing Count or NoMarker to an indexing method
            /// throws IndexOutOfRangeException.
            /// </summary>
            Count,
            NoMarker
        }

        [SerializeField] private GameObject movementMarker;
        [SerializeField] private GameObject movementOriginMarker;
        [SerializeField] private GameObject combatMarker;
        [SerializeField] private GameObject interactMarker;
        [SerializeField] private GameObject reviveMarker;
        [SerializeField] private GameObject unavailableMarker;

        /// <summary>
        /// Six slots, Move through Revive; Awake fills each of them.
        /// </summary>
        private ActionMarker[] actionMarker = new ActionMarker[(int) MarkerType.Count];

        public ActionMarker MovementMarker
        {
            get { return actionMarker[(int) MarkerType.Move]; }
        }
        public ActionMarker MovementOriginMarker
        {
            get { return actionMarker[(int) MarkerType.MoveOrigin]; }
        }
        public ActionMarker UnavailableMarker
        {
            get { return actionMarker[(int) MarkerType.Invalid]; }
        }
        public ActionMarker InteractMarker
        {
            get { return actionMarker[(int) MarkerType.Interact]; }
        }

        void Awake()
        {
            actionMarker[(int) MarkerType.Move] = new ActionMarker(transform, movementMarker);
            actionMarker[(int) MarkerType.MoveOrigin] = new ActionMarker(transform, movementOriginMarker);
            actionMarker[(int) MarkerType.Interact] = new ActionMarker(transform, interactMarker);
            actionMarker[(int) MarkerType.Attack] = new ActionMarker(transform, combatMarker);
            actionMarker[(int) MarkerType.Invalid] = new ActionMarker(transform, unavailableMarker);
            actionMarker[(int) MarkerType.Revive] = new ActionMarker(transform, reviveMarker);
        }

        public void SetMarker(Data.IntPoint2D tile, MarkerType marker)
        {
            // Reuses the first existing instance instead of creating a new one. Shrink(1) is the
            // same call the array overload uses to cut down to tiles.Length, and MoveTo then
            // places index 0 on the tile.
            var action = actionMarker[(int) marker];
            if (action.Count == 0)
            {
                action.Add(tile);
            }
            else
            {
                action.Shrink(1);
                action.MoveTo(tile, 0);
            }
        }

        public void SetMarker(Data.IntPoint2D[] tiles, MarkerType marker)
        {
            var action = actionMarker[(int) marker];
            // Index i is moved if it already exists and appended when Count equals i. With 2
            // existing markers and 4 tiles, indexes 0 and 1 move, 2 and 3 are added, and Shrink(4)
            // follows. With 3 markers and 1 tile, index 0 moves and Shrink(1) trims the rest; an
            // empty array ends at Shrink(0).
            for (var i = 0; i < tiles.Length; i++)
            {
                if (action.Count == i)
                {
                    action.Add(tiles[i]);
                }
                else
                {
                    action.MoveTo(tiles[i], i);
                }
            }

            action.Shrink(tiles.Length);
        }

        public void ShowMarkers(MarkerType markerType, bool show = true)
        {
            if (show)
            {
                actionMarker[(int)markerType].Show();
            }
            else
            {
                // Hiding one type goes through Clear, the same call Clear() makes for every type.
                actionMarker[(int)markerType].Clear();
            }
        }

        public MarkerType GetMarkerTypeAtTile(Data.IntPoint2D tile)
        {
            // When a tile carries several types, the first match wins: Move, then MoveOrigin,
            // Interact, Attack, Invalid and Revive. NoMarker is returned if none match.
            if (HasMarkerAtTile(tile, MarkerType.Move))
            {
                return MarkerType.Move;
            }

            if (HasMarkerAtTile(tile, MarkerType.MoveOrigin))
            {
                return MarkerType.MoveOrigin;
            }

            if (HasMarkerAtTile(tile, MarkerType.Interact))
            {
                return MarkerType.Interact;
            }

            if (HasMarkerAtTile(tile, MarkerType.Attack))
            {
                return MarkerType.Attack;
            }

            if (HasMarkerAtTile(tile, MarkerType.Invalid))
            {
                return MarkerType.Invalid;
            }

            if (HasMarkerAtTile(tile, MarkerType.Revive))
            {
                return MarkerType.Revive;
            }

            return MarkerType.NoMarker;
        }

        public bool HasMarkerAtTile(Data.IntPoint2D tile, MarkerType markerType)
        {
            return actionMarker[(int) markerType].IsActiveOnTile(tile);
        }

        public void Show()
        {
            for (var i = 0; i < actionMarker.Length; i++)
            {
                // The null-conditional only matters before Awake has filled the slots. SetTileSet
                // and Update have no such check and would throw at that point.
                actionMarker[i]?.Show();
            }
        }

        public void Clear()
        {
            for (var i = 0; i < actionMarker.Length; i++)
            {
                actionMarker[i]?.Clear();
            }
        }

        public void SetTileSet(Board.TileSet tileSet)
        {
            foreach (var marker in actionMarker)
            {
                marker.TileSet = tileSet;
            }
        }

        void Update()
        {
            // Each marker gets a per-frame update through this single Unity Update.
            foreach (var m in actionMarker)
            {
                m.Update();
            }
        }
    }
}
