/*
 * Shows the PVP timer as mm:ss text through the non-VR global canvas system. Show subscribes to UI
 * state changes only when the view is not yet enabled, so repeated Show calls add no duplicate
 * handler, and Hide removes that handler.
 */
using System;
using Boardgame.NonVR.Ui;
using Fidelity.Singleton;
using TMPro;
using UnityEngine;

public class NonVRPVPTimerView : PVPTimerViewBase
{
    [SerializeField] private TextMeshProUGUI timerText;

    public override void Show(double timeLeft)
    {
        if (!GlobalCanvasSystem.IsViewEnabled(NonVrCanvasId.PVPTimer))
        {
            SingleInstanceBehavior<GlobalCanvasSystem>.Instance.UiStateChanged += OnUiStateChanged;
            GlobalCanvasSystem.ShowView(NonVrCanvasId.PVPTimer);
        }
        
        UpdateText(timeLeft);
    }

    /// <summary>
    /// Re-enables the timer view after any canvas state change, so it stays visible until Hide.
    /// </summary>
    private void OnUiStateChanged(NonVrCanvasState state)
    {
        GlobalCanvasSystem.EnableView(true, NonVrCanvasId.PVPTimer);
    }

    public override void Hide()
    {
        if (GlobalCanvasSystem.IsViewEnabled(NonVrCanvasId.PVPTimer))
        {
            SingleInstanceBehavior<GlobalCanvasSystem>.Instance.UiStateChanged -= OnUiStateChanged;
            GlobalCanvasSystem.HideView(NonVrCanvasId.PVPTimer);
        }
    }

    public override void UpdateText(double timeLeft)
    {
        // Negative times are clamped to 00:00. Hours are dropped by mm, so 3665 seconds shows
        // "01:05".
        var timeSpanLeft = TimeSpan.FromSeconds(Math.Max(0, timeLeft));
        timerText.text = timeSpanLeft.ToString(@"mm\:ss");
    }
    
    
}
