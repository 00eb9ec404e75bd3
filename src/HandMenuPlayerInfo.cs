/*
 * Holds the scene references for one player's entry in the hand menu: name, gold, buttons, status
 * icons, action points and health bars. It also has small helpers for the status icons and the
 * voice indicator. The status icons start hidden and are shown one slot at a time.
 */
using Boardgame;
using Boardgame.Ui;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// A class that will hold relevant information for each player in the hand menu.
/// Using HandMenuPlayerInfo to hold the different bits of the uGUI
/// </summary>
public class HandMenuPlayerInfo : MonoBehaviour
{
    /// <summary>
    /// Plain data fields; this class only stores them and other code fills them in.
    /// </summary>
    public PlayerId playerId;
    public int playerSlot;
    public int goldAmount;

    public string playerName;

    public TextMeshPro playerNameText;
    public TextMeshPro goldText;
    public ClickableButton muteButton;
    public ToggleButtonVisualisation muteButtonToggle;
    public ClickableButton addFriendButton;
    public ClickableButton kickButton;
    public GameObject kickButtonHighlight;
    public GameObject kickButtonDisable;
    public SpriteRenderer[] statusEffects;

    public ActionPoint3dUI[] APList;
    public ActionPoint3dUI corruptionAP;
    public HealthBar3dArmoredUI healthBarArmoredUI;
    public HealthBar3dUI healthBarUI;
    public HealthBar3dArmoredMagicUI healthBarArmoredMagicUI;
    public HealthBarMagic3dUI healthBarMagicUI;

    /// <summary>
    /// Tint colors set in the inspector for the voice indicator.
    /// </summary>
    [SerializeField] private Color playerSilentVoiceIconColor;
    [SerializeField] private Color playerAudibleVoiceIconColor;
    [SerializeField] private SpriteRenderer voiceIndicatorImage;

    private void Start()
    {
        HideStatusEffects();
    }

    /// <summary>
    /// slot indexes statusEffects directly, so it must be less than the array's length.
    /// </summary>
    public void ShowStatusEffect(int slot, Sprite sprite)
    {
        statusEffects[slot].sprite = sprite;
        statusEffects[slot].gameObject.SetActive(true);
    }

    public void HideStatusEffects()
    {
        // Only deactivates the objects; sprites from earlier calls stay assigned.
        for (int i = 0; i < statusEffects.Length; i++)
        {
            statusEffects[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Only tints the indicator, which stays shown in both states.
    /// </summary>
    public void UpdatePlayerAudibleState(bool isAudible)
    {
        voiceIndicatorImage.color = isAudible ? playerAudibleVoiceIconColor : playerSilentVoiceIconColor;
    }
}
