/*
 * A character picker toggle that shows a rendered model in targetImage with a SelectionGlow
 * outline. EnableHover keeps the outline, the optional light and the skin swapper's hover state in
 * step. When canManageOwnHighlight is false, Update, the pointer events and the base "elsewhere"
 * animations leave the highlight alone. Outside code then drives it through
 * SetHighlightStateWithController and the Force methods. Locking disables the toggle, shows the
 * lock image and keeps the outline off.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Boardgame.NonVR.Ui {
public class SelectCharacterButton3DModel : NonVrToggle {
    public bool IsOutlined
    {
        get
    {
        return this.outlineEnabled;
    }
    }

    protected override void Awake()
    {
        // Integer math scales the 512-pixel size by screen height. If referenceScreenHeight is
        // 1080, a 2160-pixel screen gives 1024.
        int outlineTextureSize = renderTextureSizeIn1080p * Screen.height / NonVrSettings.referenceScreenHeight;
        this.characterOutlineEffect.Initialize(new Vector2((float)outlineTextureSize, (float)outlineTextureSize), this.targetImage);
        this.characterOutlineEffect.SetOutlineColor(this.glowColor);
        this.Locked = false;
        // outlineEnabled is set to true first so that EnableHover(false) passes its no-change
        // check and actually stops the outline and light.
        this.outlineEnabled = true;
        this.EnableHover(false);
        base.Awake();
    }

    protected override void OnEnable()
    {
        this.skinSwapper.SetDownedAnimation(false);
        this.skinSwapper.SetPickerAnimation(true);
        this.interactable = true;
        base.OnEnable();
    }

    protected override void OnDisable()
    {
        this.EnableHover(false);
        base.OnDisable();
    }

    protected override void ToggleButton(bool isToggle, bool forceToggle = false)
    {
        if (isToggle)
        {
            Action<DataKeys.BoardPieceId> pressed = this.Pressed;
            if (pressed != null)
            {
                pressed(this.buttonId);
            }
        }
        // Pressed fires before the base toggle runs. When the button does not manage its own
        // highlight, the toggle is forced.
        base.ToggleButton(isToggle, forceToggle || !this.canManageOwnHighlight);
        this.skinSwapper.SetHovering(false);
    }

    protected override void OnValueChanged(bool isToggle)
    {
        base.OnValueChanged(isToggle);
        this.skinSwapper.SetHovering(false);
    }

    /// <summary>
    /// Each frame mirrors enableOutline into the hover state and reapplies glowIntensity while the
    /// outline is on.
    /// </summary>
    private void Update()
    {
        if (this.canManageOwnHighlight)
        {
            this.EnableHover(this.enableOutline);
            if (this.outlineEnabled)
            {
                this.UpdateGlow(this.glowIntensity);
            }
        }
    }

    public void EnableHover(bool enableHover)
    {
        if (this.outlineEnabled == enableHover)
        {
            return;
        }
        // A locked button always ends with the outline off, even when hover is requested.
        this.outlineEnabled = (enableHover && !this.Locked);
        if (this.outlineEnabled)
        {
            this.characterOutlineEffect.StartOutlining();
        }
        else
        {
            this.characterOutlineEffect.StopOutlining();
        }
        this.EnableLight = this.outlineEnabled;
        this.skinSwapper.SetHovering(this.outlineEnabled);
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        // Hover is tracked even when highlights are managed elsewhere, so SetCanManageOwnHighlight
        // can apply it later.
        this.isHovered = true;
        if (this.canManageOwnHighlight)
        {
            base.OnPointerEnter(eventData);
        }
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        this.isHovered = false;
        if (this.canManageOwnHighlight)
        {
            base.OnPointerExit(eventData);
        }
    }

    /// <summary>
    /// Submit events are swallowed, and the base submit handling never runs.
    /// </summary>
    public override void OnSubmit(BaseEventData eventData)
    {
    }

    protected override void AnimateWhenMouseClickedElsewhere()
    {
        if (this.canManageOwnHighlight)
        {
            base.AnimateWhenMouseClickedElsewhere();
        }
    }

    protected override void AnimateWhenMouseReleasedElsewhere()
    {
        if (this.canManageOwnHighlight)
        {
            base.AnimateWhenMouseReleasedElsewhere();
        }
    }

    /// <summary>
    /// Turns the outline and light on directly, without checking Locked and without changing the
    /// skin swapper.
    /// </summary>
    public void StartSelected()
    {
        this.outlineEnabled = true;
        this.enableOutline = true;
        this.characterOutlineEffect.StartOutlining();
        this.EnableLight = true;
    }

    public bool Locked
    {
        get
    {
        return this.isLocked;
    }
        set
    {
        if (value)
        {
            this.IsDisabled = true;
            this.interactable = false;
            this.lockImage.gameObject.SetActive(true);
        }
        else
        {
            // Unlocking only hides the lock image. IsDisabled and interactable stay as locking
            // left them.
            this.lockImage.gameObject.SetActive(false);
        }
        this.isLocked = value;
    }
    }

    public void SetCanManageOwnHighlight(bool state)
    {
        this.canManageOwnHighlight = state;
        if (this.canManageOwnHighlight && this.isHovered)
        {
            this.EnableHover(true);
            this.OnHoverStart();
        }
    }

    public void InitializeAsDefault()
    {
        // Toggles on without forcing, then blocks interaction.
        this.SetToggle(true, false);
        this.interactable = false;
    }

    /// <summary>
    /// True blocks interaction. False restores it only when the button is not disabled.
    /// </summary>
    public void SetHighlightStateWithController(bool state)
    {
        if (state)
        {
            this.interactable = false;
            return;
        }
        if (!this.IsDisabled)
        {
            this.interactable = true;
        }
    }

    private bool EnableLight
    {
        set
    {
        // The light is optional, so Unity's null check skips a missing one.
        if (this.pieceLight)
        {
            this.pieceLight.enabled = value;
        }
    }
    }

    /// <summary>
    /// The Force methods write the animator bools named by animationTriggers directly, bypassing
    /// the selectable's own state changes.
    /// </summary>
    public void ForcePressed(bool state)
    {
        this.animator.SetBool(this.animationTriggers.pressedTrigger, state);
    }

    public void ForceHighlight(bool state)
    {
        this.animator.SetBool(this.animationTriggers.highlightedTrigger, state);
    }

    public void ForceDisabled(bool state)
    {
        this.animator.SetBool(this.animationTriggers.disabledTrigger, state);
    }

    public void UpdateGlow(float intensity)
    {
        this.characterOutlineEffect.UpdateGlow(intensity);
    }

    public System.Action<DataKeys.BoardPieceId> Pressed;

    public DataKeys.BoardPieceId buttonId;

    public HeroSkinSwap skinSwapper;

    public SelectionGlow characterOutlineEffect;

    public RawImage targetImage;

    [ColorUsage(true, true)]
    public Color glowColor;

    public float glowIntensity;

    public bool enableOutline;

    public Image lockImage;

    public Light pieceLight;
    private const int renderTextureSizeIn1080p = 512;

    private bool outlineEnabled;

    private bool isHovered;

    private bool canManageOwnHighlight = true;

    private bool showAsHighlighted;

    private bool isLocked;
}
}
