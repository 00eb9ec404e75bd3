/*
 * Shows the PVP turn timer as mm:ss text in the non-VR global canvas system. The UiStateChanged
 * handler is added only when Show finds the view disabled, and removed only when Hide finds it
 * enabled, so the two stay paired.
 */
using System;
using Boardgame.NonVR.Ui;
using Fidelity.Singleton;
using TMPro;
using UnityEngine;

public class NonVRPVPTurnTimerView : PVPTimerViewBase
{
    [SerializeField] private TextMeshProUGUI timerText;

    public override void Show(double timeLeft)
    {
        if (!GlobalCanvasSystem.IsViewEnabled(NonVrCanvasId.PVPTurnTimer))
        {
            SingleInstanceBehavior<GlobalCanvasSystem>.Instance.UiStateChanged += OnUiStateChanged;
            GlobalCanvasSystem.ShowView(NonVrCanvasId.PVPTurnTimer);
        }
        
        UpdateText(timeLeft);
    }

    /// <summary>
    /// Any canvas state change forces the turn timer view back on while it is subscribed.
    /// </summary>
    private void OnUiStateChanged(NonVrCanvasState state)
    {
        GlobalCanvasSystem.EnableView(true, NonVrCanvasId.PVPTurnTimer);
    }

    public override void Hide()
    {
        if (GlobalCanvasSystem.IsViewEnabled(NonVrCanvasId.PVPTurnTimer))
        {
            SingleInstanceBehavior<GlobalCanvasSystem>.Instance.UiStateChanged -= OnUiStateChanged;
            GlobalCanvasSystem.HideView(NonVrCanvasId.PVPTurnTimer);
        }
    }

    public override void UpdateText(double timeLeft)
    {
        // The time is clamped at zero, so -2 shows "00:00". Since mm keeps only the minutes
        // component, 3600 seconds also shows "00:00".
        var timeSpanLeft = TimeSpan.FromSeconds(Math.Max(0, timeLeft));
        timerText.text = timeSpanLeft.ToString(@"mm\:ss");
    }
    
    
}
