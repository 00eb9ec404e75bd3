/*
 * A response bus that queues outgoing messages and releases them in Update, delivering through the
 * "RPCResponsThrottle" RPC. While Space is held, queued entries go out in order, one per DELAY
 * seconds. Once Space is released, everything left goes out in the same frame. On the master
 * client, its own copy of an all-targeted or master-targeted send skips the queue. Received
 * messages go to the handler from SetEventHandle.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using Boardgame.Networking;

public class RPCResponsBusDEBUGTHROTTLE : PhotonView, IEventBus
{
    /// <summary>
    /// Seconds until the next throttled send. It starts at zero, so the first entry goes out on the
    /// first frame Space is held.
    /// </summary>
    float countdown = 0f;
    const float DELAY = 1f;
    /// <summary>
    /// One pending send, made of the payload and target flags; with no flag set it goes to all.
    /// </summary>
    class EntryToSend
    {
        public byte[] data;
        public bool toAll;
        public bool toOther;
        public bool toMC;
    }
    List<EntryToSend> queue = new List<EntryToSend>();

    PhotonView view;
    Action<byte[], NetworkPlayer> eventHandle;

    void Awake()
    {
        UnityEngine.Debug.Log("WARNING! USING THROTTLED MODE!!!!");
        base.Awake();
    }

    void Update()
    {
        if (queue.Count > 0)
        {
            bool throttle = UnityEngine.Input.GetKey(UnityEngine.KeyCode.Space);
            if (throttle)
            {
                countdown -= UnityEngine.Time.deltaTime;
                if (countdown <= 0f)
                {
                    countdown = DELAY;
                    // Taking from the front keeps the queue first in, first out; with DELAY at 1,
                    // holding Space sends one entry per second.
                    EntryToSend entry = queue[0];
                    queue.RemoveAt(0);
                    SendEntryAsRPC(entry);
                }
            }
            else
            {
                // Releasing Space drains the queue in its original order within this frame.
                for (int i = 0; i < queue.Count; ++i)
                {
                    SendEntryAsRPC(queue[i]);
                }
                queue.Clear();
            }
        }
    }

    void SendEntryAsRPC(EntryToSend entry)
    {
        // toMC is checked last, so it wins over toOther.
        RpcTarget target = RpcTarget.All;
        if (entry.toOther) target = RpcTarget.Others;
        if (entry.toMC) target = RpcTarget.MasterClient;
        this.view.RPC("RPCResponsThrottle", target, entry.data);
    }

    public void SendToAll(byte[] data)
    {
        EntryToSend entry = new EntryToSend();
        entry.data = data;
        // On the master client it is queued as Others and sent to itself at once, so the master
        // client gets it immediately and everyone else later; other clients queue it for All.
        entry.toOther = PhotonNetwork.IsMasterClient;
        queue.Add(entry);
        if (PhotonNetwork.IsMasterClient) view.RPC("RPCResponsThrottle", RpcTarget.MasterClient, data);
    }

    public void SendToOthers(byte[] data)
    {
        EntryToSend entry = new EntryToSend();
        entry.data = data;
        entry.toOther = true;
        queue.Add(entry);
    }

    public void SendToMasterClient(byte[] data)
    {
        // A master client sending to itself skips the queue and is delivered without delay.
        if (PhotonNetwork.IsMasterClient)
        {
            view.RPC("RPCResponsThrottle", RpcTarget.MasterClient, data);
        }
        else
        {
            EntryToSend entry = new EntryToSend();
            entry.data = data;
            // Queued entries are flagged toMC, so from a non-master client they go out to the
            // master client only.
            entry.toMC = true;
            queue.Add(entry);
        }
    }

    public void SetEventHandle(Action<byte[], NetworkPlayer> onIncomingEvent)
    {
        eventHandle = onIncomingEvent;
    }

    [PunRPC]
    void RPCResponsThrottle(byte[] data, PhotonMessageInfo pmi)
    {
        // As with the other response bus, the sender gets real details only when Photon reports
        // one.
        NetworkPlayer sender = new NetworkPlayer();
        if (pmi.Sender != null)
        {
            sender.ID = new PlayerId(pmi.Sender.ActorNumber);
            sender.nickname = pmi.Sender.NickName;
            sender.isMasterClient = pmi.Sender.IsMasterClient;
        }

        eventHandle(data, sender);
    }

    public void SetPhotonView(PhotonView view)
    {
        this.view = view;
    }
}
