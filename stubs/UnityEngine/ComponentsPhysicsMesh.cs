// Stand-in for the Unity engine (physics: a mesh collider's ray query): a ray against a (non-convex) mesh's front-facing triangles,
// giving the hit's texture coordinate (UV channel 0) as RaycastHit.textureCoord does.
namespace UnityEngine
{
    public partial class MeshCollider
    {
        /// <summary>The texture coordinate where the last ray cast against this collider hit it.</summary>
        internal Vector2 hitTextureCoord;

        internal override bool Cast(Vector3 origin, Vector3 dir, float radius, out float t, out Vector3 normal)
        {
            var mesh = sharedMesh;
            var triangles = mesh != null ? mesh.triangles : null;
            // A swept sphere, a convex collider (a hull) and a mesh without triangles are tested against the bounds.
            if (radius > 0f || convex || triangles == null || triangles.Length < 3) return base.Cast(origin, dir, radius, out t, out normal);
            t = float.PositiveInfinity;
            normal = Vector3.zero;
            var vertices = mesh.vertices;
            var uv = mesh.uv;
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                // Möller–Trumbore in world space; a triangle seen from its back is not hit.
                Vector3 a = transform.TransformPoint(vertices[triangles[i]]), b = transform.TransformPoint(vertices[triangles[i + 1]]), c = transform.TransformPoint(vertices[triangles[i + 2]]);
                Vector3 e1 = b - a, e2 = c - a, p = Vector3.Cross(dir, e2);
                float det = Vector3.Dot(e1, p);
                if (det < 1e-12f) continue;
                Vector3 s = origin - a, q = Vector3.Cross(s, e1);
                float u = Vector3.Dot(s, p) / det, v = Vector3.Dot(dir, q) / det, d = Vector3.Dot(e2, q) / det;
                if (u < 0f || v < 0f || u + v > 1f || d < 0f || d >= t) continue;
                t = d;
                normal = Vector3.Cross(e1, e2).normalized;
                hitTextureCoord = uv.Length == vertices.Length ? uv[triangles[i]] * (1f - u - v) + uv[triangles[i + 1]] * u + uv[triangles[i + 2]] * v : Vector2.zero;
            }
            return !float.IsPositiveInfinity(t);
        }
    }
}
