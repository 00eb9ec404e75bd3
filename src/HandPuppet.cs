using UnityEngine;

/// <summary>
/// A hand model driven from outside: a uniform scale, a root pose in world space and one local
/// rotation per joint transform.
/// </summary>
public class HandPuppet : MonoBehaviour
{
    public Transform[] joints = new Transform[17];

    public float Scale
    {
        get => transform.localScale.x;
        set => transform.localScale = new Vector3(value, value, value);
    }

    /// <summary>
    /// Rotations beyond the joint count, and joints left unassigned, are skipped.
    /// </summary>
    public void SetJointRotations(Quaternion[] jointRotations)
    {
        int count = Mathf.Min(joints.Length, jointRotations.Length);
        for (int i = 0; i < count; i++)
        {
            if (joints[i] != null)
                joints[i].localRotation = jointRotations[i];
        }
    }

    public void SetRootPose(Pose rootPose)
    {
        transform.SetPositionAndRotation(rootPose.position, rootPose.rotation);
    }
}
