/*
 * Stands in for a network event bus entirely in memory. Each send method deserializes the bytes
 * into a SerializableEvent, appends it to incomingEvents, and at once hands the raw bytes to the
 * registered handler as coming from player 1, the master client. All three send targets behave
 * identically. SetEventHandle must be called before any send, because the handler is invoked
 * without a null check.
 */
using System;
using System.Collections.Generic;
using Boardgame.Networking;
using Boardgame.SerializableEvents;
using Photon.Pun;

public class MockEventBus : IEventBus
{
	private Action<byte[], NetworkPlayer> eventHandle;
	public List<SerializableEvent> incomingEvents = new List<SerializableEvent>();

	public NetworkPlayer sender = new NetworkPlayer
	{
		ID = new PlayerId(1),
		isMasterClient = true
	};

	public void SendToAll(byte[] data)
	{
		var evt = SerializableEvent.Deserialize(new System.IO.BinaryReader(new System.IO.MemoryStream(data)));
		incomingEvents.Add(evt);
		eventHandle(data, sender);
	}

	public void SendToMasterClient(byte[] data)
	{
		var evt = SerializableEvent.Deserialize(new System.IO.BinaryReader(new System.IO.MemoryStream(data)));
		incomingEvents.Add(evt);
		eventHandle(data, sender);
	}

	public void SendToOthers(byte[] data)
	{
		var evt = SerializableEvent.Deserialize(new System.IO.BinaryReader(new System.IO.MemoryStream(data)));
		incomingEvents.Add(evt);
		eventHandle(data, sender);
	}

	public void SetEventHandle(Action<byte[], NetworkPlayer> onIncomingEvent)
	{
		eventHandle = onIncomingEvent;
	}
	
	public void SetPhotonView(PhotonView view) { }
}
