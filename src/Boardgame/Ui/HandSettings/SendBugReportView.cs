/*
 * Finds the button and status text children by name, hides the status text and forwards button
 * clicks to RequestSendBugReport, which the owner assigns. The setters only change visibility or
 * text, so Init must run first.
 */
using System;
using Fidelity.UnityMisc;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace Boardgame.Ui.HandSettings
{
    public class SendBugReportView : MonoBehaviour
    {
        private bool isInitiated = false;

        private ClickableButton sendBugReportButton;
        private TextMeshPro statusText;

        public Action RequestSendBugReport;

        public void Init()
        {
            if (isInitiated)
            {
                return;
            }
            sendBugReportButton = Find.ComponentOnChild<ClickableButton>(this, "BugReportButton");
            statusText = Find.ComponentOnChild<TextMeshPro>(this, "StatusText");

            statusText.gameObject.SetActive(false);
            
            // The lambda reads RequestSendBugReport at click time, so the owner can assign it
            // after Init, and a null callback is skipped.
            sendBugReportButton.clickCallback = ()=> { RequestSendBugReport?.Invoke(); };
        }

        public void SetButtonVisible(bool isVisible)
        {
            sendBugReportButton.gameObject.SetActive(isVisible);
        }

        public void SetStatusTextVisible(bool isVisible)
        {
            statusText.gameObject.SetActive(isVisible);
        }

        public void SetStatusText(string s)
        {
            statusText.text = s;
        }
    }
}
