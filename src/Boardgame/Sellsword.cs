/*
 * Implements the hireable sellsword NPC in three parts: its serialized per-NPC state, the NPC
 * component that plays sellsword audio and stops being interactable once hired, and a controller
 * that reacts to NPCController's events. When an interaction with a sellsword starts, the
 * controller copies the hire cost into its interaction state, derives a text variant from the
 * event's seed, and opens the interaction UI. The UI's hire action checks the local player's gold
 * and asks NPCController to send a finalize request. On finalize the cost is taken from the
 * interacting piece and the NPC piece is replaced by its hired variant on Team.One. Cancel and
 * disconnects only reset the state and hide the UI.
 */
using Boardgame;
using DataKeys;
using Boardgame.BoardEntities;
using Boardgame.Data;
using System;
using System.Collections.Generic;
using System.IO;
using Utils;


namespace Boardgame
{
    using global::Utils;

    public class SellswordState : NPCState
    {
        public int costToHire;
        public BoardPieceId type;

        public SellswordState() : base()
        {
            // Until InitCustom sets a real cost, int.MaxValue makes the sellsword effectively
            // unaffordable.
            costToHire = int.MaxValue;
            type = BoardPieceId.None;
        }

        /// <summary>
        /// Writes cost and then type; DeserializeFromCustom reads them back in the same order.
        /// </summary>
        protected override void SerializeToCustom(GameStateBinaryWriter writer)
        {
            writer.Write(costToHire);
            writer.Write((int)type);
        }

        protected override void DeserializeFromCustom(BinaryReader reader)
        {
            costToHire = reader.ReadInt32();
            type = (BoardPieceId)reader.ReadInt32();
        }
    }

    public class Sellsword : NPC
    {
        private readonly SellswordState sellswordState = new SellswordState();
        public int CostToHire
        {
            get
            {
                return sellswordState.costToHire;
            }
        }

        public override NPCState GetNPCState()
        {
            return sellswordState;
        }

        /// <summary>
        /// call to set up any component-specific objects from piece
        /// </summary>
        public override void InitCustom(Boardgame.BoardEntities.Piece piece, GameContext gameContext)
        {
            sellswordState.type = piece.boardPieceId;
            // The dictionary indexer throws for a piece id missing from SellswordTypeCost, and
            // only SellswordArbalestier has an entry.
            sellswordState.costToHire = SellswordController.SellswordTypeCost[sellswordState.type];
        }

        public override void OnInteractionCancelled() 
        {
            // Audio needs a transform, so nothing plays when the piece has no GameObject.
            if (MyPiece.GameObject != null)
            {
                MotherbrainAudio.OnSellswordCancelInteraction(MyPiece.GameObject.transform, sellswordState.type);
            }
        }

        public override void OnInteractionFinalized()
        {
            // With CanInteract false, desktop button selection and StartInteractionWithClosestNPC
            // skip this sellsword.
            CanInteract = false;

            if (MyPiece.GameObject != null)
            {
                MotherbrainAudio.OnSellswordFinalizeInteraction(MyPiece.GameObject.transform, sellswordState.type);
            }
        }

        protected override void OnFogOfWarHiddenCustom() { }

        protected override void OnFogOfWarRevealCustom()
        {
            // The reveal sound plays only while hasBeenFound is still false.
            if (!sellswordState.hasBeenFound && MyPiece.GameObject != null) 
            {
                MotherbrainAudio.OnSellswordRevealed(MyPiece.GameObject.transform, sellswordState.type);
            }
        }
    }

    public static class SellswordLocalizationKeys
    {
        public const int variantCount = 3;

        const string prefix = "Ui/levelSellsword/";
        const string description = prefix + "Info0";

        /// <summary>
        /// Variants run from 1 to variantCount, as chosen in OnNPCInteractionStartCallback. For
        /// example, variant 2 gives the Info0 key with 2 appended.
        /// </summary>
        public static string GetDescriptionVariant(int variant) => $"{description}{variant}";
    }

    // Client side state info for interacting with a NPC
    public class SellswordInteractionState : IGameStateSerializable
    {
        public int currentCostToHire;
        /// <summary>
        /// -1 means no variant has been chosen.
        /// </summary>
        public int textVariant; 

        public SellswordInteractionState()
        {
            ClearState();
        }

        public void ClearState()
        {
            currentCostToHire = int.MaxValue;
            textVariant = -1;
        }

        /// <summary>
        /// Writes cost and then variant, the order SellswordController.DeserializeFrom reads them
        /// in.
        /// </summary>
        public void SerializeTo(GameStateBinaryWriter writer)
        {
            writer.Write(currentCostToHire);
            writer.Write(textVariant);
        }
    }

    public class SellswordController : StartupBehaviour
    {
        /// <summary>
        /// GetRandomSellsword draws from this array. Any type added here also needs entries in
        /// hiredVariants and SellswordTypeCost, or InitCustom and the finalize callback throw on
        /// lookup.
        /// </summary>
        public static readonly BoardPieceId[] sellswordTypes = { BoardPieceId.SellswordArbalestier };
        /// <summary>
        /// Maps each NPC piece id to the piece spawned in its place once it is hired.
        /// </summary>
        private readonly Dictionary<BoardPieceId, BoardPieceId> hiredVariants = new Dictionary<BoardPieceId, BoardPieceId>{
            { BoardPieceId.SellswordArbalestier, BoardPieceId.SellswordArbalestierActive }
        };
        public static readonly Dictionary<BoardPieceId, int> SellswordTypeCost = new Dictionary<BoardPieceId, int> {
            { BoardPieceId.SellswordArbalestier, 200}
        };

        private NPCController npcController;
        private SellswordInteractionUIBase interactionUI;
        private readonly SellswordInteractionState interactionState = new SellswordInteractionState();

        /// <summary>
        /// True only for an active interaction with a sellsword. Short-circuiting means
        /// CurrentInteractingNPCType is read only when an NPC interaction is active.
        /// </summary>
        private bool InteractionActive => npcController.InteractionActive && npcController.CurrentInteractingNPCType == NPCType.Sellsword;

        #region Startup

        /// <summary>
        /// Subscribes to NPCController's events, which OnDestroy undoes. The UI comes from the
        /// desktop HUD or is added to this GameObject in VR, and it receives the cancel request and
        /// TryHireSellsword as its two actions.
        /// </summary>
        public override void Init()
        {
            npcController = gameContext.npcController;
            npcController.npcInteractionStartCallback += OnNPCInteractionStartCallback;
            npcController.npcInteractionFinalizeCallback += OnNPCInteractionFinalizeCallback;
            npcController.npcInteractionCancelCallback += OnNPCInteractionCancelCallback;
            npcController.vrCameraTilted += OnVRCameraTilted;

            npcController.localPlayerDisconnects += OnLocalPlayerDisconnects;
            npcController.remoteInteractingPlayerDisconnects += OnRemoteInteractingPlayerDisconnects;

            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                interactionUI = gameContext.nonVr.nonVrGameHud.GetNonVrSellswordInteractionUI();
            }
            else
            {
                interactionUI = gameObject.AddComponent<SellswordInteractionUI>();
            }

            interactionUI.Init(gameContext, npcController.NetworkNPCCancelInteractionEvent, TryHireSellsword);
            interactionUI.Hide(false);
        }

        public override void InternalSetup() { }

        #endregion

        public SellswordInteractionState GetSellswordInteractionState() => interactionState;

        /// <summary>
        /// Puts the cost back to int.MaxValue and the variant back to -1, then hides the UI.
        /// </summary>
        private void ClearInteractState()
        {
            interactionState.ClearState();
            interactionUI.Hide(true);
        }

        /// <summary>
        /// Checks the local player's active piece against the stored cost. With a cost of 200, a
        /// piece holding 250 gold sends the finalize request, while one holding 150 only plays the
        /// invalid-drop sound. After ClearState the cost is int.MaxValue, which blocks the hire.
        /// </summary>
        public void TryHireSellsword()
        {
            Piece piece = gameContext.pieceAndTurnController.GetActivePieceForPlayer(PlayerHub.MyPlayerID);
            if (piece != null && piece.inventory.GoldAmount >= interactionState.currentCostToHire)
            {
                npcController.NetworkNPCFinalizeInteractionEvent();
            }
            else
            {
                MotherbrainAudio.OnCardDropInvalid(interactionUI.transform);
            }
        }

        #region NPC Callback Event Logic

        private void OnNPCInteractionStartCallback(NPCInteractionCallbackData data)
        {
            // Any other NPC type is ignored.
            if (data.interactingNPCType != NPCType.Sellsword) { return; }

            Sellsword sellsword = data.interactingNPCPiece.GetSellsword();
            SellswordState serializedState = (SellswordState)sellsword.GetNPCState();
            serializedState.playerInteractingId = data.currentInteractingPlayerId;
            interactionState.currentCostToHire = serializedState.costToHire;

            IRnd rand = Rnd.Factory(data.randomSeed);
            // The stored variant is the draw plus one, and the audio call below receives the draw
            // itself (textVariant - 1).
            interactionState.textVariant = rand.Range(0, SellswordLocalizationKeys.variantCount) + 1;

            // Gold comes from the interacting player's piece, not the local one, so the UI shows
            // that player's gold.
            var goldAmount = gameContext.pieceAndTurnController.GetPiece(data.currentInteractingPlayerPieceId, PieceAndTurnController.SearchPiece.All).GetGoldAmount();
            MotherbrainAudio.OnSellswordStartInteraction(sellsword.MyPiece.GameObject.transform, serializedState.type, interactionState.textVariant - 1);
            interactionUI.OnInteractionStarted(interactionState.textVariant, serializedState.costToHire, goldAmount, sellsword, data.currentInteractingPlayerId);
        }

        private void OnNPCInteractionCancelCallback(NPCInteractionCallbackData data)
        {
            if (data.interactingNPCType != NPCType.Sellsword)
            {
                return;
            }

            ClearInteractState();
        }

        /// <summary>
        /// Callback event for when the interaction with the sellsword should finalize. Subtracts the hiring cost from the interacting
        /// player's gold and replaces the sellsword NPC with its hired variant.
        /// </summary>
        private void OnNPCInteractionFinalizeCallback(NPCInteractionCallbackData data)
        {
            // Other NPC types are ignored. Affordability was checked in TryHireSellsword before
            // the request was sent, so the cost is deducted here without a further check.
            if (data.interactingNPCType != NPCType.Sellsword)
            {
                return;
            }

            if (gameContext.pieceAndTurnController.TryGetPiece(data.currentInteractingPlayerPieceId, out Piece interactingPlayerPiece, PieceAndTurnController.SearchPiece.All))
            {
                // AddGold with a negated cost removes it: a cost of 200 becomes AddGold(-200).
                interactingPlayerPiece.AddGold(-interactionState.currentCostToHire);
            }
            else
            {
                throw new Exception($"Failed to get interacting piece from piece ID when finalizing sellsword hiring!");
            }

            // The spawn tile, and the rotation below, are read from the NPC piece before it is
            // despawned.
            IntPoint2D spawnTile = data.interactingNPCPiece.gridPos.min;

            //Spawn the hired variant of the sellsword in place of the NPC
            PieceSpawnSettings newPlayerSpawnSettings = new PieceSpawnSettings(hiredVariants[data.interactingNPCPiece.boardPieceId], Team.One);
            newPlayerSpawnSettings.SetSpawnTile(spawnTile);
            newPlayerSpawnSettings.SetFixedRotation(data.interactingNPCPiece.SpawnRotation);
            newPlayerSpawnSettings.SetSpawnParticleEffect(PieceSpawnSettings.SpawnParticleEffect.DefaultPoof);
            // The hired piece gets a newly generated network id rather than reusing the NPC's.
            newPlayerSpawnSettings.SetNetworkId(NetworkIDController.GenerateLocalNetworkID());
            // Links the hired piece to the piece of the player who hired it.
            newPlayerSpawnSettings.AssociatedPieces = new int[] { data.currentInteractingPlayerPieceId };
            
            gameContext.pieceAndTurnController.DespawnPiece(data.interactingNPCPiece);
            gameContext.pieceAndTurnController.SpawnPiece(newPlayerSpawnSettings);

            ClearInteractState();
        }

        #endregion

        #region Networking

        /// <summary>
        /// NPCController has already cleared its own state before raising this, so only the
        /// sellsword interaction state and UI are reset here.
        /// </summary>
        private void OnLocalPlayerDisconnects()
        {
            ClearInteractState();
        }

        private void OnRemoteInteractingPlayerDisconnects()
        {
            ClearInteractState();
        }

        #endregion

        /// <summary>
        /// Passes the tilt angle straight to the interaction UI.
        /// </summary>
        private void OnVRCameraTilted(float tiltAngle)
        {
            interactionUI.OnVRCameraTilted(tiltAngle);
        }

        /// <summary>
        /// Example: if Next() returns 7 with one type listed, 7 % 1 = 0 and the result is
        /// SellswordArbalestier.
        /// </summary>
        public BoardPieceId GetRandomSellsword(IRnd rnd)
        {
            // The result is negative if Next() returns a negative value.
            return sellswordTypes[rnd.Next() % sellswordTypes.Length]; // Need a modulo here since rnd.Next() can return huge numbers
        }

        #region Serialization

        /// <summary>
        /// Reads cost and then variant, matching SerializeTo. InteractionActive reads
        /// NPCController's state, so that state must be restored before this runs.
        /// </summary>
        public void DeserializeFrom(BinaryReader reader)
        {
            interactionState.currentCostToHire = reader.ReadInt32();
            interactionState.textVariant = reader.ReadInt32();

            if (InteractionActive)
            {
                var goldAmount = gameContext.pieceAndTurnController.GetPiece(npcController.CurrentInteractingPlayerPieceId, PieceAndTurnController.SearchPiece.All).GetGoldAmount();
                // Reopens the UI from the restored values and the interacting piece's current
                // gold, casting the stored NPC to Sellsword.
                interactionUI.OnInteractionStarted(interactionState.textVariant, interactionState.currentCostToHire, goldAmount, (Sellsword)npcController.CurrentInteractingNPC, npcController.CurrentInteractingPlayerId);
            }
            else
            {
                interactionUI.Hide(false);
            }
        }

        /// <summary>
        /// npcController is set only in Init, so unsubscribing is skipped when Init never ran.
        /// </summary>
        private void OnDestroy()
        {
            if (npcController != null)
            {
                npcController.npcInteractionStartCallback -= OnNPCInteractionStartCallback;
                npcController.npcInteractionCancelCallback -= OnNPCInteractionCancelCallback;
                npcController.npcInteractionFinalizeCallback -= OnNPCInteractionFinalizeCallback;
                npcController.vrCameraTilted -= OnVRCameraTilted;

                npcController.localPlayerDisconnects -= OnLocalPlayerDisconnects;
                npcController.remoteInteractingPlayerDisconnects -= OnRemoteInteractingPlayerDisconnects;
            }
        }
        #endregion
    }

}
