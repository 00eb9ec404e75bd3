/*
 * Writes a player's name and a piece name into two text fields.
 */
using TMPro;
using UnityEngine;

public class WinScreenHeadStats : MonoBehaviour
{
	public TextMeshPro pieceNameText;

	public TextMeshPro playerNameText;

	public void SetStats(string playerName, string pieceName)
	{
		playerNameText.text = playerName;
		pieceNameText.text = pieceName;
	}
}
