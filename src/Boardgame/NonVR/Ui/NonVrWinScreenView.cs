/*
 * Non-VR win screen view that exposes its buttons to WinScreenViewBase through IClickCallback
 * properties. It switches the play-again labels between a default text and a waiting-for-host
 * text, and resets default selection for the podium and progression states. It also forwards
 * player slot and gamepad prompt state to the party view. Awake gathers the play-again localizers
 * that UpdatePlayAgainButton later writes to. SetupForDemo passes the demo configuration to every
 * ShowInDemoBase beneath this object, inactive ones included.
 */
using Boardgame.NonVR.DemoVersion;
using Boardgame.Ui;
using System;
using DataKeys;
using Fidelity.Localization;
using UnityEngine;

namespace Boardgame.NonVR.Ui
{
    public class NonVrWinScreenView : WinScreenViewBase
    {
        /// <summary>
        /// These are localization keys, not display text; UpdatePlayAgainButton sends one of them
        /// to each play-again localizer.
        /// </summary>
        [SerializeField] private string playAgainDefaultText = "Ui/endGame/playAgainButtonLabel";
        [SerializeField] private string playAgainWaitingText = "Ui/adventureSelect/hostSelecting";

        [Space, Header("----- Non VR settings -----")]
        public Color defeatedGlowColor;

        public Color endOfAdventureGlowColor;

        [Space] public NonVrButton mainMenuButton;

        private NonVrButton adventureUpButtonHost;
        private NonVrButton adventureDownButtonHost;

        private NonVrButton hero2DownButton;
        private NonVrButton hero2UpButton;
        private NonVrButton hero3DownButton;
        private NonVrButton hero3UpButton;
        private NonVrButton hero4DownButton;
        private NonVrButton hero4UpButton;

        public NonVrButton showPlayAgainButton;

        /// <summary>
        /// Serialized, but Awake overwrites it with every LocalizedText under showPlayAgainButton.
        /// </summary>
        [SerializeField] private LocalizedText[] playAgainButtonLocalizers;
        public GameObject winscreenBaseView;
        public GameObject winscreenViewPodiumsState;
        public GameObject winscreenViewProgressionState;

        public GameObject gameSetupBackground;
        public GameObject[] skirmishHeroesLabels;

        public NonVrButton podiumsViewContinueButton;

        public DefaultSelection defaultSelector;
        public DefaultSelection defaultProgressionSelector;

        [Header("Host Game")] public GameObject hostGameViewHolder;
        public BaseMultiplayerSetupViewController hostSetupView;
        public NonVrButton playAgainButtonHost;
        public NonVrButton backButtonHost;

        [Header("Skirmish")] public GameObject skirmishViewHolder;
        public BaseSkirmishSetupViewController skirmishSetupView;

        public TMPro.TMP_Text skirmishAdventureText;
        public NonVrButton adventureUpButtonSkirmish;
        public NonVrButton adventureDownButtonSkirmish;
        public NonVrButton adventureUpButtonSkirmishDemo;
        public NonVrButton adventureDownButtonSkirmishDemo;

        public NonVrButton skirmishPlayersUpButton;
        public NonVrButton skirmishPlayersDownButton;

        public NonVrButton playAgainButtonSkirmish;
        public NonVrButton backButtonSkirmish;

        [Header("Player party")] public NonVrPlayerPartyView playerParty;
        public GameObject gamePadPrompts;

        [Header("Demo Version")] public NonVrDemoCompleteView demoCompleteView;

        private BoardPieceId currentHeroId;
        /// <summary>
        /// Casts the base class's progress bar, giving null when it is not a
        /// NonVrProgressBarController.
        /// </summary>
        public NonVrProgressBarController ProgressBarController => progressBarController as NonVrProgressBarController;

        public BoardPieceId CurrentlySelectedHeroId => currentHeroId;

        /// <summary>
        /// These overrides let the base class attach click handlers to the non-VR buttons through
        /// IClickCallback.
        /// </summary>
        public override IClickCallback adventureUpButtonClick => adventureUpButtonHost;

        public override IClickCallback adventureDownButtonClick => adventureDownButtonHost;

        public override IClickCallback skirmishPlayersUpButtonClick => skirmishPlayersUpButton;

        public override IClickCallback skirmishPlayersDownButtonClick => skirmishPlayersDownButton;
        public override IClickCallback mainMenuButtonClick => mainMenuButton;
        public override IClickCallback hero2DownButtonClick => hero2DownButton;
        public override IClickCallback hero2UpButtonClick => hero2UpButton;
        public override IClickCallback hero3DownButtonClick => hero3DownButton;
        public override IClickCallback hero3UpButtonClick => hero3UpButton;
        public override IClickCallback hero4DownButtonClick => hero4DownButton;
        public override IClickCallback hero4UpButtonClick => hero4UpButton;
        public override IClickCallback showPlayAgainButtonClick => showPlayAgainButton;
        public override IClickCallback playAgainButtonClick => playAgainButtonHost;

        private void Awake()
        {
            // Passing true includes inactive children, so labels that are hidden at this point
            // still get updated later.
            playAgainButtonLocalizers = showPlayAgainButton.GetComponentsInChildren<LocalizedText>(true);
        }

        private void OnEnable()
        {
            ResetSelectionOnPodiumsState();
            // Every enable resets the podium selection and sets the party's active slot to -1.
            playerParty.SetActiveSlot(-1);
        }

        public override void SetupForDemo(DemoVersionConfiguration demoConfig)
        {
            ShowInDemoBase[] ShowInDemo = GetComponentsInChildren<ShowInDemoBase>(true);
            for (int i = 0, iMax = ShowInDemo.Length; i < iMax; i++)
            {
                ShowInDemo[i].ShowForDemo(demoConfig);
            }
        }

        /// <summary>
        /// The host and skirmish play-again buttons are shown or hidden together.
        /// </summary>
        public override void ShowPlayAgainButton(bool show)
        {
            playAgainButtonHost.gameObject.SetActive(show);
            playAgainButtonSkirmish.gameObject.SetActive(show);
        }

        /// <summary>
        /// While waiting for the host, every label shows the waiting text and the show-play-again
        /// button cannot be clicked. Passing false restores the default label and makes the button
        /// clickable again.
        /// </summary>
        public void UpdatePlayAgainButton(bool waitingForHost)
        {
            string textToSet = waitingForHost ? playAgainWaitingText : playAgainDefaultText;
            for (int i = 0, iMax = playAgainButtonLocalizers.Length; i < iMax; i++)
            {
                playAgainButtonLocalizers[i].ShowString(textToSet);
            }

            showPlayAgainButton.interactable = !waitingForHost;
        }

        public void ResetSelectionOnPodiumsState()
        {
            defaultSelector.ApplyDefaultSelectable(false);
        }

        public void ResetSelectionOnProgressionState()
        {
            defaultProgressionSelector.ApplyDefaultSelectable(false);
        }

        /// <summary>
        /// Tells the party which slot belongs to the local player, then hides all player infos.
        /// </summary>
        public void InitializePlayerInfos(int customerSlot)
        {
            playerParty.SetClientPlayerIndex(customerSlot);
            playerParty.HideAllPlayerInfos();
        }

        /// <summary>
        /// Both the prompt object and the party prompts appear only when show is true and the
        /// current input is a gamepad, so keyboard and mouse users never see them.
        /// </summary>
        public void ShowGamepadPrompts(bool show)
        {
            gamePadPrompts.SetActive(NonVrInput.IsGamepad && show);
            playerParty.ShowPrompt(NonVrInput.IsGamepad && show);
        }
    }
}
