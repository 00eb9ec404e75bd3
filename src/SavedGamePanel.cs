/*
 * Fills one save-slot panel from a save file's metadata: campaign title and booklet art chosen by
 * game config, the floor reached, play time, slot number, and one row per player with a name and
 * hero portrait. ShowSaveData is the entry point and runs each setter in turn. An empty save, with
 * config None, blanks the floor and time by passing -1.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Boardgame;
using Boardgame.Ui.LobbyMenu;
using DataKeys;
using Fidelity.Localization;
using Fidelity.Singleton;
using Localization;
using TMPro;
using Unity.Mathematics;
using UnityEngine;

public class SavedGamePanel : MonoBehaviour
{
    /// <summary>
    /// One player row in the panel, shown or hidden as a whole through root.
    /// </summary>
    [Serializable]
    protected class CharacterSlot
    {
        public GameObject root;
        public LocalizedText nameText;
        public SpriteRenderer characterIcon;
    }

    protected const int MAX_SAVE_SLOTS = 3;

    private int currentSaveSlot;
    private bool isSkirmishSave;

    [SerializeField]
    protected LocalizedText campaignTitle;
    [SerializeField]
    protected TextMeshPro floorText;
    [SerializeField]
    protected TextMeshPro timeText;
    [SerializeField]
    protected List<CharacterSlot> characterSlots;
    [SerializeField]
    protected TextMeshPro fileSlotText;
    [SerializeField]
    protected List<GameObject> campaignBookletVisuals;
    //Character portraits
    [SerializeField]
    protected Sprite guardianSprite;
    [SerializeField]
    protected Sprite sorcerorSprite;
    [SerializeField]
    protected Sprite rogueSprite;
    [SerializeField]
    protected Sprite hunterSprite;
    [SerializeField]
    protected Sprite bardSprite;
    [SerializeField]
    protected Sprite warlockSprite;
    [SerializeField]
    protected Sprite barbarianSprite;

    /// <summary>
    /// isMultiplayer false marks the save as skirmish, which switches player rows to hero names;
    /// the flag and slot number are stored for the setters called after it.
    /// </summary>
    public void ShowSaveData(SaveFileMetaDataCollector metaDataCollector, int saveSlot, bool isMultiplayer = false)
    {
        currentSaveSlot = saveSlot;
        isSkirmishSave = !isMultiplayer;
        SetCampaignTitle(metaDataCollector.gameConfig);
        SetCampaignBookletGraphic(metaDataCollector.gameConfig);
        SetFloor(metaDataCollector.gameConfig == GameConfigType.None ? -1 : metaDataCollector.currentLevelIndex);
        SetPlayTime(metaDataCollector.gameConfig == GameConfigType.None ? -1 : metaDataCollector.totalGameDuration);
        SetCharacterData(metaDataCollector);
        SetSlot();
    }

    protected void SetCampaignTitle(GameConfigType gameConfig)
    {
        // Maps each config to a localization key; None and any unlisted config both show the
        // empty-save title.
        string titleKey = gameConfig switch
        {
            GameConfigType.None => "Ui/saveFile/empty",
            GameConfigType.Elven => "Lore/adventure/blackSarcophagus/title",
            GameConfigType.Sewers => "Lore/adventure/ratKing/title",
            GameConfigType.Forest => "Lore/adventure/rootsOfEvil/title",
            GameConfigType.Desert => "Lore/adventure/CurseofTheSerpent/title",
            GameConfigType.Town => "Lore/adventure/MadElvenKing/title",
            _ => "Ui/saveFile/empty"
        };

        campaignTitle.ShowString(titleKey);
    }

    /// <summary>
    /// Hides every booklet visual, then shows one by position: 1 to 5 for the five known configs
    /// and 0 for None or anything else. The list therefore needs at least six entries in that
    /// order.
    /// </summary>
    protected void SetCampaignBookletGraphic(GameConfigType gameConfig)
    {
        foreach (var visual in campaignBookletVisuals)
        {
            visual.SetActive(false);
        }

        switch (gameConfig)
        {
            case GameConfigType.Elven:
                campaignBookletVisuals[1].SetActive(true);
                break;

            case GameConfigType.Sewers:
                campaignBookletVisuals[2].SetActive(true);
                break;

            case GameConfigType.Forest:
                campaignBookletVisuals[3].SetActive(true);
                break;

            case GameConfigType.Desert:
                campaignBookletVisuals[4].SetActive(true);
                break;

            case GameConfigType.Town:
                campaignBookletVisuals[5].SetActive(true);
                break;

            default:
                campaignBookletVisuals[0].SetActive(true);
                break;
        }
    }

    /// <summary>
    /// -1 blanks the text. The duration is treated as seconds: 7385 gives hour 2 and minute 123 -
    /// 120 = 3, and both fill the localized play-time format.
    /// </summary>
    protected void SetPlayTime(int totalGameDuration)
    {
        if(totalGameDuration == -1)
        {
            timeText.text = "";
            return;
        }

        int hour = (int)Math.Floor(totalGameDuration / 3600f);
        int minute = (totalGameDuration / 60) - hour * 60;
        timeText.text = string.Format(Singleton<Locale>.Instance.GetString("Ui/saveFile/playTime"), hour, minute);
    }

    protected void SetFloor(int levelIndex)
    {
        if(levelIndex == -1)
        {
            floorText.text = "";
            return;
        }

        if(levelIndex == 2)
        {
            levelIndex = 2;
        }
        else
        {
            // Floors and shops alternate, so a shop shares the floor of the level before it.
            levelIndex = levelIndex / 2 + 1;
        }
       
        // Through integer division, index 0 gives floor 1, index 3 gives 2 and index 4 gives 3,
        // which fills the localized floor format.
        floorText.text = string.Format(Singleton<Locale>.Instance.GetString("Ui/saveFile/floor"), levelIndex);
    }

    protected void SetCharacterData(SaveFileMetaDataCollector metaDataCollector)
    {
        // A null player array counts as zero players, which hides every row; more players than
        // rows would index past characterSlots.
        int playerCount = metaDataCollector.playerMetaData == null ? 0 : metaDataCollector.playerMetaData.Length;

        for (int i = 0; i < playerCount; i++)
        {
            SaveFileMetaDataCollector.PlayerMetaData playerMetaData = metaDataCollector.playerMetaData[i];
            SetCharacterDataForSlot(characterSlots[i], playerMetaData.nickname, playerMetaData.pieceId, playerMetaData.gold);
            characterSlots[i].root.SetActive(true);
        }

        //Loop over any left over slots and hide them
        for (int i = playerCount, slotCount = characterSlots.Count; i < slotCount; i++)
        {
            characterSlots[i].root.SetActive(false);
        }
    }

    /// <summary>
    /// Skirmish saves show the localized hero name for the piece, and other saves show the player's
    /// nickname as raw text. The portrait comes from the piece id, with the guardian sprite used
    /// for any piece not listed.
    /// </summary>
    protected void SetCharacterDataForSlot(CharacterSlot characterData, string playerName, BoardPieceId character, int gold)
    {
        if(isSkirmishSave)
        {
            string heroKey = Localization.MotherbrainLocalization.GetHeroLocalizationKeys(character).NameKey;
            characterData.nameText.ShowString(heroKey);
        }
        else
        {
            characterData.nameText.ShowRawText(playerName);
        }

        characterData.characterIcon.sprite = character switch
        {
            BoardPieceId.HeroBard => bardSprite,
            BoardPieceId.HeroGuardian => guardianSprite,
            BoardPieceId.HeroHunter => hunterSprite,
            BoardPieceId.HeroRogue => rogueSprite,
            BoardPieceId.HeroSorcerer => sorcerorSprite,
            BoardPieceId.HeroWarlock => warlockSprite,
            BoardPieceId.HeroBarbarian => barbarianSprite,
            _ => guardianSprite,
        };
    }

    protected void SetSlot()
    {
        // Shows currentSaveSlot exactly as it was passed to ShowSaveData, with no offset.
        fileSlotText.text = string.Format(Singleton<Locale>.Instance.GetString("Ui/saveFile/slotNumber"), currentSaveSlot);
    }
}
