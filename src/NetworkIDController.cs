/*
 * Hands out integer network IDs from separate numeric ranges. One range is per-slot blocks driven
 * by shared counters that are synchronized through Photon events, one holds two alternating ghost
 * IDs per slot, and one is a counter kept only locally. Init must run first: it allocates the four
 * slot counters and registers the Photon event helper. pieceAndTurnController must also be set
 * beforehand, because collision checks query it. After generating a shared ID, this client
 * broadcasts its counters, and receivers keep the higher value per slot.
 */
using System;
using System.IO;
using Boardgame;
using Photon.Pun;
using Photon.Realtime;
using Boardgame.BoardEntities;
using DataKeys;
using ExitGames.Client.Photon;
using Prototyping;
using static Boardgame.PieceAndTurnController;

public class NetworkIDController
{
	public static int[] networkIdentifiers;
	private const int networkIdentifierCapacityPerSlot = 10000000;

	private static int ghostID;
	
	private static int localNetworkIdentifier;


	public static PieceAndTurnController pieceAndTurnController;

	static NetworkIdentifierHelper helper;

	/// <summary>
	/// An ID counts as taken if any live piece or any removed piece already uses it.
	/// </summary>
	static bool IdAlreadyExists(int networkId)
	{
		return pieceAndTurnController.TryGetPiece(networkId, out Piece _, SearchPiece.All) || pieceAndTurnController.FindRemovedPieceByID(networkId) != null;
	}

	/// <summary>
	/// Example: slot 2 with counter 41 advances to 42 and gives 20000042, retrying until the ID is
	/// unused. The counter wraps to 0 at 10,000,000, so slot blocks never overlap.
	/// </summary>
	public static int GenerateNetworkID()
	{
		int playerSlot = PlayerHub.MyPlayerSlot;
		if (playerSlot == -1)
			throw new Exception("Can't assign networkidentifiers until received a slot in the playerHub, can always change the code");

		int id;

		do
		{
			id = playerSlot * networkIdentifierCapacityPerSlot;
			networkIdentifiers[playerSlot] = (networkIdentifiers[playerSlot] + 1) % networkIdentifierCapacityPerSlot;

			id += networkIdentifiers[playerSlot];
		} while (IdAlreadyExists(id));

		UpdateNetworkIdentifiers();
		return id;
	}

	public static int GetGhostPieceID()
	{
		int playerSlot = PlayerHub.MyPlayerSlot;
		if (playerSlot == -1)
			throw new Exception("Can't assign networkidentifiers until received a slot in the playerHub, can always change the code");

		// Toggles between 0 and 1, so slot 3 alternates between 40000006 and 40000007, the same
		// pair that GetGhostPieceIDsForSlot(3) returns.
		ghostID = (ghostID + 1) % 2;

		return playerSlot * 2 + ghostID + 40000000;
	}
	
	public static int[] GetGhostPieceIDsForSlot(int slot)
	{
		return new[] {
			slot * 2 + 40000000,
			(slot * 2 + 1) + 40000000
		};
	}

	/// <summary>
	/// Local IDs are 50000000 plus a counter that starts at 1 after Init. This counter is never
	/// broadcast; it is carried only through Serialize and Deserialize.
	/// </summary>
	public static int GenerateLocalNetworkID()
	{
		int id;
		
		do
		{
			localNetworkIdentifier = (1 + localNetworkIdentifier) % networkIdentifierCapacityPerSlot;
			id = localNetworkIdentifier + 50000000;
		} while (IdAlreadyExists(id));
		
		return id; 
	}
	
	/// <summary>
	/// Only the local counter is written; the shared slot counters are restored through network
	/// events instead.
	/// </summary>
	public static void Serialize(BinaryWriter writer)
	{
		writer.Write(localNetworkIdentifier);
	}
	
	public static void Deserialize(BinaryReader reader)
	{
		localNetworkIdentifier = reader.ReadInt32();
	}
	
	public static void Init()
	{
		if (helper == null)
		{
			helper = new NetworkIdentifierHelper();
		}
		
		networkIdentifiers = new[] {0, 0, 0, 0};
		localNetworkIdentifier = 0;
	}

	/// <summary>
	/// Asks the other clients to broadcast their counters; their replies arrive as
	/// UpdateNetworkIdentifiers events and are merged by the helper.
	/// </summary>
	public static void RequestUpdate()
	{
		object[] content = Array.Empty<object>();
		RaiseEventOptions raiseEventOptions = new RaiseEventOptions { Receivers = ReceiverGroup.Others };
		PhotonNetwork.RaiseEvent((byte) NetworkEventID.RequestUpdateNetworkIdentifiers, content, raiseEventOptions,
			SendOptions.SendReliable);
	}

	/// <summary>
	/// Only set the values received if it's of a higher count that what we have locally.
	/// </summary>
	static void SetNetworkIdentifiers(int[] identifiers)
	{
		for (int i = 0; i < 4; i++)
		{
			// Example: local [5,0,0,0] and received [3,7,0,0]. Slot 0 triggers a broadcast of the
			// local array so the sender catches up, and slot 1 adopts 7.
			if (networkIdentifiers[i] > identifiers[i]) //older info, send update
			{
				UpdateNetworkIdentifiers();
			}
			else
			{
				networkIdentifiers[i] = identifiers[i];
			}
		}
	}

	public static void UpdateNetworkIdentifiers()
	{
		object[] content = new object[] {networkIdentifiers};
		// ReceiverGroup.All includes this client, which then merges its own array with no change.
		RaiseEventOptions raiseEventOptions = new RaiseEventOptions {Receivers = ReceiverGroup.All};
		PhotonNetwork.RaiseEvent((byte) NetworkEventID.UpdateNetworkIdentifiers, content, raiseEventOptions,
			SendOptions.SendReliable);
	}

	public static void overrideLocalNetworkIdentifier(int identifier)
	{
		localNetworkIdentifier = identifier;
	}

	public static int getLocalNetworkIdentifier()
	{
		return localNetworkIdentifier;
	}

	/// <summary>
	/// Created once by Init and registered with Photon for callbacks. It routes the update event
	/// into SetNetworkIdentifiers and answers update requests by broadcasting.
	/// </summary>
	class NetworkIdentifierHelper : IOnEventCallback
	{
		public NetworkIdentifierHelper()
		{
			PhotonNetwork.AddCallbackTarget(this);
		}

		public void OnEvent(EventData photonEvent)
		{
			NetworkEventID eventID = (NetworkEventID) photonEvent.Code;
			if (eventID == NetworkEventID.UpdateNetworkIdentifiers)
			{
				SetNetworkIdentifiers((int[]) ((object[]) photonEvent.CustomData)[0]);
			}
			else if (eventID == NetworkEventID.RequestUpdateNetworkIdentifiers)
			{
				UpdateNetworkIdentifiers();
			}
		}
	}
}
