/*
 * Plain data for one character action: start and target position and rotation, the tile acted on,
 * its marker type, and distance and height values for the move between positions.
 */
using Boardgame.Data;
using static Boardgame.Ui.TileMarkers;
using UnityEngine;

namespace Boardgame.NonVR.CharacterControl
{
    public class CharacterAction
    {
        public float distanceToCurrentTarget;
        public float heightDiffBetweenPositions;

        public Vector3 targetPos;
        public Vector3 startPos;

        public IntPoint2D actionTile;

        public Quaternion targetRot;
        public Quaternion startRot;

        public MarkerType markerType;
    }
}
