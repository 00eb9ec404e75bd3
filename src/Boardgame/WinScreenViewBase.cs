using System.Collections.Generic;
using DataKeys;
using TMPro;
using UnityEngine;

namespace Boardgame
{
    /// <summary>
    /// What every post-game screen shares: the header texts and colours, the progress bar, the
    /// podiums and the buttons, which each platform view hands out as IClickCallback.
    /// </summary>
    public abstract class WinScreenViewBase : MonoBehaviour
    {
        public TMP_Text titleText;
        public TMP_Text floorDescriptionText;
        public TMP_Text floorText;
        public TMP_Text playerNameText;
        public TMP_Text earnedXPText;
        public TMP_Text adventureText;
        public TMP_Text skirmishPlayersText;
        public TMP_Text selectedHero2Text;
        public TMP_Text selectedHero3Text;
        public TMP_Text selectedHero4Text;

        public Color endOfAdventure;
        public Color defeated;

        public GameObject playAgainScreen;
        public GameObject skirmishSettings;

        public ProgressBarControllerBase progressBarController;

        /// <summary>
        /// One podium per player slot, indexed by podium slot.
        /// </summary>
        public WinScreenPodium[] podiums;

        /// <summary>
        /// The figure shown on a podium for each piece id.
        /// </summary>
        public BoardPieceMap[] podiumCharacters;

        private Dictionary<BoardPieceId, GameObject> podiumCharacterLookup;

        public abstract IClickCallback playAgainButtonClick { get; }
        public abstract IClickCallback adventureUpButtonClick { get; }
        public abstract IClickCallback adventureDownButtonClick { get; }
        public abstract IClickCallback skirmishPlayersUpButtonClick { get; }
        public abstract IClickCallback skirmishPlayersDownButtonClick { get; }
        public abstract IClickCallback mainMenuButtonClick { get; }
        public abstract IClickCallback hero2DownButtonClick { get; }
        public abstract IClickCallback hero2UpButtonClick { get; }
        public abstract IClickCallback hero3DownButtonClick { get; }
        public abstract IClickCallback hero3UpButtonClick { get; }
        public abstract IClickCallback hero4DownButtonClick { get; }
        public abstract IClickCallback hero4UpButtonClick { get; }
        public abstract IClickCallback showPlayAgainButtonClick { get; }

        public abstract void ShowPlayAgainButton(bool show);

        /// <summary>
        /// Views without demo-only elements have nothing to change.
        /// </summary>
        public virtual void SetupForDemo(DemoVersionConfiguration demoConfig) { }

        public void SetselectedHero2Text(string text) { selectedHero2Text.text = text; }
        public void SetselectedHero3Text(string text) { selectedHero3Text.text = text; }
        public void SetselectedHero4Text(string text) { selectedHero4Text.text = text; }

        /// <summary>
        /// Builds the piece id to figure lookup from podiumCharacters; a later entry for the same id
        /// wins.
        /// </summary>
        public void InitPodiumCharacters()
        {
            podiumCharacterLookup = new Dictionary<BoardPieceId, GameObject>();
            if (podiumCharacters == null) return;
            foreach (var map in podiumCharacters)
            {
                podiumCharacterLookup[map.id] = map.gameObject;
            }
        }

        /// <summary>
        /// Null for a piece without a figure, so its podium shows text only.
        /// </summary>
        public GameObject GetPieceGameObject(BoardPieceId pieceId)
        {
            if (podiumCharacterLookup == null) InitPodiumCharacters();
            return podiumCharacterLookup.TryGetValue(pieceId, out var prefab) ? prefab : null;
        }

        public void SetPodium(int podiumSlot, WinScreenPodium.PodiumInfo podiumInfo)
        {
            podiums[podiumSlot].SetupPodium(podiumInfo);
        }

        public void ClearPodium(int podiumSlot)
        {
            podiums[podiumSlot].ClearPodium();
        }
    }
}
