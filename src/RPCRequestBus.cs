/*
 * Carries byte-array requests over Photon by calling the "RPCRequest" RPC on the view given
 * through SetPhotonView, to all clients, the others or the master client. Each arrival is passed
 * with its sender to the handler from SetEventHandle. Both must be set before sending or
 * receiving, since neither is null-checked.
 */
using System;
using Photon.Pun;
using Boardgame.Networking;

public class RPCRequestBus : PhotonView, IEventBus
{
    Action<byte[], NetworkPlayer> eventHandle;

    PhotonView view;

    public void SendToAll(byte[] data)
    {
        view.RPC("RPCRequest", RpcTarget.All, data);
    }

    public void SendToOthers(byte[] data)
    {
        view.RPC("RPCRequest", RpcTarget.Others, data);
    }

    public void SendToMasterClient(byte[] data)
    {
        view.RPC("RPCRequest", RpcTarget.MasterClient, data);
    }

    public void SetEventHandle(Action<byte[], NetworkPlayer> onIncomingEvent)
    {
        eventHandle = onIncomingEvent;
    }

    void IEventBus.SetPhotonView(PhotonView view)
    {
        this.view = view;
    }

    [PunRPC]
    void RPCRequest(byte[] data, PhotonMessageInfo pmi)
    {
        // The sender starts as PlayerId.Invalid and keeps it when Photon reports no sender;
        // otherwise it gets the actor number, nickname and master-client flag.
        NetworkPlayer sender = new NetworkPlayer()
        {
            ID = PlayerId.Invalid
        };

        if (pmi.Sender != null)
        {
            sender.ID = new PlayerId(pmi.Sender.ActorNumber);
            sender.nickname = pmi.Sender.NickName;
            sender.isMasterClient = pmi.Sender.IsMasterClient;
        }

        eventHandle(data, sender);
    }
}
