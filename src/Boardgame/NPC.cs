/*
 * Defines the shared base for board NPCs and the data passed around their interactions. NPC binds
 * to a board piece: Init sets references, reuses or creates an interact button, subscribes to the
 * piece's fog-of-war events and finally calls the subclass's InitCustom. Interaction starts are
 * sent as requests to the serializable event queue rather than applied locally. The NPC also
 * computes and caches the tiles a player may interact from. NPCState and NPCControllerState hold
 * per-NPC and controller-wide data for the game state, and the two structs carry event data to
 * callback listeners.
 */
using Fidelity.UnityMisc;
using System;
using System.Collections.Generic;
using UnityEngine;
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.Data;

namespace Boardgame
{
    public abstract class NPCState : IGameStateSerializable
    {
        /// <summary>
        /// This is PlayerId.Invalid when no player is interacting.
        /// </summary>
        public PlayerId playerInteractingId;

        //this is a generic bool that can be used by the inherited classes to know if this NPC has been "activated" yet
        public bool hasBeenFound;

        public NPCState()
        {
            playerInteractingId = PlayerId.Invalid;
            hasBeenFound = false;
        }

        /// <summary>
        /// Writes the player id as an int, then hasBeenFound, then the subclass fields.
        /// DeserializeFrom reads them back in that same order, so a subclass's custom writer and
        /// reader must match field for field.
        /// </summary>
        public virtual void SerializeTo(GameStateBinaryWriter writer)
        {
            writer.Write(playerInteractingId.Value);
            writer.Write(hasBeenFound);
            SerializeToCustom(writer);
        }

        public virtual void DeserializeFrom(System.IO.BinaryReader reader)
        {
            playerInteractingId = new PlayerId(reader.ReadInt32());
            hasBeenFound = reader.ReadBoolean();
            DeserializeFromCustom(reader);
        }

        protected abstract void SerializeToCustom(GameStateBinaryWriter writer);

        protected abstract void DeserializeFromCustom(System.IO.BinaryReader reader);
    }

    public abstract class NPC
    {
        public Boardgame.BoardEntities.Piece MyPiece { get; protected set; }

        protected Boardgame.BoardPiece.PieceFogOfWar fogOfWar;

        /// <summary>
        /// The value is stored inverted in the piece's visual state: a set InteractableInteracted
        /// flag means CanInteract is false. It has no backing field here and always follows the
        /// piece's flags.
        /// </summary>
        public bool CanInteract { get { return !MyPiece.PieceVisualState.HasFlag(Boardgame.BoardPiece.PieceVisualStateFlag.InteractableInteracted); } protected set { MyPiece.SetPieceVisualStateFlag(Boardgame.BoardPiece.PieceVisualStateFlag.InteractableInteracted, !value); } }

        //references
        protected PieceAndTurnController pieceAndTurnController;
        protected TileHighlightController tileHighlightController;
        protected BoardModel boardModel;

        protected ClickableButton interactButton;
        protected GameObject interactButtonGO;

        private const string interactButtonName = "NPCInteractButton";

        protected List<IntPoint2D> cachedInteractionTiles;
        protected MoveSet cachedInteractionMoveset;
        private bool hasCachedMoveset = false;
        protected const float maxTileHeightDifference = 1.75f; // the max tile height difference to interact with the npc (kind of an arbitrary value)
        /// <summary>
        /// This is the radius passed to GetAoeTiles when collecting candidate interaction tiles.
        /// </summary>
        protected const int maxInteractionDistance = 3;

        public void Init(Piece piece, GameContext gameContext)
        {
            MyPiece = piece;

            fogOfWar = piece.GetPieceFogOfWar();

            //references
            pieceAndTurnController = gameContext.pieceAndTurnController;
            tileHighlightController = gameContext.tileHighlightController;
            boardModel = gameContext.boardModel;

            // try find existing interact button
            Transform existingInteractButtonTransform = piece.GameObject.transform.Find(NPC.interactButtonName);
            // Reusing a child already named NPCInteractButton stops repeated Init calls, such as
            // from ForceSyncState, from stacking extra buttons on the same piece object.
            interactButtonGO = existingInteractButtonTransform == null ? null : existingInteractButtonTransform.gameObject;
            // ... or spawn a new one if it doesn't exist yet
            if (interactButtonGO == null)
            {
                interactButtonGO = UnityEngine.Object.Instantiate(gameContext.interactButton, piece.GameObject.transform, false);
                interactButtonGO.name = NPC.interactButtonName;
            }

            interactButton = Find.ComponentInChildren<ClickableButton>(interactButtonGO.transform);
            Transform heightMarkerTransform = piece.GetPieceInternalAssets().characterHeightMarker.transform;
            // Places the button at the piece's character height marker. It starts hidden and is
            // shown through SetInteractionButtonActive.
            interactButtonGO.transform.localPosition = heightMarkerTransform.localPosition;
            interactButton.InitButton(0, "", StartInteractionByClickingButton, false);
            interactButtonGO.SetActive(false);

            fogOfWar.OnRevealedEvent += OnFogOfWarReveal;
            fogOfWar.OnHiddenEvent += OnFogOfWarHidden;

            // This runs last so that subclasses see MyPiece, the references and the button already
            // set.
            InitCustom(piece, gameContext);
        }

        public void StartInteractionByClickingButton()
        {
            // The id of the piece whose turn it is goes out as currentPieceId, and that piece's
            // grid position as the player coordinate.
            int npcPieceId = pieceAndTurnController.CurrentPieceId;
            var playerPiece = pieceAndTurnController.GetPiece(npcPieceId, PieceAndTurnController.SearchPiece.All);

            // Only sends a request through the event queue; this method changes no local
            // interaction state.
            SerializableEventQueue.GetInstance().SendEventRequest(SerializableEvents.SerializableEvent.CreateNPCStartInteraction(
                                                            currentPieceId: npcPieceId,
                                                            npcCoord: this.MyPiece.gridPos.min,
                                                            currentPlayerPieceCoord: playerPiece.gridPos.min,
                                                            interactionStartedByButtonClick: true,
                                                            interactionStartedByPlayerDrop: false));
        }

        public void StartInteractionByDroppingPiece(IntPoint2D coordToInteractFrom)
        {
            // Sends the same request as the button path, but the player coordinate is the tile the
            // piece was dropped on, and the flags mark a drop.
            int npcPieceId = pieceAndTurnController.CurrentPieceId;

            SerializableEventQueue.GetInstance().SendEventRequest(SerializableEvents.SerializableEvent.CreateNPCStartInteraction(
                                                            currentPieceId: npcPieceId,
                                                            npcCoord: this.MyPiece.gridPos.min,
                                                            currentPlayerPieceCoord: coordToInteractFrom,
                                                            interactionStartedByButtonClick: false,
                                                            interactionStartedByPlayerDrop: true));
        }

        private void OnFogOfWarReveal()
        {
            // The subclass hook runs while hasBeenFound still holds its old value, so it can tell
            // a first reveal from later ones.
            OnFogOfWarRevealCustom();

            NPCState npcState = GetNPCState();

            if (!npcState.hasBeenFound)
            {
                //one time only! Once the fog of war has been revealed the first time, set it to "found"
                npcState.hasBeenFound = true;
            }

            //checks if outline can be displayed and then shows the outline if possible
            tileHighlightController.UpdateNPCInteractOutline();
        }

        protected virtual void OnFogOfWarHidden()
        {
            OnFogOfWarHiddenCustom();

            // Hiding the NPC in fog clears the shared static range highlight.
            TileHighlightController.NPCInteractRangeHighLight.Clear();
        }

        /// <summary>
        /// Only resets the visual aspects of the NPC when re-instantiating the NPCs after the game board is rebuilt
        /// </summary>
        public void ForceSyncState(Piece newPiece, GameContext gameContext)
        {
            // Runs the full Init against the new piece, which also subscribes to that piece's
            // fog-of-war events.
            Init(newPiece, gameContext);
        }

        private void UpdateCachedInteractionTiles(BoardModel boardModel)
        {
            IntPoint2D npcGridPos = MyPiece.gridPos.min;

            // Both the moveset and the tile list are built from scratch, with the moveset rooted
            // at the NPC's own tile.
            cachedInteractionMoveset = new MoveSet(new TileRect(npcGridPos));
            cachedInteractionTiles = new List<IntPoint2D>();

            List<IntPoint2D> npcInteractionTiles = boardModel.GetAoeTiles(MyPiece.gridPos.min, maxInteractionDistance);

            foreach (IntPoint2D interactionTile in npcInteractionTiles)
            {
                // A tile qualifies only if it is valid, walkable, at most 1.75 height units from
                // the NPC tile, and visible from that tile.
                if (interactionTile.IsValid
                    && boardModel.IsWalkable(interactionTile)
                    && boardModel.GetTileHeightDifference(interactionTile, npcGridPos) <= maxTileHeightDifference
                    && boardModel.CanSeeTile(MyPiece, npcGridPos, interactionTile))
                {
                    cachedInteractionTiles.Add(interactionTile);
                    // The move cost is the chessboard distance. With the NPC at (4,4), tile (5,7)
                    // costs max(1,3) = 3.
                    cachedInteractionMoveset.AddMove(new TileRect(interactionTile), Boardgame.Data.IntPoint2D.ChessboardDistance(interactionTile, npcGridPos));
                }
            }

            // Always add the tile we are on (no matter if walkable)
            cachedInteractionTiles.Add(npcGridPos);
            cachedInteractionMoveset.AddMove(new TileRect(npcGridPos), 0);
        }

        public Boardgame.Data.MoveSet GetInteractionTiles()
        {
            //If the NPC is not interactable, return no tiles to interact with
            if (!fogOfWar.IsVisible || !CanInteract)
            {
                // Returns null, not an empty moveset, while the NPC is hidden in fog or already
                // interacted with, so callers must check for null.
                return null;
            }

            // Cache interaction tiles because calculating them every time is expensive
            if (!hasCachedMoveset)
            {
                // The tiles are built on the first call, and later calls reuse them.
                UpdateCachedInteractionTiles(boardModel);
                hasCachedMoveset = true;
            }

            return cachedInteractionMoveset;
        }

        public bool TileIsInInteractionRange(IntPoint2D tilePosition)
        {
            // Cache interaction tiles because calculating them every time is expensive
            if (!hasCachedMoveset)
            {
                UpdateCachedInteractionTiles(boardModel);
                hasCachedMoveset = true;
            }

            // Unlike GetInteractionTiles, this ignores fog and CanInteract and checks only the
            // cached tile list.
            return cachedInteractionTiles.Contains(tilePosition);
        }

        public void SetInteractionButtonActive(bool isActive)
        {
            // Change isActive to false if can't interact, and change state if you can
            interactButtonGO.SetActive(isActive && CanInteract);
        }

        public void OnBoardPieceRemovedFromGame()
        {
            // Guards against removal before Init has assigned fogOfWar.
            if (fogOfWar != null)
            {
                fogOfWar.OnRevealedEvent -= OnFogOfWarReveal;
                fogOfWar.OnHiddenEvent -= OnFogOfWarHidden;
            }
        }

        //abstract functions
        public abstract NPCState GetNPCState();

        /// <summary>
        /// Called at the end of Init, including re-inits from ForceSyncState.
        /// </summary>
        public abstract void InitCustom(Piece piece, GameContext gameContext);

        public abstract void OnInteractionCancelled();

        public abstract void OnInteractionFinalized();

        protected abstract void OnFogOfWarRevealCustom();

        protected abstract void OnFogOfWarHiddenCustom();
    }

    //serialized data associated with just the NPC Controller, not the specific NPC being controlled
    public class NPCControllerState : IGameStateSerializable
    {
        public PlayerId currentInteractingPlayerId;
        public int currentInteractingPlayerPieceId;
        public NPC currentInteractingNPC;

        public NPCControllerState()
        {
            ClearState();
        }

        public int GetCurrentActiveNPCId()
        {
            // Returns the interacting NPC's piece network id, or -1 when there is none;
            // SerializeTo writes this id instead of the NPC reference.
            if (currentInteractingNPC != null)
                return currentInteractingNPC.MyPiece.networkID;
            else
            {
                return -1;
            }
        }

        public void ClearState()
        {
            currentInteractingPlayerId = PlayerId.Invalid;
            currentInteractingPlayerPieceId = -1;
            currentInteractingNPC = null;
        }

        /// <summary>
        /// Writes the player id, the player piece id and then the NPC piece id, each as an int.
        /// </summary>
        public void SerializeTo(GameStateBinaryWriter writer)
        {
            writer.Write(currentInteractingPlayerId.Value);
            writer.Write(currentInteractingPlayerPieceId);
            writer.Write(GetCurrentActiveNPCId());
        }
    }

    //data sent into the callback whenever an NPC interaction event has occurred
    public struct NPCInteractionCallbackData
    {
        public NPCType interactingNPCType;
        public Boardgame.BoardEntities.Piece interactingNPCPiece; //this can be null for certain NPCTypes
        public PlayerId currentInteractingPlayerId;
        public int currentInteractingPlayerPieceId;
        /// <summary>
        /// This seed is shared with every client, so listeners such as the lore dispenser
        /// controller pick the same random result.
        /// </summary>
        public int randomSeed;
        public DataKeys.AbilityKey tradedCard;

        /// <summary>
        /// tradedCard defaults to AbilityKey.Invalid for interactions that trade no card.
        /// </summary>
        public NPCInteractionCallbackData(NPCType interactingNPCType, Boardgame.BoardEntities.Piece interactingNPCPiece, PlayerId currentInteractingPlayerId, int currentInteractingPlayerPieceId, int randomSeed, DataKeys.AbilityKey tradedCard = DataKeys.AbilityKey.Invalid)
        {
            this.interactingNPCType = interactingNPCType;
            this.interactingNPCPiece = interactingNPCPiece;
            this.currentInteractingPlayerId = currentInteractingPlayerId;
            this.currentInteractingPlayerPieceId = currentInteractingPlayerPieceId;
            this.randomSeed = randomSeed;
            this.tradedCard = tradedCard;
        }

    }

    //data sent into the callback for trading NPCs
    public struct NPCInteractionTradeCallbackData
    {
        public NPCType interactingNPCType;
        public DataKeys.AbilityKey tradedCard;

        public NPCInteractionTradeCallbackData(NPCType interactingNPCType, DataKeys.AbilityKey tradedCard)
        {
            this.interactingNPCType = interactingNPCType;
            this.tradedCard = tradedCard;
        }
    }
}
