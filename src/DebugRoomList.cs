/*
 * Turns a list of Photon rooms into debug text. It shows at most ten rooms, each with its name,
 * floor index, game type and players over maximum. Init only caches the child TextMeshPro that the
 * text is written to.
 */
using System;
using System.Collections.Generic;
using Boardgame;
using static Boardgame.LevelSequence;
using Boardgame.Networking;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DebugRoomList : MonoBehaviour
{
	private void Awake()
	{
	}

	public void Init(INetworkController networkController)
	{
		this.textField = base.GetComponentInChildren<TextMeshPro>();
	}

	private void OnRoomListUpdated(List<RoomInfo> rooms)
	{
		// Inactive objects skip the formatting work entirely.
		if (!base.gameObject.activeInHierarchy)
		{
			return;
		}
		string listText = "Debug roomlist:\n";
		// Caps the output at ten rooms; with 25 rooms, only the first 10 are listed.
		int shownRoomCount = ((rooms.Count <= 10) ? rooms.Count : 10);
		for (int i = 0; i < shownRoomCount; i++)
		{
			object floorIndexValue;
			// Rooms lacking the property show floor index -1 and game type Invalid; a value of
			// another type throws on the cast.
			int floorIndex = (rooms[i].CustomProperties.TryGetValue("fi", out floorIndexValue) ? ((int)floorIndexValue) : -1);
			object gameTypeValue;
			GameType gameType = ((!rooms[i].CustomProperties.TryGetValue("at", out gameTypeValue)) ? GameType.Invalid : ((GameType)gameTypeValue));
			// Each line reads like "Name - Floor index 2 Game Type … (3/4)", where 3/4 is the
			// player count over the maximum.
			listText += string.Format("{0} - Floor index {1} Game Type {2} ({3}/{4})\n", new object[] { rooms[i].Name, floorIndex, gameType, rooms[i].PlayerCount, rooms[i].MaxPlayers });
		}
		// An empty room list produces only the header plus this notice.
		if (shownRoomCount == 0)
		{
			listText += "(No public games currently!)";
		}
		this.textField.text = listText;
	}

	private TextMeshPro textField;

	private Image bg;
}
