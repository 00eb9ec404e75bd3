/*
 * Shows one status effect as a small icon with an optional duration label and turn icon. Init must
 * run first. It finds the child sprite renderer, the child named "Turn" and the text on child
 * "Text", and records the text's starting position for later resets. SetEffect then stores the
 * effect type used by HasEffect, swaps the sprite, refreshes the duration display and shows or
 * hides the icon.
 */
using DataKeys;
using Boardgame.Ui;
using Fidelity.UnityMisc;
using TMPro;
using UnityEngine;

public class StatusEffectSmallIcon : MonoBehaviour
{
    public bool IsShowing => gameObject.activeSelf;

    /// <summary>
    /// Keeps the enum's default value until SetEffect is first called, so HasEffect compares
    /// against that default before then.
    /// </summary>
    private DataKeys.EffectStateType effectType;

    private GameObject durationIconHolder;
    private TextMeshPro durationText;
    private SpriteRenderer spriteRenderer;
    private Vector3 originalTextPos;

    public void Init()
    {
        spriteRenderer = Find.ComponentInChildren<SpriteRenderer>(this);
        durationIconHolder = Find.ChildByName(this, "Turn");
        durationText = Find.ComponentOnChild<TextMeshPro>(this, "Text");
        originalTextPos = durationText.transform.localPosition;
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public bool HasEffect(EffectStateType statusEffect)
    {
        return effectType == statusEffect;
    }

    public void SetEffect(VisualStatusEffectData statusEffect, bool isShowing)
    {
        effectType = statusEffect.effect;
        spriteRenderer.sprite = statusEffect.image;

        UpdateDurationText(statusEffect);

        if (isShowing)
        {
            Show();
        }
        else
        {
            Hide();
        }
    }

    public void UpdateLocalXPosition(float xPos)
    {
        transform.localPosition = new Vector3(xPos, transform.localPosition.y, transform.localPosition.z);
    }

    private void UpdateDurationText(VisualStatusEffectData statusEffect)
    {
        int duration = statusEffect.duration;
        string text_string;
        bool turn_enabled;
        // MarkOfVerga shows its value with a plus sign and no turn icon, with the text moved to
        // local y 0. Every other effect restores the recorded text position and allows the turn
        // icon.
        if (statusEffect.effect == DataKeys.EffectStateType.MarkOfVerga)
        {
            text_string = $"+{duration.ToString()}";
            turn_enabled = false;

            Vector3 new_pos = originalTextPos;
            new_pos.y = 0;
            durationText.transform.localPosition = new_pos;
        }
        else
        {
            text_string = $"{duration.ToString()}";
            turn_enabled = true;
            durationText.transform.localPosition = originalTextPos;
        }

        // The label appears only for durations from 1 to 998. A duration of 0, a negative value or
        // 999 and above hides both the label and the turn icon.
        if (duration > 0 && duration < 999)
        {
            durationText.SetText(text_string, true);
            durationIconHolder.SetActive(turn_enabled);
            durationText.gameObject.SetActive(true);
        }
        else
        {
            durationIconHolder.SetActive(false);
            durationText.gameObject.SetActive(false);
        }
    }
}
