/*
 * Gives a menu button hover, pressed and resting looks by driving highlight properties on its mesh
 * material, along with optional scale and text colour effects and haptic pulses. Init finds the
 * first MeshRenderer on this object or its children and keeps its material, and the callbacks then
 * write "_HighlightColor" and "_HighlightOpacity" on that kept material. Hover shows the highlight
 * glow at full opacity, pressed swaps in the pressed glow colour, and resting sets the opacity to
 * zero.
 */
using Boardgame.Haptic;
using Fidelity.Localization;
using Fidelity.Singleton;
using Prototyping.Gui;
using static Prototyping.Gui.IButtonEffect;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class MenuButtonHoverEffectGlow : MonoBehaviour, IButtonEffect
{
    private static IHapticModule hapticModule;

    #region Public Variables

    private Material defaultMaterial;

    [SerializeField]
    private SpriteRenderer sr;
    [SerializeField]
    private bool disableScaleEffect;
    [SerializeField]
    private bool disableColorEffect;
    [SerializeField]
    private bool alwaysWhiteEffect;
    private MeshRenderer mr;
    [SerializeField]
    private TextMeshPro buttonTextForColourEffect;
    private Color defaultColor;
    [SerializeField]
    private Color highlightGlow;
    [SerializeField]
    private Color pressedGlow;
    private Vector3 localScale;
    private MaterialPropertyBlock materialPropertyBlock;

    #endregion

    #region Private Variables
    private float whiteIntensity = 3.5f;

    private Material hoverDefaultSpriteMaterial;
    #endregion

    #region IButtonEffect

    public void Init()
    {
        materialPropertyBlock = new MaterialPropertyBlock();
        localScale = transform.localScale;

        // GetComponentInChildren checks this object before its children, so a renderer on the
        // button itself comes first.
        mr = gameObject.GetComponentInChildren<MeshRenderer>();
        if (mr)
        {
            defaultMaterial = mr.material;
        }

        if (buttonTextForColourEffect == null)
        {
            buttonTextForColourEffect = gameObject.GetComponentInChildren<TextMeshPro>();
        }

        if (buttonTextForColourEffect)
        {
            defaultColor = buttonTextForColourEffect.color;
        }

        if (sr)
        {
            hoverDefaultSpriteMaterial = sr.material;
        }
    }

    /// <summary>
    /// Injection for haptic module.
    /// </summary>
    /// <param name="hapticModule"></param>
    public static void InjectHapticModule(IHapticModule hapticModule)
    {
    }

    public void OnButtonDisable()
    {
        // Nothing to do
    }

    public void OnButtonDown()
    {
        if (!disableScaleEffect)
        {
            transform.localScale = localScale;
        }

        if (mr)
        {
            mr.material = defaultMaterial;
        }

        if (!disableColorEffect)
        {
            if (buttonTextForColourEffect)
            {
                buttonTextForColourEffect.color = defaultColor;
                buttonTextForColourEffect.enableVertexGradient = true;
            }

            // Only the colour changes here, so the opacity of 1 set on hover stays and the pressed
            // glow remains visible.
            defaultMaterial.SetColor("_HighlightColor", pressedGlow);
        }
    }

    public void OnButtonEnable()
    {
        // Nothing to do
    }

    public void OnButtonHover(ControllerHandedness h)
    {
        if (!disableColorEffect)
        {
            if (buttonTextForColourEffect)
            {
                buttonTextForColourEffect.color = Color.white;
                buttonTextForColourEffect.enableVertexGradient = false;
            }

            // The material is written even when no MeshRenderer was found in Init; with the colour
            // effect on, a MeshRenderer is needed or defaultMaterial is null here.
            defaultMaterial.SetColor("_HighlightColor", highlightGlow);
            defaultMaterial.SetFloat("_HighlightOpacity", 1);
        }

        if (!disableScaleEffect)
        {
            transform.localScale = localScale * 1.05f;
        }

        Vibrate(h, HapticId.DefaultHoverButton);
    }

    public void OnButtonOther()
    {
        // Nothing to do
    }

    public void OnButtonRegular()
    {
        if (!disableScaleEffect)
        {
            transform.localScale = localScale;
        }

        if (mr)
        {
            mr.material = defaultMaterial;
        }

        if (!disableColorEffect)
        {
            if (buttonTextForColourEffect)
            {
                buttonTextForColourEffect.color = defaultColor;
                buttonTextForColourEffect.enableVertexGradient = true;
            }

            // Only the opacity is cleared, so the last glow colour stays on the material until the
            // next hover or press.
            defaultMaterial.SetFloat("_HighlightOpacity", 0);
        }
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
    #endregion
}
