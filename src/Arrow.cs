/*
 * Draws a curved arrow as a LineRenderer polyline between two points, tinted by a per-type
 * material. Rebuild applies numPoints and has to run again after that value changes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Arrow : MonoBehaviour
{
    public enum Type
    {
        Red, Green, Blue
    }

    [System.Serializable]
    public class MaterialEntry
    {
        public Type type;
        public Material material;
    }

    [SerializeField] private LineRenderer lineRenderer;
    [SerializeField] private AnimationCurve heightCurve;
    [SerializeField] private int numPoints;
    [SerializeField] private float margin;
    [SerializeField] private List<MaterialEntry> materials;

    void Start()
    {
        Rebuild();
        lineRenderer.enabled = false;
    }

    public void Rebuild()
    {
        lineRenderer.positionCount = numPoints;
    }

    public void Show(Vector3 from, Vector3 to, Type type, float height = 1f)
    {
        for (int i = 0; i < lineRenderer.positionCount; ++i)
        {
            // Needs at least two points. Margin trims both ends: with margin 0.1, t runs from
            // 0.1/1.2 ≈ 0.083 to 1.1/1.2 ≈ 0.917, and the height curve is sampled at that same t.
            float t = (float)i / (lineRenderer.positionCount - 1);
            t = (t + margin) / (1 + margin * 2);

            var position = Vector3.Lerp(from, to, t);

            position += Vector3.up * heightCurve.Evaluate(t) * height;

            lineRenderer.SetPosition(i, position);
        }


        // Takes the first entry of the matching type. If none matches, the material is set to
        // null.
        lineRenderer.material = materials.FirstOrDefault(e => e.type == type)?.material;

        lineRenderer.enabled = true;
    }

    public void Hide()
    {
        lineRenderer.enabled = false;
    }
}
