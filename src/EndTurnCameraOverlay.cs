/*
 * Shows an end-turn countdown overlay by activating its own GameObject and writing a yellow
 * countdown step into the first template argument of a localized text. A caller runs
 * ShowCountdown, then UpdateCountdown with progress from 0 to 1, then HideCountdown. ShowWithDelay
 * runs the same countdown as a two-second coroutine while a button is held, and it invokes the
 * callback only if the hold lasts the full two seconds. IsShowing mirrors the overlay's active
 * state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Prototyping;
using Fidelity.UnityMisc;
using Fidelity.Localization;
using TMPro;
using System.Runtime.CompilerServices;

public class EndTurnCameraOverlay : MonoBehaviour, Boardgame.Ui.IEndTurnView
{
    Coroutine coroutine;

    public bool IsShowing { get; private set; }

    LocalizedText localizedEndTurnText;

    const string colorFormattedText = "<color=yellow>{0}</color>";
    /// <summary>
    /// There are sixteen steps, four per digit, so each digit is shown with zero to three dots.
    /// </summary>
    static readonly string[] countDownTexts =
    {
        "3",
        "3.",
        "3..",
        "3...",
        "2",
        "2.",
        "2..",
        "2...",
        "1",
        "1.",
        "1..",
        "1...",
        "0",
        "0.",
        "0..",
        "0...",
    };

    void Awake()
    {
        gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        HideCountdown();
    }

    public void ShowCountdown()
    {
        HideCountdown();
        
        gameObject.SetActive(true);
        IsShowing = true;
    }

    public void UpdateCountdown(float progress)
    {
        // Progress 0.5 gives floor(8) = 8, which is the entry "2". Progress 1 or more gives an
        // index of 16 or higher, and the text is left unchanged.
        var index = Mathf.FloorToInt(progress * countDownTexts.Length);
        if (index >= countDownTexts.Length)
            return;

        if (localizedEndTurnText is null)
            localizedEndTurnText = Find.ComponentOnChild<LocalizedText>(this, "Canvas/Panel/TextField");

        var formattedText = string.Format(colorFormattedText, countDownTexts[index]);
        localizedEndTurnText.SetTemplateArgument(0, formattedText);
    }

    public void HideCountdown()
    {
        gameObject.SetActive(false);
        IsShowing = false;
    }

    IEnumerator ShowWithDelay(Button buttonToHoldDown, System.Action callback)
    {
        if (localizedEndTurnText == null)
            localizedEndTurnText = Find.ComponentOnChild<LocalizedText>(this, "Canvas/Panel/TextField");

        gameObject.SetActive(true);

        var startTime = Time.time;
        var duration = 2f;
        var waiting = true;

        IsShowing = true;

        while (waiting)
        {
            // if we stopped holding the button
            if (!RG.Input.GetButton(buttonToHoldDown, ButtonPhase.Holding))
            {
                gameObject.SetActive(false);
                IsShowing = false;
                yield break;
            }

            // This uses rounding, not flooring. After 1.0 s, the index is round(8) = 8. The index
            // reaches 16 at about 1.97 s, which shows the last step and ends the loop after one
            // more 0.05 s wait.
            var index = Mathf.RoundToInt((Time.time - startTime) / duration * countDownTexts.Length);
            if (index >= countDownTexts.Length)
            {
                waiting = false;
                index = countDownTexts.Length - 1;
            }

            var formattedText = string.Format(colorFormattedText, countDownTexts[index]);
            localizedEndTurnText.SetTemplateArgument(0, formattedText);

            yield return new WaitForSeconds(0.05f);
        }

        coroutine = null;

        gameObject.SetActive(false);
        IsShowing = false;

        callback();
    }
}
