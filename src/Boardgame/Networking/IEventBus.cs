/*
 * Sends byte-array events to all players, others or the master client, routes incoming ones with
 * their sender to one handler, and takes a Photon view.
 */
using Boardgame.Networking;
using Boardgame.BoardEntities;
using UnityEngine;
using Photon.Realtime;
using Photon.Pun;
using System;

namespace Boardgame.Networking
{
    public interface IEventBus
    {
        void SendToAll(byte[] data);
        void SendToOthers(byte[] data);
        void SendToMasterClient(byte[] data);
        void SetEventHandle(Action<byte[], NetworkPlayer> onIncomingEvent);
        void SetPhotonView(PhotonView view);
    }
}
