/*
 * Registers developer console commands and carries them out on the local board or across the
 * Photon room. Init must run once with the game context before any command is used. It fills the
 * hero list and the add-piece hint text, then binds each command name to a lambda or a private
 * method. A command works in one of three ways: it changes local state directly, it sends a
 * request through the SerializableEventQueue singleton, or it calls a PunRPC on this object's
 * PhotonView that other clients run, often only the master client. Network results come back
 * through TrySendToPlayer and DisplayCommandResult, and Update watches for a four-button hold that
 * shows or hides DebugTag objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.AI;
using Boardgame.BoardPiece;
using Boardgame.Data;
using Boardgame.PlayerData;
using Fidelity.Telemetry;
using Fidelity.UnityMisc;
using Photon.Pun;
using Photon.Realtime;
using PlayFab;
using Prototyping;
using Prototyping.Logging;
using UnityEngine;
using InputConsole = Prototyping.Logging.InputConsole;
using Object = UnityEngine.Object;
using Player = Photon.Realtime.Player;
using BoardEntities = Boardgame.BoardEntities;
using SerializableEvents = Boardgame.SerializableEvents;
using BoardgameActions = Boardgame.BoardgameActions;
using Cards = Boardgame.Cards;

public class MotherbrainInputConsole : MonoBehaviour
{
    /// <summary>
    /// Static, so every block added by waste50MB stays referenced for the life of the process, even
    /// across scene loads and across instances of this component.
    /// </summary>
    private static List<int[]> debugMemoryWaste; // For testing memory stuff

    /// <summary>
    /// Set by Init. Nearly every command reads it, so no command may run before Init.
    /// </summary>
    Boardgame.GameContext gameContext;

    /// <summary>
    /// Filled once in Init. GetHeroes reads it by 1-based index, and AddPlayerPieceFromBoardPieceId
    /// checks a requested hero against it.
    /// </summary>
    List<DataKeys.BoardPieceId> selectableHeroBoardPieceIds;
    /// <summary>
    /// Built by UpdateAddPlayerPieceDescriptionAndHint before the addPlayerPiece command is
    /// registered. The command receives this text as it is at that moment.
    /// </summary>
    string addPlayerPieceDescription;
    string[] addPlayerPieceHint;

    /// <summary>
    /// Cached lazily by TryFindBallController. It stays null while no DebugBallController exists,
    /// and callers then fall back to other positions.
    /// </summary>
    DebugBallController debugBallController;

    /// <summary>
    /// Holds the four-button state from the previous frame, so Update reacts only on the frame the
    /// full hold begins and not on every held frame.
    /// </summary>
    private bool heldAllButtonsLastFrame = false;

    /// <summary>
    /// Created on first use by DebugPieceAttackTarget and reused afterwards; each call clears it
    /// before drawing.
    /// </summary>
    private EditorDebugDrawing editorDebugDrawing;

    // Create array of strings based on an enum
    string[] EnumToHints<T>() where T : Enum
    {
        // Enum.GetValues returns the values boxed, so each one is compared and added through its
        // name string.
        Array values = Enum.GetValues(typeof(T));
        var hints = new List<string>();
        foreach (var value in values)
        {
            // Skips a member named "invalid" in any letter case, so hints never offer it. Every
            // other name is kept in declaration order; callers sort it themselves when they need
            // that.
            if (value.ToString().ToLower() != "invalid")
                hints.Add(value.ToString());
        }

        return hints.ToArray();
    }

    string[] GetHeroBoardPieceIdsAsStrings()
    {
        // Turns the hero ids into the strings used as the completion hints of the hero command.
        // The order matches selectableHeroBoardPieceIds, so the hint list lines up with the
        // numbered description.
        List<string> strings = new List<string>();
        for (int i = 0; i < selectableHeroBoardPieceIds.Count; i++)
        {
            strings.Add(selectableHeroBoardPieceIds[i].ToString());
        }

        return strings.ToArray();
    }

    void UpdateAddPlayerPieceDescriptionAndHint()
    {
        string description = "Add a new local piece. ";
        string[] boardPieceIdStrings = GetHeroBoardPieceIdsAsStrings();
        // Has one hint per hero. Each hint is the 1-based number the user types to addPlayerPiece,
        // which GetHeroes then turns back into list index number minus one.
        addPlayerPieceHint = new string[boardPieceIdStrings.Length];
        for (int i = 0; i < boardPieceIdStrings.Length; i++)
        {
            // With heroes A and B this builds "Add a new local piece. 1=A, 2=B, " and the hints
            // "1" and "2"; the trailing comma and space are kept.
            description += $"{i + 1}={boardPieceIdStrings[i]}, ";
            addPlayerPieceHint[i] = $"{i + 1}";
        }

        addPlayerPieceDescription = description;
    }

    public void Init(GameStateMachine gameStateMachine, CommonRegistry commonRegistry, Boardgame.GameContext gameContext)
    {
        // The lambdas below capture the gameContext parameter, not the field. Both refer to the
        // same object because the field is set here first.
        this.gameContext = gameContext;
        selectableHeroBoardPieceIds = MotherbrainGlobalVars.GetAllHeroBoardPieceIds();

        // Must run before the addPlayerPiece registration further down, which passes the
        // description and hint values that exist at that point.
        UpdateAddPlayerPieceDescriptionAndHint();

        #region ### DIRECTOR ###

        InputConsole.AddCommand("directorstandby", () =>
        {
            gameContext.aiDirector2.DEBUGONLY_getController()
                .DEBUGCOMMAND_ToggleStandby(gameContext.aiDirector2.DEBUGONLY_getDirectorContext());
        }, "Make the AIDirector stop spawning new enemies");
        // Takes an integer number of PowerIndex points and passes it with the director context to
        // the challenge command; no hint list is given.
        InputConsole.AddCommand("challenge", (i) =>
            {
                gameContext.aiDirector2.DEBUGONLY_getController()
                    .DEBUGCOMMAND_Challenge(gameContext.aiDirector2.DEBUGONLY_getDirectorContext(), i);
            }, "Make the AIDirector spawn a certain number of PowerIndex Points worth of enemies.",
            null);

        #endregion

        #region ### DEBUG PIECE STATS ###

        InputConsole.AddCommand("DebugStats", (int pieceId) =>
        {
            // Looks up the piece by its network id. An unknown id gives whatever GetPiece returns,
            // and DebugStats is then called on that result.
            Piece piece = gameContext.pieceAndTurnController.GetPiece(pieceId);
            piece.DebugStats();
        }, "Debug stats of a specific piece");

        #endregion

        #region ### DEBUG TURN QUEUE + TURN INFO ###

        // ExecuteNetworkCommand runs the named case of RPCExecuteCommand on every client. Each
        // client sends its own answer back to the requester, so one answer arrives per client,
        // labelled by that client's actor number.
        InputConsole.AddCommand("turnQueue", () => { ExecuteNetworkCommand("turnQueue"); },
            "Get a debug output of current turn order for each player");
        InputConsole.AddCommand("nonTurnQueue", () => { ExecuteNetworkCommand("nonTurnQueue"); },
            "Get a debug output of all pieces not in the turnQueue");
        // Every client answers with its own state hash, so matching hashes across the replies show
        // that the clients agree.
        InputConsole.AddCommand("stateMd5", () => { ExecuteNetworkCommand("stateMd5"); },
            "Get the md5 hash of current state from all players");

        #endregion

        #region ### PLAYER INFO ###

        InputConsole.AddCommand("me", () =>
        {
            ExecuteNetworkCommand("me");
        }, "Get information about each player");

        #endregion

        #region ### INVENTORY ###

        InputConsole.AddCommand("inventory", () =>
        {
            ExecuteNetworkCommand("inventory");
        }, "List inventory from each player");

        #endregion

        #region ### DEBUG LEVEL END / RESTART / ENDGAME ###

        InputConsole.AddCommand("endLevel", () =>
        {
            // Uses the local player's active piece network id as the piece that ends the level, so
            // a local active piece must exist.
            SerializableEventQueue.GetInstance().SendEventRequest(new SerializableEvents.SerializableEventEndLevel(
                gameContext.pieceAndTurnController.GetActivePieceForPlayer(PlayerHub.MyPlayerID).networkID));
        }, "End the level");
        InputConsole.AddCommand("restartLevel", () =>
        {
            // Sends a go-to-next-level request in Restart mode for the local active piece, passing
            // -1 as the last argument.
            SerializableEventQueue.GetInstance().SendEventRequest(
                new SerializableEventGoToNextLevel(
                    gameContext.pieceAndTurnController.GetActivePieceForPlayer(PlayerHub.MyPlayerID).networkID,
                    BoardgameActions.BoardGameActionGoToNextLevel.LoadMode.Restart, -1));
        }, "Restart the level");

        InputConsole.AddCommand("endGame", () => { ExecuteNetworkCommand("endGame"); },
            "Ends the current game (go to end screen)");

        #endregion

        #region ### DEBUG ADD CARD ###

        // Acts only on this client: Suicide sets the health of the local active piece straight to
        // zero and sends no event or RPC.
        InputConsole.AddCommand("suicide", () => { Suicide(); }, "Insta suicide");

        // The hint list holds every ability key name except "invalid", sorted alphabetically. An
        // optional second argument sets how many copies to add (see RequestAddCard).
        InputConsole.AddCommand("card", (string[] abilityKey) => { RequestAddCard(abilityKey); }, "Gives you the card of your choice",
            EnumToHints<DataKeys.AbilityKey>().OrderBy(value => value).ToArray());

        # endregion

        InputConsole.AddCommand("toggleTeamChat", () =>
        {
            // Requests the opposite of the current team-chat state for the local player's team, so
            // repeated calls switch it back and forth.
            SerializableEventQueue.GetInstance().SendEventRequest(
                new SerializableEvents.SerializableEventPVPTeamChat(!gameContext.voiceSettings.IsPlayerInTeamChat(),
                    PlayerHub.GetPlayerTeam(PlayerHub.MyPlayerID)));
        }, "Toggle team chat");
        // Expects an effect name and an x and y tile coordinate. TileEffect checks them and the
        // master client adds the layer.
        InputConsole.AddCommand("tileEffect", (string[] abilityKey) => { TileEffect(abilityKey); },
            "Spawns a tile effect - tileEffect [effect] [xcoord] [ycoord]",
            EnumToHints<Boardgame.Board.TileEffect>().OrderBy(value => value).ToArray());
        InputConsole.AddCommand("showTileEffects",
            () => { gameContext.boardModel.GetTileEffectsModel().DebugForceShowAllTileEffects(); },
            "Shows all tile effects on the board");

        InputConsole.AddCommand("measureTile", () =>
        {
            // Spawns the display tile only on this client, with no network sync, and gives it the
            // board model so it can read the tile under it.
            GameObject displayTiePrefab = Instantiate(commonRegistry.DebugDisplayTile);
            displayTiePrefab.GetComponent<DebugDisplayTile>().SetBoardModel(gameContext.boardModel);
        }, "Add a (local) grabbable cube that shows info about tile underneath");

        // ShowAllPieces treats an empty argument, "1" or "true" as on, and anything else as off.
        InputConsole.AddCommand("showAllPieces", ShowAllPieces, "Show pieces even when in outside Field of View",
            new[] { "true", "false" });

        #region ### DEBUG HEROES / PIECES  ###

        InputConsole.AddCommand("kill", (string boardPieceIdString) =>
        {
            // Enum.Parse runs inside the predicate for each piece, so the name is parsed once per
            // piece and matching is case-sensitive. Every piece with that id, on any team, goes
            // into one died event.
            Piece[] piecesToKill = gameContext.pieceAndTurnController.GetPieces(piece => piece.boardPieceId == (DataKeys.BoardPieceId)Enum.Parse(typeof(DataKeys.BoardPieceId), boardPieceIdString));
            SerializableEventQueue.GetInstance().SendEventRequest(
                SerializableEvents.SerializableEvent.CreatePieceDied(piecesToKill.Select(p => p.networkID).ToList(), false, false, false));
        }, "Kill all pieces matching the given boardPieceId", EnumToHints<DataKeys.BoardPieceId>().OrderBy(value => value).ToArray());
        InputConsole.AddCommand("killAllEnemies", () => { ExecuteNetworkCommand("killAllEnemies"); },
            "Kill all enemies in the current level.");
        InputConsole.AddCommand("killAllButBoss", () => { ExecuteNetworkCommand("killAllButBoss"); },
            "Kills all enemies except the boss types");
        InputConsole.AddCommand("lockExit", () => { ExecuteNetworkCommand("lockExit"); }, "Lock level Exit");
        InputConsole.AddCommand("giveMeKey", () => { ExecuteNetworkCommand("giveMeKey"); },
            "Give my player the key");
        // The console name is giveEnemyKey, but the network case it sends is "enemyKey".
        InputConsole.AddCommand("giveEnemyKey", () => { ExecuteNetworkCommand("enemyKey"); },
            "Give a random enemy the key");
        // The description and hint arrays were built earlier in Init. A typed number N picks hero
        // N from the numbered list (see GetHeroes).
        InputConsole.AddCommand("addPlayerPiece", AddPlayerPiece, addPlayerPieceDescription,
            addPlayerPieceHint);
        InputConsole.AddCommand("hero", AddPlayerPieceFromBoardPieceId, "Spawn a hero by name",
            GetHeroBoardPieceIdsAsStrings());
        // Add4Pieces works only on the master client and only while exactly one player piece
        // exists. It adds three different heroes, so four pieces exist in total.
        InputConsole.AddCommand("4p", Add4Pieces, "Create 4 local pieces (total), player controlled, one of each class");
        // AddPiecePVP adds one hero at a time until four player pieces exist.
        InputConsole.AddCommand("pvp2p", () => { AddPiecePVP(); }, "Create 2 pvp local pieces (total)");
        // Add4Random adds three randomly chosen heroes, and the same hero may be picked more than
        // once.
        InputConsole.AddCommand("4r", Add4Random, "Create 4 local pieces (total), player controlled, random class");
        InputConsole.AddCommand("debugBga", () => { Debug.Log(gameContext.serializableEventQueue.DebugRunningBoardgameAction()); },
            "debug running boardgameaction");
        InputConsole.AddCommand("avatarSlot", (int slot) =>
        {
            // Builds the PlayerId from the local Photon actor number, so only this client's slot
            // changes. The avatar controller is then told to react to the new slot.
            PlayerId playerId = new PlayerId(PhotonNetwork.LocalPlayer.ActorNumber);
            PlayerHub.TestManuallyAssignSlotToPlayer(playerId, slot);
            gameContext.avatarController.OnPlayerSlotRecieved();
        }, "quick test the avatar for another slot");

        // Both godspeed and mortal are sent as RPCs to all clients, so every client changes its
        // own copy of every player piece.
        InputConsole.AddCommand("godspeed", GodSpeed, "Apply godmode and +3 speed to all player pieces");
        InputConsole.AddCommand("mortal", Mortal, "Remove Godmode");

        InputConsole.AddCommand("spawnMedusa", () =>
        {
            // Searches up to 5 tiles around the local active piece for a free spot and spawns a
            // Team Two Gorgon on its minimum corner directly, without an event request.
            TileRect tileRect = gameContext.boardModel.TryFindFreeSpawnPoint(
                gameContext.pieceAndTurnController.GetActivePieceForPlayer(PlayerHub.MyPlayerID).gridPos, 5);
            PieceSpawnSettings spawnSettings =
                new PieceSpawnSettings(DataKeys.BoardPieceId.Gorgon, BoardEntities.Team.Two).SetSpawnTile(tileRect.min);
            gameContext.pieceAndTurnController.SpawnPiece(spawnSettings);
        }, "spawn a medusa enemy");

        InputConsole.AddCommand("heal", () =>
        {
            // Finds the event queue under the "/GameLogic" object rather than through GetInstance.
            // It uses the healing potion with both source and target set to the piece's own
            // minimum tile.
            SerializableEventQueue serializableEventQueue = Find.ComponentOnChild<SerializableEventQueue>(this, "/GameLogic");
            Piece myPlayer = gameContext.pieceAndTurnController.GetActivePieceForPlayer(PlayerHub.MyPlayerID);
            serializableEventQueue.SendEventRequest(
                SerializableEvents.SerializableEvent.CreateUseAbility(myPlayer.networkID,
                    DataKeys.AbilityKey.HealingPotion, myPlayer.gridPos.min, myPlayer.gridPos.min));
        }, "Use heal potion on myself");

        InputConsole.AddCommand("SpawnBot", () => { ExecuteNetworkCommand("spawnBot"); }, "spawn a bot");
        InputConsole.AddCommand("key", () =>
        {
            // Logs only the first piece found holding the Key effect; other holders, if any, are
            // not listed.
            Piece holdingKeyPiece = gameContext.pieceAndTurnController.FindFirstPiece(piece => piece.HasEffectState(DataKeys.EffectStateType.Key));
            if (holdingKeyPiece == null)
                RG.Log("No piece has key!");
            else
                RG.Log(
                    $"Piece {holdingKeyPiece.GameObject.name} ({holdingKeyPiece.networkID}) at pos {holdingKeyPiece.gridPos} has the key!");
        }, "Log information about who has the key");
        InputConsole.AddCommand("downed", (int v) =>
        {
            Piece myPiece = gameContext.pieceAndTurnController.GetActivePieceForPlayer(PlayerHub.MyPlayerID);
            // 0 removes all current health and sets downed. Any other number clears downed and
            // heals by the piece's maximum health, so 1 and 7 behave the same.
            if (v == 0)
            {
                myPiece.effectSink.SubtractHealth(myPiece.GetHealth());
                myPiece.SetIsDowned(true, gameContext.pieceAndTurnController);
            }
            else
            {
                myPiece.SetIsDowned(false, gameContext.pieceAndTurnController);
                myPiece.effectSink.Heal(myPiece.GetMaxHealth(0));
            }
        }, "0 is downed, 1 is NOT downed", new[] { "0", "1" });

        InputConsole.AddCommand("saveLog", () =>
        {
            ExecuteNetworkCommand("saveLog");
        }, "Save log file to your desktop or server");

        InputConsole.AddCommand("saveState", () =>
        {
            ExecuteNetworkCommand("saveState");
        }, "Save full gamestate as a text file");

        InputConsole.AddCommand("focusAware", () =>
        {
            Boardgame.OculusUtil.FocusAwareManager focusAwareManager = SerializableEventQueue.GetInstance().gameObject.GetComponent<Boardgame.OculusUtil.FocusAwareManager>();
            if (focusAwareManager != null)
                InputConsole.ShowMessage("focus aware focus: " + focusAwareManager.PollHasInputFocus().ToString());
        }, "");

        InputConsole.AddCommand("resolveDice", ResolveDice, "Resolves the dice to the value of your choice");

        InputConsole.AddCommand("teleport", () =>
        {
            if (CameraMoveAndScaleControl.teleportMode == CameraMoveAndScaleControl.TeleportMode.None)
            {
                ExecuteNetworkCommand("teleport1");
            }
            else if (CameraMoveAndScaleControl.teleportMode == CameraMoveAndScaleControl.TeleportMode.Fade)
            {
                ExecuteNetworkCommand("teleport2");
            }
            else if (CameraMoveAndScaleControl.teleportMode == CameraMoveAndScaleControl.TeleportMode.Tween)
            {
                ExecuteNetworkCommand("teleport0");
            }
        }, "Toggle the auto teleport mode");

        InputConsole.AddCommand("mana", (string[] args) =>
        {
            // A parseable number is passed to CardPowder as trashed-card energy, together with the
            // current player piece count. A missing or non-numeric argument fills the bar once
            // instead.
            if (args != null && args.Length > 0 && float.TryParse(args[0], out float value))
                gameContext.pieceAndTurnController.CardPowder.OnTrashedCard(value, gameContext.pieceAndTurnController.GetNumberOfPlayerPieces());
            else
                gameContext.pieceAndTurnController.CardPowder.FillEnergyBar();
        }, "Add the given amount of card energy to your mana meter. Fills the meter if no amount provided.");

        InputConsole.AddCommand("fillmana", (string[] args) =>
        {
            if (args != null && args.Length > 0 && float.TryParse(args[0], out float value))
            {
                // The counter is compared against a float, so a fractional count rounds up: with
                // 2.5 the loop runs for 0, 1 and 2, filling the bar three times. Non-numeric input
                // fills it once.
                for(int i = 0; i < value; i++)
                    gameContext.pieceAndTurnController.CardPowder.FillEnergyBar();
            }
                
            else
                gameContext.pieceAndTurnController.CardPowder.FillEnergyBar();
        }, "Fills the mana bar the specified number of times, instantly");

        InputConsole.AddCommand("MinionLevelUp", (string[] args) =>
        {
            // Searches every piece and levels up each WarlockMinion once per call. Any arguments
            // are ignored.
            foreach (Piece p in gameContext.pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All))
            {
                if (p.boardPieceId == DataKeys.BoardPieceId.WarlockMinion)
                {
                    MinionHelper.LevelUpMinion(p, gameContext.pieceAndTurnController, true);
                }
            }
        }, "Add Levels to the pet");

        InputConsole.AddCommand("getPiece", value =>
        {
            // The argument is parsed as a piece id and searched across all pieces, and the
            // result's ToString is logged.
            RG.Log(gameContext.pieceAndTurnController.GetPiece(value, PieceAndTurnController.SearchPiece.All).ToString());
        }, "Log information about a piece given a piceId");

        InputConsole.AddCommand("resetNickName", () =>
        {
            // Resets the nickname first, then saves; the callbacks only log whether the save
            // worked.
            gameContext.playerDataController.ResetPlayerNickNameToAccountName();
            gameContext.playerDataController.SavePlayerDataToStorage(
                () => { RG.Log("Nick name saved"); },
                () => { RG.LogError("Failed to save nick name!"); }
              );
        }, "Resets your nick name to your account name. Not updated ingame until restart");

        InputConsole.AddCommand("TestGetAccountName", () =>
        {
            RG.Log("Fetch account name...");
            // The callback gets a success flag and a single string that holds the name on success
            // or the error text on failure.
            Boardgame.OculusUtil.OculusPlatformUtils.GetOculusAccountName((success, nameOrError) =>
            {
                RG.Log($"Success: {success}, nameOrError: {nameOrError}");
            });
        }, "Test if getting the account name works");
        InputConsole.AddCommand("TestInitOculusPlatform", () =>
        {
            RG.Log("---> Start init platform!");

                Boardgame.OculusUtil.OculusPlatformUtils.InitPlatform((success) =>
                {
                    RG.Log("-----> Oculus platform was initialized: " + success);
                });
        }, "Test initializing oculus platform");

        #endregion

        InputConsole.AddCommand("msg", Msg, "Chat message to everyone", new string[] { "I can hear you but you cannot hear me", "yes", "no", "that was awesome!" });
        InputConsole.AddCommand("pieceSpeak", PieceSpeak, "Let a piece speak");



        //CHEAT GOLD
        InputConsole.AddCommand("gold", () => { ExecuteNetworkCommand("addGold"); }, "Add gold to piece (default 500)");
        InputConsole.AddCommand("AREnable", () =>
        {
            // Each AR command looks up the first BaseARController in the scene and does nothing
            // when there is none.
            BaseARController arController = FindObjectOfType<BaseARController>();
            if (arController)
                arController.SetAREnabled(true);
        }, "Enable AR mode");
        InputConsole.AddCommand("ARDisable", () =>
        {
            BaseARController arController = FindObjectOfType<BaseARController>();
            if (arController)
                arController.SetAREnabled(false);
        }, "Disable AR mode");
        InputConsole.AddCommand("ARPlanesVisible", () =>
        {
            FindObjectOfType<BaseARController>()?.SetAnchorsVisualized(true);
        }, "Visualize AR planes");
        InputConsole.AddCommand("ARPlanesInvisible", () =>
        {
            FindObjectOfType<BaseARController>()?.SetAnchorsVisualized(false);
        }, "Hide AR planes");
        InputConsole.AddCommand("ARSnappingEnable", () =>
        {
            BaseARController arController = FindObjectOfType<BaseARController>();
            if (arController)
                arController.snappingEnabled = true;
        }, "Enable snapping to planes in AR");
        InputConsole.AddCommand("ARSnappingDisable", () =>
        {
            BaseARController arController = FindObjectOfType<BaseARController>();
            if (arController)
                arController.snappingEnabled = false;
        }, "Disable snapping to planes in AR");

        InputConsole.AddCommand("testLvlLoad", () =>
        {
            // Requests the next level through the plain CreateGoToNextLevel factory, without the
            // load mode used by restartLevel and lastShopLevel.
            SerializableEventQueue.GetInstance().SendEventRequest(
                SerializableEvents.SerializableEvent.CreateGoToNextLevel(gameContext.pieceAndTurnController
                    .GetActivePieceForPlayer(PlayerHub.MyPlayerID).networkID));
        }, "Test new lvl load.");
        InputConsole.AddCommand("SpawnMotherCY", () => { ExecuteNetworkCommand("spawnMotherCy"); },
            "spawn mother CY and a root lord");
        InputConsole.AddCommand("SpawnSnakeBoss", () => { ExecuteNetworkCommand("spawnSnakeBoss"); },
            "spawn snake boss");
        InputConsole.AddCommand("SpawnWizardBoss", () => { ExecuteNetworkCommand("spawnWizardBoss"); },
            "spawn wizard boss");
        InputConsole.AddCommand("WizardVisible", () => { ExecuteNetworkCommand("wizardVisible"); },
            "make wizard visible, simulating stepping on wizard reveal tiles");
        InputConsole.AddCommand("IndicateRealWizard", () => { ExecuteNetworkCommand("indicateRealWizard"); },
            "plays a VFX on the real wizard's location");
        InputConsole.AddCommand("Ralma", () => { ExecuteNetworkCommand("ralma"); },
            "make ralma spawn on the next turn");

        // Sent to every client through RPCDamageSelf, which damages the piece whose turn it is,
        // not the local player's piece.
        InputConsole.AddCommand("damageSelf", DamageSelf, "deal damage to yourself", new[] { "1", "3", "5", "9" });
        InputConsole.AddCommand("SpawnRootLords", () =>
        {
            List<PieceSpawnSettings> pieces = new List<PieceSpawnSettings>();

            // One transient board state is shared by all ten searches and passed by ref, so each
            // search sees the same evolving snapshot.
            Boardgame.Board.TransientBoardState transientState =
                Boardgame.Board.TransientBoardState.CreateTransientBoardState(gameContext.boardModel,
                    gameContext.pieceAndTurnController);
            for (int i = 0; i < 10; i++)
            {
                var pieceSpawn = new PieceSpawnSettings(DataKeys.BoardPieceId.RootLord, BoardEntities.Team.Two);

                // Each RootLord gets a one-tile spot inside the rectangle from (0,0) to (40,40),
                // chosen with NetworkUnsafeRandom. All ten are then spawned directly in one call.
                pieceSpawn.FindFreeSpawnTileWithinRect(
                    new TileRect(new IntPoint2D(0, 0), new IntPoint2D(40, 40)),
                    new TileRect(1, 1, 1),
                    Utils.Rnd.NetworkUnsafeRandom(), ref transientState);

                pieces.Add(pieceSpawn);
            }

            gameContext.pieceAndTurnController.SpawnPieces(pieces);
        }, "");
        // RequestBuyPiece sends one buy event for each player piece this client owns, with the
        // cost ignored.
        InputConsole.AddCommand("buyPiece", (string[] boardPieceId) =>
        {
            RequestBuyPiece(boardPieceId);
        }, "Buy a PVP piece",
        EnumToHints<DataKeys.BoardPieceId>().OrderBy(value => value).ToArray());

        #region ### SYNC TEST ###

        InputConsole.AddCommand("testEffectSync", () =>
        {
            // If both elementals already exist, the ice elemental's effect view is replaced with
            // the fire elemental's. Otherwise both are spawned in one event, so running the
            // command a second time performs the copy.
            Piece firePiece = gameContext.pieceAndTurnController.FindFirstPiece(p => p.boardPieceId == DataKeys.BoardPieceId.FireElemental);
            Piece icePiece = gameContext.pieceAndTurnController.FindFirstPiece(p => p.boardPieceId == DataKeys.BoardPieceId.IceElemental);
            if (firePiece != null && icePiece != null)
            {
                icePiece.effectSink.ReplaceViewWith(firePiece);
            }
            else
            {
                var transientState = Boardgame.Board.TransientBoardState.CreateTransientBoardState(gameContext.boardModel,
                    gameContext.pieceAndTurnController);
                // The fire elemental searches from (18,18) and the ice elemental from (19,19),
                // with 20 as the last argument. Both use the same transient state and get freshly
                // allocated network ids before the spawn event is sent.
                var spawnSettings = new List<PieceSpawnSettings>()
                {
                    new PieceSpawnSettings(DataKeys.BoardPieceId.FireElemental, BoardEntities.Team.Two)
                        .FindFreeSpawnTile(new TileRect(18, 18, 1), gameContext.gameDataAPI, ref transientState, gameContext.boardModel, 20)
                        .SetNetworkId(gameContext.networkController.AllocateNetworkID()),
                    new PieceSpawnSettings(DataKeys.BoardPieceId.IceElemental, BoardEntities.Team.Two)
                        .FindFreeSpawnTile(new TileRect(19, 19, 1), gameContext.gameDataAPI, ref transientState, gameContext.boardModel, 20)
                        .SetNetworkId(gameContext.networkController.AllocateNetworkID()),
                };
                SerializableEventQueue.GetInstance().SendEventRequest(
                    SerializableEvents.SerializableEvent.CreatePieceSpawned(spawnSettings, 0f));
            }
        }, "Test spawning an enemy who copies another enemy's visual state");
        #endregion

        #region ### OFFLINE CONFIGS ###
        // Scene names are copied once at Init. Levels added to the configuration later cannot be
        // started and do not appear in the hints.
        var levelSceneNames =
            gameContext.levelSequenceConfiguration.levelDefinitionsList.Select(levelDef => levelDef.sceneName).ToArray();
        InputConsole.AddCommand("StartOfflineLevel", (string levelSceneName) =>
        {
            // The comparison ignores case but needs the whole name, so a partial name logs a
            // warning and starts nothing.
            var sceneToStart = levelSceneNames.FirstOrDefault(name => name.Equals(levelSceneName, StringComparison.OrdinalIgnoreCase));
            if (sceneToStart != null)
            {
                var levelSequence = LevelSequenceConfiguration.GetNewSingleLevelSequence(sceneToStart);
                // Sets singlePlayerPieces to zero before the offline game is created from a
                // one-level sequence.
                gameStateMachine.singlePlayerPieces = 0;
                gameStateMachine.CreateOfflineGame(levelSequence, null, null);
            }
            else
            {
                RG.LogWarn("Level scene with name " + levelSceneName + " couldn't be found.");
            }
        },
            "Starts a specific level in offline mode with a single piece.", levelSceneNames);
        // DebugPieceAttackTarget takes a piece network id; 0 does nothing.
        InputConsole.AddCommand("ai", DebugPieceAttackTarget, "needs a pieceId");
        InputConsole.AddCommand("throwexception", () => { throw new Exception("Test exception"); },
            "Throw a test exception.");

        #endregion

        InputConsole.AddCommand("resetRank", () =>
        {
            gameContext.playerDataController.DebugResetRank();
        }, "Reset the player rank.");

        InputConsole.AddCommand("addRank", () =>
        {
            PlayerDataController playerDataController = gameContext.playerDataController;
            // Sets the rank to the saved rank plus one through the controller's debug setter.
            playerDataController.DebugSetRank(playerDataController.GetSavedRank() + 1);
        }, "Increase the player rank by accumulating the required experience points.");

        // RequestAddStatusEffect takes an effect name and an optional duration, and applies the
        // effect to the piece whose turn it is, on the master client.
        InputConsole.AddCommand("addStatus", RequestAddStatusEffect, "EffectStateType [OverrideDuration]",
            EnumToHints<DataKeys.EffectStateType>().OrderBy(value => value).ToArray());

        InputConsole.AddCommand("lastShopLevel", () =>
        {
            // Same request as restartLevel, but in LastShop mode.
            SerializableEventQueue.GetInstance().SendEventRequest(
                new SerializableEventGoToNextLevel(gameContext.pieceAndTurnController
                    .GetActivePieceForPlayer(PlayerHub.MyPlayerID).networkID,
                    BoardgameActions.BoardGameActionGoToNextLevel.LoadMode.LastShop, -1));
        }, "Go to the last shop");

        InputConsole.AddCommand("profilerOverlay", () => { ProfilerOverlay.Toggle(); }, "Enable the profiler overlay");

        InputConsole.AddCommand("waste50MB", () =>
        {
            if (debugMemoryWaste == null)
            {
                debugMemoryWaste = new List<int[]>();
            }
            // 50 * 1024 * 1024 = 52,428,800 bytes. Divided by four, that gives an int array of
            // 13,107,200 elements, so each call keeps about 50 MB alive.
            const int fiftyMegabytes = /* 50 megabyte */ 50 * 1024 * 1024;
            debugMemoryWaste.Add(new int[fiftyMegabytes / 4 /* divide by sizeof(int) */]);
        }, "Waste 50MB of memory");

        InputConsole.AddCommand("recoveryEvent", () =>
        {
            SerializableEventQueue.GetInstance().SendEventRequest(SerializableEvents.SerializableEvent.CreateRecovery());
        }, "Send a recovery event");

        InputConsole.AddCommand("pvpMap", (string sceneName) =>
        {
            StartPVPGame(sceneName);
        }, "Start a Specific PVP map", LevelsToHints().OrderBy(value => value).ToArray());

        // determinism testing
        InputConsole.AddCommand("checkState", state =>
        {
            // Only the exact string "on" enables the checker; "off", an empty value or any other
            // text disables it.
            gameContext.stateConsistencyChecker.Enabled = state == "on";
        }, "Check state consistency", new[] { "on", "off" });
        InputConsole.AddCommand("checkStateHttp", uri =>
        {
            // Adds a trailing slash when it is missing, so "localhost:8080" becomes
            // "localhost:8080/". Each call adds another listener without removing older ones.
            gameContext.stateConsistencyChecker.AddListener(new StateConsistencyHttpLogger(uri.EndsWith('/') ? uri : uri + "/"));
        }, "Send state snapshots using HTTP", new[] { "localhost:8080/" });

        InputConsole.AddCommand("achievementLog", AchievementLogProgress, "AchivementManager 'Log progress'");
        // The hint list here is not sorted, unlike the other board-piece hints. SpawnCommand takes
        // a piece name plus either nothing or x and y.
        InputConsole.AddCommand("spawn", SpawnCommand, "", EnumToHints<DataKeys.BoardPieceId>());
        InputConsole.AddCommand("spawnBossHandSpawnablePiece", SpawnBossHandSpawnablePieceCommand, "Spawns a piece with the setup needed to make it a target for a boss hand to spawn", EnumToHints<DataKeys.BoardPieceId>());


        // MoveCommand needs exactly four integers: from x, from y, to x, to y.
        InputConsole.AddCommand("move", MoveCommand, "");

        // Takes either an ability key alone, using the spawn and target balls, or an ability key
        // followed by four integer coordinates.
        InputConsole.AddCommand("useAbility", (string[] abilityKey) => { RequestUseAbilityOnPiece(abilityKey); },
            "Uses an ability with the specified attacker and target. Format: useAbility [abilityKey] [attackerX] [attackerY] [targetX] [targetY]",
            EnumToHints<DataKeys.AbilityKey>().OrderBy(value => value).ToArray());

        InputConsole.AddCommand("hideDebugBalls", HideDebugBalls, "Hides the spawn and target balls in the level");
        InputConsole.AddCommand("showDebugBalls", ShowDebugBalls, "Shows the spawn and target balls in the level");

        // The description string is built once while Init runs, so the On/Off status and local
        // address it shows are those from that moment. The chosen port is passed to
        // ToggleHttpTrackingLog.
        InputConsole.AddCommand("trackerLogHttp", (string port) => { ToggleHttpTrackingLog(port); },
        "Start HTTP analytics tracker. Status: " + ((FindObjectOfType<TrackingHttpLog>() == null) ? "Off" : "On") +
        ". http://" + GetLocalIPv4() + ":9000", new[] { "9000", "9001", "9002", "9003", "6000", "6001" });

        InputConsole.AddCommand("crashManaged", () => { throw new Exception("Boom"); }, "Throws an exception");

        // OffsetHands takes six numbers (left x y z, right x y z), or "Reset" or nothing to zero
        // both offsets.
        InputConsole.AddCommand("offsetHands", (string[] data) => { OffsetHands(data); }, "Offsets the hands with the supplied data", new[] {"Reset"});

        // Tilt parses the argument as an integer direction for the local player's slot.
        InputConsole.AddCommand("tilt", (string data) => { Tilt(data); }, "Tilt the player in the supplied direction", new[] { "1", "-1" });

	InputConsole.AddCommand("achievementProgress", AchievementProgress, "Adds progress to an achievement");
	InputConsole.AddCommand("achievementUnlock", AchievementUnlock, "Unlocks an achievement");
    InputConsole.AddCommand("debugToolsVisible", ToggleDebugToolVisibility, "Show/Hide debug tools", new[] {"on", "off"});

	// The hints are the PlayerName of each configured player AI, read from the PVP configuration
	// singleton when Init runs.
	InputConsole.AddCommand("playerAi", SelectAiBehaviour, "Select ai behaviour",
    PVPGameConfiguration.Instance.PlayerAiConfig.Select(p => p.PlayerName).ToArray());
    }

    private void SelectAiBehaviour(string name)
    {
        // Compares names exactly and case-sensitively. An unknown name leaves CurrentPlayerAiName
        // unchanged and logs nothing.
        PlayerAiConfig behaviour = PVPGameConfiguration.Instance.PlayerAiConfig.FirstOrDefault(p => p.PlayerName == name);
        if (behaviour != null)
        {
            PVPGameConfiguration.Instance.CurrentPlayerAiName = behaviour.PlayerName;
        }
    }

    private void ToggleDebugToolVisibility(string status)
    {
        // Anything other than exactly "on" hides the tools. The true argument makes
        // FindObjectsOfType include inactive objects, so hidden tools can be found and shown
        // again.
        bool visible = status == "on";

        foreach (DebugTag tag in FindObjectsOfType<DebugTag>(true))
        {
            tag.gameObject.SetActive(visible);
        }
    }

    private void Update()
    {
        // All four face buttons must be held in the same frame for the combo to count.
        var heldAllButtonsThisFrame = RG.GetButton(Button.A, ButtonPhase.Holding)
                            && RG.GetButton(Button.B, ButtonPhase.Holding)
                            && RG.GetButton(Button.X, ButtonPhase.Holding)
                            && RG.GetButton(Button.Y, ButtonPhase.Holding);
        // Fires only on the frame the four-button hold begins. Keeping the buttons held does not
        // toggle again until at least one is released.
        if (!heldAllButtonsLastFrame && heldAllButtonsThisFrame)
        {
            // Only the first DebugTag found decides the new state. If it is active, every tag is
            // hidden; if not, every tag is shown, even if the tags were mixed before.
            var debugTag = FindObjectOfType<DebugTag>(true);
            if (debugTag)
            {
                ToggleDebugToolVisibility(debugTag.gameObject.activeInHierarchy ? "off" : "on");
            }
        }

        heldAllButtonsLastFrame = heldAllButtonsThisFrame;
    }

    private void AchievementProgress(string[] args)
    {
        // Finds the achievement whose GenericId equals the first argument exactly and takes its id
        // as the key.
        var id = gameContext.achievementController.GetAllAchievements().FirstOrDefault(a => a.Value.Definition.GenericId == args[0]).Key;
        int amount = 1;
        
        // A second argument replaces the default amount of 1. If it does not parse, TryParse sets
        // amount to 0, so "id abc" adds 0 progress.
        if(args.Length >= 2)
        {
            int.TryParse(args[1], out amount);
        }

        gameContext.achievementController.ProgressAchievement(gameContext.achievementController.GetAchievementFromId(id), amount);
    }

    private void AchievementUnlock(string[] args)
    {
        Boardgame.Achievements.AchievementId id;
        // With no arguments, picks at random among Basic achievements whose achieved flag is
        // false.
        if(args.Length == 0) //Unlock a random unlocked achievement as a test
        {
            Boardgame.Achievements.AchievementId[] unlockedAchievements = gameContext.achievementController.GetAllAchievements().Where((keyValue) => keyValue.Value.Definition.Type == Boardgame.Achievements.AchievementType.Basic && !keyValue.Value.achieved).Select((keyValue) => keyValue.Key).ToArray();
            id = unlockedAchievements[UnityEngine.Random.Range(0, unlockedAchievements.Length)];
        } else
        {
            id = gameContext.achievementController.GetAllAchievements().FirstOrDefault(a => a.Value.Definition.GenericId == args[0]).Key;
        }
        gameContext.achievementController.UnlockAchievement(gameContext.achievementController.GetAchievementFromId(id));
    }

    private void ToggleHttpTrackingLog(string port)
    {
        TrackingHttpLog trackingLogHttp = FindObjectOfType<TrackingHttpLog>();

        // The command toggles: when no TrackingHttpLog exists it creates and registers one;
        // otherwise it deregisters and destroys the existing one, and the port argument is
        // ignored.
        if (trackingLogHttp == null)
        {
            var trackingLogHttpObject = new GameObject("TrackingHttpLog");
            trackingLogHttp = trackingLogHttpObject.AddComponent<TrackingHttpLog>();
            // Int32.Parse throws on a non-numeric port, and this happens after the GameObject has
            // already been created.
            trackingLogHttp.port = Int32.Parse(port);
            // Marked DontDestroyOnLoad so the tracker keeps running across scene loads until the
            // command is run again.
            DontDestroyOnLoad(trackingLogHttpObject);
            Tracking.RegisterTracker(trackingLogHttp);
        }
        else
        {
            Tracking.DeregisterTracker(trackingLogHttp);
            Destroy(trackingLogHttp.gameObject);
        }
    }

    public string GetLocalIPv4()
    {
        try
        {
            return System.Net.Dns
                .GetHostEntry(System.Net.Dns.GetHostName())
                .AddressList
                .First(f => f.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                .ToString();
        }
        catch (Exception)
        {
            RG.LogWarn(this.GetType().Name, "Couldn't get the local IPv4");
            return "0.0.0.0";
        }
    }

    private bool TryParseRelative(string input, int relativeTo, out int x)
    {
        // "~" alone gives relativeTo. "~3" gives relativeTo + 3, and "~-2" gives relativeTo - 2. A
        // "~" followed by text that is not a number fails with x set to 0.
        if (input.StartsWith("~"))
        {
            if (input.Length == 1)
            {
                x = relativeTo;
                return true;
            }
            else if (Int32.TryParse(input[1..], out var offset))
            {
                x = relativeTo + offset;
                return true;
            }
            else
            {
                x = 0;
                return false;
            }
        }
        else
        {
            // Input without "~" is parsed as an absolute integer, so "7" gives 7 whatever
            // relativeTo is.
            return Int32.TryParse(input, out x);
        }
    }

    private void SpawnCommand(string[] args)
    {
        // Accepts only one argument (position taken from the spawn ball or a fallback) or three
        // arguments (explicit x and y). Any other count warns and returns.
        if(args.Length != 3 && args.Length != 1)
        {
            RG.LogWarn("Wrong number of arguments. Expected: <BoardPieceId> <x> <y> OR <BoardPieceId> when using spawn and target balls");
            return;
        }

        // Parsing ignores case, so "goblin" and "GOBLIN" match the same enum member if it exists.
        if (!Enum.TryParse(args[0], true, out DataKeys.BoardPieceId boardPieceId))
        {
            RG.LogWarn("BoardPieceID " + args[0] + " not found");
            return;
        }

        if (args.Length == 1)
        {
            // GetSpawnTilePosition tries the spawn ball first, then the local active piece, then
            // the middle of the board.
            IntPoint2D position = GetSpawnTilePosition();
            SpawnAt(boardPieceId, position);
        }
        else
        {
            // Use current x and y coordinates if args x or y starts with '~'
            Piece activePiece = gameContext.pieceAndTurnController.GetActivePieceForPlayer(PlayerHub.MyPlayerID);
            // Relative coordinates are measured from the minimum corner of the local active piece,
            // or from (0,0) when there is none. If that piece sits at (10,4), "~2 ~" gives (12,4).
            IntPoint2D relativeTo = activePiece != null ? activePiece.gridPos.min : new IntPoint2D(0, 0);
            if (!TryParseRelative(args[1], relativeTo.x, out var x) ||
                !TryParseRelative(args[2], relativeTo.y, out var y))
            {
                RG.LogWarn("Can't parse coordinates.");
                return;
            }

            IntPoint2D position = new IntPoint2D(x, y);

            SpawnAt(boardPieceId, position);
        }
    }

    private void SpawnAt(DataKeys.BoardPieceId boardPieceId, IntPoint2D position)
    {
        // Creates a fresh transient board state so the free-tile search sees the current
        // occupancy.
        Boardgame.Board.TransientBoardState transientState = Boardgame.Board.TransientBoardState.CreateTransientBoardState(gameContext.boardModel, gameContext.pieceAndTurnController);

        // The requested tile is where the search starts; the piece lands on a nearby free tile if
        // that one is taken. It always spawns on Team Two, gets a freshly allocated network id,
        // and is placed directly without an event request.
        var spawnedPiece = new PieceSpawnSettings(boardPieceId, BoardEntities.Team.Two)
            .FindFreeSpawnTile(new TileRect(position), gameContext.gameDataAPI, ref transientState, gameContext.boardModel)
            .SetNetworkId(gameContext.networkController.AllocateNetworkID());

        gameContext.pieceAndTurnController.SpawnPiece(spawnedPiece);
    }

    private void SpawnBossHandSpawnablePieceCommand(string[] args)
    {
        if (args.Length != 3 && args.Length != 1)
        {
            RG.LogWarn("Wrong number of arguments. Expected: <BoardPieceId> <x> <y> OR <BoardPieceId> when using spawn and target balls");
            return;
        }

        if (!Enum.TryParse(args[0], true, out DataKeys.BoardPieceId boardPieceId))
        {
            RG.LogWarn("BoardPieceID " + args[0] + " not found");
            return;
        }

        // Validates the same way as SpawnCommand, but without "~" support, and spawns on Team One
        // with the effects configured for boss-hand spawnable targets.
        if (args.Length == 1)
        {
            IntPoint2D position = GetSpawnTilePosition();
            SpawnWithAddedStatusEffects(boardPieceId, position, StatusEffectsConfig.effectsBossHandSpawnableTarget, Team.One);
        }
        else
        {
            if (!int.TryParse(args[1], out var x) ||
                !int.TryParse(args[2], out var y))
            {
                RG.LogWarn("Can't parse coordinates.");
                return;
            }

            IntPoint2D position = new IntPoint2D(x, y);

            SpawnWithAddedStatusEffects(boardPieceId, position, StatusEffectsConfig.effectsBossHandSpawnableTarget, Team.One);
        }
    }

    /// <summary>
    /// Builds the spawn settings, adds each listed effect state to them, and then sends one
    /// piece-spawned event through the queue, so the spawn goes through the event pipeline. The
    /// default team is Two, but callers in this class pass Team One.
    /// </summary>
    private void SpawnWithAddedStatusEffects(DataKeys.BoardPieceId boardPieceId, IntPoint2D position, DataKeys.EffectStateType[] statusEffectsToAdd, Team team = Team.Two)
    {
        Boardgame.Board.TransientBoardState transientState = Boardgame.Board.TransientBoardState.CreateTransientBoardState(gameContext.boardModel, gameContext.pieceAndTurnController);
        PieceSpawnSettings spawnSettings = new PieceSpawnSettings(boardPieceId, team)
            .FindFreeSpawnTile(new TileRect(position), gameContext.gameDataAPI, ref transientState, gameContext.boardModel)
            .SetNetworkId(gameContext.networkController.AllocateNetworkID());
        foreach (DataKeys.EffectStateType effectState in statusEffectsToAdd)
        {
            spawnSettings.AddEffectState(effectState);
        }
        SerializableEventQueue.GetInstance().SendEventRequest(
            SerializableEvents.SerializableEvent.CreatePieceSpawned(spawnSettings));
    }

    private void MoveCommand(string[] args)
    {
        if (args.Length != 4)
        {
            RG.LogWarn("Wrong number of arguments. Expected: <from_x> <from_y> <to_x> <to_y>");
            return;
        }

        // All four values must parse; the first failure stops further parsing and warns.
        if (!int.TryParse(args[0], out var x1) ||
                !int.TryParse(args[1], out var y1) ||
                !int.TryParse(args[2], out var x2) ||
                !int.TryParse(args[3], out var y2))
        {
            RG.LogWarn("Can't parse coordinates.");
            return;
        }

        IntPoint2D current = new IntPoint2D(x1, y1);
        IntPoint2D target = new IntPoint2D(x2, y2);
        Move(current, target);
    }

    private void Move(IntPoint2D currentPosition, IntPoint2D newPosition)
    {
        // Looks up the piece at the source tile across all pieces. If no piece is there, nothing
        // is sent and nothing is logged.
        Piece pieceToMove = gameContext.pieceAndTurnController.FindPieceWithPosition(currentPosition, PieceAndTurnController.SearchPiece.All);

        if (pieceToMove != null)
        {
            // Sends a move event for that piece's network id to the target tile. The event queue
            // decides whether the move is carried out.
            SerializableEventQueue.GetInstance().SendEventRequest(
                SerializableEvents.SerializableEvent.CreateMove(pieceToMove.networkID, newPosition));
        }
    }

    private void AchievementLogProgress()
    {
        gameContext.achievementController.LogProgress();
    }

    /// <summary>
    /// Sends the local actor number with the command so each receiving client knows whom to answer.
    /// </summary>
    private void ExecuteNetworkCommand(string cmd, RpcTarget photonTargets = RpcTarget.All)
    {
        // RpcTarget.MasterClient OR AllBuffered OR OthersBuffered OR All OR Others
        GetComponent<PhotonView>().RPC("RPCExecuteCommand", photonTargets, cmd, PhotonNetwork.LocalPlayer.ActorNumber);
    }

    [PunRPC]
    void RPCExecuteCommand(string cmd, int requestee2)
    {
        // Runs on every client that receives the RPC, including the sender when the target is All.
        // Every case below therefore runs once on each client, using that client's own game state.
        RG.Log("RPCExecuteCommand from " + requestee2 + ": " + cmd);
        // requestee2 is the sender's Photon actor number. It is wrapped as a PlayerId so
        // TrySendToPlayer can address the reply.
        PlayerId requestee = new PlayerId(requestee2);
        switch (cmd)
        {
            case "addGold":
                Piece activePiece = null;
                // Adds 500 gold to every player piece in this client's state, and remembers a
                // piece this client owns for the message.
                foreach (var piece in gameContext.pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All))
                {
                    if (piece.IsPlayer())
                        piece.AddGold(500);

                    if (gameContext.pieceAndTurnController.PieceBelongsToMe(piece.networkID))
                        activePiece = piece;
                }

                // Only a client that owns a piece shows the gold total, taken from that piece's
                // inventory.
                if (activePiece != null)
                    GameUI.ShowCameraMessage("I'm this rich: $" + activePiece.inventory.GoldAmount, 2f);
                break;
            // These three cases set the camera teleport mode on every client. The teleport console
            // command sends the case that moves None to Fade, Fade to Tween and Tween back to
            // None.
            case "teleport0":
                CameraMoveAndScaleControl.teleportMode = CameraMoveAndScaleControl.TeleportMode.None;
                break;
            case "teleport1":
                CameraMoveAndScaleControl.teleportMode = CameraMoveAndScaleControl.TeleportMode.Fade;
                break;
            case "teleport2":
                CameraMoveAndScaleControl.teleportMode = CameraMoveAndScaleControl.TeleportMode.Tween;
                break;
            case "turnQueue":
                TrySendToPlayer(gameContext.pieceAndTurnController.DebugTurnQueue(), requestee);
                break;
            case "nonTurnQueue":
                TrySendToPlayer(gameContext.pieceAndTurnController.DebugNonTurnQueue(), requestee);
                break;
            case "checkStateOn":
                gameContext.stateConsistencyChecker.Enabled = true;
                break;
            case "checkStateOff":
                gameContext.stateConsistencyChecker.Enabled = false;
                break;
            case "stateMd5":
                string result = "State hash: " + gameContext.pieceAndTurnController.DebugGetGameStateHash();
                TrySendToPlayer(result, requestee);
                break;
            case "saveLog":
                RG.SaveLogFile();
                break;
            case "saveState":
                string state = gameContext.pieceAndTurnController.DebugGameState();
                // The braces in the filename are sent literally, as part of the name template
                // given to SaveLog.
                string filename = "MotherbrainState_{date}_{userName}{masterClient}.txt";
                // Reads the "saveLogToServer" config flag, which defaults to true when it is not
                // set.
                bool saveOnServer = AlmeTo.Config.Bool("saveLogToServer", true);
                var saveLogFile = new RGLogging.SaveLogFile();
                saveLogFile.SaveLog(state, filename, saveOnServer);
                break;
            case "inventory":
                // Sends one reply per player piece, so the requester gets several messages from
                // each client. DisplayCommandResult stacks the ones that arrive within six seconds
                // of each other.
                List<Piece> players = gameContext.pieceAndTurnController.GetPlayerPieces();
                for (int i = 0; i < players.Count; i++)
                {
                    Piece player = players[i];
                    string resultInventory = "Piece " + player.networkID + "," + player.characterClass + ".)  " + player.inventory;
                    TrySendToPlayer(resultInventory, requestee);
                }

                break;
            case "me":
                string playerIds = "";
                foreach (var p in PlayerHub.Players)
                {
                    playerIds += p.PlayerId + ", ";
                }

                // Reports the local actor number, the prospective slot and network id of the local
                // active piece, and every PlayerId in PlayerHub, each followed by ", ".
                string resultMe = $"PhotonId: {PhotonNetwork.LocalPlayer.ActorNumber}, slot: {gameContext.pieceAndTurnController.GetProspectivePlayerSlotForPiece(gameContext.pieceAndTurnController.GetActivePieceForPlayer(PlayerHub.MyPlayerID), PlayerHub.MyPlayerID)}, piece: {gameContext.pieceAndTurnController.GetActivePieceForPlayer(PlayerHub.MyPlayerID).networkID}, playerIds: {playerIds}";
                TrySendToPlayer(resultMe, requestee);
                break;
            case "endGame":
                // Only the master client sends the end-game event, so the RPC reaching every
                // client still produces one request.
                if (PhotonNetwork.IsMasterClient)
                {
                    var endgame = SerializableEvents.SerializableEvent.CreateEndGame(gameWasWon: true);
                    SerializableEventQueue.GetInstance().SendEventRequest(endgame);
                }

                break;
            case "kill":
                // It should be clear that it belongs to the sender, but we don't want to make a mistake and kill multiple players:
                foreach (Piece p in gameContext.pieceAndTurnController.GetPlayerPieces(requestee))
                {
                    // Only the requester's own player pieces are matched, and each one's health
                    // stat is set to zero.
                    p.effectSink.TrySetStatScaled(Stats.Type.Health, 0);
                }
                break;
            case "killAllEnemies":
                // Collects the network ids of every Team Two piece and kills them all in a single
                // died event.
                var allTeam2Pieces = gameContext.pieceAndTurnController.GetTeamPieces(Team.Two).Select(p => p.networkID).ToList();
                SerializableEventQueue.GetInstance().SendEventRequest(SerializableEvents.SerializableEvent.CreatePieceDied(allTeam2Pieces, false, false, false));
                break;
            case "killAllButBoss":
                List<int> allTeam2ButBosses = new List<int>();
                // Team Two pieces that have the Boss piece type are left out of the list.
                foreach (Piece p in gameContext.pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All, false))
                {
                    if (p.Team == Team.Two && !p.HasPieceType(DataKeys.PieceType.Boss))
                        allTeam2ButBosses.Add(p.networkID);
                }
                SerializableEventQueue.GetInstance().SendEventRequest(SerializableEvents.SerializableEvent.CreatePieceDied(allTeam2ButBosses, false, false, false));
                break;
            case "lockExit":
                Piece[] ieces = gameContext.pieceAndTurnController.GetPieceByType(DataKeys.PieceType.Interactable);
                for (int i = 0; i < ieces.Length; i++)
                {
                    // Each interactable's Interactable component decides whether it is locked;
                    // only the LevelExit type gets the Locked effect.
                    if (ieces[i].GameObject.GetComponent<Interactable>().type == Interactable.Type.LevelExit)
                    {
                        ieces[i].EnableEffectState(DataKeys.EffectStateType.Locked);
                    }
                }

                break;
            case "giveMeKey":
                // Gives the key to the first living player piece in the turn queue, which is not
                // necessarily the requester's piece.
                gameContext.pieceAndTurnController.FindFirstPiece(p => p.IsPlayer() && p.GetHealth() > 0, PieceAndTurnController.SearchPiece.TurnQueue)
                    .EnableEffectState(DataKeys.EffectStateType.Key);
                break;
            case "enemyKey":
                // Picks the first Team Two piece that is not confused. When there is none, no key
                // is given.
                Piece enemyPiece = gameContext.pieceAndTurnController.FindFirstPiece(p =>
                    !p.IsConfused() && p.Team == Team.Two);

                if(enemyPiece != null)
                    enemyPiece.EnableEffectState(DataKeys.EffectStateType.Key);
                break;
            case "spawnBot":
                // The bot's free-tile search starts at the position of the first player piece in
                // the list. The bot spawns on Team One through a piece-spawned event.
                TileRect position = gameContext.pieceAndTurnController.GetPlayerPieces()[0].gridPos;

                Boardgame.Board.TransientBoardState transientState = Boardgame.Board.TransientBoardState.CreateTransientBoardState(gameContext.boardModel, gameContext.pieceAndTurnController);
                var spawnedPiece = new PieceSpawnSettings(DataKeys.BoardPieceId.HeroBot, BoardEntities.Team.One)
                    .FindFreeSpawnTile(position, gameContext.gameDataAPI, ref transientState, gameContext.boardModel).SetNetworkId(gameContext.networkController.AllocateNetworkID());

                SerializableEventQueue.GetInstance().SendEventRequest(
                    SerializableEvents.SerializableEvent.CreatePieceSpawned(spawnedPiece));
                break;
            case "spawnMotherCy":
                var spawns = new List<PieceSpawnSettings>();
                // Both searches share one transient state passed by ref. The RootLord searches
                // from (18,18) and MotherCy from (19,19), but MotherCy is added to the list first.
                Boardgame.Board.TransientBoardState t = Boardgame.Board.TransientBoardState.CreateTransientBoardState(gameContext.boardModel, gameContext.pieceAndTurnController);
                var spawnRootLord = new PieceSpawnSettings(DataKeys.BoardPieceId.RootLord, BoardEntities.Team.Two)
                    .FindFreeSpawnTile(new TileRect(18, 18, 1), gameContext.gameDataAPI, ref t, gameContext.boardModel)
                    .SetNetworkId(gameContext.networkController.AllocateNetworkID());
                var spawnedMotherCy = new PieceSpawnSettings(DataKeys.BoardPieceId.MotherCy, BoardEntities.Team.Two)
                    .FindFreeSpawnTile(new TileRect(19, 19, 1), gameContext.gameDataAPI, ref t, gameContext.boardModel)
                    .SetNetworkId(gameContext.networkController.AllocateNetworkID());
                spawns.Add(spawnedMotherCy);
                spawns.Add(spawnRootLord);
                SerializableEventQueue.GetInstance().SendEventRequest(
                    SerializableEvents.SerializableEvent.CreatePieceSpawned(spawns, 0f));
                break;
            case "spawnWizardBoss":
                var boardState = Boardgame.Board.TransientBoardState.CreateTransientBoardState(gameContext.boardModel, gameContext.pieceAndTurnController);
                // The boss spawns invisible, with its bloodhound enabled and woken, searching from
                // (19,19). wizardVisible removes the invisibility.
                var wizardBossPieceSpawn = new PieceSpawnSettings(DataKeys.BoardPieceId.WizardBoss, BoardEntities.Team.Two)
                    .FindFreeSpawnTile(new TileRect(19, 19, 1), gameContext.gameDataAPI, ref boardState, gameContext.boardModel)
                    .AddEffectState(DataKeys.EffectStateType.Invisible)
                    .SetHasBloodhound(PieceSpawnSettings.BloodHoundStatus.EnableAndWakeUp)
                    .SetNetworkId(gameContext.networkController.AllocateNetworkID());
                var wizardSpawns = new List<PieceSpawnSettings>() { wizardBossPieceSpawn };
                SerializableEventQueue.GetInstance().SendEventRequest(
                    SerializableEvents.SerializableEvent.CreatePieceSpawned(wizardSpawns, 0f));
                break;
            case "wizardVisible":
                var allPieces = gameContext.pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All);
                foreach (Piece p in allPieces)
                {
                    if (p.boardPieceId == DataKeys.BoardPieceId.WizardBoss)
                    {
                        // Every WizardBoss piece loses Invisible and is revealed through its
                        // fog-of-war component.
                        p.DisableEffectState(DataKeys.EffectStateType.Invisible);
                        p.GetPieceFogOfWar().OnRevealed();
                    }
                }
                break;
            case "indicateRealWizard":
                var piecesToCheck = gameContext.pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All);
                foreach (Piece p in piecesToCheck)
                {
                    // The boss without the WizardDoppelganger effect is treated as the real one. A
                    // flash VFX plays at the local board position of its minimum tile.
                    if (p.boardPieceId == DataKeys.BoardPieceId.WizardBoss &&
                        !p.HasEffectState(DataKeys.EffectStateType.WizardDoppelganger))
                    {
                        Vector3 bossPosition = gameContext.boardModel.GetLocalPosForTile(p.gridPos.min);
                        VFXExtensions.Play(DataKeys.VFXId.PflashBangHit, bossPosition);
                    }
                }
                break;
            case "ralma":
                // Searches only pieces that have already been removed from the board.
                var ralma = gameContext.pieceAndTurnController.FindFirstRemovedPiece(p => p.boardPieceId == DataKeys.BoardPieceId.Ralma);
                if (ralma != null)
                {
                    // Removing the resurrect-after-turns effect is what lets Ralma come back on
                    // the next turn.
                    ralma.DisableEffectState(DataKeys.EffectStateType.RessurectAfterTurns);
                    Debug.Log("Ralma found, spawning her next turn");
                }
                else
                {
                    Debug.LogWarning("No ralma found, either ralma isn't relevant on this level, or also, this command doesn't work on the first turn");
                }
                break;
            case "spawnSnakeBoss":
                // At least four spawn tiles are needed: three body pieces and one tail. The
                // shuffle decides which tiles they get.
                List<IntPoint2D> snakeTiles = SnakeBossBehaviour.GetSnakeSpawnTiles(gameContext.boardModel.tileSet);
                if (snakeTiles.Count < 4)
                    RG.LogError("Snake spawn tiles not configured for this level");
                // One random source both shuffles the tiles and picks each piece's rotation.
                Utils.IRnd rnd = Utils.Rnd.NetworkUnsafeRandom();
                rnd.DeterministicShuffle(ref snakeTiles);
                // The first three shuffled tiles get SnakeBoss pieces and the fourth a
                // SnakeTailBoss, each with its own network id, all sent in one spawn event.
                var snakes = new List<PieceSpawnSettings>
                {
                    new PieceSpawnSettings(DataKeys.BoardPieceId.SnakeBoss, BoardEntities.Team.Two)
                        .SetSpawnTile(snakeTiles[0]).SetRandomRotation(rnd)
                        .SetNetworkId(gameContext.networkController.AllocateNetworkID()),
                    new PieceSpawnSettings(DataKeys.BoardPieceId.SnakeBoss, BoardEntities.Team.Two)
                        .SetSpawnTile(snakeTiles[1]).SetRandomRotation(rnd)
                        .SetNetworkId(gameContext.networkController.AllocateNetworkID()),
                    new PieceSpawnSettings(DataKeys.BoardPieceId.SnakeBoss, BoardEntities.Team.Two)
                        .SetSpawnTile(snakeTiles[2]).SetRandomRotation(rnd)
                        .SetNetworkId(gameContext.networkController.AllocateNetworkID()),
                    new PieceSpawnSettings(DataKeys.BoardPieceId.SnakeTailBoss, BoardEntities.Team.Two)
                        .SetSpawnTile(snakeTiles[3]).SetRandomRotation(rnd)
                        .SetNetworkId(gameContext.networkController.AllocateNetworkID())
                };

                SerializableEventQueue.GetInstance().SendEventRequest(
                    SerializableEvents.SerializableEvent.CreatePieceSpawned(snakes, 0f));
                break;
            default:
                break;
        }
    }

    private void Suicide()
    {
        // Only the local player's active piece is affected; when there is none, nothing happens.
        Piece piece = gameContext.pieceAndTurnController.GetActivePieceForPlayer(PlayerHub.MyPlayerID);
        if (piece != null)
        {
            piece.SetStatAbsoluteValue(Stats.Type.Health, 0);
        }
    }

    private void ResolveDice()
    {
        // Only the master client may send this; other clients log a warning and return.
        if (!PhotonNetwork.IsMasterClient)
        {
            Debug.LogWarning("ResolveDice only work on MasterClient");
            return;
        }

        // Always resolves the current piece's dice as a Hit, whatever argument the console passes.
        SerializableEventQueue.GetInstance().SendEventRequest(
            new SerializableEvents.SerializableEventResolveDice(gameContext.pieceAndTurnController.CurrentPieceId,
                Dice.Outcome.Hit, false));
    }

    private string[] LevelsToHints()
    {
        // Every level in the sequence configuration is offered, sorted alphabetically.
        return gameContext.levelSequenceConfiguration.levelDefinitionsList.Select(levelDef => levelDef.sceneName).ToArray()
                    .OrderBy(str => str)
                    .ToArray();

    }

    private void StartPVPGame(string pvpSceneName)
    {
        // An empty name returns at once without starting a game.
        if (pvpSceneName.Length == 0) return;

        // Find out the actual scene name
        string theMap = "";
        // Takes the first scene in sorted order whose name contains the typed text, ignoring case.
        // If the scenes are "ArenaA" and "ArenaB", then "arena" picks ArenaA. When nothing
        // matches, theMap stays empty.
        foreach (string lvl in LevelsToHints())
        {
            if (lvl.ToLower().Contains(pvpSceneName.ToLower()))
            {
                if (theMap == "")
                {
                    theMap = lvl;
                }
            }
        }

        gameContext.gameStateMachine.singlePlayerPieces = 0;
        // The PVP sequence always starts on "TeamSelectFloor" and then moves to the chosen map,
        // with one hero per player.
        LevelSequence levelSequence = new LevelSequence(new String[]{"TeamSelectFloor", theMap}, LevelSequence.GameType.PVP, GameConfigType.PVP, LevelSequence.ControlType.OneHero);
        // The game is created in Private mode; singlePlayerPieces is reset to zero first.
        gameContext.gameStateMachine.CreateGame(levelSequence, null, null, Boardgame.Networking.CreateGameMode.Private);
    }

    void DamageSelf(int amount)
    {
        // Sent to all clients so each one deals the same damage to its own copy of the board.
        GetComponent<PhotonView>().RPC("RPCDamageSelf", RpcTarget.All, amount);
    }

    [PunRPC]
    private void RPCDamageSelf(int amount)
    {
        // Amounts below 1 are raised to 1, so 0 or -3 deal one point of damage.
        if (amount < 1)
        {
            amount = 1;
        }

        // The target is the piece whose turn it is, so the damage lands on whoever is acting, not
        // on the player who typed the command.
        var currentPieceId = gameContext.pieceAndTurnController.CurrentPieceId;
        var piece = gameContext.pieceAndTurnController.GetPiece(currentPieceId);
        Debug.Log($"Dealing {amount} damage to {piece}");
        // Damage comes from the piece's own minimum tile and goes through the normal DealDamage
        // path, including the overkill controller.
        Boardgame.BoardEntities.Abilities.Damage.DealDamage(piece, new Boardgame.BoardEntities.Abilities.Damage(amount), piece.gridPos.min, gameContext.pieceAndTurnController, gameContext.boardModel, gameContext.overkillController);
    }

    void RequestAddCard(string[] abilityKeyValue)
    {
        if (abilityKeyValue.Length == 0)
        {
            return;
        }

        if (!Enum.TryParse(abilityKeyValue[0], true, out DataKeys.AbilityKey abilityKey))
        {
            RG.LogWarn("Card " + abilityKeyValue[0] + " not found");
            return;
        }

        // The optional count is read with Int32.Parse, so a non-numeric count throws. Without a
        // count, 1 is used.
        var count = abilityKeyValue.Length > 1 ? Int32.Parse(abilityKeyValue[1]) : 1;
        // Sent only to the master client, together with the requester's actor number.
        GetComponent<PhotonView>().RPC("RPCRequestAddCard", RpcTarget.MasterClient, abilityKey, count, PhotonNetwork.LocalPlayer.ActorNumber);
    }

    [PunRPC]
    void RPCRequestAddCard(DataKeys.AbilityKey abilityKey, int count, int requestee)
    {
        // Guards against being run on a non-master client, since the master alone changes
        // inventories.
        if (!PhotonNetwork.IsMasterClient)
        {
            return;
        }

        // In skirmish mode only pieces owned by the client running this, the master, get the
        // cards. Otherwise every player piece gets them.
        if (GameHub.GameModeSkirmish)
        {
            foreach (Piece p in gameContext.pieceAndTurnController.GetPlayerPieces())
            {
                if (p != null && gameContext.pieceAndTurnController.PieceBelongsToMe(p.networkID))
                {
                    // The count is clamped to between 1 and 5, so 0 adds one copy and 9 adds five.
                    for (int i = Mathf.Clamp(count, 1, 5); i > 0; i--)
                    {
                        p.TryAddAbilityToInventory(abilityKey, false, false);
                    }
                }
            }
        }
        else
        {
            List<Piece> players = gameContext.pieceAndTurnController.GetPlayerPieces();
            for (int i = 0; i < players.Count; i++)
            {
                for (int j = Mathf.Clamp(count, 1, 5); j > 0; j--)
                {
                    players[i].TryAddAbilityToInventory(abilityKey, false, false);
                }
            }
        }
    }

    void RequestBuyPiece(string[] boardPieceId)
    {
        // An empty argument list does nothing and logs nothing.
        if (boardPieceId.Length == 0)
        {
            return;
        }
        if (!Enum.TryParse(boardPieceId[0], true, out DataKeys.BoardPieceId boardPieceEnumId))
        {
            RG.LogWarn("BoardPieceID " + boardPieceId[0] + " not found");
            return;
        }
        // Finds the event queue under "/GameLogic", as the heal command does.
        SerializableEventQueue serializableEventQueue = Find.ComponentOnChild<SerializableEventQueue>(this, "/GameLogic");
        foreach (Piece p in gameContext.pieceAndTurnController.GetPlayerPieces())
        {
            if (p != null && gameContext.pieceAndTurnController.PieceBelongsToMe(p.networkID))
            {
                // One buy event is sent for each player piece this client owns, with ignoreCost
                // set so the price is not charged.
                var serializableEventBuyPVPUnit = new SerializableEventBuyPVPUnit(boardPieceEnumId, p.networkID);
                serializableEventBuyPVPUnit.ignoreCost = true;
                serializableEventQueue.SendEventRequest(serializableEventBuyPVPUnit);
            }
        }
    }

    void TileEffect(string[] args)
    {
        // Needs exactly an effect name and two integer coordinates. A null or wrongly sized
        // argument list warns and returns.
        if (args == null || args.Length != 3)
        {
            RG.LogWarn("TileEffect command syntax: tileEffect [effect] [x coordinate] [y coordinate]");
            return;
        }

        if (!Enum.TryParse(args[0], true, out Boardgame.Board.TileEffect tileEffect))
        {
            RG.LogWarn("Tile effect " + args[0] + " not found");
            return;
        }

        if (!int.TryParse(args[1], out var x) || !int.TryParse(args[2], out var y))
        {
            RG.LogWarn("bad TileEffect int coordinate");
            return;
        }

        // The parsed effect and coordinates go to the master client, which alone adds the layer.
        GetComponent<PhotonView>().RPC("RPCTileEffect", RpcTarget.MasterClient, tileEffect, x, y);
    }

    [PunRPC]
    void RPCTileEffect(Boardgame.Board.TileEffect tileEffect, int x, int y)
    {
        if (!PhotonNetwork.IsMasterClient)
        {
            return;
        }

        // Adds the effect to a single 1x1 tile at (x, y).
        gameContext.boardModel.AddTileLayer(tileEffect, new TileRect(x, y, 1));
    }

    [PunRPC]
    private void RPCShowMessage(int pieceId, int fromPlayer, string text)
    {
        // -1 means a chat message from a player and is shown as a camera message with that
        // player's filtered nickname. Any other value is a piece id, and the text appears as that
        // piece's dialogue.
        if (pieceId == -1)
        {
            var playerName = PlayerHub.GetFilteredPlayerNickName(new PlayerId(fromPlayer));
            GameUI.ShowCameraMessage("Message from " + playerName + ": " + text, 4f);
        }
        else
        {
            GameUI.PieceDialouge(pieceId, text, gameContext.pieceAndTurnController);
        }
    }

    private void Msg(string[] str)
    {
        string msg = "";
        // Joins the words with a space after each one, so "yes" is sent as "yes ".
        for (int i = 0; i < str.Length; i++) msg = msg + str[i] + " ";

        GetComponent<PhotonView>().RPC("RPCShowMessage", RpcTarget.All, -1, PhotonNetwork.LocalPlayer.ActorNumber, msg);
    }
    
    private void PieceSpeak(string[] str)
    {
        if (str.Length < 1)
            return;

        int i = 1;
        // A numeric first word is taken as the piece id and the text starts after it. Otherwise
        // the local active piece speaks everything. "pieceSpeak 12 hi" makes piece 12 say "hi ",
        // while "pieceSpeak hi" makes your own piece say "hi ".
        if (!int.TryParse(str[0], out int pieceId))
        {
            pieceId = gameContext.pieceAndTurnController.GetActivePieceForPlayer(PlayerHub.MyPlayerID).networkID;
            i = 0;
        }
        string msg = "";
        for (; i < str.Length; i++) msg = msg + str[i] + " ";

        GetComponent<PhotonView>().RPC("RPCShowMessage", RpcTarget.All, pieceId, PhotonNetwork.LocalPlayer.ActorNumber, msg);
    }

    private void TrySendToPlayer(string result, PlayerId playerId)
    {
        PhotonView photonView = GetComponent<PhotonView>();
        // Sends only to the Photon player whose actor number matches the requester. If that player
        // is no longer in the room, the reply goes to everyone instead.
        foreach (Player player in PhotonNetwork.PlayerList)
        {
            if (player.ActorNumber == playerId.Value)
            {
                photonView.RPC("DisplayCommandResult", player, result);
                return;
            }
        }
        photonView.RPC("DisplayCommandResult", RpcTarget.All, result);
    }

    /// <summary>
    /// Last text shown by DisplayCommandResult, including anything stacked under it. Together with
    /// lastTime it joins replies that arrive close together.
    /// </summary>
    private string lastMessage = "";
    [PunRPC]
    private void DisplayCommandResult(string result, PhotonMessageInfo pmi)
    {
        // The sender's actor number is part of the header, so replies from different clients can
        // be told apart.
        string message = "Result from player " + pmi.Sender.ActorNumber + "\n<color=red>" + result + "</color>";
        Debug.Log(message);
        float timeSpanShowLastOnly = 6f;
        float thisTime = Time.time;
        // A reply within six seconds of the previous one is shown above it. Because lastMessage
        // already holds earlier stacked text, replies at 10, 13 and 18 seconds show all three
        // together. Before the first reply lastTime is 0, so a reply in the first six seconds gets
        // an empty line appended.
        if (thisTime - lastTime < timeSpanShowLastOnly)
        {
            message += "\n" + lastMessage;
        }

        lastTime = thisTime;
        lastMessage = message;
        GameUI.ShowCameraMessage(message, 4f);
    }

    private float lastTime;

    void ShowAllPieces(string s)
    {
        // Null, empty, "1" or "true" in any letter case switch the flag on; every other value
        // switches it off.
        PieceFogOfWar.debugShowAllPieces = string.IsNullOrEmpty(s) || s == "1" || s.ToLower() == "true";
        PieceFogOfWar[] fogs = FindObjectsOfType<PieceFogOfWar>();
        for (int i = 0; i < fogs.Length; i++)
        {
            // The reveal runs only when the flag is on. Switching it off changes the flag and
            // nothing else here.
            if (PieceFogOfWar.debugShowAllPieces)
            {
                fogs[i].OnRevealed();
            }
        }
    }

    void Add4Random()
    {
        // Only the master client may add pieces this way, and only while exactly one player piece
        // exists.
        if (!PhotonNetwork.IsMasterClient) return;
        if (gameContext.pieceAndTurnController.GetNumberOfPlayerPieces() != 1)
            return;   // Currently not synced so only 1 piece is allowed.

        // -3 asks GetHeroes for three random heroes, and the same hero may come up more than once.
        List<DataKeys.BoardPieceId> heroes = GetHeroes(-3);
        GetComponent<PhotonView>().RPC("RPCAddPlayerPiece", RpcTarget.MasterClient, heroes.ToArray());

        // Creates the local multiplayer card handler on this object if it is missing, and
        // initialises it for the new pieces.
        Find.ComponentOrCreate<Cards.LocalMultiplayerCardHandler>(this.gameObject).Init(gameContext.pieceAndTurnController);
    }

    void Add4Pieces()
    {
        if (!PhotonNetwork.IsMasterClient) return;
        if (gameContext.pieceAndTurnController.GetNumberOfPlayerPieces() != 1)
            return;   // Currently not synced so only 1 piece is allowed.
        Piece activePiece = gameContext.pieceAndTurnController.GetActivePieceForPlayer(PlayerHub.MyPlayerID);
        List<DataKeys.BoardPieceId> heroes = GetHeroes();
        // Removes the active piece's hero so all four pieces differ. With five heroes and the
        // active one removed, four remain and the list is cut to the first three.
        heroes.Remove(activePiece.boardPieceId);
        if (heroes.Count > 3)
        {
            heroes.RemoveRange(3, heroes.Count - 3);
        }


        GetComponent<PhotonView>().RPC("RPCAddPlayerPiece", RpcTarget.MasterClient, heroes.ToArray());

        Find.ComponentOrCreate<Cards.LocalMultiplayerCardHandler>(this.gameObject).Init(gameContext.pieceAndTurnController);
    }

    public void AddPiecePVP()
    {
        if (!PhotonNetwork.IsMasterClient)
            return;
        // Stops once four player pieces exist, the same limit RPCAddPlayerPiece enforces.
        if (gameContext.pieceAndTurnController.GetNumberOfPlayerPieces() >= 4)
            return;

        // The flag is true when the current piece count is odd; with one piece, the piece added
        // now gets the swap flag.
        gameContext.serializableEventQueue.debugSwapHeroForPVP = gameContext.pieceAndTurnController.GetNumberOfPlayerPieces() % 2 == 1;
        // The current piece count is used as a 1-based hero number: with 1 piece it adds hero #1,
        // with 2 it adds hero #2. With 0 pieces it falls through to a random hero.
        List<DataKeys.BoardPieceId> heroes = GetHeroes(gameContext.pieceAndTurnController.GetNumberOfPlayerPieces());

        GetComponent<PhotonView>().RPC("RPCAddPlayerPiece", RpcTarget.MasterClient, heroes.ToArray());

        Find.ComponentOrCreate<Cards.LocalMultiplayerCardHandler>(this.gameObject).Init(gameContext.pieceAndTurnController);
    }

    void GodSpeed()
    {
        GetComponent<PhotonView>().RPC("RPCGodSpeed", RpcTarget.All);
    }

    [PunRPC]
    void RPCGodSpeed()
    {
        List<Piece> players = gameContext.pieceAndTurnController.GetPlayerPieces();
        for (int i = 0; i < players.Count; i++)
        {
            Piece p = players[i];

            // Adds the God effect with duration -1; RPCMortal removes the same effect.
            p.effectSink.AddStatusEffect(DataKeys.EffectStateType.God, -1, true);

            Stats.Type speedStat = Stats.Type.Speed;
            int max;
            // The return values of the min and max lookups are not checked; their out values are
            // used as the clamp range.
            p.effectSink.TryGetStatMax(speedStat, out max);
            int min;
            p.effectSink.TryGetStatMin(speedStat, out min);
            // Raises speed by 3 within the stat's range. With speed 4 and a maximum of 6 the
            // result is 6, not 7.
            int newSpeed = Mathf.Clamp(p.GetStat(speedStat) + 3, min, max);
            p.SetStatAbsoluteValue(speedStat, newSpeed);

        }

    }

    void Mortal()
    {
        GetComponent<PhotonView>().RPC("RPCMortal", RpcTarget.All);
    }

    [PunRPC]
    void RPCMortal()
    {
        List<Piece> players = gameContext.pieceAndTurnController.GetPlayerPieces();
        for (int i = 0; i < players.Count; i++)
        {
            // Removes only God. The speed added by godspeed stays.
            players[i].effectSink.RemoveStatusEffect(DataKeys.EffectStateType.God);
        }
    }

    void RequestAddStatusEffect(string[] args)
    {
        if (args.Length == 0)
        {
            GameUI.ShowCameraMessage("Must specify an EffectStateType. Example: Frozen", 4f);
            return;
        }

        // Parsing ignores case, so "frozen" matches Frozen.
        if (!Enum.TryParse(typeof(DataKeys.EffectStateType), args[0], true, out object result))
        {
            GameUI.ShowCameraMessage("Invalid EffectStateType \"" + args[0] + "\".", 4f);
            return;
        }

        var effectState = (DataKeys.EffectStateType)result;
        // The configured duration is the default. A numeric second argument replaces it, and a
        // non-numeric one shows a message and sends nothing.
        int overrideDuration = StatusEffectsConfig.GetConfigFor(effectState).durationTurns;
        if (args.Length > 1 && !Int32.TryParse(args[1], out overrideDuration))
        {
            GameUI.ShowCameraMessage("Invalid overrideDuration \"" + args[1] + "\".", 4f);
            return;
        }

        // The effect goes on the piece whose turn it is. Its id is read on this client and sent to
        // the master client.
        var currentPieceId = gameContext.pieceAndTurnController.CurrentPieceId;
        GetComponent<PhotonView>().RPC("RPCRequestAddStatusEffect", RpcTarget.MasterClient, effectState, overrideDuration, currentPieceId);
    }

    [PunRPC]
    void RPCRequestAddStatusEffect(DataKeys.EffectStateType effectState, int overrideDuration, int pieceId)
    {
        if (!PhotonNetwork.IsMasterClient)
        {
            return;
        }

        // The master client applies the effect with the given duration to the piece it finds under
        // that id.
        var piece = gameContext.pieceAndTurnController.GetPiece(pieceId);
        piece.effectSink.AddStatusEffect(effectState, overrideDuration, true);
    }
	
    List<DataKeys.BoardPieceId> GetHeroes(int i = 99 /* All heroes */)
    {
        List<DataKeys.BoardPieceId> selectableHeroBoardPieceIds = this.selectableHeroBoardPieceIds;
        // A negative i means |i| random picks, which may repeat: -3 gives three heroes.
        if (i < 0) // Multiple random heroes
        {
            int count = Mathf.Abs(i);
            List<DataKeys.BoardPieceId> result = new List<DataKeys.BoardPieceId>(count);
            for (int j = 0; j < count; j++)
            {
                result.Add(selectableHeroBoardPieceIds[UnityEngine.Random.Range(0, selectableHeroBoardPieceIds.Count)]);
            }
            return result;
        }
        else if (i == 99) // All heroes
        {
            // 99 returns a copy of the whole list, so callers may remove from it without changing
            // the field.
            return new List<DataKeys.BoardPieceId>(selectableHeroBoardPieceIds);
        }
        else if (i > 0 && i <= selectableHeroBoardPieceIds.Count) // Specific hero (on list)
        {
            // 1 to Count returns the single hero at position i: i = 2 gives the second hero in the
            // list.
            List<DataKeys.BoardPieceId> result = new List<DataKeys.BoardPieceId>();
            result.Add(selectableHeroBoardPieceIds[i - 1]);
            return result;
        }

        // Not a valid heroPieceId, get a random hero instead
        var heroes = new List<DataKeys.BoardPieceId>();
        // 0, or a number above Count that is not 99, gives one random hero.
        heroes.Add(selectableHeroBoardPieceIds[UnityEngine.Random.Range(0, selectableHeroBoardPieceIds.Count)]);
        return heroes;
    }

    void AddPlayerPiece(int characterClassIndex)
    {
        // The chosen hero array goes to the master client, which places the pieces next to the
        // sender's active piece.
        GetComponent<PhotonView>().RPC("RPCAddPlayerPiece", RpcTarget.MasterClient, GetHeroes(characterClassIndex).ToArray());
        
        Find.ComponentOrCreate<Cards.LocalMultiplayerCardHandler>(this.gameObject).Init(gameContext.pieceAndTurnController);
    }

    void AddPlayerPieceFromBoardPieceId(string boardPieceIdAsString)
    {
        // The name is parsed ignoring case and must also be one of the selectable heroes.
        // Otherwise a warning is logged and nothing is sent.
        if (!Enum.TryParse(boardPieceIdAsString, true, out DataKeys.BoardPieceId boardPieceId))
        {
            RG.LogWarn("PlayerPiece " + boardPieceIdAsString + " not found");
            return;
        }
        if (!selectableHeroBoardPieceIds.Contains(boardPieceId))
        {
            RG.LogWarn("PlayerPiece " + boardPieceIdAsString + " not found among hero pieces");
            return;
        }

        GetComponent<PhotonView>().RPC("RPCAddPlayerPiece", RpcTarget.MasterClient, new DataKeys.BoardPieceId[] { boardPieceId });

        Find.ComponentOrCreate<Cards.LocalMultiplayerCardHandler>(this.gameObject).Init(gameContext.pieceAndTurnController);
    }

    [PunRPC]
    void RPCAddPlayerPiece(DataKeys.BoardPieceId[] pieces, PhotonMessageInfo pmi)
    {
        // Ignores the request when no game is running.
        if (!gameContext.pieceAndTurnController.GameIsRunning)
        {
            return;   // Current gameboard does not contain piece anymore
        }

        int numPlayers = gameContext.pieceAndTurnController.GetNumberOfPlayerPieces();

        // Four player pieces is the limit; further requests are dropped.
        if (numPlayers >= 4)
        {
            return;   // There is already 4 players playing
        }

        // Pieces go to the Photon player who sent the RPC, and they spawn around that player's
        // active piece.
        PlayerId playerId = new PlayerId(pmi.Sender.ActorNumber);
        Piece activePiece = gameContext.pieceAndTurnController.GetActivePieceForPlayer(playerId);

        // An empty request becomes one random hero. A single hero while no player pieces exist
        // goes through character selection instead of being placed directly.
        if (pieces.Length == 0)
        {
            pieces = new DataKeys.BoardPieceId[] { selectableHeroBoardPieceIds[UnityEngine.Random.Range(0, selectableHeroBoardPieceIds.Count)] };
        }
        else if (numPlayers == 0 && pieces.Length == 1)
        {
            // Skip the pick character process if it's the first piece
            gameContext.characterSelectController.SelectCharacter(pieces[0]);
            return;
        }

        var transientState = Boardgame.Board.TransientBoardState.CreateTransientBoardState(gameContext.boardModel, gameContext.pieceAndTurnController);
        for (int i = 0; i < pieces.Length; i++)
        {
            // Searches up to two tiles around the sender's active piece. Every rect found is
            // marked as occupied in the shared transient state, so the next hero in the same
            // request gets a different spot. Heroes with no free spot are skipped silently.
            TileRect spawnRect = gameContext.boardModel.TryFindFreeSpawnPoint(activePiece.gridPos, 2 /* Allow two spaces away for spawning pieces */, transientState);
            if (spawnRect != TileRect.Invalid)
            {
                transientState.MarkTileRectAsOccupied(spawnRect);
                gameContext.pieceAndTurnController.RequestPlacePlayerPiece(playerId, pieces[i], spawnRect.min);
            }
        }
    }

    void DebugPieceAttackTarget(int pieceId)
    {
        RG.Log("Debug FindAttackTarget for piece " + pieceId);
        // Id 0 is logged and ignored; no drawing is done.
        if (pieceId == 0)
        {
            return;
        }

        Piece piece = gameContext.pieceAndTurnController.GetPiece(pieceId);

        PieceAI pieceAI = piece.pieceAI;

        // The drawing object is created once and reused; Clear removes the labels from the
        // previous call.
        if (editorDebugDrawing == null)
        {
            GameObject go = new GameObject("EditorDebugDrawing");
            editorDebugDrawing = go.AddComponent<EditorDebugDrawing>();
        }

        editorDebugDrawing.Clear();

        // The queried piece is labelled in green even when it has no AI. Pieces without AI stop
        // after this label.
        DrawDebugLabelAbovePiece(piece, "It's a me "+pieceId, Color.green, editorDebugDrawing);
        if (pieceAI == null)
            return;

        // Builds a board query for the piece with the network-unsafe random source, so this
        // inspection stays local.
        var query = gameContext.boardModel.CreateBoardQuery(pieceId, gameContext.pieceAndTurnController, gameContext.boardModel, Utils.Rnd.NetworkUnsafeRandom());

        Boardgame.Board.AttackTarget attackTarget = query.FindAttackTarget();

        // The chosen target gets a red label saying whether the piece can see it.
        if (attackTarget.Valid)
        {
            string visibleText = attackTarget.pieceVisible ? "visible" : "can't see";
            DrawDebugLabelAbovePiece(attackTarget.piece, "TARGET\n"+visibleText, Color.red, editorDebugDrawing);
        }
        var priorityTargets = query.GetVisiblePriorityAttackTargets();

        for (int i = 0; i < priorityTargets.Count; i++)
        {
            // Visible priority targets get an orange label, except the queried piece itself.
            if (priorityTargets[i].networkID != pieceId)
                DrawDebugLabelAbovePiece(priorityTargets[i], "visible valid", new Color(1,0.5f,0.15f),editorDebugDrawing);
        }
    }

    private void DrawDebugLabelAbovePiece(Piece p, string s, Color c, EditorDebugDrawing ed)
    {
        // Draws from the piece's height marker to a point 4 units higher, with the text another
        // 0.5 above that, in the given colour.
        Vector3 startPoint = p.GetPieceInternalAssets().characterHeightMarker.position;

        Vector3 endPoint = new Vector3(startPoint.x, startPoint.y + 4, startPoint.z);

        Vector3 textPos = new Vector3(endPoint.x, endPoint.y + 0.5f, endPoint.z);
        editorDebugDrawing.AddLine(startPoint, endPoint, c);
        editorDebugDrawing.AddText(s, textPos, c);
    }

    void RequestUseAbilityOnPiece(string[] args)
    {
        // Only the one-argument form (balls) and the five-argument form (coordinates) are
        // accepted; any other count prints both syntaxes.
        if (args == null || (args.Length != 1 && args.Length != 5))
        {
            RG.LogWarn(
                "UseAbility command syntax using tile positions: useAbility [abilityKey] [attacker X] [attacker Y] [target X] [target Y]");
            RG.LogWarn(
                "UseAbility command syntax using spawn and target balls: useAbility [abilityKey]");
            return;
        }

        if (!Enum.TryParse(args[0], true, out DataKeys.AbilityKey abilityKeyId))
        {
            RG.LogWarn("Ability " + args[0] + " not found");
            return;
        }

        IntPoint2D attackerTile;
        IntPoint2D target;
        if (args.Length == 1)
        {
            attackerTile = GetSpawnTilePosition();
            target = GetTargetTilePosition();
            // Attacker and target tiles come from the spawn ball and target ball. Without balls
            // they fall back to the local active piece or the board middle.
            GetComponent<PhotonView>().RPC("RPCRequestUseAbilityOnPiece", RpcTarget.MasterClient, abilityKeyId, attackerTile, target);
        }
        else
        {
            if (!int.TryParse(args[1], out var attackerX) ||
            !int.TryParse(args[2], out var attackerY))
            {
                RG.LogWarn(
                    "Bad Attacker coordinates");
                return;
            }

            if (!int.TryParse(args[3], out var targetX) ||
            !int.TryParse(args[4], out var targetY))
            {
                RG.LogWarn(
                    "Bad Target coordinates");
                return;
            }

            attackerTile = new IntPoint2D(attackerX, attackerY);
            target = new IntPoint2D(targetX, targetY);
            // Coordinates are checked on this client; the master client then looks up the
            // attacker.
            GetComponent<PhotonView>().RPC("RPCRequestUseAbilityOnPiece", RpcTarget.MasterClient, abilityKeyId, attackerTile, target);
        }

        
    }

    [PunRPC]
    void RPCRequestUseAbilityOnPiece(DataKeys.AbilityKey abilityKey, IntPoint2D attackerPieceTile, IntPoint2D targetTile)
    {
        if (!PhotonNetwork.IsMasterClient)
        {
            return;
        }

        // The attacker is whatever piece stands on the given tile, on any team.
        var attackerPiece = gameContext.pieceAndTurnController.FindPieceWithPosition(attackerPieceTile, PieceAndTurnController.SearchPiece.All);

        if (attackerPiece == null)
        {
            Debug.LogError($"No attacker piece found on tile {attackerPieceTile}");
            return;
        }

        // The ability goes through the event queue with the attacker's network id, the target tile
        // and the attacker's tile.
        SerializableEventQueue.GetInstance().SendEventRequest(
            new SerializableEvents.SerializableEventUseAbility(attackerPiece.networkID, targetTile, abilityKey, attackerPieceTile));
    }

    private void TryFindBallController()
    {
        // Searches the scene only while nothing is cached, so it searches and logs again on every
        // call until a controller exists.
        if (debugBallController == null)
        {
            debugBallController = FindObjectOfType<DebugBallController>();
            if (debugBallController != null)
            {
                Debug.Log("DebugBallController found!");
            }
            else
            {
                Debug.Log("DebugBallController NOT found!");
            }
        }
    }

    private IntPoint2D GetTargetTilePosition()
    {
        TryFindBallController();
        if (debugBallController != null)
        {
            // Converts the ball's world position to tile coordinates with the board's
            // local-position lookup.
            return gameContext.boardModel.GetTileCoordinatesAtLocalPos(debugBallController.TargetBallWorldPos);
        }
        return GetMiddleOfBoard();
    }

    private IntPoint2D GetSpawnTilePosition()
    {
        TryFindBallController();
        if (debugBallController != null)
        {
            return gameContext.boardModel.GetTileCoordinatesAtLocalPos(debugBallController.SpawnBallWorldPos);
        }

        // Without a ball, falls back to the local active piece's minimum tile, then to the middle
        // of the board.
        Piece activePiece = gameContext.pieceAndTurnController.GetActivePieceForPlayer(PlayerHub.MyPlayerID);
        if (activePiece != null)
        {
            return activePiece.gridPos.min;
        }

        return GetMiddleOfBoard();
    }

    private IntPoint2D GetMiddleOfBoard()
    {
        // Integer division rounds down: a 41 by 31 board gives (20,15).
        return new IntPoint2D(gameContext.boardModel.tileSet.SizeX / 2, gameContext.boardModel.tileSet.SizeY / 2);
    }

    private void HideDebugBalls()
    {
        TryFindBallController();
        if (debugBallController != null)
        {
            debugBallController.HideSpawnAndTargetBalls();
        }
    }

    private void ShowDebugBalls()
    {
        TryFindBallController();
        if (debugBallController != null)
        {
            debugBallController.ShowSpawnAndTargetBalls();
        }
    }

    private void OffsetHands(string[] input)
    {
        Vector3 leftOffset = Vector3.zero;
        Vector3 rightOffset = Vector3.zero;
        
        // No arguments or a first argument of "Reset" sets both hand offsets to zero.
        if (input.Length == 0 || (input.Length != 0 && input[0] == "Reset"))
        {
            RG.GetHandTracking().UpdateHandRotationOffset(leftOffset, rightOffset);
            return;
        }

        List<float> numbers = new List<float>();
        
        foreach (string number in input)
        {
            // Every argument must be a number; the first one that is not aborts the whole command.
            if (float.TryParse(number, out float n))
            {
                numbers.Add(n);
            }
            else
            {
                RG.LogWarn("Bad Input. All arguments should be numbers.");
                return;
            }
        }

        // At least six numbers are needed: the first three are the left-hand offset and the next
        // three the right-hand one. Extra numbers are ignored.
        if (numbers.Count >= 6)
        {
            leftOffset = new Vector3(numbers[0], numbers[1], numbers[2]);
            rightOffset = new Vector3(numbers[3], numbers[4], numbers[5]);
            
        }
        else
        {
            RG.LogWarn("Bad Input. Too few arguments.");
            return;
        }
        
        RG.GetHandTracking().UpdateHandRotationOffset(leftOffset, rightOffset);
    }

    private void Tilt(string data)
    {
        if (!int.TryParse(data, out int direction))
        {
            RG.LogWarn("Bad Input. All arguments should be numbers.");
            return;
        }
        
        // The parsed direction is applied to the local player's slot through the avatar controller
        // singleton.
        AvatarController.Instance.Tilt(PlayerHub.MyPlayerSlot, direction);
    }
}
