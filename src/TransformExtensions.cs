/*
 * Copies transforms and reads or writes them as world or local poses, with or without scale.
 */
using UnityEngine;

using Boardgame;

public static class TransformExtensions
{
    /// <summary>
    /// Copies local values only, so the target matches the source's world placement when both have
    /// the same parent.
    /// </summary>
    public static void SetFrom(this Transform transform, Transform sourceTransform)
    {
        transform.localPosition = sourceTransform.localPosition;
        transform.localRotation = sourceTransform.localRotation;
        transform.localScale = sourceTransform.localScale;
    }

    public static Pose GetPose(this Transform transform)
    {
        return new Pose(transform.position, transform.rotation);
    }

    public static Pose GetLocalPose(this Transform transform)
    {
        return new Pose(transform.localPosition, transform.localRotation);
    }

    public static void SetPose(this Transform transform, in Pose pose)
    {
        transform.SetPositionAndRotation(pose.position, pose.rotation);
    }

    public static void SetLocalPose(this Transform transform, in Pose localPose)
    {
        transform.localPosition = localPose.position;
        transform.localRotation = localPose.rotation;
    }

    /// <summary>
    /// Uses lossyScale, the world scale, which SetScaledPose converts back to a local scale.
    /// </summary>
    public static ScaledPose GetScaledPose(this Transform transform)
    {
        return new ScaledPose(transform.position, transform.rotation, transform.lossyScale);
    }

    public static ScaledPose GetLocalScaledPose(this Transform transform)
    {
        return new ScaledPose(transform.localPosition, transform.localRotation, transform.localScale);
    }

    /// <summary>
    /// Sets the world position and rotation, then derives the local scale by dividing the wanted
    /// world scale by the parent's world scale on each axis. For example, a wanted 2 under a parent
    /// scale of 4 gives a local 0.5; with no parent the scale is used as given.
    /// </summary>
    public static void SetScaledPose(this Transform transform, in ScaledPose pose)
    {
        var parent = transform.parent;
        var parentScale = parent == null ? Vector3.one : parent.lossyScale;

        var poseScale = pose.scale;

        transform.SetPositionAndRotation(pose.position, pose.rotation);
        transform.localScale = new Vector3(
            poseScale.x / parentScale.x,
            poseScale.y / parentScale.y,
            poseScale.z / parentScale.z
        );
    }

    public static void SetLocalScaledPose(this Transform transform, in ScaledPose localPose)
    {
        transform.localPosition = localPose.position;
        transform.localRotation = localPose.rotation;
        transform.localScale = localPose.scale;
    }
}
