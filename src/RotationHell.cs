/*
 * Measures how far a rotation turns about a given axis, as an unsigned angle from 0 to 180
 * degrees. GetAngleAroundAxis takes a unit vector perpendicular to the axis and rotates it. It
 * projects the result back onto the plane perpendicular to the axis and returns the angle between
 * the two vectors. The quarter-turn matrices used to find that perpendicular are built lazily on
 * first use.
 */
using UnityEngine;

public class RotationHell
{
    /// <summary>
    /// rotationX holds a quarter-turn about X; rotationY holds a quarter-turn about Y (rows 0 and 2
    /// only), so it drops the Y component. Row 3 stays zero in both.
    /// </summary>
    static Matrix4x4 rotationX;
    static Matrix4x4 rotationY;
    static bool initialized;

    static void Init()
    {
        if (initialized) return;

        // The angle is a quarter turn, so sin is 1 and cos is close to 0.
        float sin = Mathf.Sin(2f * Mathf.PI / 4f);
        float cos = Mathf.Cos(2f * Mathf.PI / 4f);

        rotationX = new Matrix4x4();
        rotationX.SetRow(0, new Vector4(1f, 0f, 0f, 0f));
        rotationX.SetRow(1, new Vector4(0f, cos, -sin, 0f));
        rotationX.SetRow(2, new Vector4(0f, sin, cos, 0f));

        rotationY = new Matrix4x4();
        rotationY.SetRow(0, new Vector4(cos, 0f, sin, 0f));
        rotationY.SetRow(2, new Vector4(-sin, 0f, cos, 0f));

        initialized = true;
    }

    public static float GetAngleAroundX(Quaternion rotation)
    {
        return GetAngleAroundAxis(rotation, Vector3.right);
    }

    public static float GetAngleAroundAxis(Quaternion rotation, Vector3 axis)
    {
        if (!initialized)
        {
            Init();  
        }

        Vector3 normal1;
        FindOrthoNormals(axis, out normal1);

        Vector3 transformedNormal = rotation * normal1;

        // Removing the along-axis part assumes that axis has unit length; if the rotated vector is
        // parallel to the axis, normalized gives zero, the dot is 0 and the result is 90 degrees.
        Vector3 normal2 = (transformedNormal - (Vector3.Dot(transformedNormal, axis) * axis)).normalized;
        return Mathf.Acos(Vector3.Dot(normal1, normal2)) * Mathf.Rad2Deg;
    }

    static void FindOrthoNormals(Vector3 normal, out Vector3 orthoNormal1)
    {
        Vector3 ortho = rotationX * normal;

        // A quarter turn about X leaves a vector near the X axis almost unchanged, so the Y turn
        // is used instead; for example, normal (1,0,0) gives (0,0,-1), and the cross product is
        // (0,1,0).
        if(Mathf.Abs(Vector3.Dot(normal, ortho)) > 0.6f) 
            ortho = rotationY * normal;

        ortho.Normalize();
        orthoNormal1 = Vector3.Cross(normal, ortho);
        orthoNormal1.Normalize();
    }
}
