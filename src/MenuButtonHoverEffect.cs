/*
 * Gives a menu button hover, pressed and resting looks through optional scale, text colour, mesh
 * material and sprite shader effects, with haptic pulses on hover and click. Init captures the
 * resting scale, materials and text colour, and each state callback either restores them or
 * applies the hover variants. Inspector flags turn off the scale or colour parts. A single static
 * haptic module, injected once through InjectHapticModule, serves every instance. OnButtonDown and
 * OnButtonRegular have identical bodies, so a pressed button looks the same as a resting one.
 */
using Boardgame.Haptic;
using Fidelity.Localization;
using Fidelity.Singleton;
using Prototyping.Gui;
using static Prototyping.Gui.IButtonEffect;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// QoL Menu Button Effect.
/// </summary>
public class MenuButtonHoverEffect : MonoBehaviour, IButtonEffect
{
    /// <summary>
    /// Static, so one injection applies to every button of this type; until it is set, Vibrate does
    /// nothing.
    /// </summary>
    private static IHapticModule hapticModule;

    #region Public Variables

    public Material hoverMaterial;
    private Material defaultMaterial;

    [SerializeField]
    private SpriteRenderer sr;
    public Material hoverSpriteMaterial;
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
    private Vector3 localScale;
    private MaterialPropertyBlock materialPropertyBlock;

    #endregion

    #region Private Variables
    /// <summary>
    /// Written to the sprite shader's "_WhiteIntensity" property whenever the hover sprite material
    /// is applied.
    /// </summary>
    private float whiteIntensity = 3.5f;

    private Material hoverDefaultSpriteMaterial;
    #endregion

    #region IButtonEffect

    public void Init()
    {
        // The property block is created here, so Init must run before any state callback that
        // touches the sprite.
        materialPropertyBlock = new MaterialPropertyBlock();
        // The baseline scale; hover multiplies it and the other states restore it, so repeated
        // hovers never compound the scale.
        localScale = transform.localScale;

        mr = gameObject.GetComponent<MeshRenderer>();

        if (mr)
        {
            defaultMaterial = mr.material;
        }

        // When no text is assigned in the Inspector, the first TextMeshPro found on this object or
        // its children is used instead.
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
            // Kept so that states without alwaysWhiteEffect can swap back from the hover sprite
            // material.
            hoverDefaultSpriteMaterial = sr.material;
        }
    }

    /// <summary>
    /// Injection for haptic module.
    /// </summary>
    /// <param name="hapticModule"></param>
    public static void InjectHapticModule(IHapticModule hapticModule)
    {
        MenuButtonHoverEffect.hapticModule = hapticModule;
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
        }

        if (sr)
        {
            // With alwaysWhiteEffect the sprite keeps the hover material and intensities even when
            // the button is not hovered.
            if (alwaysWhiteEffect)
            {
                sr.material = hoverSpriteMaterial;

                // The block is read back first, so any other properties already on the renderer
                // survive the two overrides.
                sr.GetPropertyBlock(materialPropertyBlock);
                materialPropertyBlock.SetFloat("_WhiteIntensity", whiteIntensity);
                materialPropertyBlock.SetFloat("_GrayIntensity", 1f);
                sr.SetPropertyBlock(materialPropertyBlock);
            }
            else
            {
                sr.material = hoverDefaultSpriteMaterial;
            }
        }
    }

    public void OnButtonEnable()
    {
        // Nothing to do
    }

    public void OnButtonHover(ControllerHandedness h)
    {
        // The hover mesh material is optional; without it the mesh keeps its current material
        // while hovered.
        if (mr && hoverMaterial)
        {
            mr.material = hoverMaterial;
        }

        if (!disableColorEffect)
        {
            if (buttonTextForColourEffect)
            {
                buttonTextForColourEffect.color = Color.white;
                buttonTextForColourEffect.enableVertexGradient = false;
            }
        }

        if (!disableScaleEffect)
        {
            // For example, a resting scale of (1, 1, 1) becomes (1.05, 1.05, 1.05) while hovered.
            transform.localScale = localScale * 1.05f;
        }

        // The hover pulse fires whether or not the scale or colour effects are disabled.
        Vibrate(h, HapticId.DefaultHoverButton);

        if (sr)
        {
            sr.material = hoverSpriteMaterial;

            sr.GetPropertyBlock(materialPropertyBlock);
            materialPropertyBlock.SetFloat("_WhiteIntensity", whiteIntensity);
            materialPropertyBlock.SetFloat("_GrayIntensity", 1f);
            sr.SetPropertyBlock(materialPropertyBlock);
        }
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
        }

        if (sr)
        {
            if (alwaysWhiteEffect)
            {
                sr.material = hoverSpriteMaterial;

                sr.GetPropertyBlock(materialPropertyBlock);
                materialPropertyBlock.SetFloat("_WhiteIntensity", whiteIntensity);
                materialPropertyBlock.SetFloat("_GrayIntensity", 1f);
                sr.SetPropertyBlock(materialPropertyBlock);
            }
            else
            {
                sr.material = hoverDefaultSpriteMaterial;
            }
        }
    }

    /// <summary>
    /// On button clicked
    /// </summary>
    public void OnClicked(ControllerHandedness h)
    {
        // On the non-VR PlayStation 5 platform the click uses a separate haptic id.
        HapticId hapticId = MotherbrainGlobalVars.SelectedPlatform == MotherbrainPlatform.NonVrPlayStation5 ? HapticId.DefaultButtonUIPS5 : HapticId.DefaultButtonUI;
        Vibrate(h, hapticId);
    }

    private void Vibrate(ControllerHandedness handedness, HapticId hapticId)
    {
        HapticHand hapticHand = HapticHandConverter.GetHapticHand(handedness);
        // A module that was never injected skips the vibration silently.
        hapticModule?.Play(hapticHand, hapticId);
    }
    #endregion
}
