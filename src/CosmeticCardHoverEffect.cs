/*
 * Swaps a card's frame sprite and text colour between hover and resting looks. Init records the
 * resting sprite and colour, OnButtonHover shows the active frame with white text, and
 * OnButtonRegular puts the recorded values back. The other button callbacks leave the card
 * unchanged.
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
public class CosmeticCardHoverEffect : MonoBehaviour, IButtonEffect
{
    [SerializeField]
    private SpriteRenderer sr;
    [SerializeField]
    private TextMeshPro text;

    [SerializeField]
    private Sprite activeFrame;

    private Sprite startSprite;
    private Color startColor;

    #region IButtonEffect

    public void Init()
    {
        // The sprite renderer is optional, and every method checks it before use, but the text
        // component is used unconditionally.
        if (sr)
        {
            startSprite = sr.sprite;
        }

        // Init must run before OnButtonRegular, or the text gets the default all-zero Color and
        // the sprite is set to null.
        startColor = text.color;
    }

    public void OnButtonDisable()
    {
        // Nothing to do
    }

    public void OnButtonDown()
    {
        
    }

    public void OnButtonEnable()
    {
        // Nothing to do
    }

    public void OnButtonHover(ControllerHandedness h)
    {
        if (sr)
        {
            sr.sprite = activeFrame;
        }

        text.color = Color.white;
    }

    public void OnButtonOther()
    {
        // Nothing to do
    }

    public void OnButtonRegular()
    {
        if (sr)
        {
            sr.sprite = startSprite;
        }

        text.color = startColor;
    }

    /// <summary>
    /// On button clicked
    /// </summary>
    public void OnClicked(ControllerHandedness h)
    {
    }


    #endregion
}
