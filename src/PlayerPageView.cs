/*
 * Holds the hand menu's player cards and writes name text, name colour, gold and health into the
 * card at a given index. UpdateHealth picks one of four health bar variants by piece type and
 * magic armor, and deactivates the other three. Once SetupVoiceSettings has supplied voice
 * settings, Update marks each card as audible every frame when its stored player slot is speaking
 * or recording.
 */
using Boardgame.BoardEntities;
using Boardgame.Ui;
using DataKeys;
using Prototyping;
using UnityEngine;

public class PlayerPageView : MonoBehaviour
{
    /// <summary>
    /// Indexed by card position. Each card also carries the player id and hub slot set through
    /// SetPlayerIdAndSlot, which Update reads.
    /// </summary>
    public HandMenuPlayerInfo[] playerInfos;
    private VoiceSettings voiceSettings;

    public void SetPlayerName(int slot, string name)
    {
        playerInfos[slot].playerNameText.text = name;

        // For the first four cards, and only when the registry exists, the name colour is reset to
        // the default for the card index. A custom colour therefore has to be applied after this
        // call.
        if (slot >= 0 && slot < 4 && CommonRegistry.Instance != null)
        {
            SetPlayerColour(slot);
        }
    }

    public void SetPlayerIdAndSlot(PlayerId playerId, int index)
    {
        // Logs an error and leaves the card unchanged when the index is past the end of the array.
        if (index >= playerInfos.Length)
        {
            RG.LogError(GetType().Name, $"playerInfos index {index} doesn't exist!");
            return;
        }

        playerInfos[index].playerId = playerId;
        playerInfos[index].playerSlot = PlayerHub.GetSlotForPlayer(playerId);
    }

    /// <summary>
    /// A customColourSlot of -1 means the colour comes from the card index. For example, card 2
    /// with customColourSlot 0 takes the colour of slot 0 and keeps it on card 2's name. The piece
    /// index is passed on to the colour config.
    /// </summary>
    public void SetPlayerColour(int slot, int customColourSlot = -1, int playerPieceIndex = 0)
    {
        var colour = CommonRegistry.Instance.colorConfigs.GetColorForPlayerSlot(customColourSlot == -1 ? slot : customColourSlot, playerPieceIndex, false);
        playerInfos[slot].playerNameText.color = colour;
    }

    /// <summary>
    /// Only the name text is cleared; gold, health and the stored player id keep their values.
    /// </summary>
    public void RemovePlayerInfo(int slot)
    {
        playerInfos[slot].playerNameText.text = "";
    }

    public void UpdateGold(int slot, int gold)
    {
        playerInfos[slot].goldText.text = gold.ToString();
    }

    /// <summary>
    /// Hero guardians use the armored bar variants and other pieces the plain ones. In either case,
    /// a positive magic armor value selects the magic version. BoardPieceId.None hides all four.
    /// </summary>
    public void UpdateHealth(int slot, int health, int maxhealth, int armor, int maxArmor, BoardPieceId pieceID, int magicArmor, int maxMagicArmor)
    {
        if (pieceID == BoardPieceId.HeroGuardian)
        {
            if (magicArmor > 0)
            {
                playerInfos[slot].healthBarArmoredMagicUI.SetupHealthBar(maxhealth, maxArmor, maxMagicArmor);
                playerInfos[slot].healthBarArmoredMagicUI.SetHealth(health, false, armor, magicArmor);
                playerInfos[slot].healthBarArmoredMagicUI.gameObject.SetActive(true);
                playerInfos[slot].healthBarUI.gameObject.SetActive(false);
                playerInfos[slot].healthBarMagicUI.gameObject.SetActive(false);
                playerInfos[slot].healthBarArmoredUI.gameObject.SetActive(false);
            }
            else
            {
                playerInfos[slot].healthBarArmoredUI.SetupHealthBar(maxhealth, maxArmor, 10);
                playerInfos[slot].healthBarArmoredUI.SetHealth(health, false, armor, 0);
                playerInfos[slot].healthBarArmoredUI.gameObject.SetActive(true);
                playerInfos[slot].healthBarUI.gameObject.SetActive(false);
                playerInfos[slot].healthBarMagicUI.gameObject.SetActive(false);
                playerInfos[slot].healthBarArmoredMagicUI.gameObject.SetActive(false);
            }
        }
        else if (pieceID == BoardPieceId.None)
        {
            playerInfos[slot].healthBarUI.gameObject.SetActive(false);
            playerInfos[slot].healthBarArmoredUI.gameObject.SetActive(false);
            playerInfos[slot].healthBarMagicUI.gameObject.SetActive(false);
            playerInfos[slot].healthBarArmoredMagicUI.gameObject.SetActive(false);
        }
        else
        {
            if (magicArmor > 0)
            {
                playerInfos[slot].healthBarMagicUI.SetupHealthBar(maxhealth, maxArmor, maxMagicArmor);
                playerInfos[slot].healthBarMagicUI.SetHealth(health, false, armor, magicArmor);
                playerInfos[slot].healthBarMagicUI.gameObject.SetActive(true);
                playerInfos[slot].healthBarArmoredUI.gameObject.SetActive(false);
                playerInfos[slot].healthBarUI.gameObject.SetActive(false);
                playerInfos[slot].healthBarArmoredMagicUI.gameObject.SetActive(false);
            }
            else
            {
                playerInfos[slot].healthBarUI.SetupHealthBar(maxhealth, maxArmor, 0);
                playerInfos[slot].healthBarUI.SetHealth(health, false, armor, 0);
                playerInfos[slot].healthBarUI.gameObject.SetActive(true);
                playerInfos[slot].healthBarArmoredUI.gameObject.SetActive(false);
                playerInfos[slot].healthBarMagicUI.gameObject.SetActive(false);
                playerInfos[slot].healthBarArmoredMagicUI.gameObject.SetActive(false);
            }
        }
    }

    public void SetupVoiceSettings(VoiceSettings settings)
    {
        voiceSettings = settings;
    }

    void Update()
    {
        // Without voice settings there is nothing to poll, so cards keep their last audible state.
        if (voiceSettings == null)
        {
            return;
        }

        for (int i = 0; i < playerInfos.Length; i++)
        {
            int playerSlot = playerInfos[i].playerSlot;
            // A stored slot at or past the card count is logged, and that card is skipped for this
            // frame.
            if (playerSlot >= playerInfos.Length)
            {
                RG.LogError("PlayerPageView", "playerInfos setup is broken");
                continue;
            }

            // Either speaking or recording marks the card as audible.
            var isPlayerSpeaking = voiceSettings.IsPlayerSpeaking(playerSlot) || voiceSettings.IsPlayerRecording(playerSlot);

            playerInfos[i].UpdatePlayerAudibleState(isPlayerSpeaking);
        }
    }
}
