/*
 * Runs scripted opponents for PVP matches on the master client, moving each AI player through a
 * fixed sequence of states: pick heroes, shop for units and cards, place units, ready up, then
 * take turns until the game ends. Tick is the only driver; it throttles work to one step per AI
 * player every 2.5 seconds and dispatches on each PlayerAiContext's state. Every decision is
 * turned into event requests on the SerializableEventQueue rather than changing the board
 * directly. currentPieceIndex and shopPieceIndices carry shopping progress between ticks, so
 * OnEnterGame must fill the contexts before Tick does anything, and Reset clears all of it.
 */
using System.Collections.Generic;
using System.Linq;
using Boardgame;
using Boardgame.Board;
using Boardgame.Board.HeatMaps;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.AI;
using Boardgame.BoardEntities.Abilities;
using static Boardgame.BoardEntities.Inventory;
using Boardgame.Data;
using Boardgame.LevelLoading;
using Boardgame.PlayerData;
using Boardgame.SerializableEvents;
using DataKeys;
using UnityEngine;
using Utils;
using Behaviour = Boardgame.BoardEntities.AI.Behaviour;

public class PlayerAIBehaviourController
{
    /// <summary>
    /// Counts down by frame time; it starts at zero, so the first tick after Reset acts at once.
    /// </summary>
    private float timer = 0f;
    private List<PlayerAiContext> playerAiContexts = new List<PlayerAiContext>();
    private readonly PlayerAIController playerAIController;
    private readonly PVPShopController shopController;
    private readonly SerializableEventQueue serializableEventQueue;
    private readonly PieceAndTurnController pieceAndTurnController;
    private readonly IPieceConfigProvider pieceConfigProvider;
    private readonly DiceRollingController diceRollingController;
    private readonly BoardModel boardModel;
    private readonly LevelManager levelManager;
    private readonly PlayerDataController playerDataController;
    private readonly PVPGameConfiguration pvpGameConfiguration;

    private int currentPieceIndex = 0;
    private int lastHandledPieceId = 0;
    /// <summary>
    /// Per-player index of the next piece to shop for, so each AI can resume its shopping over
    /// several ticks while sharing the single currentPieceIndex field.
    /// </summary>
    private Dictionary<PlayerId, int> shopPieceIndices = new Dictionary<PlayerId, int>();
    private IRnd random = Rnd.NetworkUnsafeRandom();

    public PlayerAIBehaviourController(PlayerAIController playerAIController, PVPShopController shopController,
        SerializableEventQueue serializableEventQueue, PieceAndTurnController pieceAndTurnController, IPieceConfigProvider pieceConfigProvider,
        DiceRollingController diceRollingController, BoardModel boardModel, LevelManager levelManager, PlayerDataController playerDataController, PVPGameConfiguration pvpGameConfiguration)
    {
        this.playerAIController = playerAIController;
        this.shopController = shopController;
        this.serializableEventQueue = serializableEventQueue;
        this.pieceAndTurnController = pieceAndTurnController;
        this.pieceConfigProvider = pieceConfigProvider;
        this.diceRollingController = diceRollingController;
        this.boardModel = boardModel;
        this.levelManager = levelManager;
        this.playerDataController = playerDataController;
        this.pvpGameConfiguration = pvpGameConfiguration;
    }

    /// <summary>
    /// Clears all per-match AI state, including the contexts, so OnEnterGame must be called again
    /// to rebuild them.
    /// </summary>
    public void Reset()
    {
        this.timer = 0f;
        this.currentPieceIndex = 0;
        this.lastHandledPieceId = 0;
        this.shopPieceIndices.Clear();
        this.playerAiContexts.Clear();
    }

    /// <summary>
    /// Creates one context per active AI player, each starting in PickHeroes. Calling it twice
    /// without Reset would add duplicate contexts.
    /// </summary>
    public void OnEnterGame()
    {
        foreach (var tuple in playerAIController.ActiveAIPlayers)
        {
            PlayerId playerId = tuple.Item1;
            PlayerAiConfig aiConfig = tuple.Item2;
            playerAiContexts.Add(new PlayerAiContext() { playerId = playerId, config = aiConfig, state = PlayerAiContext.State.PickHeroes });
        }
    }

    public void Tick()
    {
        // Only the master client drives the AI, so decisions are made once and reach the other
        // clients as queued events.
        if (!PlayerHub.IsMasterClient(PlayerHub.MyPlayerID))
        {
            return;
        }

        

        timer -= Time.deltaTime;
        if (timer > 0f)
        {
            return;
        }
        timer = 2.5f;

        // Each AI player advances at most one state handler per tick; a handler that changes state
        // is only followed up 2.5 seconds later.
        foreach (PlayerAiContext context in playerAiContexts)
        {
            var preState = context.state;
            switch (context.state)
            {
                case PlayerAiContext.State.PickHeroes: PickHeroes(context); break;
                case PlayerAiContext.State.BuyUnitsAndCards: BuyUnitsAndCards(context); break;
                case PlayerAiContext.State.PlaceUnits: PlaceUnits(context); break;
                case PlayerAiContext.State.ReadyUp: ReadyUp(context); break;
                case PlayerAiContext.State.WaitingForEndOfGame: WaitingForEndOfGame(context); break;
                default: break;
            }

            if (context.state != preState)
            {
                Debug.Log($"[PlayerAI] State {preState} -> {context.state}");
            }
        }
    }

    /// <summary>
    /// Counts every connected player on the same team as this AI, whether AI or not; PickHeroes
    /// uses this count.
    /// </summary>
    private int GetNumberOfAIInMyTeam(PlayerAiContext context)
    {
        Team myTeam = PlayerHub.GetPlayerTeam(context.playerId);
        var players = PlayerHub.GetConnectedPlayerIds();
        int numberOfPlayersInMyTeam = 0;
        foreach (var otherPlayer in players)
        {
            if (PlayerHub.GetPlayerTeam(otherPlayer) == myTeam)
            {
                numberOfPlayersInMyTeam++;
            }
        }

        return numberOfPlayersInMyTeam;
    }

    private void PickHeroes(PlayerAiContext context)
    {
        // Hero picking waits until the shop is shown; until then the state stays PickHeroes and is
        // retried next tick.
        if (!shopController.IsShopVisible)
        {
            return;
        }

        var playersInTeam = GetNumberOfAIInMyTeam(context);
        // A team of two picks one hero each and a solo player picks two; any other count picks
        // none but still moves on to shopping.
        int numberOfHeroesToPicj = playersInTeam switch
        {
            2 => 1,
            1 => 2,
            _ => 0,
        };
        for (int i = 0; i < numberOfHeroesToPicj; i++)
        {
            // Hero configs are cycled: with one config and two picks, both picks use Heroes[0].
            PlayerAiHeroConfig heroConfig = context.config.Heroes[i % context.config.Heroes.Length];
            // None means no fixed hero, so one is drawn from the enabled characters.
            DataKeys.BoardPieceId heroToPick = heroConfig.HeroId != BoardPieceId.None ? heroConfig.HeroId : PVPGameConfiguration.Instance.enabledCharacters[random.Next() % PVPGameConfiguration.Instance.enabledCharacters.Length];
            serializableEventQueue.SendEventRequest(new SerializableEventSelectHero(context.playerId, heroToPick));
        }

        // The shopping index for this player is cleared here so that shopping starts at its first
        // piece.
        context.state = PlayerAiContext.State.BuyUnitsAndCards;
        currentPieceIndex = 0;
        shopPieceIndices.Remove(context.playerId);
    }

    /// <summary>
    /// Handles one hero per call, using currentPieceIndex, which is restored for each AI context.
    /// </summary>
    private void BuyUnitsAndCards(PlayerAiContext context)
    {
        List<Piece> hero_pieces = pieceAndTurnController.GetPlayerPiecesInTeam(PlayerHub.GetPlayerTeam(context.playerId));
        // Shopping waits until the team holds exactly two pieces, which is what the hero picks
        // above add up to.
        if (hero_pieces.Count != 2)
        {
            Debug.Log($"[PlayerAI] Not 2 yet {hero_pieces.Count}");
            return;
        }

        // If the player has no stored index, TryGetValue sets currentPieceIndex to 0.
        shopPieceIndices.TryGetValue(context.playerId, out currentPieceIndex);
        List<Piece> pieces = pieceAndTurnController.GetPlayerPieces(context.playerId);
        Debug.Log($"[PlayerAI] current piece {currentPieceIndex+1} out of {hero_pieces.Count}");
        Piece currentPiece = pieces[currentPieceIndex];
        // Hero configs are matched to pieces by index, cycling with modulo as in PickHeroes.
        var heroConfig = context.config.Heroes[currentPieceIndex % context.config.Heroes.Length];

        foreach (var piece in heroConfig.UnitsToBring)
        {
            serializableEventQueue.SendEventRequest(new SerializableEventBuyPVPUnit(piece, currentPiece.networkID));
        }

        int remainingGold = heroConfig.GoldToBuyRandomUnits;
        // Greedy purchase in lineup order: with 10 gold and costs 4, 7, 3, it buys the 4 (6 left),
        // skips the 7 and buys the 3 (3 left).
        foreach (var unit in PVPShopController.GetBuyableUnitsLineup(20, pieceConfigProvider))
        {
            if (remainingGold >= unit.cost)
            {
                serializableEventQueue.SendEventRequest(new SerializableEventBuyPVPUnit(unit.boardPieceId, currentPiece.networkID));
                remainingGold -= unit.cost;
            }
        }

        // Card slots run on from 0 across the fixed cards and then the random cards, so each
        // bought card takes the next slot.
        int cardslot = 0;
        foreach (var card in heroConfig.CardsToBring)
        {
            serializableEventQueue.SendEventRequest(new SerializableEventBuyCard(card, 0, currentPiece.networkID, cardslot++));
        }

        remainingGold = heroConfig.GoldToBuyRandomCards;
        List<CardShopEntry> shopCards = PvpShopCardHelpers.GetShopCards(6, 9, currentPiece.boardPieceId, random, playerDataController).ToList();
        shopCards.Add(PvpShopCardHelpers.GetLimitedShopCard(playerDataController, pvpGameConfiguration));
        // The shop cards plus the limited card are shuffled before the greedy spend, so the same
        // budget can buy different cards on each run.
        foreach (var card in shopCards.OrderBy(c => random.Next()).ToList())
        {
            if (remainingGold >= card.cost)
            {
                serializableEventQueue.SendEventRequest(new SerializableEventBuyCard(card.card, 0, currentPiece.networkID, cardslot++));
                remainingGold -= card.cost;
            }
        }

        currentPieceIndex++;
        shopPieceIndices[context.playerId] = currentPieceIndex;
        // After the last piece is handled, shopping is reported finished for this player and the
        // stored index is removed.
        if (currentPieceIndex == pieces.Count)
        {
            serializableEventQueue.SendEventRequest(new SerializableEventFinishedShopping(context.playerId, currentPiece.networkID));
            context.state = PlayerAiContext.State.PlaceUnits;
            currentPieceIndex = 0;
            shopPieceIndices.Remove(context.playerId);
        }
    }

    private void PlaceUnits(PlayerAiContext context)
    {
        // Places every piece on the AI's team, not only this player's own.
        var ourPieces = pieceAndTurnController.GetPieces(p => p.Team == PlayerHub.GetPlayerTeam(context.playerId));
        List<IntPoint2D> startingPoints = levelManager.GetPVPStartingPoints(PlayerHub.GetPlayerTeam(context.playerId));

        TransientBoardState boardState = TransientBoardState.CreateTransientBoardState(boardModel, pieceAndTurnController);
        // Only starting points that still accept a level-entry spawn are kept.
        startingPoints.RemoveAll(p => !boardState.CanSpawn(p, TransientBoardState.Flag.LevelEntry));

        // Seeded from the game id, so placement is repeatable for a given game.
        var random = Rnd.Factory((int)GameHub.GameID);

        // Place units randomly.
        foreach (var piece in ourPieces)
        {
            int pointIndex = random.Range(0, startingPoints.Count);
            IntPoint2D point = startingPoints[pointIndex];
            // Each chosen point is removed so no two pieces get the same tile.
            startingPoints.RemoveAt(pointIndex);
            SerializableEventQueue.GetInstance().SendEventRequest(new SerializableEventPlacePVPUnit(piece.networkID, point));
        }

        context.state = PlayerAiContext.State.ReadyUp;
    }

    private void ReadyUp(PlayerAiContext context)
    {
        var pieces = pieceAndTurnController.GetPlayerPieces(context.playerId);
        // Ready-up is sent on behalf of the player's first piece.
        var myPiece = pieces[0];
        serializableEventQueue.SendEventRequest(new SerializableEventReadyToExitShop(context.playerId, new Dictionary<PlayerId, int>(), myPiece.networkID));
        context.state = PlayerAiContext.State.WaitingForEndOfGame;
        // Resets lastHandledPieceId as the AI moves into the turn-taking state.
        lastHandledPieceId = 0;
    }

    private void WaitingForEndOfGame(PlayerAiContext context)
    {
        if (!pieceAndTurnController.TryGetPlayerIdFromPieceId(pieceAndTurnController.CurrentPieceId, out PlayerId turnPlayerId) || turnPlayerId != context.playerId)
        {
            // Not our turn.
            return;
        }

        if (diceRollingController.WaitingForDiceRoll)
        {
            // Rolling and acting happen on separate ticks; the action is chosen once the roll no
            // longer blocks.
            diceRollingController.AutoRoll();
            return;
        }

        // Waits while queued events are still running, so the next choice sees the board after the
        // previous action.
        if (serializableEventQueue.queueIsProcessing)
        {
            return;
        }

        Piece currentPiece = pieceAndTurnController.CurrentPiece;
        if (currentPiece.IsDowned())
        {
            return;
        }

        // A heat map with a hot spot at the current piece and its move map feeds the tile searches
        // below, including CheatyMoveWithBias.
        var heatMap = boardModel.CreateHeatMap();
        var heatMapFactory = boardModel.levelHeatMaps.HeatMapFactory;
        heatMapFactory.AttachTo(heatMap, HeatMapFactory.PieceLookupType.AllPieces);
        heatMapFactory.AddHotSpot(currentPiece.gridPos);
        heatMapFactory.UpdateMoveMap(boardModel.tileSet, currentPiece.GetMoveRange(), currentPiece.Team, true);

        boardModel.levelHeatMaps.UpdateMoveMapForPiece(currentPiece);

        // Create a local random that's independent of how many things this particular
        // AI consumes from the main random number source since we want the AI to behave in
        // the save way on all devices. Seed it on the value of the current pieces position and
        // how far they are in to the game so we have some variance based on board state
        var randomSeed = currentPiece.gridPos.min.x + currentPiece.gridPos.min.y * 100 + pieceAndTurnController.CurrentRound * 10000;
        // Example: a piece at (3, 5) in round 2 gives the seed 3 + 500 + 20000 = 20503.
        var random = Rnd.Factory(randomSeed);

        BoardQuery boardQuery = boardModel.CreateBoardQuery(currentPiece.networkID, pieceAndTurnController, boardModel, random);

        Debug.Log($"[PlayerAI] current inventory for {currentPiece.boardPieceId}|{currentPieceIndex+1}. {currentPiece.inventory.ToString()}");
        // Inventory items are tried in shuffled order. The first usable item that finds a use
        // sends one ability event and ends the turn step for this tick.
        foreach (var item in currentPiece.inventory.Items.OrderBy(a => random.Next()).ToList())
        {
            if (!item.IsReplenishing && !item.IsDisabled && AbilityFactory.TryGetAbility(item.abilityKey, out Ability ability))
            {
                // Range is the piece's move range for abilities that use it, otherwise the
                // ability's maxRange.
                int useRange = ability.useMoveRange ? currentPiece.GetMoveRange() : ability.maxRange;
                List<Piece> targets = boardQuery.GetVisiblePriorityAttackTargets(useRange);
                // Abilities that may target the caster and affect its own team are cast on the
                // piece's own tile, so cast and effect are the same point.
                bool aoeAbility = ability.mayTargetSelf && ability.validEffectTeams.Contains(Ability.TeamMode.MyTeam);
                if (aoeAbility)
                {
                    // skip healing or armor when it isn't needed
                    if (ability.abilityKey == AbilityKey.HealingPotion && currentPiece.GetHealth() > 3
                        || (ability.abilityKey == AbilityKey.ReplenishArmor || ability.abilityKey == AbilityKey.PvPReplenishArmor) && currentPiece.GetArmor() != 0)
                    {
                        continue;
                    }

                    serializableEventQueue.SendEventRequest(SerializableEvent.CreateUseAbility(currentPiece.networkID, ability.abilityKey, currentPiece.gridPos.min, currentPiece.gridPos.min));
                    return;
                }
                else
                {
                    // Targets are tried in the order the query returns them; the first one that
                    // works is used.
                    foreach (var target in targets)
                    {
                        IntPoint2D targetCast = currentPiece.gridPos.min;
                        IntPoint2D targetEffect = target.gridPos.min;
                        if (ability.movesCaster != Ability.MovesCaster.No)
                        {
                            // A caster-moving ability is only used when the path to the target
                            // fully succeeds; partial moves skip that target.
                            if (Behaviour.MoveTowardsTile(new List<SerializableEvent>(), boardQuery, currentPiece.gridPos, target.gridPos, useRange, out var movePosition, boardModel, true, true) != Behaviour.MoveResult.Success)
                            {
                                continue;
                            }

                            targetCast = movePosition.min;
                            // If the target cannot be aimed at directly but can still be affected,
                            // the effect is placed on the tile the caster moves to.
                            if (!ability.IsValidTarget(target, boardQuery.piece.Team))
                            {
                                if (ability.IsValidEffect(target, boardQuery.piece.Team))
                                {
                                    targetEffect = targetCast;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                        }

                        serializableEventQueue.SendEventRequest(SerializableEvent.CreateUseAbility(currentPiece.networkID, ability.abilityKey, targetEffect, targetCast));
                        return;
                    }
                }
            }
        }

        // When no item was used, fall back to melee on a visible, reachable target that isn't
        // downed.
        AttackTarget meleeTarget = boardQuery.FindAttackTarget();
        if (meleeTarget.Valid && meleeTarget.pieceVisible && meleeTarget.inMeleeAttackRange && !meleeTarget.piece.IsDowned())
        {
            IntPoint2D targetPosition = meleeTarget.piece.gridPos.min;

            heatMap.FindClosestNonOccupiedDestination(new TileRect(targetPosition), out _);

            var result = Behaviour.MoveTowardsTile(new List<SerializableEvent>(), boardQuery, currentPiece.gridPos, meleeTarget.piece.gridPos, currentPiece.GetMoveRange(), out var movePosition, boardModel, true, true);
            
            // Success attacks from the tile reached, Partial only moves closer this turn, and any
            // other result falls back to a random biased move.
            if (result == Behaviour.MoveResult.Success)
            {
                SerializableEvent serializableEvent = SerializableEvent.CreateUseAbility(currentPiece.networkID, AbilityKey.PlayerMelee, targetPosition, movePosition.min);
                serializableEventQueue.SendEventRequest(serializableEvent);
            }
            else if (result == Behaviour.MoveResult.Partial)
            {
                serializableEventQueue.SendEventRequest(SerializableEvent.CreateMove(currentPiece.networkID, movePosition.min, false));
            }
            else
            {
                CheatyMoveWithBias(currentPiece, heatMap, boardQuery, random);
            }
        }
        else
        {
            CheatyMoveWithBias(currentPiece, heatMap, boardQuery, random);
        }
    }

    /// <summary>
    /// Moves the piece to a random nearby free tile, nudged toward a random Team.One piece. It
    /// finds the nearest free tile to the chosen point and sends the interact and move events that
    /// getting there needs.
    /// </summary>
    private void CheatyMoveWithBias(Piece piece, HeatMap heatMap, BoardQuery boardQuery, IRnd random)
    {
        int maxOffset = 2;
        IntPoint2D position = new IntPoint2D();
        var pieces = pieceAndTurnController.GetPlayerPiecesInTeam(Team.One);
        if (pieces.Count != 0)
        {
            int idx = random.Range(0, pieces.Count);
            // The bias is the offset to that piece, limited to two tiles on each axis.
            position = pieces[idx].gridPos.min - piece.gridPos.min;
            position.x = UnityEngine.Polybrush.Math.Clamp(position.x, -maxOffset, maxOffset);
            position.y = UnityEngine.Polybrush.Math.Clamp(position.y, -maxOffset, maxOffset);
        }

        int myMovement = piece.GetMoveRange();
        IntPoint2D moveToThere = new IntPoint2D(random.Range(-myMovement, myMovement+1), random.Range(-myMovement, myMovement+1));
        moveToThere += position;

        // Example with move range 3: bias (2, -2) plus random (3, 1) gives (5, -1), clamped to (3,
        // -1).
        moveToThere.x = UnityEngine.Polybrush.Math.Clamp(moveToThere.x, -myMovement, myMovement);
        moveToThere.y = UnityEngine.Polybrush.Math.Clamp(moveToThere.y, -myMovement, myMovement);

        IntPoint2D moveToTherePosition = piece.gridPos.min + moveToThere;
        // The search for the nearest free tile starts on the board: from two tiles or more off it, it finds none.
        moveToTherePosition.x = UnityEngine.Polybrush.Math.Clamp(moveToTherePosition.x, 0, heatMap.SizeX - 1);
        moveToTherePosition.y = UnityEngine.Polybrush.Math.Clamp(moveToTherePosition.y, 0, heatMap.SizeY - 1);
        heatMap.FindClosestNonOccupiedDestination(new TileRect(moveToTherePosition), out TileRect movePosition);
        List<SerializableEvent> walkThere = new List<SerializableEvent>();
        // Path events are collected into walkThere instead of being sent directly; only the
        // Interact events among them are forwarded below.
        Behaviour.MoveTowardsTile(walkThere, boardQuery, piece.gridPos, movePosition, piece.GetMoveRange(), out TileRect reachedPosition, boardModel, false, true);
        if (walkThere.Count > 0)
        {
            var lastCoord = IntPoint2D.Invalid;
            foreach (var serializableEvent in walkThere)
            {
                if (serializableEvent.type == SerializableEvent.Type.Interact)
                {
                    serializableEventQueue.SendEventRequest(serializableEvent);
                    // Records where the last interaction happens from, to tell whether that
                    // already leaves the piece on the reached tile.
                    lastCoord = (serializableEvent as SerializableEventInteract).coordToInteractFrom;
                }
            }

            if (lastCoord != reachedPosition.min)
            {
                // if last event was not to move us into the interact coordinate, then move there
                serializableEventQueue.SendEventRequest(SerializableEvent.CreateMove(piece.networkID, reachedPosition.min, false));
            }
        }
        else
        {
            // walk there
            serializableEventQueue.SendEventRequest(SerializableEvent.CreateMove(piece.networkID, reachedPosition.min, false));
        }
    }
}
