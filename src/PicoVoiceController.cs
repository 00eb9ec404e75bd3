/*
 * Declares a voice user record with room, user, volume and mute fields, and a component offering
 * join, leave, mute and registration calls alongside an in-room flag.
 */
using System;
using UnityEngine;

public class GameUser
{
    public string RoomID;
    public string UserID;
    public int Volume;
    public bool IsMuted;
    public bool HasMutedSendAudio;
    public bool HasMutedRecvAudio;
}

public class PicoVoiceController : MonoBehaviour
{
    public static String appVersion;
    public bool isInRoom = false;

    public void JoinRoom()
    {
    }

    public void LeaveRoom()
    {
    }

    public void MutePlayer(int slot, bool status)
    {
    }

    public void RegisterInfo(string roomID, string userID)
    {
    }
}
