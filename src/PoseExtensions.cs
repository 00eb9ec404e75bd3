/*
 * Interpolates between poses. Position and scale blend linearly and rotation blends spherically,
 * with clamped and unclamped versions for plain and scaled poses.
 */
using UnityEngine;

public static class PoseExtensions
{
    /// <summary>
    /// Vector3.Lerp and Quaternion.Slerp clamp t to the range 0 to 1, so the result never goes past
    /// either pose.
    /// </summary>
    public static Pose Lerp(in this Pose a, in Pose b, float t)
    {
        var position = Vector3.Lerp(a.position, b.position, t);
        var rotation = Quaternion.Slerp(a.rotation, b.rotation, t);
        return new Pose(position, rotation);
    }

    public static ScaledPose Lerp(in this ScaledPose a, in ScaledPose b, float t)
    {
        var position = Vector3.Lerp(a.position, b.position, t);
        var rotation = Quaternion.Slerp(a.rotation, b.rotation, t);
        var scale = Vector3.Lerp(a.scale, b.scale, t);
        return new ScaledPose(position, rotation, scale);
    }

    /// <summary>
    /// Unclamped versions extrapolate: with positions 0 and 1, a t of 2 gives 2.
    /// </summary>
    public static Pose LerpUnclamped(in this Pose a, in Pose b, float t)
    {
        var position = Vector3.LerpUnclamped(a.position, b.position, t);
        var rotation = Quaternion.SlerpUnclamped(a.rotation, b.rotation, t);
        return new Pose(position, rotation);
    }

    public static ScaledPose LerpUnclamped(in this ScaledPose a, in ScaledPose b, float t)
    {
        var position = Vector3.LerpUnclamped(a.position, b.position, t);
        var rotation = Quaternion.SlerpUnclamped(a.rotation, b.rotation, t);
        var scale = Vector3.LerpUnclamped(a.scale, b.scale, t);
        return new ScaledPose(position, rotation, scale);
    }
}
