/*
 * Shows a localized team-chat on or off message for three seconds after each SetText call, then
 * hides it from Update. A new call while the message is shown restarts the full countdown.
 */
using Fidelity.Localization;
using UnityEngine;
using UnityEngine.UI;

public class AvatarHUDTeamChatInfo : MonoBehaviour
{
    [SerializeField] private LocalizedText onOffText;
    private float showDuration = 3.0f;
    private float showTimeLeft;
    private bool showingText;

    public void SetText(bool teamChatOn)
    {
        showingText = true;
        showTimeLeft = showDuration;
        onOffText.gameObject.SetActive(true);
        onOffText.ShowString(teamChatOn ? "PVP/teamChat/onText" : "PVP/teamChat/offText");
    }

    private void Update()
    {
        if(showingText)
        {
            showTimeLeft -= Time.deltaTime;
            // Using <= means a long frame whose delta jumps past zero still hides the text.
            if(showTimeLeft <= 0)
            {
                onOffText.gameObject.SetActive(false);
                showingText = false;
            }
        }
    }
}
