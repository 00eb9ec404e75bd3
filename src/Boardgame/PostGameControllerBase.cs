/*
 * Shared base for the end-of-game screens. Subclasses supply the view in Initialize and their own
 * display in ShowPostGameUI. PrepareAndShowPostGameUI fills the title, floor, player and XP texts,
 * builds a podium for every connected player's pieces, binds the view's buttons, deletes the
 * active save and then hands off to the subclass. The buttons step three kinds of selection state
 * with wraparound: the adventure type, the number of extra skirmish players and the hero picked
 * for rows 2 to 4. Each step writes the result to the view and to the game state machine for the
 * next session. Play again sends a serialized event, and quit leaves the room.
 */
using Boardgame.BoardEntities;
using Boardgame.BoardPiece;
using Localization;
using Boardgame.SerializableEvents;
using DataKeys;
using Photon.Pun;
using Prototyping;
using System;
using System.Collections.Generic;
using DG.Tweening;
using Fidelity;
using Fidelity.Localization;
using Fidelity.Singleton;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

namespace Boardgame
{
    //Base Class for the WinController/Looser Controller that takes care of updating and reactivating the playerdata, all the portaits, handling incoming events like PlayAgain and QuitGame.
    public abstract class PostGameControllerBase : StartupBehaviour
    {
        /// <summary>
        /// Runs first in Init. Subclasses must assign winScreenViewBase here, because nearly every
        /// method below dereferences it.
        /// </summary>
        public abstract void Initialize();
        public LevelSequence.GameType gameType = LevelSequence.GameType.ElvenQueen;
        protected WinScreenViewBase winScreenViewBase = null;
        /// <summary>
        /// Hero classes played this session. AddCurrentCharacterClass mirrors each one into the
        /// progress bar controller.
        /// </summary>
        protected List<BoardPieceId> currentHeroClasses = new List<BoardPieceId>();

        /// <summary>
        /// Selector state: gameTypeIndex points into gameTypes, skirmishExtraPlayers stays within 0
        /// to 3, and each hero index runs from 0 (Random) to the hero count.
        /// </summary>
        protected int gameTypeIndex = 0;
        protected int skirmishExtraPlayers = 0;
        private int heroTwoIndex = 0;
        private int heroThreeIndex = 0;
        private int heroFourIndex = 0;

        /// <summary>
        /// Cycling order for the adventure selector. UpdateAdventureType wraps within this list of
        /// five.
        /// </summary>
        protected List<LevelSequence.GameType> gameTypes = new List<LevelSequence.GameType>
        {
            LevelSequence.GameType.ElvenQueen, LevelSequence.GameType.RatKing, LevelSequence.GameType.Forest,
            LevelSequence.GameType.Desert, LevelSequence.GameType.Town
        };
        public abstract void SetPlayAgainButton(bool enabled);

        protected abstract void ShowPostGameUI(bool gameWasWon, int floorIndex, string sceneName);

        #region Events

        /// <summary>
        /// Order matters: subclass setup, then progress bar init, then unbinding every button, so
        /// the screen starts with no active callbacks.
        /// </summary>
        public override void Init()
        {
            Initialize();
            if (winScreenViewBase){
                winScreenViewBase.progressBarController.Init(gameContext);
            }
            else{
                LogError("WinScreenViewBase is not assigned!");
            }
            
            HidePostGameUI();
        }
        
        #endregion

        public override void InternalSetup(){ }

        public virtual void HidePostGameUI()
        {
            AssignButtonCallbacks(false);
        }

        public virtual void AddCurrentCharacterClass(BoardPieceId heroClass)
        {
            currentHeroClasses.Add(heroClass);
            if (winScreenViewBase != null)
            {
                winScreenViewBase.progressBarController.currentHeroClasses.Add(heroClass);
            }
            else
            {
                LogError($"{nameof(winScreenViewBase)} wasn't assigned!");
            }
        }
        
        /// <summary>
        /// Resets the adventure and skirmish selectors to their first values on every call.
        /// UpdateAdventureType(0) also writes the adventure text before anything else is shown.
        /// </summary>
        public virtual void PrepareAndShowPostGameUI(bool gameWasWon, int floorIndex, string sceneName)
        {
            BumpXPForNewPlayers();

            gameTypeIndex = 0;
            skirmishExtraPlayers = 0;
            UpdateAdventureType(0);

            // Setup UI texts
            if (gameWasWon)
            {
                winScreenViewBase.titleText.text = Singleton<Locale>.Instance.GetString("Ui/endGame/header/successTitle");
                winScreenViewBase.titleText.color = winScreenViewBase.endOfAdventure;
            }
            else
            {
                winScreenViewBase.titleText.text = Singleton<Locale>.Instance.GetString("Ui/endGame/header/defeatTitle");
                winScreenViewBase.titleText.color = winScreenViewBase.defeated;
            }

            winScreenViewBase.floorDescriptionText.text = Singleton<Locale>.Instance.GetString($"Ui/levels/levelName/{sceneName}");
            winScreenViewBase.floorText.text = string.Format(Singleton<Locale>.Instance.GetString("Ui/endGame/header/floorNo"), floorIndex);
            
            // Falls back to HeroHunter so the progress bar always has at least one class.
            if (currentHeroClasses.Count == 0)
                AddCurrentCharacterClass(BoardPieceId.HeroHunter);
            
            winScreenViewBase.playerNameText.text = PlayerHub.GetFilteredPlayerNickName(PlayerHub.MyPlayerID);
            winScreenViewBase.playerNameText.color = CommonRegistry.Instance.colorConfigs.GetColorForPlayerSlot(PlayerHub.MyPlayerSlot);
            // Earned XP is the saved experience minus the value recorded at the start of the game.
            // For example, 1500 saved and 1200 at start shows 300.
            winScreenViewBase.earnedXPText.text = string.Format(Singleton<Locale>.Instance.GetString("Ui/endGame/progression/xpEarned"),
                gameContext.playerDataController.GetSavedExperience() - gameContext.playerDataController.playSessionData.experienceAtNewGame);

            // Only the master client is shown the play-again button.
            winScreenViewBase.ShowPlayAgainButton(PhotonNetwork.IsMasterClient);
            winScreenViewBase.InitPodiumCharacters();

            AssignButtonCallbacks(true); //connects buttons to their onclick actions, like retry button or join lobby button

            // Podiums are built after the view initialises its podium characters.
            UpdatePodiumInformation(gameWasWon);

            UpdateSkirmishPlayers(0);

            // The active save is deleted before the subclass shows its screen, so an ended game
            // cannot be resumed.
            SaveGameManager.instance.DeleteActiveSave();
            ShowPostGameUI(gameWasWon, floorIndex, sceneName);
        }

        //WinScreen Data
        protected void BumpXPForNewPlayers()
        {
            // If the rank for the saved experience is below 3, passes 1000 minus the accumulated
            // experience to SaveExperience. For example, 400 accumulated gives 600.
            var postGameExp = gameContext.playerDataController.GetSavedExperience();
            var postGameRank = gameContext.playerDataController.GetHeroRankByExperience(postGameExp);
            if (postGameRank < 3)
            {
                gameContext.playerDataController.SaveExperience(1000 - gameContext.playerDataController.GetAccumulatedExperience());
            }
        }

        /// <summary>
        /// The adventure text is written for the requested type first. For Invalid no branch in
        /// ApplyAdventureType matches, so the text is cleared. Only afterwards is the stored type
        /// replaced by a random pick among ElvenQueen, RatKing and Forest.
        /// </summary>
        protected void SetAdventureType(LevelSequence.GameType gameType)
        {
            gameTypeIndex = (int)gameType;
            this.gameType = gameType;
            ApplyAdventureType();
            if (this.gameType == LevelSequence.GameType.Invalid)
            {
                LevelSequence.GameType[] gameTypes = new LevelSequence.GameType[]
                {
                LevelSequence.GameType.ElvenQueen,
                LevelSequence.GameType.RatKing,
                LevelSequence.GameType.Forest
                };

                // Update internal type
                this.gameType = gameTypes[Random.Range(0, gameTypes.Length)];
            }
        }

        /// <summary>
        /// The double modulo keeps negative steps in range. Index 0 stepped by -1 gives (-1 % 5 +
        /// 5) % 5 = 4, which is Town.
        /// </summary>
        protected void UpdateAdventureType(int increment)
        {
            gameTypeIndex += increment;
            gameTypeIndex = (gameTypeIndex % gameTypes.Count + gameTypes.Count) % gameTypes.Count;
            gameType = gameTypes[gameTypeIndex];
            ApplyAdventureType();
        }

        /// <summary>
        /// Maps the current type to a localized adventure title, and unmatched types give an empty
        /// string. The title goes to the shared text and to both subclass hooks, which do nothing
        /// unless overridden.
        /// </summary>
        private void ApplyAdventureType()
        {
            string name;
            if (gameType == LevelSequence.GameType.ElvenQueen)
                name = Singleton<Locale>.Instance.GetString("Lore/adventure/blackSarcophagus/title");
            else if (gameType == LevelSequence.GameType.RatKing)
                name = Singleton<Locale>.Instance.GetString("Lore/adventure/ratKing/title");
            else if (gameType == LevelSequence.GameType.Forest)
                name = Singleton<Locale>.Instance.GetString("Lore/adventure/rootsOfEvil/title");
            else if (gameType == LevelSequence.GameType.Desert)
                name = Singleton<Locale>.Instance.GetString("Lore/adventure/CurseofTheSerpent/title");
            else if (gameType == LevelSequence.GameType.Any)
                name = Singleton<Locale>.Instance.GetString("Ui/adventureSelect/any");
            else if (gameType == LevelSequence.GameType.Town)
                name = Singleton<Locale>.Instance.GetString("Lore/adventure/MadElvenKing/title");
            else
                name = "";

            winScreenViewBase.adventureText.text = name;
            UpdateAdventureNameText(name);
            UpdateAdventureGameType(gameType);
        }

        protected virtual void UpdateAdventureNameText(string text)
        {
            //postgame doesn't have adventure name yet
        }

        protected virtual void UpdateAdventureGameType(LevelSequence.GameType gameType)
        {
            //override in ppvp post game
        }

        /// <summary>
        /// Keeps the extra-player count within 0 to 3 with wraparound, so 0 stepped down becomes 3.
        /// It shows the count plus one as the party size and stores the count in the state machine.
        /// </summary>
        protected void UpdateSkirmishPlayers(int increment)
        {
            skirmishExtraPlayers += increment;
            skirmishExtraPlayers = (skirmishExtraPlayers % 4 + 4) % 4;
            UpdateSkirmishPlayersCountText(skirmishExtraPlayers + 1);
            gameContext.gameStateMachine.singlePlayerPieces = skirmishExtraPlayers;

            // Update hero display
            if (skirmishExtraPlayers < 1)
                winScreenViewBase.SetselectedHero2Text("");
            else
                UpdateHeroSelect(2, 0);

            if (skirmishExtraPlayers < 2)
                winScreenViewBase.SetselectedHero3Text("");
            else
                UpdateHeroSelect(3, 0);

            if (skirmishExtraPlayers < 3)
                winScreenViewBase.SetselectedHero4Text("");
            else
                UpdateHeroSelect(4, 0);
        }

        /// <summary>
        /// Option 0 is Random and option i maps to heroList[i - 1]. Each row keeps its own index,
        /// wrapped over count + 1 options. With 4 heroes there are 5 options, so stepping down from
        /// 0 lands on 4, the last hero. Any hero number other than 2 or 3 updates row 4.
        /// </summary>
        protected void UpdateHeroSelect(int hero, int increment)
        {
            List<BoardPieceId> heroList = MotherbrainGlobalVars.GetAllHeroBoardPieceIds();
            int optionCount = heroList.Count + 1;
            string[] options = new string[optionCount];
            options[0] =
                Singleton<Locale>.Instance.GetString("Ui/mainMenu/play/settings/pieceSettingRandom"); // Random options first
            for (int i = 0; i < heroList.Count; i++)
                options[i + 1] = MotherbrainLocalization.GetHeroTitle(heroList[i]);

            if (hero == 2)
            {
                heroTwoIndex += increment;
                heroTwoIndex = (heroTwoIndex % optionCount + optionCount) % optionCount;
                winScreenViewBase.SetselectedHero2Text(options[heroTwoIndex]);
                // Random stores a default-constructed selection, and any other option builds one
                // from the chosen hero. Rows 3 and 4 below follow the same rule.
                gameContext.gameStateMachine.singlePlayerHero2 =
                    (heroTwoIndex == 0) ? new() : new(heroList[heroTwoIndex - 1]);
            }
            else if (hero == 3)
            {
                heroThreeIndex += increment;
                heroThreeIndex = (heroThreeIndex % optionCount + optionCount) % optionCount;
                winScreenViewBase.SetselectedHero3Text(options[heroThreeIndex]);
                gameContext.gameStateMachine.singlePlayerHero3 =
                    (heroThreeIndex == 0) ? new() : new(heroList[heroThreeIndex - 1]);
            }
            else
            {
                heroFourIndex += increment;
                heroFourIndex = (heroFourIndex % optionCount + optionCount) % optionCount;
                winScreenViewBase.SetselectedHero4Text(options[heroFourIndex]);

                gameContext.gameStateMachine.singlePlayerHero4 =
                    (heroFourIndex == 0) ? new() : new(heroList[heroFourIndex - 1]);
            }
        }

        /// <summary>
        /// Unbinds play-again and main-menu first, so repeated clicks cannot queue further
        /// play-again requests. It then sends the request through the serializable event queue and
        /// deletes the active save.
        /// </summary>
        protected virtual void OnPlayAgainClicked(){
            winScreenViewBase.playAgainButtonClick?.AssignClickCallback(null);
            winScreenViewBase.mainMenuButtonClick?.AssignClickCallback(null);
            gameContext.serializableEventQueue.SendEventRequest(SerializableEvent.CreatePlayAgain());
            SaveGameManager.instance.DeleteActiveSave();
        }

        /// <summary>
        /// The host path does the same as a regular play-again unless a subclass overrides it.
        /// </summary>
        protected virtual void OnHostPlayAgainClicked(){
            OnPlayAgainClicked();
        }

        public virtual void OnHostConfirmedPlayAgain() { }

        public virtual void OnOtherPlayerDisconnected() { }

        /// <summary>
        /// Unbinds the buttons and hides the screen before leaving the room.
        /// </summary>
        protected virtual void OnQuitGameClicked()
        {
            winScreenViewBase.playAgainButtonClick?.AssignClickCallback(null);
            winScreenViewBase.mainMenuButtonClick?.AssignClickCallback(null);
            HidePostGameUI();
            gameContext.gameStateMachine.LeaveRoom(true);
        }

        protected virtual void UpdateSkirmishPlayersCountText(int playerCount){
            winScreenViewBase.skirmishPlayersText.text = playerCount.ToString();
        }

        protected virtual void EnablePlayAgainView(bool enable){
            winScreenViewBase.playAgainScreen.SetActive(enable);
        }

        protected virtual void EnableSkirmishSettingsView(bool enable){
            winScreenViewBase.skirmishSettings.SetActive(enable);
        }

        /// <summary>
        /// Null-conditional calls let a view leave out any button. Passing false clears every
        /// callback that true sets, and HidePostGameUI relies on this.
        /// </summary>
        protected virtual void AssignButtonCallbacks(bool assign)
        {
            if (assign)
            {
                winScreenViewBase.showPlayAgainButtonClick?.AssignClickCallback(() => EnablePlayAgainView(true));
                winScreenViewBase.playAgainButtonClick?.AssignClickCallback(OnPlayAgainClicked);
                winScreenViewBase.mainMenuButtonClick?.AssignClickCallback(OnQuitGameClicked);
                winScreenViewBase.skirmishPlayersDownButtonClick?.AssignClickCallback(() => UpdateSkirmishPlayers(-1));
                winScreenViewBase.skirmishPlayersUpButtonClick?.AssignClickCallback(() => UpdateSkirmishPlayers(1));
                winScreenViewBase.adventureDownButtonClick?.AssignClickCallback(() => UpdateAdventureType(-1));
                winScreenViewBase.adventureUpButtonClick?.AssignClickCallback(() => UpdateAdventureType(1));
                winScreenViewBase.hero2DownButtonClick?.AssignClickCallback(() => UpdateHeroSelect(2, -1));
                winScreenViewBase.hero2UpButtonClick?.AssignClickCallback(() => UpdateHeroSelect(2, 1));
                winScreenViewBase.hero3DownButtonClick?.AssignClickCallback(() => UpdateHeroSelect(3, -1));
                winScreenViewBase.hero3UpButtonClick?.AssignClickCallback(() => UpdateHeroSelect(3, 1));
                winScreenViewBase.hero4DownButtonClick?.AssignClickCallback(() => UpdateHeroSelect(4, -1));
                winScreenViewBase.hero4UpButtonClick?.AssignClickCallback(() => UpdateHeroSelect(4, 1));
            }
            else
            {
                winScreenViewBase.showPlayAgainButtonClick?.AssignClickCallback(null);
                winScreenViewBase.playAgainButtonClick?.AssignClickCallback(null);
                winScreenViewBase.mainMenuButtonClick?.AssignClickCallback(null);
                winScreenViewBase.skirmishPlayersDownButtonClick?.AssignClickCallback(null);
                winScreenViewBase.skirmishPlayersUpButtonClick?.AssignClickCallback(null);
                winScreenViewBase.adventureDownButtonClick?.AssignClickCallback(null);
                winScreenViewBase.adventureUpButtonClick?.AssignClickCallback(null);
                winScreenViewBase.hero2DownButtonClick?.AssignClickCallback(null);
                winScreenViewBase.hero2UpButtonClick?.AssignClickCallback(null);
                winScreenViewBase.hero3DownButtonClick?.AssignClickCallback(null);
                winScreenViewBase.hero3UpButtonClick?.AssignClickCallback(null);
                winScreenViewBase.hero4DownButtonClick?.AssignClickCallback(null);
                winScreenViewBase.hero4UpButtonClick?.AssignClickCallback(null);
            }
        }

        /// <summary>
        /// For each connected player with a known slot, every non-None piece gets a podium at the
        /// grouped display slot for that player slot and piece index. Skirmish labels the podium
        /// with the localized piece name, other modes with the player's nickname. The color comes
        /// from the slot and the piece index.
        /// </summary>
        protected void UpdatePodiumInformation(bool gameWasWon)
        {
            var connectedPlayerIDs = PlayerHub.GetConnectedPlayerIds();
            for (int i = 0; i < connectedPlayerIDs.Count; i++)
            {
                PlayerId playerId = connectedPlayerIDs[i];
                int playerSlot = PlayerHub.GetSlotForPlayer(playerId);
                if (playerSlot != -1) //Host was not connected to us..?
                {
                    // Get player data
                    string playerNickname = PlayerHub.GetFilteredPlayerNickName(playerId);
                    var playerPieces = PlayerHub.GetPlayerBoardPieces(playerId);
                    for (int pieceIndex = 0; pieceIndex < playerPieces.Count; pieceIndex++)
                    {
                        BoardPieceId playerBoardPieces = playerPieces[pieceIndex];
                        if (playerBoardPieces == BoardPieceId.None)
                            continue;

                        int podiumSlot = PlayerHub.GetGroupedDisplaySlotForPlayerPiece(playerSlot, pieceIndex);

                        // Get the display name for the gameobject
                        var pieceName = GameHub.GameModeSkirmish ? PieceDataUtil.GetLocalizedPieceNameById(playerBoardPieces, gameContext.gameDataAPI) : playerNickname;

                        // Setup the color for the self player
                        Color playerColor = CommonRegistry.Instance.colorConfigs.GetColorForPlayerSlot(playerSlot, pieceIndex);
                        SetupPodium(playerBoardPieces, playerId, pieceName, playerColor, podiumSlot, gameWasWon);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the podium info from the piece's hero title, the label and color passed in, and
        /// the prefab the view returns for the piece, then places it at the given slot.
        /// </summary>
        private void SetupPodium(BoardPieceId playerPieceID, PlayerId playerID, string nickname, Color playerColor, int podiumSlot, bool gameWasWon)
        {
            if (playerPieceID == BoardPieceId.None)
            {
                return;
            }
            GameObject playerPiecePrefab = winScreenViewBase.GetPieceGameObject(playerPieceID);
            // Do not setup podium if it's a piece that doesn't exist
            WinScreenPodium.PodiumInfo podiumInfo;
            podiumInfo = new WinScreenPodium.PodiumInfo()
            {
                pieceName = MotherbrainLocalization.GetHeroTitle(playerPieceID),
                pieceId = playerPieceID,
                playerName = nickname,
                prefab = playerPiecePrefab,
                playerColor = playerColor,
                gameWasWon = gameWasWon,
                playerID = playerID
            };

            // Setup podium for the player
            winScreenViewBase.SetPodium(podiumSlot, podiumInfo);
        }

        /// <summary>
        /// Clears podium indices 0 through PlayerHub.MaxSlot - 1.
        /// </summary>
        public void ClearPodiums()
        {
            for (int playerIndex = 0; playerIndex < PlayerHub.MaxSlot; playerIndex++)
            {
                winScreenViewBase.ClearPodium(playerIndex);
            }
        }

        
        
        public virtual void RefreshPartyDisplay(bool forceInstantUpdate = false){
            //override in ppvp and skirmish controllers
        }

        protected void Log(string msg)
        {
        }

        /// <summary>
        /// Prefixes each message with the runtime type name, so errors name the concrete subclass.
        /// </summary>
        protected void LogError(string msg)
        {
            RG.LogError($"{this.GetType().Name} - {msg}");
        }
    }
}
