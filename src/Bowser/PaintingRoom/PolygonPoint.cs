/*
 * Holds one raycast hit as a polygon vertex: world position, texture coordinate, angle from a
 * centre and a validity flag.
 */
using UnityEngine;

namespace Bowser.PaintingRoom
{
    public class PolygonPoint
    {
        public Vector3 worldSpacePosition;
        public Vector2 textureCoord;
        public float angleFromCenter;
        public bool isValid;

        /// <summary>
        /// Leaves angleFromCenter unchanged, while Copy duplicates all four fields.
        /// </summary>
        public void Setup(RaycastHit raycastHit)
        {
            worldSpacePosition = raycastHit.point;
            textureCoord = raycastHit.textureCoord;
            isValid = true;
        }

        public void Copy(PolygonPoint polygonPoint)
        {
            worldSpacePosition = polygonPoint.worldSpacePosition;
            textureCoord = polygonPoint.textureCoord;
            angleFromCenter = polygonPoint.angleFromCenter;
            isValid = polygonPoint.isValid;
        }

    }
}
