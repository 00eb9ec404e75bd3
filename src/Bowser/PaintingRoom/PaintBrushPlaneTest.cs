/*
 * Each frame, turns a scene transform's up axis and position into a plane and passes it to the
 * brush renderer's material as the _SurfacePlane vector. On the way it logs the values and draws
 * debug lines.
 */
namespace Bowser.PaintingRoom
{
    using UnityEngine;

    public class PaintBrushPlaneTest : MonoBehaviour
    {
        public Transform planeTransform;
        public Renderer brush;
        private MaterialPropertyBlock materialPropertyBlock;
        private int surfacePlaneShaderId;

        private void Awake()
        {
            materialPropertyBlock = new MaterialPropertyBlock();
            surfacePlaneShaderId = Shader.PropertyToID("_SurfacePlane");
        }

        private void Update()
        {
            SetPaintingToolSurfacePlane(
                planeTransform.up,
                planeTransform.position
            );
        }

        public void SetPaintingToolSurfacePlane(Vector3 surfaceNormal, Vector3 surfacePosition)
        {
            var plane = new Plane(surfaceNormal, surfacePosition);
            // Packs the plane with the unit normal in xyz and the distance in w. For normal
            // (0,1,0) at position (0,2,0), Unity's Plane gives a distance of -2, so the vector is
            // (0,1,0,-2).
            var surfacePlane = (Vector4)plane.normal;
            surfacePlane.w = plane.distance;
            Debug.Log($"[Plane][Test] N={surfaceNormal}, PN={plane.normal}, Pos={surfacePosition}, dDis={plane.distance}");
            Debug.DrawLine(surfacePosition, surfacePosition + surfaceNormal, Color.cyan);
            Debug.DrawLine(surfacePosition, surfacePosition + plane.normal * 0.6f, Color.green);
            Debug.DrawLine(surfacePosition, surfacePosition + (Vector3)surfacePlane * 0.3f, Color.red);
            // Reading the block first keeps the renderer's other per-renderer overrides before the
            // vector is set and written back.
            brush.GetPropertyBlock(materialPropertyBlock);
            materialPropertyBlock.SetVector(surfacePlaneShaderId, surfacePlane);
            brush.SetPropertyBlock(materialPropertyBlock);
        }
    }
}
