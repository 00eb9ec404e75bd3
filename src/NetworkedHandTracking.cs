/*
 * Sends hand-tracking poses over the network and shows them on remote avatars. The writing side
 * sends a flag and, when the flag is true, a scale and 17 joint rotations for each of two hands.
 * The reading side moves the previous values into a second buffer before storing the new ones.
 * Update blends from the previous values to the latest according to how far the time since the
 * last receive has run into one serialization interval, then places the two hand puppets relative
 * to the sender's avatar hands. A platform-specific object supplies the local data and must be
 * injected before writing.
 */
using System;
using Boardgame;
using Photon.Pun;
using UnityEngine;

public class NetworkedHandTrackingPlatformSpecific
{
    /// <summary>
    /// Default hook that never supplies data, so with it the send flag is always false.
    /// </summary>
    public virtual bool TryUpdateHandNetworkData(HandNetworkData[] handNetworkDatas, HandNetworkData[] lastHandNetworkDatas)
    {
        return false;
    }
}

public class HandNetworkData
{
    public float scale;
    /// <summary>
    /// Fixed 17-joint layout; the write, read and blend loops all assume this count.
    /// </summary>
    public Quaternion[] jointRotations = new Quaternion[17];
}
public class NetworkedHandTracking : MonoBehaviour, IPunObservable
{
    public HandPuppet[] handPuppets;
    public Vector3[] positionOffsets;
    public Quaternion[] rotationOffsets;
    private NetworkedHandTrackingPlatformSpecific networkedHandTrackingPlatformSpecific;
    /// <summary>
    /// Real time of the last received packet, which is where Update's blend starts.
    /// </summary>
    private float lastReceivedTime;
    private bool enableLocalDebugVisuals = false;
    [NonSerialized] public bool isUsingHandTracking = false;
    /// <summary>
    /// Per-hand buffers: index 0 is the left hand and 1 the right, the order in which Update pairs
    /// them with the avatar hands and puppets.
    /// </summary>
    private readonly HandNetworkData[] lastHandNetworkDatas = {new(), new()};
    private readonly HandNetworkData[] handNetworkDatas = {new(), new()};
    private readonly HandNetworkData[] interpolatedHandNetworkDatas = {new(), new()};
    /// <summary>
    /// Assigned only when a packet is read, so on the sending side it stays Invalid and Update
    /// returns at once.
    /// </summary>
    private PlayerId playerId = PlayerId.Invalid;

    public void InjectPlatformSpecific(NetworkedHandTrackingPlatformSpecific networkedHandTrackingPlatformSpecific)
    {
        this.networkedHandTrackingPlatformSpecific = networkedHandTrackingPlatformSpecific;
    }

    private void Update()
    {
        if (playerId == PlayerId.Invalid)
            return;

        // Force call the data we want to send
        if(enableLocalDebugVisuals)
            networkedHandTrackingPlatformSpecific.TryUpdateHandNetworkData(handNetworkDatas, lastHandNetworkDatas);

        // t is the fraction of one serialization interval that has passed since the last packet.
        // At 10 per second the interval is 0.1 s, so 0.05 s after a packet t is 0.5 and the pose
        // sits halfway. Lerp and Slerp clamp t, so after a full interval the latest values are
        // held.
        float regularSerializationIntervalSecs = 1.0f / PhotonNetwork.SerializationRate;
        float time = Time.realtimeSinceStartup;
        float delta = time - lastReceivedTime;
        float t = delta / regularSerializationIntervalSecs;
        for (int i = 0; i < interpolatedHandNetworkDatas.Length; i++)
        {
            var dest = interpolatedHandNetworkDatas[i];
            var last = lastHandNetworkDatas[i];
            var next = handNetworkDatas[i];
            dest.scale = Mathf.Lerp(last.scale, next.scale, t);
            for (int j = 0; j < 17; j++)
                dest.jointRotations[j] = Quaternion.Slerp(last.jointRotations[j], next.jointRotations[j], t);
        }

        int slot = PlayerHub.GetSlotForPlayer(playerId);
        var inserts = new[]
        {
            AvatarController.Instance.GetLeftHand(slot),
            AvatarController.Instance.GetRightHand(slot)
        };
        for (int i = 0; i < inserts.Length; i++)
        {
            HandPuppet handPuppet = handPuppets[i];
            HandNetworkData interpolated = interpolatedHandNetworkDatas[i];
            handPuppet.Scale = interpolated.scale;
            handPuppet.SetJointRotations(interpolated.jointRotations);

            var tiltHolder = AvatarController.Instance.GetTiltHolder(slot);
            Transform insert = inserts[i];
            // The offset is rotated into the anchor's frame and scaled by the tilt holder's x
            // scale, so it grows with the avatar.
            Vector3 offset = insert.rotation * positionOffsets[i] * tiltHolder.lossyScale.x;
            Quaternion rotOffset = rotationOffsets[i];
            // The rotation is the anchor's rotation, then 270 degrees about local X, then the
            // per-hand rotation offset.
            Pose rootPose = new Pose(insert.position + offset, insert.rotation * Quaternion.AngleAxis(270, Vector3.right) * rotOffset);
            handPuppet.SetRootPose(rootPose);
        }


    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.IsWriting)
        {
            WriteToStream(stream);
        }
        else
        {
            // Taken before reading so the blend in Update restarts from this packet.
            lastReceivedTime = Time.realtimeSinceStartup;
            ReadFromStream(stream, info);
        }
    }

    void WriteToStream(PhotonStream stream)
    {
        isUsingHandTracking = MotherbrainGlobalVars.IsUsingHandTracking();
        // The platform is asked for data only while hand tracking is on. If it has no data, the
        // flag goes out as false.
        bool sendHands = isUsingHandTracking && networkedHandTrackingPlatformSpecific.TryUpdateHandNetworkData(handNetworkDatas, lastHandNetworkDatas);
        stream.Serialize(ref sendHands);
        // The flag is always written first. The joint data follows only when the flag is true.
        if (!sendHands)
            return;

        foreach (var handNetworkData in handNetworkDatas)
        {
            stream.Serialize(ref handNetworkData.scale);
            foreach (var jointRotation in handNetworkData.jointRotations)
            {
                Quaternion jro = jointRotation;
                stream.Serialize(ref jro);
            }
        }
    }

    void ReadFromStream(PhotonStream stream, PhotonMessageInfo info)
    {
        // The sender's actor number picks the avatar slot the hands follow. If no slot is found,
        // the rest of the packet is not read.
        playerId = new PlayerId(info.Sender.ActorNumber);
        int slot = PlayerHub.GetSlotForPlayer(playerId);
        if (slot == -1)
            return;

        bool previousIsUsingHandsState = isUsingHandTracking;
        // Reads the flag that the writer always puts first.
        stream.Serialize(ref isUsingHandTracking);

        // A muted slot counts as not using hand tracking, which hides its puppets and skips
        // storing joint data.
        bool isMuted = IsMuted(slot);
        if (isMuted)
            isUsingHandTracking = false;

        // Hand visibility for all players is refreshed only when the flag changes.
        if (previousIsUsingHandsState != isUsingHandTracking)
            AvatarController.Instance.UpdateHandVisibilityForAllPlayers();

        for (int i = 0; i < handNetworkDatas.Length; i++)
        {
            // A puppet is shown only while hands are being sent and the avatar's hands are
            // visible.
            handPuppets[i].gameObject.SetActive(isUsingHandTracking && AvatarController.Instance.GetHandsAreVisible(slot));
            if (!isUsingHandTracking)
                continue;

            HandNetworkData target = handNetworkDatas[i];
            // The latest values move into the previous buffer before new ones overwrite them, so
            // Update blends from the old pose to the new one.
            HandNetworkData source = lastHandNetworkDatas[i];
            source.scale = target.scale;
            float scale = 0;
            stream.Serialize(ref scale);
            target.scale = scale;

            Quaternion quaternion = Quaternion.identity;
            // Rotations are read in the same order WriteToStream wrote them.
            for (int j = 0; j < 17; j++)
            {
                source.jointRotations[j] = target.jointRotations[j];
                stream.Serialize(ref quaternion);
                target.jointRotations[j] = quaternion;
            }
        }
    }

    bool IsMuted(int slot)
    {
        return MotherbrainAudio.GetVoiceMutedForSlot(slot);
    }

    public void SetLocalVisualEnableState(bool isVisible)
    {
        // Applies only on the local copy, where playerId is still Invalid.
        if (playerId != PlayerId.Invalid)
            return;
        enableLocalDebugVisuals = isVisible;
        foreach (var handPuppet in handPuppets)
            handPuppet.gameObject.SetActive(enableLocalDebugVisuals);
    }

    public void DisableHands()
    {
        // Hides both puppets and clears the flag. A later packet with the flag set shows them
        // again, if the avatar's hands are visible.
        isUsingHandTracking = false;
        for (int i = 0; i < handPuppets.Length; i++)
            handPuppets[i].gameObject.SetActive(false);
    }
}
