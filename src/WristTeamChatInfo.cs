/*
 * Shows the team chat state on a wrist display. The icon appears only while chat is on, and the
 * localized keys follow the on/off state.
 */
using UnityEngine;
using Fidelity.Localization;

public class WristTeamChatInfo : MonoBehaviour
{
	[SerializeField] LocalizedText onOffText;
	[SerializeField] LocalizedText pressButtonText; // optional
	[SerializeField] GameObject icon;

	public void SetText(bool teamChatOn)
	{
		icon.SetActive(teamChatOn);
		onOffText.ShowString(teamChatOn ? "PVP/teamChat/onText" : "PVP/teamChat/offText");
		// Unity's null check skips the optional text when it is unassigned.
		if (pressButtonText)
			pressButtonText.ShowString(teamChatOn ? "PVP/teamChat/pressToGoToPublicChatText" : "PVP/teamChat/pressToGoToPrivateChatText");
	}
}
