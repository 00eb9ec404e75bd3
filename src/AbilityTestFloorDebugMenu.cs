/*
 * Draws a debug panel with Unity's immediate-mode OnGUI. From it a tester can add abilities to the
 * local player's active piece, spawn board pieces at the spawn ball's tile, start a single level,
 * force dice outcomes, change the time scale and drive the event recorder. Only the first instance
 * survives, and it persists across scene loads. Start builds the sorted spell and piece arrays and
 * the grouped piece lists, Update fills the level names once the static gameContext has a level
 * sequence, and OnGUI redraws every control on each GUI event with at most one submenu open.
 * Submenu entries are placed by MakeButtonList, which wraps them into fixed-height columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Boardgame;
using Boardgame.Board;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.BoardgameActions;
using Boardgame.Data;
using Boardgame.SerializableEvents;
using Photon.Pun;
using Prototyping;
using UnityEngine;

public class AbilityTestFloorDebugMenu : MonoBehaviourPun {
    
    /// <summary>
    /// Selects which submenu OnGUI draws below the menu buttons; None draws none of them.
    /// </summary>
    private enum SubMenu {
        None,
        Spells,
        Pieces,
        PiecesByAdventure,
        Levels

    }

    /// <summary>
    /// Top edge of the submenu columns, below the menu buttons, whose two stacked rows are 35 px
    /// each and so end at 70.
    /// </summary>
    private int groupStartY = 90;
    private int buttonWidth = 135;
    private int buttonHeight = 25;
    private int maxSpellRows = 24;
    /// <summary>
    /// Column height used by MakeButtonList: after 15 entries it moves to the next column and
    /// starts again at the top.
    /// </summary>
    private int maxSubMenuButtonRows = 15;


    /// <summary>
    /// Stays empty until Update fills it, and that empty length is also what triggers the one-time
    /// fill.
    /// </summary>
    private string[] levelSceneNames = new string[] {};
    /// <summary>
    /// Hidden from the Pieces A-Z list only. Every id here except None also appears in one of the
    /// by-book lists, so those pieces can still be spawned from there.
    /// </summary>
    private DataKeys.BoardPieceId[] excludeFromMenu = new DataKeys.BoardPieceId[]
    {
        DataKeys.BoardPieceId.Door1x1Tile, DataKeys.BoardPieceId.Door1x2Tile, DataKeys.BoardPieceId.Door1x3Tile,
        DataKeys.BoardPieceId.None, DataKeys.BoardPieceId.LevelEntrance, DataKeys.BoardPieceId.LevelExit,
        DataKeys.BoardPieceId.MagicWall, DataKeys.BoardPieceId.Lure, DataKeys.BoardPieceId.Seeker,
        DataKeys.BoardPieceId.SwordOfAvalon, DataKeys.BoardPieceId.EyeOfAvalon,
        DataKeys.BoardPieceId.HeroGuardian, DataKeys.BoardPieceId.HeroHunter, DataKeys.BoardPieceId.HeroRogue,
        DataKeys.BoardPieceId.HeroSorcerer, DataKeys.BoardPieceId.HeroBard, DataKeys.BoardPieceId.HeroWarlock,
    };
    
    /// <summary>
    /// Shared by all instances and set by the first Awake, so any later copy destroys itself.
    /// </summary>
    private static bool isSpawned;

    /// <summary>
    /// Assigned from outside this class. Update, OnGUI and the spawn callbacks dereference it
    /// without a null check, so it must be set before this component starts updating.
    /// </summary>
    public static GameContext gameContext;

    private int groupStartX;
    /// <summary>
    /// Keeps the utility buttons right of the menu buttons while leaving room for four 140 px
    /// columns. At width 1920 the result is min(960, 1920-560)=960, and max(960, 420) leaves it at
    /// 960. At width 800 the min gives 240, which the max raises to 420.
    /// </summary>
    private int utilGroupStartX
    {
        get => Math.Max(Math.Min(Screen.width/2, Screen.width - (buttonWidth + 5) * 4), (buttonWidth + 5) * 3);
    }
    private int utilGroupStartY;
    private DataKeys.AbilityKey[] spells;
    /// <summary>
    /// Every BoardPieceId except those in excludeFromMenu, sorted by name; the Pieces A-Z submenu
    /// lists it.
    /// </summary>
    private DataKeys.BoardPieceId[] boardPieces;
    /// <summary>
    /// Found once in Start; GetPieceSpawnPosition reads the spawn ball through it.
    /// </summary>
    private DebugBallController debugBallController;

    /// <summary>
    /// Lists for the Pieces By Book submenu. Each one starts with None, so MakeButtonList puts the
    /// group's title label in that first slot instead of a button.
    /// </summary>
    private DataKeys.BoardPieceId[] boardPiecesBlackSarchofagus;
    private DataKeys.BoardPieceId[] boardPiecesRatKing;
    private DataKeys.BoardPieceId[] boardPiecesForest;
    private DataKeys.BoardPieceId[] boardPiecesDesert;
    private DataKeys.BoardPieceId[] boardPiecesMisc;
    private DataKeys.BoardPieceId[] boardPiecesOutdated;
    private DataKeys.BoardPieceId[] boardPiecesHeroes;
    
    /// <summary>
    /// The open submenu. Each menu button toggles it between its own value and None.
    /// </summary>
    private SubMenu showSubMenuButtons;
    private bool show;


    private void Awake()
    {
        // Single-instance guard: a second copy, for example from reloading a scene that contains
        // one, removes itself before it can draw a second menu.
        if (isSpawned)
        {
            Destroy(gameObject);
            return;
        }
        isSpawned = true;
        DontDestroyOnLoad(gameObject);
    }

    private void Start()
    {
        // All ability keys, sorted by their names so the Spells columns read alphabetically.
        spells = (DataKeys.AbilityKey[])Enum.GetValues(typeof(DataKeys.AbilityKey));
        spells = spells.OrderBy(enm => enm.ToString()).ToArray();
        
        boardPieces = (DataKeys.BoardPieceId[])Enum.GetValues(typeof(DataKeys.BoardPieceId));
        // Except is a set operation, so as well as removing the excluded ids it also drops any
        // value that repeats.
        boardPieces = boardPieces.Except(excludeFromMenu).ToArray();
        boardPieces = boardPieces.OrderBy(enm => enm.ToString()).ToArray();
        
        debugBallController = FindObjectOfType<DebugBallController>();
        
        // Must run before OnGUI can show the Pieces By Book submenu, which reads these arrays.
        SetupBoardPiecesByBook();
    }

    /// <summary>
    /// Store a list of the pieces which appear wherein: Black Sarchofagus, Realm of The Rat King, Roots of Evil, Desert, Misc, Heroes, and Outdated.
    /// </summary>
    private void SetupBoardPiecesByBook()
    {
        // Black Sarchofagus

        boardPiecesBlackSarchofagus = new DataKeys.BoardPieceId[]
        {
            DataKeys.BoardPieceId.None,
            DataKeys.BoardPieceId.Rat,
            DataKeys.BoardPieceId.RatNest,
            DataKeys.BoardPieceId.ScabRat,
            DataKeys.BoardPieceId.GoblinFighter,
            DataKeys.BoardPieceId.GoblinRanger,
            DataKeys.BoardPieceId.GoblinChieftan,
            DataKeys.BoardPieceId.GoblinMadUn,
            DataKeys.BoardPieceId.ElvenSkirmisher,
            DataKeys.BoardPieceId.ElvenArcher,
            DataKeys.BoardPieceId.ElvenPriest,
            DataKeys.BoardPieceId.ElvenCultist,
            DataKeys.BoardPieceId.ElvenMystic,
            DataKeys.BoardPieceId.ElvenHound,
            DataKeys.BoardPieceId.ElvenMarauder,
            DataKeys.BoardPieceId.FireElemental,
            DataKeys.BoardPieceId.IceElemental,
            DataKeys.BoardPieceId.GiantSpider,
            DataKeys.BoardPieceId.Spider,
            DataKeys.BoardPieceId.SpiderEgg,
            DataKeys.BoardPieceId.Slimeling,
            DataKeys.BoardPieceId.GiantSlime,
            DataKeys.BoardPieceId.Cavetroll,
            DataKeys.BoardPieceId.SilentSentinel,
            DataKeys.BoardPieceId.TheUnheard,
            DataKeys.BoardPieceId.TheUnspoken,
            DataKeys.BoardPieceId.TheUnseen,
            DataKeys.BoardPieceId.ElvenQueen,
        };
        
        // Rat King
        
        boardPiecesRatKing = new DataKeys.BoardPieceId[]
        {
            DataKeys.BoardPieceId.None,
            DataKeys.BoardPieceId.SporeFungus,
            DataKeys.BoardPieceId.Bandit,
            DataKeys.BoardPieceId.Thug,
            DataKeys.BoardPieceId.Gorgon,
            DataKeys.BoardPieceId.RatKing,
        };
        
        // Forest
        
        boardPiecesForest = new DataKeys.BoardPieceId[]
        {
            DataKeys.BoardPieceId.None,
            DataKeys.BoardPieceId.DruidArcher,
            DataKeys.BoardPieceId.DruidHoundMaster,
            DataKeys.BoardPieceId.RootHound,
            DataKeys.BoardPieceId.RootBeast,
            DataKeys.BoardPieceId.Sigataur,
            DataKeys.BoardPieceId.Brookmare,
            DataKeys.BoardPieceId.MotherCy,
            DataKeys.BoardPieceId.RootLord,
            DataKeys.BoardPieceId.RootVine,
            DataKeys.BoardPieceId.RootCreeper,
        };
        
        // Desert
        
        boardPiecesDesert = new DataKeys.BoardPieceId[]
        {
            DataKeys.BoardPieceId.None,
            DataKeys.BoardPieceId.SandScorpion,
            DataKeys.BoardPieceId.JeweledScarab,
            DataKeys.BoardPieceId.GeneralRonthian,
            DataKeys.BoardPieceId.EnemyTurret,
            DataKeys.BoardPieceId.ReptileArcher,
            DataKeys.BoardPieceId.ReptileMutantWizard,
            DataKeys.BoardPieceId.ServantOfAlfaragh,
            DataKeys.BoardPieceId.BigBoiMutant,
            DataKeys.BoardPieceId.WizardBoss,
            DataKeys.BoardPieceId.SnakeBoss,
            DataKeys.BoardPieceId.SnakeTailBoss,
            DataKeys.BoardPieceId.SmallCorruption,
            DataKeys.BoardPieceId.LargeCorruption,
            DataKeys.BoardPieceId.EmptySandPile,
            DataKeys.BoardPieceId.GoldSandPile,
            DataKeys.BoardPieceId.ScarabSandPile,
            DataKeys.BoardPieceId.ScorpionSandPile,
        };
        
        // Misc
        
        boardPiecesMisc = new DataKeys.BoardPieceId[]
        {
            DataKeys.BoardPieceId.None,
            DataKeys.BoardPieceId.GoldPile,
            DataKeys.BoardPieceId.OilLamp,
            DataKeys.BoardPieceId.GasLamp,
            DataKeys.BoardPieceId.IceLamp,
            DataKeys.BoardPieceId.VortexLamp,
            DataKeys.BoardPieceId.Barricade,
            DataKeys.BoardPieceId.Torch,
            DataKeys.BoardPieceId.EyeOfAvalon,
            DataKeys.BoardPieceId.SwordOfAvalon,
            DataKeys.BoardPieceId.ProximityMine,
            DataKeys.BoardPieceId.SmiteWard,
            DataKeys.BoardPieceId.HealingBeacon,
            DataKeys.BoardPieceId.Lure,
            DataKeys.BoardPieceId.Verochka,
            DataKeys.BoardPieceId.MagicWall,
            DataKeys.BoardPieceId.Tornado,
            DataKeys.BoardPieceId.Portal,
            DataKeys.BoardPieceId.GuidingLight,
            DataKeys.BoardPieceId.WarlockMinion,
            DataKeys.BoardPieceId.Ralma,
            DataKeys.BoardPieceId.MerchantDesert,
            DataKeys.BoardPieceId.AltarOfBlessing,
            DataKeys.BoardPieceId.TreasureChest,
            DataKeys.BoardPieceId.TreasureChestGold,
            DataKeys.BoardPieceId.PotionStand,
            DataKeys.BoardPieceId.Door1x1Tile,
            DataKeys.BoardPieceId.Door1x2Tile,
            DataKeys.BoardPieceId.Door1x3Tile,
            DataKeys.BoardPieceId.LevelEntrance,
            DataKeys.BoardPieceId.LevelEntranceForestPortal,
            DataKeys.BoardPieceId.LevelExit,
            DataKeys.BoardPieceId.LevelExitForestPortal,
            DataKeys.BoardPieceId.EndLevelChest,
            DataKeys.BoardPieceId.ForestEndLevelChest,
            DataKeys.BoardPieceId.LevelExitDesert,
            DataKeys.BoardPieceId.LevelEntranceDesert,
            DataKeys.BoardPieceId.OnboardingRat,
        };
        
        // Heroes
        
        boardPiecesHeroes = new DataKeys.BoardPieceId[]
        {
            DataKeys.BoardPieceId.None,
            DataKeys.BoardPieceId.HeroGuardian,
            DataKeys.BoardPieceId.HeroHunter,
            DataKeys.BoardPieceId.HeroRogue,
            DataKeys.BoardPieceId.HeroSorcerer,
            DataKeys.BoardPieceId.HeroBard,
            DataKeys.BoardPieceId.HeroWarlock,
            DataKeys.BoardPieceId.SubHeroRatOverseer,
        };
        
        // Outdated
        
        boardPiecesOutdated = new DataKeys.BoardPieceId[]
        {
            DataKeys.BoardPieceId.None,
            DataKeys.BoardPieceId.PoisonousRat,
            DataKeys.BoardPieceId.Seeker,
            DataKeys.BoardPieceId.CavetrollBoss,
            DataKeys.BoardPieceId.Mimic,
            DataKeys.BoardPieceId.ChestGoblin,
            DataKeys.BoardPieceId.EarthElemental,
            DataKeys.BoardPieceId.LocustSwarmCloud,
            DataKeys.BoardPieceId.Wyvern,
            DataKeys.BoardPieceId.RootMage,
            DataKeys.BoardPieceId.RootGolem,
            DataKeys.BoardPieceId.KillerBee,
            DataKeys.BoardPieceId.KillerBeeHive,
            DataKeys.BoardPieceId.CultMemberElder,
            DataKeys.BoardPieceId.BotBoxHead,
            DataKeys.BoardPieceId.HeroBot,
        };
    }
    
    private void Update()
    {
        // Checked every frame, but the list is built only once: once the array is non-empty the
        // condition stays false.
        if (gameContext.levelSequenceConfiguration != null && levelSceneNames.Length == 0)
        {
            // Takes each level definition's scene name, adds AbilityTestFloor and sorts the whole
            // list alphabetically, so the test floor lands in name order rather than first.
            levelSceneNames = gameContext.levelSequenceConfiguration.levelDefinitionsList.Select(levelDef => levelDef.sceneName).Prepend("AbilityTestFloor").OrderBy(str => str).ToArray();
        }
    }

    /// <summary>
    /// Unity can call this several times per frame, and every control is laid out again on each
    /// call. GUI.Button returns true only during the event in which it was clicked.
    /// </summary>
    private void OnGUI()
    {
        // Each of the four menu buttons is a toggle: clicking the open submenu's button closes it,
        // and clicking another one switches to that submenu.
        if (GUI.Button(new Rect(0, 0, buttonWidth, buttonHeight + 10), "Spells"))
        {
            showSubMenuButtons = showSubMenuButtons == SubMenu.Spells ? SubMenu.None : SubMenu.Spells;
        }
        
        if (GUI.Button(new Rect(buttonWidth + 5, 0, buttonWidth, buttonHeight + 10), "Pieces A-Z"))
        {
            showSubMenuButtons = showSubMenuButtons == SubMenu.Pieces ? SubMenu.None : SubMenu.Pieces;
        }
        
        // Stacked directly under Pieces A-Z, one 35 px button height lower.
        if (GUI.Button(new Rect(buttonWidth + 5, buttonHeight + 10, buttonWidth, buttonHeight + 10), "Pieces By Book"))
        {
            showSubMenuButtons = showSubMenuButtons == SubMenu.PiecesByAdventure ? SubMenu.None : SubMenu.PiecesByAdventure;
        }
        
        if (GUI.Button(new Rect((buttonWidth + 5) * 2, 0, buttonWidth, buttonHeight + 10), "Levels"))
        {
            showSubMenuButtons = showSubMenuButtons == SubMenu.Levels ? SubMenu.None : SubMenu.Levels;
        }
        
        // Utility buttons are stepped by buttonWidth with no gap between them, in rows 40 px
        // apart, starting at utilGroupStartX.
        if (GUI.Button(new Rect(utilGroupStartX, utilGroupStartY, buttonWidth, buttonHeight + 10), "Infinite Moves"))
        {
            // Sets 9999 action points per turn on the local player's active piece by writing
            // ActionPointsPerTurn through reflection by name. A rename of that property would show
            // up only at runtime, not at compile time.
            Piece activePiece = gameContext.pieceAndTurnController.GetActivePieceForPlayer(PlayerHub.MyPlayerID);
            activePiece.GetType().GetProperty("ActionPointsPerTurn").SetValue(activePiece, 9999);
            Debug.Log("Actionpoints set to " + activePiece.ActionPointsPerTurn);
        }
        
        if (GUI.Button(new Rect(utilGroupStartX + buttonWidth, utilGroupStartY, buttonWidth, buttonHeight + 10), "Clear Cardhand"))
        {
            Piece activePiece = gameContext.pieceAndTurnController.GetActivePieceForPlayer(PlayerHub.MyPlayerID);

            // Calls TryConsumeAbility for each item's ability key in the active piece's inventory.
            foreach (var item in activePiece.inventory.Items)
            {
                activePiece.inventory.TryConsumeAbility(item.abilityKey);
            }
        }
        
        if (GUI.Button(new Rect(utilGroupStartX + buttonWidth * 2, utilGroupStartY, buttonWidth, buttonHeight + 10), "KillAllEnemies"))
        {
            // Sends a Photon RPC on the shared photon view asking every client to run
            // killAllEnemies, with the local player's actor number passed along.
            gameContext.photonView.RPC("RPCExecuteCommand", RpcTarget.All, "killAllEnemies", PhotonNetwork.LocalPlayer.ActorNumber);
        }

        // Shows the current time scale to two decimals above the slider.
        GUI.Label(new Rect(utilGroupStartX + buttonWidth * 3 + 20, utilGroupStartY, buttonWidth, buttonHeight), "Time scale: " + Time.timeScale.ToString("0.00"));
        // The slider covers 0.1 to 4 and writes Time.timeScale directly on every GUI call.
        Time.timeScale = GUI.HorizontalSlider(new Rect(utilGroupStartX + buttonWidth * 3, utilGroupStartY + buttonHeight - 5, buttonWidth, buttonHeight + 10), Time.timeScale, .1f, 4f);
        
        // Row 2
        int row2Y = utilGroupStartY + buttonHeight + 15;
        
        // Each of the three dice buttons passes its outcome to DebugResolveDice with useFakeThrow
        // set to false.
        if (GUI.Button(new Rect(utilGroupStartX, row2Y, buttonWidth, buttonHeight + 10), "Always crit!"))
        {
            SerializableEventQueue.GetInstance().DebugResolveDice(Dice.Outcome.Crit, useFakeThrow: false);
        }
        
        if (GUI.Button(new Rect(utilGroupStartX + buttonWidth, row2Y, buttonWidth, buttonHeight + 10), "Always hit"))
        {
            SerializableEventQueue.GetInstance().DebugResolveDice(Dice.Outcome.Hit, useFakeThrow: false);
        }
        
        if (GUI.Button(new Rect(utilGroupStartX + buttonWidth * 2, row2Y, buttonWidth, buttonHeight + 10), "Always miss"))
        {
            SerializableEventQueue.GetInstance().DebugResolveDice(Dice.Outcome.Miss, useFakeThrow: false);
        }

        if (GUI.Button(new Rect(utilGroupStartX + buttonWidth * 3, row2Y, buttonWidth, buttonHeight + 10), "Reload abilities"))
        {
            AbilityFactory.Rebuild();
        }

        // Row 3

        int row3Y = utilGroupStartY + 2 * (buttonHeight + 15);

        // Because && short-circuits, each recorder button is only drawn, and so only clickable, in
        // the state it applies to: Resume while replaying, Replay when recording data exists,
        // Record while the recorder is turned off.
        if (SerializableEventQueue.GetInstance().Recorder.IsReplaying && GUI.Button(new Rect(utilGroupStartX + buttonWidth, row3Y, buttonWidth, buttonHeight + 10), "Resume"))
        {
            SerializableEventQueue.GetInstance().Recorder.Resume();
        }

        if (SerializableEventQueue.GetInstance().Recorder.HasRecordingData && GUI.Button(new Rect(utilGroupStartX + buttonWidth*2, row3Y, buttonWidth, buttonHeight + 10), "Replay"))
        {
            SerializableEventQueue.GetInstance().Recorder.StartReplaying();
        }

        if (SerializableEventQueue.GetInstance().Recorder.IsTurnedOff && GUI.Button(new Rect(utilGroupStartX + buttonWidth*3, row3Y, buttonWidth, buttonHeight + 10), "Record"))
        {
            SerializableEventQueue.GetInstance().Recorder.StartRecording();
        }
        
        // Row 4

        int row4Y = utilGroupStartY + 3 * (buttonHeight + 15);

        // Save, Load and Step Replay are drawn whatever state the recorder is in.
        if (GUI.Button(new Rect(utilGroupStartX + buttonWidth*2, row4Y, buttonWidth, buttonHeight + 10), "Save"))
        {
            SerializableEventQueue.GetInstance().Recorder.SaveRecording();
        }

        if (GUI.Button(new Rect(utilGroupStartX + buttonWidth*3, row4Y, buttonWidth, buttonHeight + 10), "Load"))
        {
            SerializableEventQueue.GetInstance().Recorder.LoadRecording();
        }

        // Each click replays a single recorded event through ReplayOneEvent.
        if (GUI.Button(new Rect(utilGroupStartX + buttonWidth, row4Y, buttonWidth, buttonHeight + 10), "Step Replay"))
        {
            SerializableEventQueue.GetInstance().Recorder.ReplayOneEvent();
        }
        
        // SUBMENUS
        
        if (showSubMenuButtons == SubMenu.Spells)
        {
            // Clicking a spell adds it to the local player's active piece, passing false for both
            // flags and MotherTracker context None.
            MakeButtonList(spells, (spell) =>
            {
                gameContext.pieceAndTurnController.GetActivePieceForPlayer(PlayerHub.MyPlayerID).TryAddAbilityToInventory(spell, false, false, MotherTracker.Context.None);
                Debug.Log($"{spell} added to inventory");
            });
        }

        if (showSubMenuButtons == SubMenu.Pieces)
        {
            // Clicking a piece spawns it near the spawn ball. A transient board state is built for
            // the tile search, lamps get Team.None and every other piece Team.Two, and the spawn
            // is sent as an event request carrying a newly allocated network id.
            MakeButtonList(boardPieces, (boardPiece) =>
            {
                // currentPiece -1 is passed as the current-piece argument of the simulated state.
                TransientBoardState simulationState = TransientBoardState.CreateTransientBoardState(gameContext.boardModel, gameContext.pieceAndTurnController, currentPiece: -1);

                IntPoint2D pos = GetPieceSpawnPosition();

                Team team = Team.Two;

                if (boardPiece == DataKeys.BoardPieceId.OilLamp || boardPiece == DataKeys.BoardPieceId.GasLamp || boardPiece == DataKeys.BoardPieceId.IceLamp || boardPiece == DataKeys.BoardPieceId.VortexLamp)
                    team = Team.None;

                // The settings are built in order before CreatePieceSpawned wraps them: a free
                // tile is searched for starting from the ball's tile against the simulated state,
                // then the default spawn effect is set, and finally a network id is allocated.
                SerializableEventQueue.GetInstance().SendEventRequest(SerializableEvent.CreatePieceSpawned
                (new PieceSpawnSettings(boardPiece, team)
                    .FindFreeSpawnTile(new TileRect(pos),
                        gameContext.gameDataAPI, ref simulationState, gameContext.boardModel, 5, TransientBoardState.Flag.LevelEntry)
                    .SetDefaultSpawnPoofFX()
                    .SetNetworkId(gameContext.networkController.AllocateNetworkID())));
                
                Debug.Log($"{boardPiece.ToString()}Spawned");
            });
        }

        if (showSubMenuButtons == SubMenu.PiecesByAdventure)
        {
            // Groups are placed left to right. Each call returns its last column and the next
            // group starts two columns later, leaving one empty column. For example, Black
            // Sarchofagus has 28 entries: column 0 takes 15 and column 1 takes 13, so the call
            // returns 1 and Realm of the Rat King starts at column 3.
            int nextGroupStartColumn = 0;
            
            nextGroupStartColumn = CreateMenuButtonsForList(boardPiecesBlackSarchofagus, nextGroupStartColumn, "Black Sarchofagus");

            nextGroupStartColumn = CreateMenuButtonsForList(boardPiecesRatKing, nextGroupStartColumn + 2, "Realm of the Rat King");
            
            nextGroupStartColumn = CreateMenuButtonsForList(boardPiecesForest, nextGroupStartColumn + 2, "Roots of Evil");
            
            nextGroupStartColumn = CreateMenuButtonsForList(boardPiecesDesert, nextGroupStartColumn + 2, "Desert");
            
            nextGroupStartColumn = CreateMenuButtonsForList(boardPiecesMisc, nextGroupStartColumn + 2, "Misc");
            
            nextGroupStartColumn = CreateMenuButtonsForList(boardPiecesHeroes, nextGroupStartColumn + 2, "Heroes");

            // If a group ends exactly at a multiple of 15 entries, the returned column is already
            // the next empty one, so the gap before the following group becomes two columns.
            CreateMenuButtonsForList(boardPiecesOutdated, nextGroupStartColumn + 2, "Outdated");
        }

        if (showSubMenuButtons == SubMenu.Levels)
        {
            // Choosing a level disconnects the local player at once. Then, 0.3 s later, it builds
            // a one-level sequence for that scene and starts an offline game with
            // singlePlayerPieces reset to 0.
            MakeButtonList(levelSceneNames, (levelSceneName) =>
            {
                SerializableEventQueue.DisconnectLocalPlayer(BoardgameActionOnLocalPlayerDisconnect.DisconnectContext.MenuState);
                LeanTween.delayedCall(0.3f, () =>
                {
                    LevelSequence singleLevelSequence = LevelSequenceConfiguration.GetNewSingleLevelSequence(levelSceneName);
                    gameContext.gameStateMachine.singlePlayerPieces = 0;
                    gameContext.gameStateMachine.CreateOfflineGame(singleLevelSequence, null, null, false);
                });
            });
        }
    }

    /// <summary>
    /// Display a sub-menu button for each non-None board piece in a list.
    ///
    /// If a piece is None, designate the beginning of a group instead.
    /// </summary>
    private int CreateMenuButtonsForList(DataKeys.BoardPieceId[] list, int startColumn = 0, string optionalGroupName = "")
    {
        // Uses the same spawn callback as Pieces A-Z but forwards the start column and group name,
        // returning MakeButtonList's last column so the caller can place the next group.
        return MakeButtonList(list, (boardPiece) =>
        {
            TransientBoardState simulationState = TransientBoardState.CreateTransientBoardState(gameContext.boardModel, gameContext.pieceAndTurnController, currentPiece: -1);

            IntPoint2D pos = GetPieceSpawnPosition();

            Team team = Team.Two;

            if (boardPiece == DataKeys.BoardPieceId.OilLamp || boardPiece == DataKeys.BoardPieceId.GasLamp || boardPiece == DataKeys.BoardPieceId.IceLamp || boardPiece == DataKeys.BoardPieceId.VortexLamp)
                team = Team.None;
                
            SerializableEventQueue.GetInstance().SendEventRequest(SerializableEvent.CreatePieceSpawned
                (new PieceSpawnSettings(boardPiece, team)
                    .FindFreeSpawnTile(new TileRect(pos),
                        gameContext.gameDataAPI, ref simulationState, gameContext.boardModel, 5, TransientBoardState.Flag.LevelEntry)
                    .SetDefaultSpawnPoofFX()
                    .SetNetworkId(gameContext.networkController.AllocateNetworkID())));
                
            Debug.Log($"{boardPiece.ToString()}Spawned");
        }, startColumn, optionalGroupName);
    }

    private IntPoint2D GetPieceSpawnPosition()
    {
        // Passes the spawn ball's world position to the board model's GetTileCoordinatesAtLocalPos
        // to get the tile to spawn at.
        return gameContext.boardModel.GetTileCoordinatesAtLocalPos(debugBallController.SpawnBallWorldPos);
    }

    /// <summary>
    /// Return the last column used by the list
    /// </summary>
    private int MakeButtonList<T>(IReadOnlyList<T> list, Action<T> callback, int startColumn = 0, string optionalGroupName = "")
    {
        // x counts columns and y counts rows. The pixel position is the group origin plus these
        // multiplied by the button size, so columns sit flush against each other.
        int x = startColumn;
        int y = 0;
        
        for (var i = 0; i < list.Count; i++)
        {
            // Entries are compared by their ToString, so any value named None becomes a labelled
            // or blank slot instead of a button.
            string name = list[i].ToString();
            
            if (name != "None")
            {
                if (GUI.Button(new Rect(groupStartX + x * buttonWidth,
                    groupStartY + y * buttonHeight, buttonWidth, buttonHeight), name))
                {
                    // The callback runs inside OnGUI, during the click event.
                    callback.Invoke(list[i]);
                }
            }
            // If name is None and a group name is optionally indicated
            else if (optionalGroupName != "")
            {
                // A None entry without a group name leaves an empty slot.
                GUI.Label(new Rect(groupStartX + x * buttonWidth,
                    groupStartY + y * buttonHeight, buttonWidth, buttonHeight), optionalGroupName);
            }

            // y also advances for None entries, so a group's label takes up a full row.
            y++;
            // Wraps after maxSubMenuButtonRows entries: with 15 rows, the 16th entry goes to the
            // top of the next column.
            if (y >= maxSubMenuButtonRows)
            {
                y = 0;
                x += 1;
            }
        }

        // Returns the column holding the last entry. If the last entry exactly filled a column,
        // the wrap has already advanced x, so it returns the next, still empty column.
        return x;
    }
}
