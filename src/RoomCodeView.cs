/*
 * Shows a room code through a localized template, masked unless visible is true, while keeping the
 * real code so CopyRoomCodeToClipboard can copy it. A null, empty or whitespace code is not
 * copied.
 */
using Fidelity.Localization;
using UnityEngine;

public class RoomCodeView : MonoBehaviour
{
	[SerializeField]
	private LocalizedText localizedRoomCodeText = null;

	protected string actualRoomCode;

	public virtual void SetRoomCode(string roomCode, bool visible = false)
	{
		actualRoomCode = roomCode;
		localizedRoomCodeText.SetTemplateArgument(0, visible ? roomCode : "****");
	}

	public void Show()
	{
		this.gameObject.SetActive(true);
	}

	public void Hide()
	{
		this.gameObject.SetActive(false);
	}

	public void CopyRoomCodeToClipboard()
	{
		if (!string.IsNullOrWhiteSpace(actualRoomCode))
		{
			GUIUtility.systemCopyBuffer = actualRoomCode;
		}
	}
}
