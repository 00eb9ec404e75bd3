/*
 * Shows a floating text that pops in, rises and fades out through LeanTween, then hides itself and
 * calls an optional callback. Awake finds the child named Text and hides it, so Show needs Awake
 * to have run.
 */
using TMPro;
using UnityEngine;
using Fidelity.UnityMisc;
using System;

public class DamageNumber : MonoBehaviour
{
    [SerializeField]
    private float textEndScale = 1;

    private Vector3 textEndScaleVector;
    private TextMeshPro textField;

    public float moveYDistance = 1;
    public float duration = 3;

    private void Awake()
    {
        textField = Find.ComponentOnChild<TextMeshPro>(this, "Text");
        textField.gameObject.SetActive(false);

        textEndScaleVector = new Vector3(textEndScale, textEndScale, textEndScale);
    }

    public void Show(string text, Action onCompleted = null)
    {
        Cancel();

        textField.gameObject.SetActive(true);
        textField.transform.localScale = Vector3.zero;

        textField.text = text;

        LeanTween.scale(textField.gameObject, textEndScaleVector, 1).setEase(LeanTweenType.easeOutElastic);
        LeanTween.moveLocalY(gameObject, transform.localPosition.y + moveYDistance, duration).setEase(LeanTweenType.easeOutQuad);
        // The fade covers the last half second, so with duration 3 it starts at 2.5 s. If a later
        // Show cancels this tween, the earlier callback is never invoked.
        LeanTween.value(textField.gameObject, UpdateTextAlpha, textField.alpha, 0, 0.5f).setDelay(duration - 0.5f).setOnComplete(() =>
        {
            textField.gameObject.SetActive(false);
            onCompleted?.Invoke();
        });
    }

    void UpdateTextAlpha(float alpha)
    {
        textField.alpha = alpha;
    }

    void Cancel()
    {
        LeanTween.cancel(gameObject);
        LeanTween.cancel(textField.gameObject);

        // Setting the alpha back to 1 means the next fade starts from full opacity.
        UpdateTextAlpha(1);

        textField.gameObject.SetActive(false);
    }

    public void Move(Vector3 pos)
    {
        transform.position = pos;
    }

    public void MoveLocal(Vector3 pos)
    {
        transform.localPosition = pos;
    }
}
