/*
 * Holds the text fields and join button for one listed room.
 */
using UnityEngine;
using TMPro;

public class PhonebookRoomData : MonoBehaviour
{
	public TMP_Text roomCodeText;
	public TMP_Text numberOfPlayersText;
	public ClickableButton enterRoomButton;
}
