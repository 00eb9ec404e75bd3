/*
 * World-space turn timer that sets its TextMeshPro text and then activates its GameObject on Show,
 * and deactivates it on Hide.
 */
using System;
using TMPro;
using UnityEngine;

public class PVPTurnTimerView : PVPTimerViewBase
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
        // Clamps negatives to zero, and shows only minutes and seconds, so 90 seconds is "01:30".
        var timeSpanLeft = TimeSpan.FromSeconds(Math.Max(0, timeLeft));
        timerText.text = timeSpanLeft.ToString(@"mm\:ss");
    }
}
