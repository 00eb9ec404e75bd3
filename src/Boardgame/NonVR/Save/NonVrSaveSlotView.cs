/*
 * Renders one save slot as either a vacant layout or an occupied layout showing the adventure,
 * floor, play time and party read from the save's metadata. Initialize stores the holder and
 * records the leaflet's scene pose as its out position before moving it to identity. RefreshView
 * then places the leaflet out for occupied slots and back at identity for vacant ones. Setting
 * SaveSlot or enabling the object triggers a refresh, which does nothing until a manager is
 * available. Save and overwrite buttons share one callback and one interactable flag, and
 * occupancy is read back from which layout is active.
 */
using System;
using Fidelity.Localization;
using UnityEngine;
using UnityEngine.UI;
using Ui = Boardgame.NonVR.Ui;

namespace Boardgame.NonVR.Save
{
    public class NonVrSaveSlotView : MonoBehaviour
    {
        /// <summary>
        /// Indexed by GetAdventureIndex, so its order must match that switch and the leaflet and
        /// background image arrays.
        /// </summary>
        private static readonly string[] AdventureNameStringIds =
        {
            "Lore/adventure/blackSarcophagus/title",
            "Lore/adventure/ratKing/title",
            "Lore/adventure/rootsOfEvil/title",
            "Lore/adventure/CurseofTheSerpent/title",
            "Lore/adventure/MadElvenKing/title"
        };

        [SerializeField] private RectTransform slotRectTransform;
        [SerializeField] private GameObject vacantSlotElements;
        [SerializeField] private GameObject occupiedSlotElements;
        [SerializeField] private GameObject vacantSlotHoverElements;
        [SerializeField] private GameObject occupiedSlotHoverElements;
        [SerializeField] private GameObject adventureLeaflet;
        [SerializeField] private Image[] adventureLeafletImages;
        [SerializeField] private Image[] adventureBackgroundImages;
        [SerializeField] private LocalizedText slotTitleLocalizedText;
        [SerializeField] private LocalizedText slotPlayTimeLocalizedText;
        [SerializeField] private LocalizedText slotAdventureLocalizedText;
        [SerializeField] private LocalizedText slotFloorLocalizedText;
        [SerializeField] private NonVrSaveSlotPartyMember[] slotPartyMembers;
        [SerializeField] private Ui.NonVrButton saveButton;
        [SerializeField] private Ui.NonVrButton overwriteButton;

        private Pose adventureLeafletOutPose;
        private SaveGameManagerHolder saveGameManagerHolder;
        private int saveSlot;
        private bool isSaveButtonEnabled;
        private bool isSaveButtonVisible;

        /// <summary>
        /// Does nothing until Initialize has set the holder. Before that, the null check returns
        /// early.
        /// </summary>
        private void OnEnable()
        {
            RefreshView();
        }

        public void Initialize(SaveGameManagerHolder saveGameManagerHolder)
        {
            this.saveGameManagerHolder = saveGameManagerHolder;

            Transform adventureLeafletTransform = adventureLeaflet.transform;
            // The out pose is whatever local pose the leaflet has when this runs, so it has to run
            // while the leaflet is still in its scene pose.
            adventureLeafletOutPose = adventureLeafletTransform.GetLocalPose();
            adventureLeafletTransform.SetLocalPose(Pose.identity);
        }

        public Action SaveButtonAction
        {
            set
            {
                // Save and overwrite buttons get the same callback; which one the player sees
                // depends on whether the slot is occupied.
                saveButton.clickCallback = value;
                overwriteButton.clickCallback = value;
            }
        }

        public bool SaveButtonEnabled
        {
            get { return isSaveButtonEnabled; }
            set
            {
                saveButton.interactable = value;
                overwriteButton.interactable = value;
                isSaveButtonEnabled = value;
            }
        }
        
        public bool SaveButtonVisible
        {
            get { return isSaveButtonVisible; }
            set 
            {
                // Visibility is applied through the hover element groups of both layouts rather
                // than through the buttons themselves.
                vacantSlotHoverElements.SetActive(value);
                occupiedSlotHoverElements.SetActive(value);
                isSaveButtonVisible = value;
            }
        }

        public bool IsSaveSlotOccupied
        {
            // Reflects the layout chosen by the last RefreshView that got past the manager check;
            // before that it is the scene's initial active state.
            get { return occupiedSlotElements.activeSelf; }
        }

        public int SaveSlot
        {
            get { return saveSlot; }
            set
            {
                saveSlot = value;
                RefreshView();
            }
        }

        public bool ContainsScreenPoint(Vector3 screenPoint, Camera camera)
        {
            return slotRectTransform.ContainsScreenPoint(screenPoint, camera);
        }

        public void RefreshView()
        {
            var saveGameManager = saveGameManagerHolder != null ? saveGameManagerHolder.instance : null;

            if (saveGameManager == null)
            {
                return;
            }
            
            var saveGame = saveGameManager.GetSaveAtSlot(saveSlot);
            // An empty slot falls back to SaveFileMetaDataCollector.Empty, and the vacant branch
            // below is taken whenever gameConfig is None.
            SaveFileMetaDataCollector metaData = saveGame != null ? saveGame.GetMetaDataFromSaveFile() : SaveFileMetaDataCollector.Empty;

            int userFacingSaveSlot = SaveGameManager.GetUserFacingSaveSlot(saveSlot);
            
            // The title is set before the vacant check, so vacant slots still show their number.
            slotTitleLocalizedText.SetTemplateArgument(0, userFacingSaveSlot);

            if (metaData.gameConfig == GameConfigType.None)
            {
                vacantSlotElements.SetActive(true);
                occupiedSlotElements.SetActive(false);

                // Vacant slots pull the leaflet back to identity, the pose Initialize set.
                adventureLeaflet.transform.SetLocalPose(Pose.identity);

                return;
            }

            vacantSlotElements.SetActive(false);
            occupiedSlotElements.SetActive(true);

            // Throws for any config other than the five mapped in GetAdventureIndex.
            int adventureIndex = GetAdventureIndex(metaData.gameConfig);
            string adventureNameStringId = AdventureNameStringIds[adventureIndex];
            // Floors and shops alternate, so a shop shares the floor of the level before it.
            int floor = metaData.currentLevelIndex / 2 + 1;
            int playTimeSeconds = metaData.totalGameDuration;
            // A play time of 7384 seconds gives hours = 2, then minutes = (7384 - 7200) / 60 = 3
            // by integer division, and the leftover seconds are dropped. The floor above maps
            // level index 0 and 1 to floor 1, and index 2 to floor 2.
            int hours = Mathf.FloorToInt(playTimeSeconds / 3600.0f);
            int minutes = (playTimeSeconds - (hours * 3600)) / 60;

            slotAdventureLocalizedText.ShowString(adventureNameStringId);
            slotFloorLocalizedText.SetTemplateArgument(0, floor);
            slotPlayTimeLocalizedText.SetTemplateArgument(0, hours);
            slotPlayTimeLocalizedText.SetTemplateArgument(1, minutes);
            
            adventureLeaflet.transform.SetLocalPose(adventureLeafletOutPose);

            // Only the image at adventureIndex stays active; an index past the array end leaves
            // all images hidden.
            for (int iii = 0, count = adventureLeafletImages.Length; iii < count; ++iii)
            {
                adventureLeafletImages[iii].gameObject.SetActive(iii == adventureIndex);
            }
            
            for (int iii = 0, count = adventureBackgroundImages.Length; iii < count; ++iii)
            {
                adventureBackgroundImages[iii].gameObject.SetActive(iii == adventureIndex);
            }

            var playerMetaData = metaData.playerMetaData;
            int playerCount = playerMetaData != null ? playerMetaData.Length : 0;

            // Member widgets beyond the player count are hidden, and players beyond the number of
            // widgets are not shown.
            for (int iii = 0, count = slotPartyMembers.Length; iii < count; ++iii)
            {
                var member = slotPartyMembers[iii];

                if (iii < playerCount && playerMetaData != null)
                {
                    var data = playerMetaData[iii];

                    string nickname = data.nickname;
                    // GetCharacterClass throws if the piece id has no character class.
                    var characterClass = GetCharacterClass(data.pieceId);

                    member.IsVisible = true;
                    member.Name = nickname;
                    member.CharacterClass = characterClass;
                }
                else
                {
                    member.IsVisible = false;
                }
            }
        }

        public void SetSaveButtonSelectedState(bool highlighted)
        {
            if (IsSaveSlotOccupied)
            {
                // Highlights whichever of the two buttons the current layout shows, based on the
                // occupancy last rendered.
                overwriteButton.animator.SetBool("Selected", highlighted);
            }
            else
            {
                saveButton.animator.SetBool("Selected", highlighted);
            }
        }

        private static int GetAdventureIndex(GameConfigType gameConfigType)
        {
            switch (gameConfigType)
            {
                case GameConfigType.Elven:
                {
                    return 0;
                }
                case GameConfigType.Sewers:
                {
                    return 1;
                }
                case GameConfigType.Forest:
                {
                    return 2;
                }
                case GameConfigType.Desert:
                {
                    return 3;
                }
                case GameConfigType.Town:
                {
                    return 4;
                }
                default:
                {
                    // GameConfigType.None never reaches here from RefreshView, because the vacant
                    // branch returns first.
                    throw new ArgumentOutOfRangeException(nameof(gameConfigType), gameConfigType, null);
                }
            }
        }

        private static DataKeys.CharacterClass GetCharacterClass(DataKeys.BoardPieceId boardPieceId)
        {
            if (MotherbrainGlobalVars.TryGetCharacterClassForBoardPieceId(boardPieceId, out var characterClass))
            {
                return characterClass;
            }

            throw new ArgumentOutOfRangeException(nameof(boardPieceId), boardPieceId, null);
        }
    }
}
