/*
 * Button effect that restyles a button while it is disabled by swapping in a disabled material,
 * making the text white with no vertex gradient, and slightly enlarging the button. Serialized
 * flags can turn off the text change and the enlargement. OnButtonEnable restores what Init
 * captured, and the other effect callbacks do nothing.
 */
using UnityEngine;
using Prototyping.Gui;
using TMPro;

public class MenuButtonDisabledEffect : MonoBehaviour, IButtonEffect
{
    public Material disabledMaterial;
    private Material defaultMaterial;

    [SerializeField]
    private bool disableScaleEffect = false;

    [SerializeField]
    private bool disableColorEffect = false;

    [SerializeField]
    private bool alwaysWhiteEffect = false;

    private MeshRenderer mr;
    private TextMeshPro buttonText;
    private Color defaultColor;

    private Vector3 localScale;

    /// <summary>
    /// Must run before the enable and disable callbacks, since it captures the scale, material and
    /// text color they restore; a missing renderer or text is tolerated.
    /// </summary>
    public void Init()
    {
        localScale = transform.localScale;
        mr = gameObject.GetComponent<MeshRenderer>();

        if (mr)
        {
            defaultMaterial = mr.material;
        }

        buttonText = gameObject.GetComponentInChildren<TextMeshPro>();

        if (buttonText)
        {
            defaultColor = buttonText.color;
        }
    }

    public void OnButtonDisable()
    {
        if (mr && disabledMaterial)
        {
            mr.material = disabledMaterial;
        }

        if (!disableColorEffect)
        {
            if (buttonText)
            {
                buttonText.color = Color.white;
                buttonText.enableVertexGradient = false;
            }
        }

        if (!disableScaleEffect)
        {
            // Scales from the captured scale rather than the current one, so repeated disables
            // stay at 1.05 times; a scale of 2 becomes 2.1.
            transform.localScale = localScale * 1.05f;
        }
    }

    public void OnButtonDown()
    {
        //Do Nothing
    }

    public void OnButtonEnable()
    {
        if (!disableScaleEffect)
        {
            transform.localScale = localScale;
        }

        // The default material is put back whenever a renderer exists, even if no disabled
        // material was set.
        if (mr)
        {
            mr.material = defaultMaterial;
        }

        if (!disableColorEffect)
        {
            if (buttonText)
            {
                buttonText.color = defaultColor;
                buttonText.enableVertexGradient = true;
            }
        }
    }

    public void OnButtonHover(IButtonEffect.ControllerHandedness h)
    {
        //Do Nothing
    }

    public void OnButtonOther()
    {
        //Do Nothing
    }

    public void OnButtonRegular()
    {
        //Do Nothing
    }

    public void OnClicked(IButtonEffect.ControllerHandedness h)
    {
        //Do Nothing
    }
}
