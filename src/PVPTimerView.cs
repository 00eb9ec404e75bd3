/*
 * Shows a world-space TextMeshPro timer by activating its GameObject. The text is written before
 * activation, so stale text is never shown.
 */
using System;
using TMPro;
using UnityEngine;

public class PVPTimerView : PVPTimerViewBase
{
    [SerializeField] private TextMeshPro timerText;

    public override void Show(double timeLeft)
    {
        UpdateText(timeLeft);
        this.gameObject.SetActive(true);
    }

    public override void Hide()
    {
        this.gameObject.SetActive(false);
    }

    public override void UpdateText(double timeLeft)
    {
        // Negative input is clamped to zero, and 75.4 seconds renders as "01:15".
        var timeSpanLeft = TimeSpan.FromSeconds(Math.Max(0, timeLeft));
        timerText.text = timeSpanLeft.ToString(@"mm\:ss");
    }
}
