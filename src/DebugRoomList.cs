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
		// Updates arriving while the panel is inactive are dropped, so the text keeps the last
		// list shown.
		if (!base.gameObject.activeInHierarchy)
		{
			return;
		}
		string text = "Debug roomlist:\n";
		// Lists at most 10 rooms.
		int num = ((rooms.Count <= 10) ? rooms.Count : 10);
		for (int i = 0; i < num; i++)
		{
			object obj;
			// Rooms lacking the property show floor index -1 and game type Invalid; a value of
			// another type throws on the cast.
			int num2 = (rooms[i].CustomProperties.TryGetValue("fi", out obj) ? ((int)obj) : -1);
			object obj2;
			GameType gameType = ((!rooms[i].CustomProperties.TryGetValue("at", out obj2)) ? GameType.Invalid : ((GameType)obj2));
			text += string.Format("{0} - Floor index {1} Game Type {2} ({3}/{4})\n", new object[] { rooms[i].Name, num2, gameType, rooms[i].PlayerCount, rooms[i].MaxPlayers });
		}
		if (num == 0)
		{
			text += "(No public games currently!)";
		}
		this.textField.text = text;
	}

	private TextMeshPro textField;

	private Image bg;
}
