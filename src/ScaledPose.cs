/*
 * Value type holding a position, rotation and scale, with exact component-wise equality, a
 * matching hash and the equality operators. The direction properties rotate the unit axes by the
 * stored rotation and ignore scale.
 */
using System;
using UnityEngine;

[Serializable]
public struct ScaledPose : IEquatable<ScaledPose>
{
    /// <summary>
    /// The identity pose has zero position, no rotation and unit scale.
    /// </summary>
    public static readonly ScaledPose identity = new ScaledPose(Vector3.zero, Quaternion.identity, Vector3.one);

    public Vector3 position;
    public Quaternion rotation;
    public Vector3 scale;

    public ScaledPose(Vector3 position, Quaternion rotation, Vector3 scale)
    {
        this.position = position;
        this.rotation = rotation;
        this.scale = scale;
    }

    public ScaledPose(Pose pose, Vector3 scale) : this(pose.position, pose.rotation, scale) { }

    public Vector3 forward => rotation * Vector3.forward;
    public Vector3 right => rotation * Vector3.right;
    public Vector3 up => rotation * Vector3.up;

    public override string ToString()
    {
        return $"{nameof(position)}: {position}, {nameof(rotation)}: {rotation}, {nameof(scale)}: {scale}";
    }

    public bool Equals(ScaledPose other)
    {
        // Vector3.Equals and Quaternion.Equals compare components exactly, with none of the
        // tolerance of Vector3's ==, so q and -q count as different even though they describe the
        // same rotation.
        return position.Equals(other.position) && rotation.Equals(other.rotation) && scale.Equals(other.scale);
    }

    public override bool Equals(object obj)
    {
        // A null object or a value of any other type is never equal.
        if (ReferenceEquals(null, obj)) return false;
        return obj is ScaledPose pose && Equals(pose);
    }

    public override int GetHashCode()
    {
        // Unchecked arithmetic lets the multiply by 397 wrap instead of throwing on overflow.
        unchecked
        {
            var hashCode = position.GetHashCode();
            hashCode = (hashCode * 397) ^ rotation.GetHashCode();
            hashCode = (hashCode * 397) ^ scale.GetHashCode();
            return hashCode;
        }
    }

    public static bool operator ==(ScaledPose left, ScaledPose right)
    {
        return left.Equals(right);
    }

    public static bool operator !=(ScaledPose left, ScaledPose right)
    {
        return !left.Equals(right);
    }
}
