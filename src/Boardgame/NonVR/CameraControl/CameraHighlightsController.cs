/*
 * Turns game events into camera highlight requests for the non-VR camera. OnHandleEventRequest
 * filters each serializable event from the queue, the Highlight helpers build CameraHighlightData,
 * and InvokeHighlight passes that data to NewAction subscribers. Events are ignored outside
 * PlayingState and while highlights are locked; the end-game sequence or an external highlight can
 * set that lock, and only InitializeNewLevel clears it. wasActionProcessed and wasDiceSpawned,
 * reset on OnActionBegin, decide which event of one action gets the highlight. Key and
 * interactable discovery listen for fog reveal events and either highlight at once or wait for the
 * next hero turn, while uniqueIDs stop repeats within a level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Boardgame.BoardEntities;
using Boardgame.BoardPiece;
using Boardgame.Data;
using Boardgame.NonVR.BoardPiece;
using Boardgame.SerializableEvents;
using DataKeys;
using UnityEngine;
using Prototyping;

namespace Boardgame.NonVR.CameraControl
{
  public class CameraHighlightsController
  {
    /// <summary>
    /// Receives each highlight that passes the uniqueness, settings and lock checks in
    /// InvokeHighlight; with no subscriber nothing is shown.
    /// </summary>
    public Action<CameraHighlightData> NewAction;
    /// <summary>
    /// Per-action flags reset by OnActionBegin. wasActionProcessed blocks later events of the same
    /// action from adding a second highlight, and wasDiceSpawned lets a following Ability event
    /// through anyway.
    /// </summary>
    private bool wasActionProcessed;
    private bool wasDiceSpawned;
    /// <summary>
    /// Set once the key holder's highlight is sent, so CheckKeyPresence stops searching until
    /// InitializeNewLevel.
    /// </summary>
    private bool foundKey;
    private GameContext gameContext;
    private readonly NonVrCameraUtils utils;
    private readonly CameraControlSettings settings;
    /// <summary>
    /// Interactables already given a reveal listener or handled, so repeated fog updates don't
    /// attach a second listener.
    /// </summary>
    private readonly HashSet<Interactable> reviledInteractables = new HashSet<Interactable>();
    /// <summary>
    /// uniqueIDs of highlights already sent this level; an ID of 0 is never treated as a duplicate.
    /// </summary>
    private readonly HashSet<int> presentedHighlights = new HashSet<int>();
    /// <summary>
    /// When true, OnHandleEventRequest drops every event, and InvokeHighlight passes only end-level
    /// animations.
    /// </summary>
    private bool lockHighlights;
    /// <summary>
    /// Interactable discoveries made when the local player couldn't act, replayed when a hero's
    /// turn starts.
    /// </summary>
    private List<CameraHighlightData> interactableHighlightsCache = new List<CameraHighlightData>();
    /// <summary>
    /// Limits the FirstVisibleEnemyTurnStarted highlight to one per enemy phase; cleared when a
    /// hero's turn starts.
    /// </summary>
    private bool wasVisibleEnemyTurnStarted;
    /// <summary>
    /// True only when turns have started, the local player owns pieces, and the controller reports
    /// it as the players' turn.
    /// </summary>
    private bool IsPlayersTurn => gameContext.pieceAndTurnController.TurnsHasStarted && gameContext.pieceAndTurnController.PlayerHasPieces(PlayerHub.MyPlayerID) && gameContext.pieceAndTurnController.IsPlayersTurn();

    /// <summary>
    /// Subscribes to the event queue and to the static external highlight event, so the utils must
    /// already carry a game context with non-VR camera settings.
    /// </summary>
    public CameraHighlightsController(NonVrCameraUtils utils)
    {
      this.utils = utils;
      gameContext = utils.gameContext;
      settings = gameContext.nonVr.settings.cameraControlSettings;

      gameContext.serializableEventQueue.HandleEventRequestEvent += OnHandleEventRequest;
      NonVRCameraHighlight.RunExternalHighlight += OnRunExternalHighlight;
    }

    private void OnRunExternalHighlight(ExternalCameraHighlightData highlightData)
    {
      // The highlight is sent before its own lock is applied, so a locking highlight still gets
      // through itself.
      InvokeHighlight(highlightData, highlightData.showHighlightPriority, highlightData.endLevelAnimation);
      if (highlightData.lockHighlightsInThisLevel)
      {
        lockHighlights = true;
      }
    }

    private void OnHandleEventRequest(SerializableEvent serializableEvent)
    {
      if (gameContext.gameStateMachine.GetCurrentGameState() != GameStates.PlayingState)
      {
        return;
      }
      if (lockHighlights)
      {
        return;
      }

      switch (serializableEvent.type)
      {
        case SerializableEvent.Type.Ability:
        {
          // Example: OnActionBegin then Ability highlights and sets the flag, so the later
          // OnAbilityUsed is skipped; OnActionBegin, SpawnDice, Ability still highlights because
          // dice were spawned.
          if (wasActionProcessed && !wasDiceSpawned)
          {
            return;
          }
          wasActionProcessed = true;

          var data = (SerializableEventUseAbility)serializableEvent;
          ProcessAbility(data.pieceId, data.abilityKey, data.coordToInteractFrom, data.targetTile);
          break;
        }
        case SerializableEvent.Type.OnAbilityUsed:
        {
          // Used only when no earlier event of this action produced a highlight.
          if (wasActionProcessed)
          {
            return;
          }
          wasActionProcessed = true;

          var data = (SerializableEventOnAbilityUsed)serializableEvent;
          ProcessAbility(data.pieceId, data.AbilityKey, data.InteractFrom, data.TargetTile);
          break;
        }
        case SerializableEvent.Type.PlayEndGameSequence:
        {
          // Desert games skip the win highlight and also leave highlights unlocked.
          if (gameContext.levelManager.GetCurrentGameType() == LevelSequence.GameType.Desert)
          {
            return;
          }

          if (serializableEvent is SerializableEventEndAction action)
          {
            var chestPiece = gameContext.pieceAndTurnController.FindFirstPiece(findChest => findChest.HasPieceType(DataKeys.PieceType.EndLevelChest),PieceAndTurnController.SearchPiece.All);
            // The key object's position and instance ID are used when it exists; otherwise the
            // camera focus position and Int32.MaxValue are used, so the win highlight still shows
            // at most once per level.
            var chestFocus = EndGameKeyObject.instance?.transform;
            if (chestFocus != null)
            {
              HighlightWinGame(chestFocus.position, chestPiece.GameObject.transform.position, chestFocus.GetInstanceID());
            }
            else
            {
              HighlightWinGame(settings.CameraFocusPosition, chestPiece.GameObject.transform.position, Int32.MaxValue);
            }
          }

          // Locking happens after the win highlight is sent, so every later event is dropped until
          // InitializeNewLevel; it runs even when the event is not an end action.
          lockHighlights = true;
          break;
        }
        case SerializableEvent.Type.AddCardToPiece:
        {
          var action = (SerializableEventAddCardToPiece)serializableEvent;
          var data = new CameraHighlightData
          {
            Type = CameraHighlightType.CardPreview,
            priority = CameraHighlightPriority.Immediately,
            abilityKey = action.card,
            targetPieceId = action.pieceId,
            cardSource = action.cardSource,
          };
          // Card previews carry no uniqueID and use Always, so every added card produces a
          // request.
          InvokeHighlight(data, ShowHighlightPriority.Always);
          break;
        }
        case SerializableEvent.Type.OnActionBegin:
        {
          wasActionProcessed = false;
          wasDiceSpawned = false;
          break;
        }
        case SerializableEvent.Type.SpawnDice:
        {
          // A dice roll counts as processed but still lets the following Ability event highlight.
          wasActionProcessed = true;
          wasDiceSpawned = true;
          break;
        }
        case SerializableEvent.Type.Move:
        {
          // Only hero-class pieces that can be found get a move highlight; for anything else
          // wasActionProcessed is left untouched.
          if (!(serializableEvent is SerializableEventMove data) ||
              !gameContext.pieceAndTurnController.TryGetPiece(data.pieceId, out var piece, PieceAndTurnController.SearchPiece.All) ||
              !MotherbrainGlobalVars.IsPieceHeroClass(piece.boardPieceId))
          {
            return;
          }

          wasActionProcessed = true;

          // Local and remote moves use separate priorities, so settings can show one and not the
          // other; from and to are both the target tile.
          var priority = gameContext.pieceAndTurnController.PieceBelongsToMe(piece.networkID) ? ShowHighlightPriority.LocalMove : ShowHighlightPriority.RemoteMove;
          HighlightMove(data.targetTile, data.targetTile, priority);
          break;
        }
        case SerializableEvent.Type.Interact:
        {
          // Interaction highlights run only on the local player's turn and outside onboarding.
          if (!gameContext.pieceAndTurnController.IsMyTurn() || GameHub.IsOnboarding)
          {
            return;
          }

          var data = (SerializableEventInteract)serializableEvent;
          if (!gameContext.boardModel.TileExist(data.coordToInteractFrom))
          {
            LogWarn("Tile coordToInteractFrom: " + data.coordToInteractFrom + " doesn't exists.");
            return;
          }

          var p = gameContext.pieceAndTurnController.FindPieceWithPosition(data.targetTile, PieceAndTurnController.SearchPiece.All);
          if (p == null)
          {
            return;
          }

          var interactable = p.GetInteractable();
          if (interactable == null)
          {
            return;
          }

          LogSpam($"Interact: {interactable.type}");
          // Doors and exits queue a high-priority highlight that clears the pending list; other
          // interactables used by a hero are shown as a move from the interaction tile to the
          // target.
          if (interactable.type == Interactable.Type.Door || interactable.type == Interactable.Type.LevelExit)
          {
            var type = interactable.type == Interactable.Type.Door ? CameraHighlightType.InteractWithDoor : CameraHighlightType.InteractWithExit;
            var highlightData = new CameraHighlightData
            {
              Type = type,
              priority = CameraHighlightPriority.QueuedButClearTheList,
              targetPieceId = data.pieceId,
              targetObject = interactable.transform,
              from = utils.GetLocalPosition(data.coordToInteractFrom),
            };
            InvokeHighlight(highlightData, ShowHighlightPriority.High);
          }
          else if (gameContext.pieceAndTurnController.TryGetPiece(data.pieceId, out var movingPiece, PieceAndTurnController.SearchPiece.All) && MotherbrainGlobalVars.IsPieceHeroClass(movingPiece.boardPieceId))
          {
            wasActionProcessed = true;
            HighlightMove(data.coordToInteractFrom, data.targetTile, ShowHighlightPriority.Moderate);
          }
          break;
        }

        case SerializableEvent.Type.StartTurn:
        {
          int pieceId = ((SerializableEventStartTurn)serializableEvent).pieceId;
          if (!gameContext.pieceAndTurnController.TryGetPiece(pieceId, out var piece, PieceAndTurnController.SearchPiece.All))
          {
            break;
          }
          
          GameObject go = piece.GameObject;
          if (go == null)
          {
            LogWarn("Missing piece at start turn action");
            break;
          }
          
          // A hero's turn first replays cached interactable discoveries, then queues a focus on
          // the hero that restores yaw.
          if (MotherbrainGlobalVars.IsPieceHeroClass(piece.boardPieceId))
          {
            wasVisibleEnemyTurnStarted = false;
            //Highlight interactable cached in enemies turn
            if (interactableHighlightsCache.Count > 0)
            {
              // The cache is not emptied here; uniqueIDs recorded in presentedHighlights stop a
              // replayed discovery from being shown twice.
              foreach (var cache in interactableHighlightsCache)
              {
                InvokeHighlight(cache, ShowHighlightPriority.High);
              }
            }
	          
            var data = new CameraHighlightData
            {
              Type = CameraHighlightType.HeroFocusRestoreCamera,
              priority = CameraHighlightPriority.Queued,
              targetObject = go.transform,
              targetPieceId = pieceId,
              restoreYaw = true,
            };
	          
            InvokeHighlight(data, ShowHighlightPriority.Moderate);
          }

          // Outside the player's turn, the first piece whose fog state is at least partly visible
          // gets one highlight per enemy phase; pieces without a fog component are skipped.
          if (!IsPlayersTurn && !wasVisibleEnemyTurnStarted && piece.GetPieceFogOfWar() != null && piece.GetPieceFogOfWar().IsFullyOrPartiallyVisible)
          {
            wasVisibleEnemyTurnStarted = true;
            var data = new CameraHighlightData
            {
              Type = CameraHighlightType.FirstVisibleEnemyTurnStarted,
              priority = CameraHighlightPriority.Queued,
              targetObject = go.transform,
              to = go.transform.position,
              from = go.transform.position,
              targetPieceId = pieceId
            };

            InvokeHighlight(data, ShowHighlightPriority.Moderate);
          }
	        
          break;
        }
        case SerializableEvent.Type.EndAction:
        {
          var action = (SerializableEventEndAction)serializableEvent;
          // Each action end re-runs the key search, which may catch a key holder the action
          // revealed.
          CheckKeyPresence();
          //only process the very first interaction
          if (!wasActionProcessed)
          {
            wasActionProcessed = true;
          }
          break;
        }
        // These events produce no highlight.
        case SerializableEvent.Type.PieceDied:
        case SerializableEvent.Type.EndTurn:
        case SerializableEvent.Type.SyncStat:
        case SerializableEvent.Type.SyncCooldown:
        case SerializableEvent.Type.SyncInventory:
        case SerializableEvent.Type.Pickup:
          break;

        case SerializableEvent.Type.UpdateFog:
          // Fog changes can reveal the key holder or new interactables.
          CheckKeyPresence();
          CheckInteractablePresence();
          break;

        default:
          break;
      }
    }

    /// <summary>
    /// Highlights an ability use between two tiles unless a tile is missing, the piece is unknown,
    /// or the piece is hidden by fog; pieces without a fog component count as visible.
    /// </summary>
    private void ProcessAbility(int pieceId, AbilityKey abilityKey, IntPoint2D from, IntPoint2D to)
    {
      if (gameContext.boardModel?.tileSet == null || !gameContext.boardModel.TileExist(from) || !gameContext.boardModel.TileExist(to))
      {
        LogWarn("Tile from: " + from + " or to " + to + " doesn't exists.");
        return;
      }

      if (!gameContext.pieceAndTurnController.TryGetPiece(pieceId, out var piece, PieceAndTurnController.SearchPiece.All))
      {
        LogWarn("Piece " + pieceId + " not found");
        return;
      }

      var fogRevealEffect = piece.GetPieceFogOfWar();
      if (fogRevealEffect != null && !fogRevealEffect.IsFullyOrPartiallyVisible)
      {
        //don't do highlight if piece is not visible
        return;
      }

      if (abilityKey == AbilityKey.TeleportEnemy)
      {
        // The teleport destination isn't part of this event, so the highlight waits for the
        // one-shot TeleportAction callback, which supplies the start position and tile.
        settings.TeleportAction += OnTeleportToTile;
      }
      else
      {
        // Self-targeted abilities, with the same from and to tile, get no highlight.
        if (!from.Equals(to))
        {
          HighlightUseAbility(utils.GetLocalPosition(from), utils.GetLocalPosition(to), ShowHighlightPriority.Low);
        }
      }
    }

    /// <summary>
    /// Searches team Two for the first piece holding a Key or KeyEndChest effect that has a fog
    /// component, and highlights it now if visible, otherwise when it is revealed.
    /// </summary>
    private void CheckKeyPresence()
    {
      if(foundKey || GameHub.IsOnboarding || !settings.CanShowAnyHighlight)
      {
        return;
      }

      bool PieceHasKeyAndFoW(Piece piece)
      {
        if (piece == null)
        {
          return false;
        }
        return (piece.HasEffectState(EffectStateType.Key) || piece.HasEffectState(EffectStateType.KeyEndChest)) && piece.GetPieceFogOfWar() != null;
      }
      
      var teamPiecesWithKeyFoW = gameContext.pieceAndTurnController.GetTeamPieces(Team.Two);
      foreach (var pieceWithTheKey in teamPiecesWithKeyFoW)
      {
        if (!PieceHasKeyAndFoW(pieceWithTheKey))
        {
          continue;
        }
        
        var pieceWithTheKeyFoW = pieceWithTheKey.GetPieceFogOfWar();
        if (pieceWithTheKeyFoW.IsVisible)
        {
          OnPieceWithKeyRevealed(pieceWithTheKey);
        }
        else
        {
          void OnPieceWithKeyRevealedListener()
          {
            if (pieceWithTheKeyFoW != null && pieceWithTheKey != null)
            {
              // The listener removes itself first, so one reveal sends the highlight once.
              pieceWithTheKeyFoW.OnRevealedEvent -= OnPieceWithKeyRevealedListener;
              OnPieceWithKeyRevealed(pieceWithTheKey);
              return;
            }
            LogWarn("Piece was destroyed before key was revealed");
          }

          pieceWithTheKeyFoW.OnRevealedEvent += OnPieceWithKeyRevealedListener;
        }

        // Only the first matching piece is handled per call; foundKey is set later, when the
        // highlight is sent.
        return;
      }
    }

    private void OnPieceWithKeyRevealed(Piece piece)
    {
      var render = piece.GameObject.GetComponentInChildren<AbovePieceInfo>(true);
      var keyTransform = piece.GameObject.transform;
      if (keyTransform == null)
      {
        LogError($"Key wasn't found! - {piece.boardPieceId}");
        return;
      }
      
      LogSpam("Found key");
      // From here on, key searches return at once for the rest of the level.
      foundKey = true;
      var data = new CameraHighlightData
      {
        Type = CameraHighlightType.KeyDiscovered,
        priority = CameraHighlightPriority.Queued,
        targetPieceId = piece.networkID,
        targetObject = keyTransform.transform,
        from = keyTransform.transform.position,
        to = keyTransform.transform.position,
        uniqueID = keyTransform.GetInstanceID()
      };
      InvokeHighlight(data, ShowHighlightPriority.High);
    }

    /// <summary>
    /// Attaches reveal handling to each unused Chest, HidingSpot or PotionStand piece outside the
    /// turn queue that has a fog component.
    /// </summary>
    private void CheckInteractablePresence()
    {
      if (!CanCheckInteractable())
      {
        return;
      }
      
      foreach (var piece in gameContext.pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.NonTurnQueue, false))
      {
        if (!piece.IsInteractable())
        {
          continue;
        }
        
        var pieceFogOfWar = piece.GetPieceFogOfWar();
        if (pieceFogOfWar == null)
        {
          continue;
        }
        
        var interactable = piece.GetInteractable();
        if (interactable == null)
        {
          continue;
        }
        //skip previously revealed or non DESERT type interactables
        if (piece.PieceVisualState.HasFlag(PieceVisualStateFlag.InteractableInteracted) ||
            (interactable.type != Interactable.Type.Chest &&
             interactable.type != Interactable.Type.HidingSpot &&
             interactable.type != Interactable.Type.PotionStand))
        {
          continue;
        }

        // Entries whose Unity objects were destroyed compare equal to null and are dropped before
        // the membership test.
        reviledInteractables.RemoveWhere(x => x == null);
        if (reviledInteractables.Contains(interactable))
        {
          continue;
        }
        // Added before the reveal, so later fog updates don't subscribe again while the piece is
        // still hidden.
        reviledInteractables.Add(interactable);
        
        void OnInteractableRevealed()
        {
          if (pieceFogOfWar == null)
          {
            return;
          }
          pieceFogOfWar.OnRevealedEvent -= OnInteractableRevealed;
          LogSpam($"Interactable Revealed: {interactable.type}");
          var interactableTransform = interactable.transform;
          var data = new CameraHighlightData
          {
            Type = CameraHighlightType.InteractableDiscovered,
            priority = CameraHighlightPriority.Queued,
            targetPieceId = piece.networkID,
            targetObject = interactableTransform,
            from = interactableTransform.position,
            to = interactableTransform.position,
            uniqueID = interactable.GetInstanceID()
          };
          // Shown at once only if the local player can still act this turn; otherwise cached for
          // the next hero StartTurn.
          if (IsPlayersTurn && utils.ThisTurnPieceHasActionPoints())
          {
            Log("Show interactable Discovered - immediately");
            InvokeHighlight(data, ShowHighlightPriority.High);
          }
          else
          {
            Log("Show interactable Discovered - after enemies turn");
            interactableHighlightsCache.Add(data);
          }
        }

        if (pieceFogOfWar.IsVisible)
        {
          OnInteractableRevealed();
        }
        else
        {
          pieceFogOfWar.OnRevealedEvent += OnInteractableRevealed;
        }
      }
    }

    /// <summary>
    /// Interactable discoveries are off in onboarding, on the entrance floor, in PVP, when settings
    /// allow no highlights, and before the focus camera behaviour is ready.
    /// </summary>
    private bool CanCheckInteractable()
    {
      return !GameHub.IsOnboarding &&
             !utils.IsEntranceFloor() &&
             GameHub.GetGameMode != GameHub.GameMode.PVP &&
             settings.CanShowAnyHighlight &&
             gameContext.nonVr.cameraBehaviour.cameraBehaviorFocus.IsActiveAndInitialized;
    }

    private void OnTeleportToTile(Vector3 fromPosition, IntPoint2D toTile)
    {
      // Unsubscribes itself, so one teleport answers one TeleportEnemy ability.
      settings.TeleportAction -= OnTeleportToTile;
      HighlightUseAbility(fromPosition, toTile, ShowHighlightPriority.Moderate);
    }

    /// <summary>
    /// Checks the destination tile exists before converting it to a local position.
    /// </summary>
    private void HighlightUseAbility(Vector3 fromTile, IntPoint2D toTile, ShowHighlightPriority highlightsPriority = ShowHighlightPriority.Low)
    {
      if (!gameContext.boardModel.TileExist(toTile))
      {
        LogWarn("Tile toTile: " + toTile + " doesn't exists.");
        return;
      }
      if (!fromTile.Equals(toTile))
      {
        HighlightUseAbility(fromTile, utils.GetLocalPosition(toTile), highlightsPriority);
      }
    }

    private void HighlightUseAbility(Vector3 fromTile, Vector3 toTile, ShowHighlightPriority highlightsPriority)
    {
      var data = new CameraHighlightData
      {
        Type = CameraHighlightType.Action,
        priority = CameraHighlightPriority.Queued,
        from = fromTile,
        to = toTile,
      };
      InvokeHighlight(data, highlightsPriority);
    }

    private void HighlightMove(IntPoint2D fromTile, IntPoint2D toTile, ShowHighlightPriority showPriority)
    {
      if (!gameContext.boardModel.TileExist(fromTile) || !gameContext.boardModel.TileExist(toTile))
      {
        LogWarn("Tile fromTile: " + fromTile + " or toTile: " + toTile + " doesn't exists.");
        return;
      }

      // Move highlights are not produced with gamepad input.
      if (NonVrInput.IsGamepad)
      {
        return;
      }

      var data = new CameraHighlightData
      {
        Type = CameraHighlightType.HeroMove,
        priority = CameraHighlightPriority.Queued,
        from = utils.GetLocalPosition(fromTile),
        to = utils.GetLocalPosition(toTile),
      };
      InvokeHighlight(data, showPriority);
    }

    private void HighlightWinGame(Vector3 fromTile, Vector3 toTile, int highlightId)
    {
      var data = new CameraHighlightData
      {
        Type = CameraHighlightType.EndGameKey,
        priority = CameraHighlightPriority.Immediately,
        from = fromTile,
        to = toTile,
        uniqueID = highlightId
      };
      InvokeHighlight(data, ShowHighlightPriority.High);
    }

    /// <summary>
    /// Checks run in order: duplicate uniqueID, then the settings filter for this priority, then
    /// the lock, which endLevelAnimation bypasses. Because | binds tighter than &amp;&amp;, the
    /// test reads cameraPriority &amp;&amp; (!lockHighlights | endLevelAnimation).
    /// </summary>
    private void InvokeHighlight(CameraHighlightData data, ShowHighlightPriority priorityLevel, bool endLevelAnimation = false)
    {
      if (!IsHighlightUnique(data))
      {
        return;
      }
      var cameraPriority = settings.CanShowHighlight(priorityLevel);
      if (cameraPriority && (!lockHighlights) | endLevelAnimation)
      {
        // IDs are recorded only when sent, so a highlight blocked by settings can be tried again
        // later.
        presentedHighlights.Add(data.uniqueID);
        NewAction?.Invoke(data);
      }
    }

    private void HighlightHero(GameObject newTurnPieceGO)
    {
      var data = new CameraHighlightData
      {
        Type = CameraHighlightType.HeroFocus,
        priority = CameraHighlightPriority.Queued,
        targetObject = newTurnPieceGO.transform,
        to = newTurnPieceGO.transform.position,
        from = newTurnPieceGO.transform.position
      };
      InvokeHighlight(data, ShowHighlightPriority.Moderate);
    }

    private bool IsHighlightUnique(CameraHighlightData data)
    {
      return data.uniqueID == 0 || !presentedHighlights.Contains(data.uniqueID);
    }

    /// <summary>
    /// Call at each level start: it unlocks highlights, forgets sent IDs and cached discoveries,
    /// and re-enables the key search.
    /// </summary>
    public void InitializeNewLevel()
    {
      lockHighlights = false;
      presentedHighlights.Clear();
      interactableHighlightsCache.Clear();
      foundKey = false;
    }
    
    private void Log(string log)
    {
    }
    
    private void LogSpam(string log)
    {
    }

    private void LogWarn(string log)
    {
      // Prefixes messages with the class name, e.g. "[CameraHighlightsController] ...".
      RG.LogWarn("[" + GetType().Name + "] " + log);
    }
    
    private void LogError(string log)
    {
      RG.LogError("[" + GetType().Name + "] " + log);
    }
  }
}
