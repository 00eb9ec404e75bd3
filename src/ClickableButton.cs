/*
 * Turns a GameObject into a pressable button that works in VR with controllers or hand-tracking
 * pokes, and on desktop with the mouse. On setup it reuses or adds a Grabbable with grabbing
 * turned off, and uses its touch events and touch queries to learn which hand is over the button.
 * It also collects every IButtonEffect on the object to drive the visuals. Each frame Update reads
 * input, tracks press and release, and calls OnClicked, which plays a sound, invokes the callback
 * and notifies the effects. UpdateAppearence picks one visual state by priority: disabled,
 * pressed, hovered, other or regular.
 */
using System;
using Boardgame;
using Prototyping.Gui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ClickableButton : MonoBehaviour, IBasicButton, IClickCallback
{
    public SoundTriggerCollection onClickSound = new SoundTriggerCollection("ButtonClick");
    public SoundTriggerCollection onHoverSound = new SoundTriggerCollection("ButtonHover");
    /// <summary>
    /// Left-hand controls that can press the button are X and the left index trigger. HasFlag
    /// against this mask tells whether a pressed button belongs to the left hand.
    /// </summary>
    private const Prototyping.Button validButtonsHandL = Prototyping.Button.X | Prototyping.Button.LeftIndex;
    /// <summary>
    /// Right-hand counterpart of the left mask: A and the right index trigger.
    /// </summary>
    private const Prototyping.Button validButtonsHandR = Prototyping.Button.A | Prototyping.Button.RightIndex;
    /// <summary>
    /// GetClickableButtonClicked polls these in this order. If several begin on the same frame, X
    /// wins over A, and both win over the triggers.
    /// </summary>
    private static readonly Prototyping.Button[] validButtons = { Prototyping.Button.X, Prototyping.Button.A, Prototyping.Button.LeftIndex, Prototyping.Button.RightIndex };

    /// <summary>
    /// Holds the last text applied through SetText and is what GetText returns. It stays unchanged
    /// when no single text component was found.
    /// </summary>
    private string buttonTextString = "";
    /// <summary>
    /// When set, OnTouchStatus ignores touch events, so touching shows no hover.
    /// </summary>
    private bool isToggleButton;
    private Text buttonText;
    private TMP_Text buttonTextMeshPro;
    /// <summary>
    /// True only when exactly one TMP_Text exists among the children, or, failing that, exactly one
    /// legacy Text. Otherwise SetText does nothing.
    /// </summary>
    private bool hasTextField;

    private Prototyping.Grabbable grabbable;
    private Prototyping.Gui.IButtonEffect[] buttonEffects;
    /// <summary>
    /// Mirrors the enabled state: set in OnEnable and cleared in OnDisable. OnTouchStatus and
    /// OnClicked do nothing while it is false.
    /// </summary>
    private bool exist;
    /// <summary>
    /// Makes InternalSetup run once, even though Awake, InitButton and SetText all call it.
    /// </summary>
    private bool initiated;

    /// <summary>
    /// Selects OnButtonOther instead of OnButtonRegular for the idle look. It is set by OtherState.
    /// </summary>
    private bool showOther;

    // If touching, has more prio than showOther.
    private Prototyping.HandType handTypeTouching;
    /// <summary>
    /// True from a valid VR press until its release, or while the mouse is held over the button on
    /// desktop. While true, UpdateAppearence shows the down state.
    /// </summary>
    private bool isClickedDown;
    /// <summary>
    /// The button that started the current VR press. Update waits for its Released phase and then
    /// resets it to Invalid.
    /// </summary>
    private Prototyping.Button listenForButtonReleased;

    [Tooltip("Should point towards the player direction (local)")]
    public Vector3 facingDirection;

    public Action clickCallback { get; set; }

    public bool Exist { get { return this.exist; } }
    private bool isDisabled = false;
    /// <summary>
    /// Setting this refreshes the appearance at once, so the disabled effect appears without
    /// waiting for input.
    /// </summary>
    public bool ButtonDisabled
    {
        get
        {
            return isDisabled;
        }
        set
        {
            isDisabled = value;
            UpdateAppearence(IButtonEffect.ControllerHandedness.NoController);
        }
    }

    /// <summary>
    /// In the editor, keeps facingDirection a unit vector, or derives it from the child text when
    /// it is zero. For example, (0,0,2) has magnitude 2, more than 0.01 off from 1, so it becomes
    /// (0,0,1).
    /// </summary>
    private void OnValidate()
    {
        if (facingDirection.magnitude > 0f)
        {
            // Normalize
            if (Math.Abs(facingDirection.magnitude - 1.0f) > 0.01f)
            {
                facingDirection.Normalize();
            }
        }
        else
        {
            var tmPro = GetComponentInChildren<TMP_Text>(true);
            if (tmPro)
            {
                // Unity UI text is read from the side opposite its forward axis, so the negated
                // forward points toward the reader.
                facingDirection = -tmPro.transform.forward;
            }
            else
            {
                var uiText = GetComponentInChildren<Text>(true);
                if (uiText)
                {
                    facingDirection = -uiText.transform.forward;
                }
                else
                {
                    // With no text at all, it falls back to -Z.
                    facingDirection = Vector3.back;
                }
            }
        }
    }

    private void OnDrawGizmosSelected()
    {
        var t = transform;
        var position = t.position;
        // Rotates the local direction into world space and draws it from the button's position.
        Gizmos.DrawLine(position, position + t.rotation * facingDirection);
    }

    private void Awake()
    {
        InternalSetup();
    }

    /// <summary>
    /// Setup shared by Awake, InitButton and SetText, so those can be called in any order, even
    /// before Awake.
    /// </summary>
    private void InternalSetup()
    {
        if (initiated) return;
        initiated = true;
        if (!TryGetComponent(out grabbable))
        {
            grabbable = gameObject.AddComponent<Prototyping.Grabbable>();
        }

        // The Grabbable serves only for touch detection. Grabbing and throwing are switched off so
        // the button cannot be picked up.
        grabbable.DisableGrabbing = true;
        grabbable.isThrowable = false;
        grabbable.OnLocalTouchStatusChanged += OnTouchStatus;
        buttonEffects = GetComponents<Prototyping.Gui.IButtonEffect>();
        if (buttonEffects != null)
        {
            for (var i = 0; i < buttonEffects.Length; i++)
            {
                buttonEffects[i].Init();
            }
        }
        var texts = GetComponentsInChildren<TMP_Text>(true);
        // With zero or several TMP texts none is chosen, and the legacy Text is tried instead.
        if (texts.Length == 1)
        {
            buttonTextMeshPro = texts[0];
            hasTextField = true;
        }
        else
        {
            var legacyTexts = GetComponentsInChildren<Text>(true);
            if (legacyTexts.Length == 1)
            {
                buttonText = legacyTexts[0];
                hasTextField = true;
            }
        }
        if (!string.IsNullOrEmpty(buttonTextString))
        {
            SetText(buttonTextString);
        }
        // The poke helper is created here, so hand-tracking clicks in Update rely on setup having
        // run.
        pokeInteraction = new DummyPokeInteraction(this);
    }

    /// <summary>
    /// Sets up the button from code with its id, label, callback and toggle mode. Setup runs first
    /// so the text components are known before SetText.
    /// </summary>
    public void InitButton(int id, string text, Action callback, bool isToggleButton)
    {
        InternalSetup();
        this.id = id;
        SetText(text);
        clickCallback = callback;
        this.isToggleButton = isToggleButton;
    }

    public string GetText()
    {
        return buttonTextString;
    }

    public void SetText(string text)
    {
        InternalSetup();
        // Without a text field the string is not stored, so GetText keeps returning the previous
        // value.
        if (!hasTextField) return;
        buttonTextString = text;
        if (buttonText != null)
        {
            buttonText.text = buttonTextString;
        }
        if (buttonTextMeshPro != null)
        {
            buttonTextMeshPro.text = buttonTextString;
        }
    }

    /// <summary>
    /// Resets press and touch state so a button re-enabled mid-press does not start in the down or
    /// hover look.
    /// </summary>
    private void OnEnable()
    {
        this.exist = true;
        isClickedDown = false;
        handTypeTouching = Prototyping.HandType.Invalid;
        UpdateAppearence(IButtonEffect.ControllerHandedness.NoController);
    }

    private void OnDisable()
    {
        this.exist = false;
        if (buttonEffects != null)
        {
            for (int i = 0; i < buttonEffects.Length; i++)
            {
                buttonEffects[i].OnButtonDisable();
            }
        }
        if (buttonEffects != null)
        {
            for (int i = 0; i < buttonEffects.Length; i++)
            {
                buttonEffects[i].OnButtonDisable();
            }
        }
    }

    /// <summary>
    /// Touch callback from the Grabbable. It records which hand touches, clears the touch when
    /// status is false, and refreshes the hover look. It is ignored while not existing, while
    /// disabled, or for a toggle button.
    /// </summary>
    private void OnTouchStatus(Prototyping.Grabbable who, Prototyping.HandId handId, bool status)
    {
        if (!exist) return;
        if (isDisabled) return;

        if (isToggleButton)
        {
            return;
        }

        if (status)
        {
            handTypeTouching = handId.HandType;
        }
        else
        {
            handTypeTouching = Prototyping.HandType.Invalid;
        }
        IButtonEffect.ControllerHandedness slot = IButtonEffect.ControllerHandedness.NoController;

        // Left is tested first, so a hand type carrying both flags is reported as Left.
        if ((handId.HandType & Prototyping.HandType.Left) != 0)
        {
            slot = IButtonEffect.ControllerHandedness.Left;
        }
        else if ((handId.HandType & Prototyping.HandType.Right) != 0)
        {
            slot = IButtonEffect.ControllerHandedness.Right;
        }
        UpdateAppearence(slot);
    }

    /// <summary>
    /// Returns the first of validButtons whose press began this frame, or Invalid if none did.
    /// </summary>
    private Prototyping.Button GetClickableButtonClicked()
    {
        for (int i = 0; i < validButtons.Length; ++i)
        {
            if (Prototyping.RG.GetButton(validButtons[i], Prototyping.ButtonPhase.Began))
            {
                return validButtons[i];
            }
        }
        return Prototyping.Button.Invalid;
    }

    /// <summary>
    /// The VR and desktop paths share wasTouching, so the hover sound plays once, on the frame
    /// touching starts.
    /// </summary>
    private void Update()
    {
        if (isDisabled)
        {
            return;
        }

        bool isTouching;
        if (Prototyping.RG.VrMode)
        {
            if (MotherbrainGlobalVars.IsUsingHandTracking())
            {
                // With hand tracking, a poke click fires at once with no hand slot, separately
                // from the controller press-and-release path below.
                if (pokeInteraction.IsClick())
                {
                    for (int i = 0; i < buttonEffects.Length; i++)
                    {
                        buttonEffects[i].OnButtonDown();
                    }
                    OnClicked(IButtonEffect.ControllerHandedness.NoController);
                }
                // When the poke helper reports a new hover state, isReleased selects the hover
                // look and otherwise the regular look.
                if (pokeInteraction.ShouldHandleNewHoverState(out var isReleased))
                {
                    if (isReleased)
                    {
                        for (int i = 0; i < buttonEffects.Length; i++)
                        {
                            buttonEffects[i].OnButtonHover(IButtonEffect.ControllerHandedness.NoController);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < buttonEffects.Length; i++)
                        {
                            buttonEffects[i].OnButtonRegular();
                        }
                    }
                }
            }
            var clickableButtonClicked = GetClickableButtonClicked();
            bool clickableButtonClickedBool = clickableButtonClicked != Prototyping.Button.Invalid;
            isTouching = grabbable.IsTouching;
            // The hover sound plays only on the frame touch begins, compared with wasTouching from
            // the previous frame.
            if (isTouching && !wasTouching) OnHoverBegin();

            if (clickableButtonClickedBool)
            {
                bool leftValid = validButtonsHandL.HasFlag(clickableButtonClicked);
                bool rightValid = validButtonsHandR.HasFlag(clickableButtonClicked);
                bool iAmTouchingLeft = grabbable.IsTouchingLeft();
                bool iAmTouchingRight = grabbable.IsTouchingRight();
                bool hasClicked = false;

                IButtonEffect.ControllerHandedness handedness = IButtonEffect.ControllerHandedness.NoController;
                // A press counts only if it comes from the hand that is touching: X or the left
                // trigger with the left hand, A or the right trigger with the right. Left is
                // checked first.
                if (leftValid && iAmTouchingLeft)
                {
                    handedness = IButtonEffect.ControllerHandedness.Left;
                    hasClicked = clickableButtonClickedBool;
                }
                else if (rightValid && iAmTouchingRight)
                {
                    handedness = IButtonEffect.ControllerHandedness.Right;
                    hasClicked = clickableButtonClickedBool;
                }

                // New presses are ignored while one is held, so only the first valid press is
                // tracked until its release.
                if (hasClicked && !isClickedDown)
                {
                    isClickedDown = true;
                    // Register to listener for
                    listenForButtonReleased = clickableButtonClicked;
                    UpdateAppearence(handedness);
                }
            }

            // The click fires on release, not on press, and only if a hand whose mask holds the
            // released button still touches. Releasing after moving away restores the look without
            // clicking.
            if (listenForButtonReleased != Prototyping.Button.Invalid)
            {
                if (Prototyping.RG.GetButton(listenForButtonReleased, Prototyping.ButtonPhase.Released))
                {
                    Prototyping.Button releasedButton = listenForButtonReleased;
                    bool iAmTouchingLeft = grabbable.IsTouchingLeft();
                    bool iAmTouchingRight = grabbable.IsTouchingRight();
                    // State is cleared before UpdateAppearence so the down look is dropped.
                    listenForButtonReleased = Prototyping.Button.Invalid;
                    isClickedDown = false;
                    IButtonEffect.ControllerHandedness hand = GetHandednessFromUserInput(releasedButton);
                    UpdateAppearence(hand);
                    if ((iAmTouchingLeft && validButtonsHandL.HasFlag(releasedButton)) ||
                        (iAmTouchingRight && validButtonsHandR.HasFlag(releasedButton)))
                    {
                        // Successful click!
                        OnClicked(hand);
                    }   
                }
            }
        }
        else
        {
            // On desktop, touching comes from OnTouchStatus. The button shows down while the left
            // mouse button is held over it, and a click fires on the frame the mouse is released
            // over it.
            isTouching = handTypeTouching != Prototyping.HandType.Invalid;
            isClickedDown = isTouching && UnityEngine.Input.GetMouseButton(0);

            UpdateAppearence(IButtonEffect.ControllerHandedness.NoController);

            if (isTouching && !wasTouching) OnHoverBegin();

            if (isTouching && UnityEngine.Input.GetMouseButtonUp(0))
            {
                OnClicked(IButtonEffect.ControllerHandedness.NoController);
            }
        }
        wasTouching = isTouching;
    }

    /// <summary>
    /// Maps a button to the hand whose mask contains it. For example, RightIndex is only in the
    /// right mask, so the result is Right.
    /// </summary>
    private IButtonEffect.ControllerHandedness GetHandednessFromUserInput(Prototyping.Button btn)
    {
        if (validButtonsHandL.HasFlag(btn))
        {
            return IButtonEffect.ControllerHandedness.Left;
        }
        else if (validButtonsHandR.HasFlag(btn))
        {
            return IButtonEffect.ControllerHandedness.Right;
        }
        else
        {
            return IButtonEffect.ControllerHandedness.NoController;
        }
    }

    private void OnHoverBegin()
    {
        onHoverSound.Play(gameObject.transform);
    }

    /// <summary>
    /// Applies exactly one visual state to all effects, by priority: disabled, pressed, touched
    /// (hover for the given hand), then other or regular. Does nothing before the effects are
    /// collected.
    /// </summary>
    private void UpdateAppearence(Prototyping.Gui.IButtonEffect.ControllerHandedness interactHandedness)
    {
        if (buttonEffects == null)
        {
            return;
        }
        if (isDisabled)
        {
            for (int i = 0; i < buttonEffects.Length; i++)
            {
                buttonEffects[i].OnButtonDisable();
            }
            return;
        }
        if (isClickedDown)
        {
            for (int i = 0; i < buttonEffects.Length; i++)
            {
                buttonEffects[i].OnButtonDown();
            }
            return;
        }
        if (handTypeTouching != Prototyping.HandType.Invalid)
        {
            for (int i = 0; i < buttonEffects.Length; i++)
            {
                buttonEffects[i].OnButtonHover(interactHandedness);
            }
            return;
        }
        if (showOther)
        {
            for (int i = 0; i < buttonEffects.Length; i++)
            {
                buttonEffects[i].OnButtonOther();
            }
        }
        else
        {
            for (int i = 0; i < buttonEffects.Length; i++)
            {
                buttonEffects[i].OnButtonRegular();
            }
        }
    }

    [HideInInspector]
    public int id;

    /// <summary>
    /// Ignored while disabled or not existing. Otherwise it plays the click sound unless playAudio
    /// is false, invokes the callback, then notifies each effect with the hand.
    /// </summary>
    public void OnClicked(IButtonEffect.ControllerHandedness interactHandedness, bool playAudio = true)
    {
        if (!exist) return;
        if (isDisabled) return;

        if (playAudio)
        {
            onClickSound.Play(gameObject.transform);
        }

        if (clickCallback != null)
        {
            clickCallback.Invoke();
        }
        for (int i = 0; i < buttonEffects.Length; i++)
        {
            buttonEffects[i].OnClicked(interactHandedness);
        }
    }

    /// <summary>
    /// With no effects the flag is left unchanged. A new state shows at the next appearance
    /// refresh, not immediately.
    /// </summary>
    public void OtherState(bool state)
    {
        if ((null == buttonEffects) || (0 == buttonEffects.Length))
            return;

        showOther = state;
    }


    #region Hand-tracking (or. Poke interaction)

    // To avoid triggering several click when user kind of "hovers" in and out the button
    // (wasTouching represents the state from the previous frame)
    private bool wasTouching = false;

    /// <summary>
    /// Created in InternalSetup and used by Update only when hand tracking is on.
    /// </summary>
    private IPokeInteraction pokeInteraction;

    public void AssignClickCallback(Action action)
    {
        clickCallback = action;
    }

    /// <summary>
    /// Both interaction toggles go through ButtonDisabled, so the appearance refresh happens too.
    /// </summary>
    public void EnableInteraction()
    {
        ButtonDisabled = false;
    }

    public void DisableInteraction()
    {
        ButtonDisabled = true;
    }

    #endregion
}
