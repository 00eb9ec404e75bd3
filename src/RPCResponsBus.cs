/*
 * Sends byte-array responses through the "RPCRespons" RPC on the view given by SetPhotonView, to
 * all, the others or the master client. Each arrival is handed with its sender to the handler from
 * SetEventHandle.
 */
using System;
using Photon.Pun;
using Boardgame.Networking;

public class RPCResponsBus : PhotonView, IEventBus
{
    private Action<byte[], NetworkPlayer> eventHandle;

    PhotonView view;

    public void SendToAll(byte[] data)
    {
        view.RPC("RPCRespons", RpcTarget.All, data);
    }

    public void SendToOthers(byte[] data)
    {
        view.RPC("RPCRespons", RpcTarget.Others, data);
    }

    public void SendToMasterClient(byte[] data)
    {
        view.RPC("RPCRespons", RpcTarget.MasterClient, data);
    }

    public void SetEventHandle(Action<byte[], NetworkPlayer> onIncomingEvent)
    {
        eventHandle = onIncomingEvent;
    }

    [PunRPC]
    void RPCRespons(byte[] data, PhotonMessageInfo pmi)
    {
        // The sender keeps NetworkPlayer's default values, not PlayerId.Invalid, unless Photon
        // reports a sender. In that case it gets an ID built from the actor number.
        NetworkPlayer sender = new NetworkPlayer();

        if (pmi.Sender != null)
        {
            sender.ID = new PlayerId(pmi.Sender.ActorNumber);
            sender.nickname = pmi.Sender.NickName;
            sender.isMasterClient = pmi.Sender.IsMasterClient;
        }

        eventHandle(data, sender);
    }

    void IEventBus.SetPhotonView(PhotonView view)
    {
        this.view = view;
    }
}
