/*
 * Controls a text tooltip whose canvas group is hidden in Awake. The tooltip can then be shown
 * steadily, shown blinking, or hidden, and each of these calls first cancels any LeanTween tweens
 * running on the group's object.
 */
using TMPro;
using UnityEngine;

public class ControllerTooltip : MonoBehaviour {
    public enum ControllerTooltipType {
        TextLeft,
        ButtonB,
        ButtonY,
        Invalid
    }

    public ControllerTooltipType type;
    public TextMeshProUGUI textfield;
    public CanvasGroup canvasGroup;

    private void Awake() {
        canvasGroup.gameObject.SetActive(false);
    }

    public void SetText(string text) {
        textfield.text = text;
    }

    public void Show() {
        LeanTween.cancel(canvasGroup.gameObject);
        canvasGroup.gameObject.SetActive(true);
        canvasGroup.alpha = 1f;
    }

    public void ShowAndBlink() {
        LeanTween.cancel(canvasGroup.gameObject);
        canvasGroup.gameObject.SetActive(true);
        canvasGroup.alpha = 0f;
        // Fades alpha from 0 to 1 over 0.5 seconds and back, looping until a later Show or Hide
        // cancels it.
        LeanTween.alphaCanvas(canvasGroup, 1f, 0.5f).setEase(LeanTweenType.easeOutQuint).setLoopPingPong();
    }

    public void Hide() {
        LeanTween.cancel(canvasGroup.gameObject);
        canvasGroup.gameObject.SetActive(false);
    }
}
