/*
 * Turns a board piece into something other pieces can interact with, such as a chest, door, altar,
 * portal, tombstone or breakable wall. It does this by writing flag bits onto the piece's tiles in
 * the board model and by building the sequence that an interaction plays. InitInteractable must
 * run first, because it stores the piece, tiles, controller and board model that the other methods
 * use. CanInteract decides whether a given piece may act, and OnInteraction checks that again
 * before it sets the piece's InteractableInteracted visual flag, plays sound and runs the case for
 * its Type. ForceSyncState, CanInteract and the door and wall handlers all read that visual flag
 * to decide tile flags, colliders and whether the piece stays enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using static Boardgame.BoardEntities.Inventory;
using Boardgame.BoardgameActions;
using Boardgame.Data;
using Boardgame.Sequence;
using UnityEngine;

namespace Boardgame
{
    /// <summary>
    /// Apart from TeamCanInteract and the DisablePieceInteractions property, the methods assume
    /// InitInteractable has stored the piece, the tiles and the controller.
    /// </summary>
    public class Interactable : MonoBehaviour
    {
        /// <summary>
        /// A one-shot static hook shared by every instance. The next Chest or PotionStand
        /// interaction passes it the first locally owned player's network ID and the sequence
        /// instead of rolling a card. The hook is then cleared and the player loop exits, so it
        /// fires at most once.
        /// </summary>
        public static Action<int, SequentialSequence> ChestOverrideCallback;
        private int id = -1;

        public bool hasRandomLoot = true;
        public bool triggerKickAnimation = true;

        /// <summary>
        /// Text shown in the inspector; the DisablePieceInteractions setter appends a line to it on
        /// every real change.
        /// </summary>
        [SerializeField, TextArea(5, 20)]
        public string log = "";

        /// <summary>
        /// When checked, OnInteraction plays soundOverride, and only if it has a trigger, instead
        /// of the piece config's onInteractedWith sound. DrawIf hides soundOverride in the
        /// inspector unless this box is checked.
        /// </summary>
        [SerializeField, Tooltip("Check this box to use a custom sound trigger instead of the onInteractedWith trigger from the piece config")]
        private bool useSoundOverride;

        [SerializeField, DrawIf("useSoundOverride", true, DrawIfAttribute.DisablingType.DontDraw)]
        private SoundTriggerCollection soundOverride;

        /// <summary>
        /// Tile flag bits written to the board model. Each constant is a single distinct bit
        /// (int.MinValue is the sign bit), so they can be ORed into one mask and removed
        /// independently. Walkable is never part of the mask built in InitInteractable. It is set
        /// only by DisableAndMakeWalkable and by the opened-door or destroyed-wall paths, and it is
        /// cleared together with InteractableFlag.
        /// </summary>
        private const int InteractableFlag   = int.MinValue;
        private const int Walkable           = 32;
        private const int BlocksVisibility   = 64;
        private const int StandableOnTopFlag = 536870912;
        private const int Door               = 1073741824;

        /// <summary>
        /// These are the board tiles this piece covers, and every flag change loops over all of
        /// them. initHeights holds each tile's local y from the board model at init, one entry per
        /// tile in the same order.
        /// </summary>
        private Data.IntPoint2D[] tiles;
        private float[]           initHeights;

        /// <summary>
        /// A serialized public field that picks the case OnInteraction runs and the gate
        /// CanInteract applies.
        /// </summary>
        public Type type;
        public bool alwaysVisible;
        /// <summary>
        /// blocksVisibility and pieceCanStandOnTopOfMe only add their tile bits in
        /// InitInteractable. infiniteUse lets CanInteract accept a piece that is already marked
        /// interacted.
        /// </summary>
        public bool blocksVisibility;
        public bool pieceCanStandOnTopOfMe;
        public bool showPoiArrow;
        public bool infiniteUse;
        public bool triggerAttackAnimation;

        private BoardPiece.PieceFogOfWar fogOfWar;

        /// <summary>
        /// The mask InitInteractable writes to the tiles, built from the settings at that moment.
        /// Opening, wall destruction and DisableAndMakeWalkable all clear exactly this mask, so it
        /// has to match what was written.
        /// </summary>
        private int flags;
        private bool isInitiated;

        /// <summary>
        /// The serialized backing field for DisablePieceInteractions. InitInteractable reads it
        /// directly, so a value set in the inspector applies without going through the setter.
        /// </summary>
        [SerializeField]
        private bool disablePieceInteractions;

        public bool DisablePieceInteractions
        {
            get { return disablePieceInteractions;                               }
            set
            {
                // An unchanged value returns early, so the log and the tile flags are not touched
                // again.
                if (value == disablePieceInteractions)
                    return;
                disablePieceInteractions = value;
                log += "DisablePieceInteraction, already initiated: " + isInitiated + "\n";
                // The tiles are updated at once only when isInitiated is true; otherwise the
                // stored value takes effect at the next InitInteractable. Disabling clears both
                // InteractableFlag and Walkable, and enabling sets both, so Walkable can reach the
                // tiles even though the init mask never includes it.
                if (isInitiated)
                {
                    if (disablePieceInteractions)
                        UnsetTileFlag(InteractableFlag | Walkable);
                    else
                        SetTileFlag(InteractableFlag | Walkable);
                }
            }
        }
        
        /// <summary>
        /// When true, CanInteract rejects any interacting piece for which IsDowned() returns true.
        /// </summary>
        [SerializeField]
        private bool cannotInteractWithIfDowned;

        private Boardgame.BoardEntities.Piece piece;

        public int Id
        {
            get
            {
                // Lazily cached from the piece's networkID on first read, with -1 meaning not yet
                // read. The cached value is kept even if ForceSyncState later assigns a different
                // piece. Reading it before a piece is stored throws NullReferenceException.
                if (id == -1)
                {
                    id = piece.networkID;
                }
                return id;
            }
        }

        PieceAndTurnController pieceAndTurnController;
        private BoardModel     boardModel;

        void DebugTileFlags(string label)
        {
        }

        public void InitInteractable(BoardEntities.Piece       piece
                                   , BoardPiece.PieceFogOfWar  fogOfWar
                                   , Data.IntPoint2D[]         tiles
                                   , PieceAndTurnController    pieceAndTurnController
                                   , BoardModel                boardModel)
        {
            LogToInspector("Init!");
            this.piece = piece;
            this.fogOfWar = fogOfWar;
            this.tiles = tiles;
            this.pieceAndTurnController = pieceAndTurnController;
            this.boardModel = boardModel;
            // Records each tile's local height once, one float per tile, in the same order as
            // tiles.
            initHeights = new float[tiles.Length];
            for (int i = 0; i < tiles.Length; i++)
            {
                initHeights[i] = boardModel.GetLocalPosForTile(tiles[i]).y;
            }

            // Example: interactions enabled, standable off, blocks visibility on and type Door
            // give InteractableFlag | BlocksVisibility | Door. Walkable is never included.
            flags = 0;
            if (!disablePieceInteractions)
                flags |= InteractableFlag;
            if (pieceCanStandOnTopOfMe)
                flags |= StandableOnTopFlag;
            if (blocksVisibility)
                flags |= BlocksVisibility;
            if (type == Type.Door)
                flags |= Door;

            SetTileFlag(flags);

            // Clears Walkable along with the interactable bit, which flags already omits, so
            // disabled pieces leave neither bit on their tiles.
            if (disablePieceInteractions)
                UnsetTileFlag(InteractableFlag | Walkable);
            
            // Entrances start out marked interacted, so CanInteract refuses them unless
            // infiniteUse is set.
            if (type == Type.LevelEntrance)
                piece.SetPieceVisualStateFlag(BoardPiece.PieceVisualStateFlag.InteractableInteracted, true);
            
            // Runs after the flags are written, so a door or town wall already synced as opened or
            // destroyed at once clears the mask just set and disables itself.
            ForceSyncState(piece);
            
            // A tombstone with an empty inventory has nothing to give, so it is marked used and
            // cleared off the board at once. HandleTombstone picks an item by taking a value
            // modulo the item count, which throws when the filtered list is empty.
            if (type == Type.Tombstone && this.piece.inventory.Items.Count == 0)
            {
                piece.SetPieceVisualStateFlag(BoardPiece.PieceVisualStateFlag.InteractableInteracted, true);
                DisableAndMakeWalkable();
            }
        }

        public void ForceSyncState(BoardEntities.Piece newPiece)
        {
            piece = newPiece; // in rare cases, this interactable may be associated with a new piece instance when the state is synced
            // Only doors and town walls are rebuilt from the interacted visual flag. If open or
            // destroyed, their tiles, colliders and enabled state are cleared; otherwise those are
            // restored. Other types keep whatever InitInteractable or an interaction wrote.
            if (type == Type.Door)
            {
                OnDoorIsOpen(piece.PieceVisualState.HasFlag(BoardPiece.PieceVisualStateFlag.InteractableInteracted));
            }
            else if (type == Type.TownBreakableWall)
            {
                OnTownBreakableWallStateChanged(piece.PieceVisualState.HasFlag(BoardPiece.PieceVisualStateFlag.InteractableInteracted));
            }
        }

        private void SetTileFlag(int flags)
        {
            // Passes the same mask to the board model for each covered tile; UnsetTileFlag below
            // mirrors it for removal.
            for (int i = 0; i < tiles.Length; i++)
            {
                boardModel.SetTileFlag(tiles[i], flags);
            }

            DebugTileFlags("Set ");
        }

        private void UnsetTileFlag(int flags)
        {
            for (int i = 0; i < tiles.Length; i++)
            {
                boardModel.UnsetTileFlag(tiles[i], flags);
            }

            DebugTileFlags("Unset ");
        }

        public bool CanInteract(Boardgame.BoardEntities.Piece pieceThatIsInteracting)
        {
            // Always disallow if already interacted. Can allow if infinite use (fountains, etc)
            if (piece.PieceVisualState.HasFlag(BoardPiece.PieceVisualStateFlag.InteractableInteracted) && !infiniteUse)
                return false;

            // An interactable on Team.None accepts any team; otherwise the two teams must match
            // exactly.
            if (!TeamCanInteract(piece.Team, pieceThatIsInteracting.Team))
                return false;

            if (cannotInteractWithIfDowned && pieceThatIsInteracting.IsDowned())
                return false;

            // The type gates run in this order. Doors accept players or pieces whose config has
            // CanOpenDoor. Town walls return here with the same test and skip the lock checks
            // below. Portals accept any piece, and every other type accepts players only.
            bool pieceIsPlayer = pieceThatIsInteracting.IsPlayer();
            if (type == Type.Door)
            {
                if (!pieceIsPlayer && !pieceThatIsInteracting.GetPieceConfig().CanOpenDoor)
                    return false;
            }
            else if (type == Type.TownBreakableWall)
            {
                return pieceIsPlayer || pieceThatIsInteracting.GetPieceConfig().CanOpenDoor;
            }
            else if (type != Type.Portal && !pieceIsPlayer)
            {
                return false;
            }

            // A Locked interactable needs the interacting piece to have the Key effect state, and
            // DefeatNearbyEnemiesExit blocks everyone. Example: a locked door and a player without
            // a key give (true && true) || false, which is negated to false.
            bool needsKeyToInteract = piece.HasEffectState(DataKeys.EffectStateType.Locked);
            bool exitDoorBlocked = piece.HasEffectState(DataKeys.EffectStateType.DefeatNearbyEnemiesExit);
            bool pieceHasKeyItem = pieceThatIsInteracting.HasEffectState(DataKeys.EffectStateType.Key);
            return !((needsKeyToInteract && !pieceHasKeyItem) || exitDoorBlocked);
        }

        /// <summary>
        /// Uses only the two teams passed in, not this instance's state.
        /// </summary>
        public bool TeamCanInteract(Team interactablePieceTeam, Team pieceThatIsInteractingTeam)
        {
            // No team (e.g. chests) can be opened by anyone
            // Otherwise, only allow if same team
            bool noTeam = interactablePieceTeam == BoardEntities.Team.None;
            bool allowedTeam = interactablePieceTeam == pieceThatIsInteractingTeam;
            return noTeam || allowedTeam;
        }

        public ISequenceNode OnInteraction(Boardgame.BoardEntities.Piece interactingPiece, Data.IntPoint2D targetTile, GameContext gameContext, int randomSeed)
        {
            // A convenience overload that forwards the piece's network ID to the ID-based version.
            return OnInteraction(interactingPiece.networkID, targetTile, gameContext, randomSeed);
        }

        public ISequenceNode OnInteraction(int pieceId, Data.IntPoint2D targetTile, GameContext gameContext, int randomSeed)
        {
            // Returns null, not an empty sequence, when the tile has no interactable or
            // CanInteract fails, so callers must handle null.
            bool targetHasInteractable = gameContext.pieceAndTurnController.GetInteractableAtPosition(targetTile);

            if (!targetHasInteractable) //we have a problem !
                return null;

            // The interacting piece is looked up again by ID across all pieces and checked again.
            // A late request that arrives after another interaction marked this piece used
            // therefore gets null.
            var interactingPiece = gameContext.pieceAndTurnController.GetPiece(pieceId, PieceAndTurnController.SearchPiece.All);
            if (!CanInteract(interactingPiece))
                return null;

            SequentialSequence sequence = new SequentialSequence();

            var abilityKey = DataKeys.AbilityKey.None;
            // Every other type is marked used before the switch runs, so any CanInteract call made
            // while the sequence plays already sees the piece as interacted.
            if (type != Type.TownBreakableWall)
            {
                // Town wall decides for itself when the interaction is done
                piece.SetPieceVisualStateFlag(BoardPiece.PieceVisualStateFlag.InteractableInteracted, true);
                LogToInspector(" stateInteracted = true");
            }
            // Sound plays immediately rather than being queued in the sequence. An override
            // without a trigger plays nothing and also suppresses the config sound. Board pieces
            // with the Portal id get no sound here.
            if (useSoundOverride)
            {
                if (soundOverride.HasTrigger)
                {
                    soundOverride.InjectHapticModule(gameContext.hapticModule);
                    soundOverride.Play(transform, randomSeed, false);
                }
            }
            else if (piece.boardPieceId != DataKeys.BoardPieceId.Portal)
            {
                piece.GetPieceConfig().soundTriggers.onInteractedWith.InjectHapticModule(gameContext.hapticModule);
                piece.GetPieceConfig().soundTriggers.onInteractedWith.Play(transform, randomSeed, false);
            }
            switch (type)
            {
                case Type.Chest:
                    sequence.AddSequence(new WaitSequenceNode(1.0f));
                    var piecesList = gameContext.pieceAndTurnController.GetPlayerPieces();
                    for (int i = 0; i < piecesList.Count; i++)
                    {
                        var player = piecesList[i];
                        // Each client rolls only for the player pieces it owns, so each card is
                        // chosen and requested by that player's owner.
                        if (pieceAndTurnController.PieceBelongsToMe(player.networkID))
                        {
                            // The seed mixes the target tile with the player ID. For example, tile
                            // (4, 5) and ID 10 give 4*3 + 5*7 + 10 = 57, so the roll repeats for
                            // the same chest and player.
                            var rnd = global::Utils.Rnd.Factory(targetTile.x * 3 + targetTile.y * 7 + player.networkID);
                            
                            if (ChestOverrideCallback != null)
                            {
                                // This break exits the player loop, not the switch. The override
                                // takes the chest for the first owned player, and no card is
                                // rolled for anyone.
                                ChestOverrideCallback(player.networkID, sequence);
                                ChestOverrideCallback = null;
                                break;
                            }

                            int floor = gameContext.levelManager.CurrentFloorIndex();
                            var currentLevelType = gameContext.levelManager.GetCurrentLevelType();

                            // The candidate cards depend on the current floor and level type. The
                            // list must not be empty, or the modulo below throws
                            // DivideByZeroException.
                            var cards = gameContext.playerDataController.GetAllNeutralCards(PlayerData.PlayerDataController.NeutralCardFilter.IncludePotions,
                                PlayerData.PlayerDataController.RarityFilter.Chest, floor, currentLevelType);
                            // A fallback taken from the player's grid position, kept only if the
                            // weighted loop picks nothing. For example, min (3, 4) with 5 cards
                            // gives index 12 % 5 = 2.
                            var randomAbilityKey = cards[(player.gridPos.min.x * player.gridPos.min.y) % cards.Count].Card;
                            int rarity = 0;
                            foreach (var card in cards)
                            {
                                rarity += card.ChestRarity;
                            }

                            // A weighted pick in which each card owns the range [chance, chance +
                            // ChestRarity). With weights 2, 5 and 3 the sum is 10, and a roll of 6
                            // misses [0,2), hits [2,7) and picks the second card. A card with zero
                            // weight owns an empty range and is never picked.
                            int randomChance = rnd.Range(0, rarity);
                            int chance = 0;
                            foreach (var card in cards)
                            {
                                var r = card.ChestRarity;
                                if (chance <= randomChance && randomChance < chance + r)
                                {
                                    randomAbilityKey = card.Card;
                                    break;
                                }

                                chance += r;
                            }

                            // Only player pieces on the interacting piece's team receive the card;
                            // that piece is looked up again by ID.
                            if (player.Team == gameContext.pieceAndTurnController.GetPiece(pieceId, PieceAndTurnController.SearchPiece.All).Team)
                            {
                                // The tracker counter is bumped before each add-card request that
                                // carries the Chest context.
                                MotherTracker.chestContextCount++;
                                gameContext.serializableEventQueue.SendEventRequest(
                                    SerializableEvents.SerializableEvent.CreateAddCardToPiece(randomAbilityKey, player.networkID, false,MotherTracker.Context.Chest));
                            }
                        }
                    }
                    break;
                case Type.PotionStand:
                    sequence.AddSequence(new WaitSequenceNode(1.0f));
                    var piecesListPotionStand = gameContext.pieceAndTurnController.GetPlayerPieces();
                    for (int i = 0; i < piecesListPotionStand.Count; i++)
                    {
                        var player = piecesListPotionStand[i];
                        if (pieceAndTurnController.PieceBelongsToMe(player.networkID))
                        {
                            var rnd = global::Utils.Rnd.Factory(targetTile.x * 3 + targetTile.y * 7 + player.networkID);

                            if (ChestOverrideCallback != null)
                            {
                                ChestOverrideCallback(player.networkID, sequence);
                                ChestOverrideCallback = null;
                                break;
                            }

                            int floor = gameContext.levelManager.CurrentFloorIndex();
                            var currentLevelType = gameContext.levelManager.GetCurrentLevelType();

                            // The same flow as Chest, but filtered to potions and weighted by
                            // PotionStandRarity. Unlike Chest there is no team check, so every
                            // locally owned player piece gets a potion.
                            var cards = gameContext.playerDataController.GetAllNeutralCards(PlayerData.PlayerDataController.NeutralCardFilter.ExcludeNonPotions,
                                PlayerData.PlayerDataController.RarityFilter.PotionStand, floor, currentLevelType);
                            var randomAbilityKey = cards[(player.gridPos.min.x * player.gridPos.min.y) % cards.Count].Card;
                            int rarity = 0;
                            foreach (var card in cards)
                            {
                                rarity += card.PotionStandRarity;
                            }

                            int randomChance = rnd.Range(0, rarity);
                            int chance = 0;
                            foreach (var card in cards)
                            {
                                var r = card.PotionStandRarity;
                                if (chance <= randomChance && randomChance < chance + r)
                                {
                                    randomAbilityKey = card.Card;
                                    break;
                                }

                                chance += r;
                            }

                            MotherTracker.chestContextCount++;
                            gameContext.serializableEventQueue.SendEventRequest(
                                SerializableEvents.SerializableEvent.CreateAddCardToPiece(randomAbilityKey, player.networkID, false, MotherTracker.Context.Chest));
                        }
                    }
                    break;
                case Type.AltarOfBlessing:
                    abilityKey = DataKeys.AbilityKey.AltarHeal;
                    // A single AltarHeal ability builds one sub-sequence per eligible piece. Each
                    // is aimed from that piece's own min tile, with no bounces and no dice
                    // outcome.
                    var agilityAbility = AbilityFactory.GetAbility(abilityKey);
                    var allPieces = gameContext.pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All, false);
                    foreach (var entity in allPieces)
                    {
                        if (ShouldHealFromAltar(interactingPiece, entity))
                        {
                            var fromTarget = entity.gridPos.min;
                            sequence.AddSequence(agilityAbility.CreateAbilitySequence(gameContext, entity, Array.Empty<AbilityBounce>(),  fromTarget, randomSeed, Dice.Outcome.None));
                        }
                    }
                    break;
                case Type.LevelExit:
                    // Experience is granted right away while the interaction is built; only the
                    // wait is queued.
                    gameContext.playerDataController.GiveExperienceAfterLevel(gameContext.levelManager.GetCurrentLevelObject());
                    sequence.AddSequence(new WaitSequenceNode(1.0f));
                    break;
                case Type.Door:
                    // The door opens at once, with tiles cleared and its colliders and piece
                    // disabled. The wait only delays whatever follows in the sequence.
                    OnDoorIsOpen(true);
                    sequence.AddSequence(new WaitSequenceNode(1.0f));
                    break;
                case Type.Portal:
                    // find target portal
                    if (!piece.pieceAI.memory.TryGetAssociatedPiece(this.pieceAndTurnController, out var exitPortal))
                    {
                        Prototyping.RG.LogWarn($"Could not find portal target with ID {piece.pieceAI.memory.AssociatedPiece}");
                    }
                    else
                    {
                        // A transient board state with the exit portal's rectangle marked
                        // occupied, so no spawn tile can land on the portal itself.
                        var portalBoardState = Board.TransientBoardState.CreateTransientBoardState(gameContext.boardModel, this.pieceAndTurnController, -1);
                        portalBoardState.MarkTileRectAsOccupied(exitPortal.gridPos);
                        
                        // find a spawn location that is at least one tile away from the portal
                        IntPoint2D foundTargetTile = IntPoint2D.Invalid;
                        global::Utils.IRnd rng = global::Utils.Rnd.Factory(randomSeed);
                        const int maxSearchRange = 10;
                        // Search radii run from 1 to 9, since the bound is exclusive, and the
                        // first radius with any free tile wins. A tile is drawn from it by an RNG
                        // seeded with randomSeed, so the same seed gives the same tile. The local
                        // tiles here shadows the field.
                        for (int searchRange = 1; searchRange < maxSearchRange; searchRange++)
                        {
                            var tiles = gameContext.boardModel.FindAllFreeSpawnPointsInside(exitPortal.gridPos.min, searchRange, ref portalBoardState);
                            if (tiles.Count > 0)
                            {
                                foundTargetTile = rng.RandomElement(tiles);
                                break;
                            }
                        }

                        // With no free tile within radius 9 nothing is queued, and this break
                        // leaves the switch.
                        if (foundTargetTile == IntPoint2D.Invalid)
                        {
                            Prototyping.RG.LogError($"Could not find free spawn point around portal {exitPortal}");
                            break;
                        }

                        // grab into portal
                        var exitPortalPos = gameContext.boardModel.GetLocalPosForTile(exitPortal.gridPos.min);
                        var newPos = gameContext.boardModel.GetLocalPosForTile(foundTargetTile);
                        var gameObject = interactingPiece.GameObject;
                        var initialScale = gameObject.transform.localScale;
                        // Shrinks x and z to zero while keeping the height, so the piece is pulled
                        // flat into the portal over 0.25 s.
                        var targetScale = new Vector3(0, initialScale.y, 0);
                        sequence.AddSequence(new TweenSequenceNode(LeanTween.scale(gameObject, targetScale, 0.25f).setEaseInQuad()));
                        // delayedNode is queued empty and only filled when the lambda runs. The
                        // particle flight and teleport therefore depend on the lambda running
                        // before the sequence reaches delayedNode.
                        SequentialSequence delayedNode = new SequentialSequence();
                        sequence.AddSequence(new LambdaSequenceNode(() =>
                                                                    {
                                                                        var particleEffect = Boardgame.GameplayEffects.GameplaySequence.AquireAndPlayParticleSystem(
                                                                            VFXRegistry.Instance.GetVFX(DataKeys.VFXId.PbanishTeleportTravel), null, 1.0f);
                                                                        // The particle starts at this portal's mid transform
                                                                        // and flies to the exit portal's over 0.5 s, and the
                                                                        // camera highlight is aimed at the exit.
                                                                        particleEffect.gameObject.transform.position = piece.GetPieceInternalAssets().midTransform.position;
                                                                        var localTarget = exitPortal.GetPieceInternalAssets().midTransform.position;
                                                                        NonVRCameraHighlight.RunCameraHighlightImmediately(localTarget, 0.5f, 0, -1, 0, LeanTweenType.notUsed);
                                                                        
                                                                        Portal.TriggerPortalSfx(piece);
                                                                        Portal.TriggerPortalVfx(piece);
                                                                        delayedNode.AddSequence(
                                                                            new TweenSequenceNode(LeanTween.moveLocal(particleEffect.gameObject, localTarget, 0.5f)));
                                                                        delayedNode.AddSequence(new LambdaSequenceNode(() =>
                                                                                                                       {
                                                                                                                           // After the flight the particle goes back to the
                                                                                                                           // pool and the still-flat piece is snapped to the
                                                                                                                           // exit portal tile's local position.
                                                                                                                           Portal.TriggerPortalVfx(exitPortal);
                                                                                                                           StartupSingleInstanceBehaviour<PrefabRegistries.GameObjectPool>.Instance.ReleaseGameObject(particleEffect);
                                                                                                                           gameObject.transform.position = exitPortalPos;
                                                                                                                       }));
                                                                    }));
                        sequence.AddSequence(delayedNode);

                        // pop out of other portal
                        sequence.AddSequence(ParallelSequence.InParallel(new ISequenceNode[]
                                                                         {
                                                                             new TweenSequenceNode(LeanTween.scale(gameObject, initialScale, 0.25f)
                                                                                                            .setEaseOutQuad()),
                                                                             new TweenSequenceNode(LeanTween.moveLocal(gameObject, newPos, 0.25f)
                                                                                                            .setEaseOutQuad())
                                                                         }));
                        // Queued last, so the moved action for foundTargetTile runs after the
                        // visual move has finished.
                        sequence.AddSequence(new BoardgameActionOnMoved(gameContext, randomSeed, interactingPiece.networkID, foundTargetTile));
                    }
                    break;
                
                case Type.WaterBottleChest:
                    sequence.AddSequence(new WaitSequenceNode(1.0f));
                    var piecesListWaterBottle = gameContext.pieceAndTurnController.GetPlayerPieces();
                    for (int i = 0; i < piecesListWaterBottle.Count; i++)
                    {
                        var player = piecesListWaterBottle[i];
                        // A fixed-card chest: each locally owned player on the interacting piece's
                        // team gets one WaterBottle card, with no roll and no override callback.
                        if (pieceAndTurnController.PieceBelongsToMe(player.networkID)
                            && interactingPiece.Team == player.Team)
                        {
                            MotherTracker.chestContextCount++;
                            gameContext.serializableEventQueue.SendEventRequest(
                                SerializableEvents.SerializableEvent.CreateAddCardToPiece(DataKeys.AbilityKey.WaterBottle, player.networkID, false, MotherTracker.Context.Chest));
                        }
                    }
                    break;
                case Type.VortexDustChest:
                    // Works the same as WaterBottleChest, but the card given is VortexDust.
                    sequence.AddSequence(new WaitSequenceNode(1.0f));
                    var piecesListVortexDust = gameContext.pieceAndTurnController.GetPlayerPieces();
                    for (int i = 0; i < piecesListVortexDust.Count; i++)
                    {
                        var player = piecesListVortexDust[i];
                        if (pieceAndTurnController.PieceBelongsToMe(player.networkID)
                            && interactingPiece.Team == player.Team)
                        {
                            MotherTracker.chestContextCount++;
                            gameContext.serializableEventQueue.SendEventRequest(
                                SerializableEvents.SerializableEvent.CreateAddCardToPiece(DataKeys.AbilityKey.VortexDust, player.networkID, false, MotherTracker.Context.Chest));
                        }
                    }
                    break;
                    
                case Type.Tombstone:
                    HandleTombstone(gameContext, sequence, interactingPiece);
                    break;
                case Type.TownBreakableWall:
                    // HandleTownBreakableWall sets the interacted flag itself, and only once the
                    // wall's health reaches zero.
                    HandleTownBreakableWall(interactingPiece, gameContext, sequence);
                    break;
            }
            // Records every interaction that passed the checks, including portal cases that found
            // no target.
            MotherTracker.TrackInteract(type, pieceId, targetTile);

            return sequence;
        }

        private bool ShouldHealFromAltar(Boardgame.BoardEntities.Piece interactingPiece, Boardgame.BoardEntities.Piece piece)
        {
            // Heals creatures whose uncharmed base team matches the interacting piece's, so a
            // charm does not change who benefits. In PVP only player pieces qualify.
            bool shouldHeal = piece.HasPieceType(DataKeys.PieceType.Creature) && piece.UncharmedBaseTeam == interactingPiece.UncharmedBaseTeam;
            if (GameHub.GetGameMode == GameHub.GameMode.PVP && !piece.HasPieceType(DataKeys.PieceType.Player)) //Do not heal the enemy monsters in a PVP situation
            {
                shouldHeal = false;
            }
            return shouldHeal;
        }

        private void HandleTownBreakableWall(BoardEntities.Piece interactingPiece, GameContext gameContext, SequentialSequence seq)
        {
            seq.AddSequence(new WaitSequenceNode (1.0f));
            // This segment always comes first in the list, so it is damaged and updated even when
            // it belongs to no connection group.
            List<BoardEntities.Piece> wallPieces = new List<Piece>();
            wallPieces.Add(piece);
            
            // Finds the first connection group that contains this segment's min tile and adds each
            // still-standing wall segment of that group once. The search then stops at that group.
            foreach ( var connection in gameContext.levelManager.townBossWallConnectionLocations)
            {
                bool segmentFound = false;
                foreach ( var p in connection)
                {
                    if (p == piece.gridPos.min)
                    {
                        segmentFound = true;
                        break;
                    }
                }

                if (segmentFound)
                {
                    foreach (var p in connection)
                    {
                        var wallPieceSegment = pieceAndTurnController.FindPieceWithPosition(p, PieceAndTurnController.SearchPiece.All);
                        if (IsRemovableTownBreakableWall(wallPieceSegment) && !wallPieces.Contains(wallPieceSegment))
                        {
                            wallPieces.Add(wallPieceSegment);
                        }
                    }
                    break;
                }
            }
            
            if (interactingPiece.HasPieceType(DataKeys.PieceType.Player))
            {
                // Players deal their PlayerMelee damage, with a Hit outcome, once to each segment.
                var ability = AbilityFactory.GetAbility(DataKeys.AbilityKey.PlayerMelee);
                foreach (var p in wallPieces)
                {
                    // Note: We use the player as the attack source so that any event listening to player melee damage, including damage mod counter, triggers properly
                    var damage = new Damage(ability, interactingPiece, Dice.Outcome.Hit);
                    Damage.DealDamage(p, damage, piece.gridPos.min, gameContext.pieceAndTurnController, gameContext.boardModel, gameContext.overkillController, interactingPiece, true);
                }
            }
            else
            {
                // Openers that are not players deal damage equal to this segment's current health
                // to every segment. For example, health 3 means 3 damage to each segment, whatever
                // that segment's own health is.
                int health = piece.GetHealth();
                var damage = new Damage(health, Array.Empty<DataKeys.DamageTag>());
                foreach (var p in wallPieces)
                {
                    Damage.DealDamage(p, damage, piece.gridPos.min, gameContext.pieceAndTurnController, gameContext.boardModel, gameContext.overkillController, null, false);
                }
            }

            // Only when this segment is dead are the listed segments marked interacted and their
            // interactables updated. Otherwise the wall stays up and can be hit again.
            if (piece.GetHealth() <= 0) // Theoretically this can fail, if some other game state ablates the wall prior to destroying it
            {
                piece.SetPieceVisualStateFlag(BoardPiece.PieceVisualStateFlag.InteractableInteracted, true);
                LogToInspector(" stateInteracted = true");

                foreach (var p in wallPieces)
                {
                    // Skips segments already flagged, including this one, which was flagged just
                    // above.
                    if (!p.PieceVisualState.HasFlag(BoardPiece.PieceVisualStateFlag.InteractableInteracted))
                    {
                        p.SetPieceVisualStateFlag(BoardPiece.PieceVisualStateFlag.InteractableInteracted, true);
                    }

                    var p_interactable = p.GetInteractable();
                    p_interactable.OnTownBreakableWallStateChanged(true);
                }
            }
        }

        private bool IsRemovableTownBreakableWall(Boardgame.BoardEntities.Piece piece)
        {
            // True only for a non-null piece that is interactable, whose Interactable has type
            // TownBreakableWall, and that is not yet marked interacted. A null lookup from an
            // empty tile gives false.
            if (piece != null
                && piece.IsInteractable()
                && piece.GetInteractable().type == Type.TownBreakableWall)
            {
                return !piece.PieceVisualState.HasFlag(BoardPiece.PieceVisualStateFlag.InteractableInteracted);
            }

            return false;
        }

        private void HandleTombstone(GameContext gameContext, SequentialSequence seq, 
            BoardEntities.Piece interactingPiece)
        {
            seq.AddSequence(new WaitSequenceNode(1.0f));
            // The wait is queued on every client, but only the client that owns the interacting
            // piece clears the tiles and requests the card.
            if (!pieceAndTurnController.PieceBelongsToMe(interactingPiece.networkID))
                return;
            
            DisableAndMakeWalkable();

            // The seed is the level sequence's creation seed plus this piece's network ID, for
            // example 1000 + 42 = 1042, so each tombstone in a level rolls its own fixed item.
            int seed = gameContext.levelManager.GetLevelSequence().CreatedWithSeed + piece.networkID;
            var rnd = global::Utils.Rnd.Factory(seed);
            
            // Replenishable items are left out, and the index is rnd.Next() modulo the remaining
            // count. At least one non-replenishable item is needed, or the modulo throws.
            var items = pieceAndTurnController.GetPiece(Id, PieceAndTurnController.SearchPiece.All).inventory.Items
                .Where(i => i.IsReplenishable == false).ToList();
            var targetCard = items[rnd.Next() % items.Count];
            
            MotherTracker.chestContextCount++;
            gameContext.serializableEventQueue.SendEventRequest(
                SerializableEvents.SerializableEvent.CreateAddCardToPiece(targetCard.abilityKey, interactingPiece.networkID, false, MotherTracker.Context.Tombstone));
            
            
        }

        private void DisableAndMakeWalkable()
        {
            // Removes the whole init mask, including any Door or BlocksVisibility bit, and then
            // marks the tiles Walkable. It also turns off the colliders and the piece in the
            // controller.
            UnsetTileFlag(flags);
            SetTileFlag(Walkable);

            SetCollidersEnabled(false);
            pieceAndTurnController.SetPieceEnabled(Id, false);
        }

        private void OnDoorIsOpen(bool isOpen)
        {
            LogToInspector($"   OnDoorIsOpen --> {isOpen}");
            pieceAndTurnController.SetPieceEnabled(Id, !isOpen);
            SetCollidersEnabled(!isOpen);
            // Opening clears the init mask and adds Walkable only when interactions are disabled.
            // Closing reapplies the mask. If interactions were disabled after init, the mask can
            // still hold InteractableFlag, so that bit and Walkable are cleared again.
            if (isOpen)
            {
                UnsetTileFlag(flags);
                if (disablePieceInteractions)
                {
                    SetTileFlag(Walkable);
                }
            }
            else
            {
                SetTileFlag(flags);
                if (disablePieceInteractions)
                {
                    UnsetTileFlag(InteractableFlag | Walkable);
                }
            }
        }

        private void OnTownBreakableWallStateChanged(bool isWallDestroyed)
        {
            // Handles tiles the same way OnDoorIsOpen does, driven by whether the wall is
            // destroyed. HandleTownBreakableWall calls it for each segment, and ForceSyncState
            // calls it on sync.
            pieceAndTurnController.SetPieceEnabled(Id, !isWallDestroyed);
            SetCollidersEnabled(!isWallDestroyed);
            if (isWallDestroyed)
            {
                UnsetTileFlag(flags);
                if (disablePieceInteractions)
                {
                    SetTileFlag(Walkable);
                }
            }
            else
            {
                SetTileFlag(flags);
                if (disablePieceInteractions)
                {
                    UnsetTileFlag(InteractableFlag | Walkable);
                }
            }
        }

        private void SetCollidersEnabled(bool collidersEnabled)
        {
            // Covers colliders on this object and its active children. GetComponentsInChildren
            // without includeInactive skips inactive children, so those keep their current state.
            var colliders = GetComponentsInChildren<Collider>();
            for (int i = 0, l = colliders.Length; i < l; ++i)
                colliders[i].enabled = collidersEnabled;
        }

        private void LogToInspector(string s)
        {
        }

        /// <summary>
        /// The values are explicit and 6 is skipped. Unity serializes this field as its integer, so
        /// renumbering would change already configured objects. None, GoldPile, LevelEntrance,
        /// ChestGold and HidingSpot have no case in OnInteraction; they only get the interacted
        /// flag, the sound and tracking.
        /// </summary>
        public enum Type
        {
            None = 0,
            Chest = 1,
            GoldPile = 2,
            AltarOfBlessing = 3,
            LevelExit = 4,
            Door = 5,
            LevelEntrance = 7,
            ChestGold = 8,
            PotionStand = 9,
            Portal = 10,
            WaterBottleChest = 11,
            Tombstone = 12,
            TownBreakableWall = 13,
            VortexDustChest = 14,
            HidingSpot = 15
        }
    }
}
