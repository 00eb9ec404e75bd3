/*
 * Swaps a UI Image's sprite and a text colour among normal, hover and pressed sets, all assigned
 * in the Inspector. Init needs no setup because every callback sets both values directly from the
 * public fields. Only a click triggers haptics, through a static module shared by all instances,
 * and hovering gives no pulse.
 */
using Boardgame.Haptic;
using Prototyping.Gui;
using static Prototyping.Gui.IButtonEffect;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MenuButtonHoverEffectSwitchSprite : MonoBehaviour, IButtonEffect
{
    private static IHapticModule hapticModule;

    public Image spriteRenderer;
    public Sprite normalSprite;
    public Sprite hoverSprite;
    public Sprite pressedSprite;
    public TMP_Text text;

    public Color normalColour;
    public Color hoverColour;
    public Color pressedColour;

    public void Init()
    {
        // Nothing to do
    }

    /// <summary>
    /// Injection for haptic module.
    /// </summary>
    /// <param name="hapticModule"></param>
    public static void InjectHapticModule(IHapticModule hapticModule)
    {
        MenuButtonHoverEffectSwitchSprite.hapticModule = hapticModule;
    }

    public void OnButtonDisable()
    {
        // Nothing to do
    }

    public void OnButtonDown()
    {
        // Both spriteRenderer and text are used without null checks, so they must be assigned.
        spriteRenderer.sprite = pressedSprite;
        text.color = pressedColour;
    }

    public void OnButtonEnable()
    {
        // Nothing to do
    }

    public void OnButtonHover(ControllerHandedness interactHandedness)
    {
        spriteRenderer.sprite = hoverSprite;
        text.color = hoverColour;
    }

    public void OnButtonOther()
    {
        // Nothing to do
    }

    public void OnButtonRegular()
    {
        spriteRenderer.sprite = normalSprite;
        text.color = normalColour;
    }

    /// <summary>
    /// On button clicked
    /// </summary>
    public void OnClicked(ControllerHandedness h)
    {
        HapticId hapticId = MotherbrainGlobalVars.SelectedPlatform == MotherbrainPlatform.NonVrPlayStation5 ? HapticId.DefaultButtonUIPS5 : HapticId.DefaultButtonUI;
        Vibrate(h, hapticId);
    }

    private void Vibrate(ControllerHandedness handedness, HapticId hapticId)
    {
        HapticHand hapticHand = HapticHandConverter.GetHapticHand(handedness);
        hapticModule?.Play(hapticHand, hapticId);
    }

}
