/*
 * Turns camera CardPreview highlights into received-card views and shows them in a
 * TeamReceivedCardsView once enough pieces have received cards. Each highlight is checked against
 * the current canvas state and resolved to a player and a piece, recorded in a per-piece cache,
 * marked as burned when the piece has no room for it, then built and queued on the view. While the
 * view is open the current cards controller is disabled, and it is enabled again when the view
 * closes. The cache is cleared on every new turn and each time the view closes.
 */
using UnityEngine;
using System.Collections.Generic;
using Boardgame.NonVR.CameraControl;

using Boardgame.BoardEntities.Abilities;
using Boardgame.BoardEntities;
using Boardgame.Cards;
using DataKeys;
using Boardgame.BoardPiece;
using Boardgame.NonVR.Ui;

namespace Boardgame.NonVR.Cards
{
    public class ReceivedCardsController
    {
        readonly ICardCategoryProvider cardCategoryProvider;
        readonly TeamReceivedCardsView view;
        readonly CameraTargetsData targetsData;

        GameContext gameContext;
        /// <summary>
        /// The number of keys is the number of distinct pieces that have received cards since the
        /// last clear; each list's length is how many cards that piece received.
        /// </summary>
        readonly Dictionary<Piece, List<PlayerReceivedCardView>> pieceCardsCache = new Dictionary<Piece, List<PlayerReceivedCardView>>();

        

        public ReceivedCardsController(GameContext gameContext, TeamReceivedCardsView view)
        {
            // Subscribes to camera highlight actions; only CardPreview highlights are handled.
            gameContext.nonVr.settings.cameraControlSettings.Highlights.NewAction += OnNewHighlightAction;
            this.view = view;
            cardCategoryProvider = gameContext.cardCategoryProvider;
            this.gameContext = gameContext;
            targetsData = gameContext.nonVr.cameraBehaviour.TargetsData;

            view.EnableView += OnEnableView;
            view.ViewDisabled += OnViewDisabled;
            PieceAndTurnController.OnNewTurn += OnNewTurn;
        }

        

        void OnNewTurn(int pieceid)
        {
            pieceCardsCache.Clear();
            view.ClearAwaitingCards();
        }
        /// <summary>
        /// Closing the view clears the cache and gives input back to the current cards controller.
        /// </summary>
        void OnViewDisabled()
        {
            pieceCardsCache.Clear();
            gameContext.nonVr.settings.CurrentCardsController.Enable(true);
        }
        void OnEnableView()
        {
            // Opening the view disables the current cards controller.
            gameContext.nonVr.settings.CurrentCardsController.Enable(false);
        }
        void OnNewHighlightAction(CameraHighlightData highlightData)
        {
            if(highlightData.Type == CameraHighlightType.CardPreview)
            {
                // Highlights are ignored while the canvas is not in the Playing state.
                if (GlobalCanvasSystem.CurrentState != NonVrCanvasState.Playing)
                    return;

                if (!gameContext.pieceAndTurnController.TryGetPlayerIdFromPieceId(highlightData.targetPieceId, out PlayerId playerId))
                {
                    Prototyping.RG.LogError($"[ReceivedCardsController] - unknown player for piece id: {highlightData.targetPieceId}");
                    return;
                }
                if (!gameContext.pieceAndTurnController.TryGetPiece(highlightData.targetPieceId, out Piece piece, PieceAndTurnController.SearchPiece.All))
                {
                    Prototyping.RG.LogError($"[ReceivedCardsController] - unknown piece with id: {highlightData.targetPieceId}");
                    return;
                }

                if (!pieceCardsCache.ContainsKey(piece))
                {
                    pieceCardsCache.Add(piece, new List<PlayerReceivedCardView>());
                }

                // Only the PVP branch sets this; in other modes only the all-characters check
                // below can open the view.
                bool launchShowCards = false;

                if (GameHub.GetGameMode == GameHub.GameMode.PVP)
                {
                    Team team = PlayerHub.GetPlayerTeam(PlayerHub.MyPlayerID);
                    // A piece on another team, or a local team of Two (the enemies' team), gets no popup.
                    if (piece.Team != team || team == Team.Two)
                        return;

                    // Counts the pieces on the local team. For example, with two team pieces, the
                    // view opens once the cache holds cards for two pieces.
                    int ownTeamPieceCount = 0;
                    List<Piece> pieces = gameContext.pieceAndTurnController.GetPlayerPieces();
                    foreach (var playerPiece in pieces)
                    {
                        if (playerPiece.Team == team)
                            ownTeamPieceCount++;
                    }

                    launchShowCards = pieceCardsCache.Count >= ownTeamPieceCount;
                }

                var cardReceived = Object.Instantiate(view.GetCardPrefab);
                pieceCardsCache[piece].Add(cardReceived);

                // A card burns when the inventory is already full or this piece has received more
                // cards than it has free slots; with one free slot, the piece's second card is
                // burned.
                bool burned = piece.inventory.IsFull || pieceCardsCache[piece].Count > piece.inventory.FreeCardsSlots;
                Build(cardReceived, cardCategoryProvider, highlightData, playerId, burned);

                if (GameHub.GameModeSkirmish)
                {
                    // In skirmish a card counts as mine when it targets this turn's character; in
                    // other modes, when its player is the local player.
                    cardReceived.IsMine = targetsData.ThisTurnCharacter.boardPieceContext.pieceId == highlightData.targetPieceId;
                }
                else
                {
                    cardReceived.IsMine = PlayerHub.MyPlayerID == playerId;
                }

                // The view either queues the card for the next showing or defers it if it is
                // currently open or opening.
                view.AddAwaitingCard(cardReceived);
                    

                // Uses a non-short-circuit OR, so both conditions are evaluated; the view opens
                // when every character has received a card or when the PVP team condition holds.
                if (pieceCardsCache.Count >= targetsData.allCharacters.Count | launchShowCards)
                {
                    view.ShowView(highlightData.cardSource);
                }
            }
        }

        /// <summary>
        /// Fills a received-card view from a highlight: burned flag, player id, a NonVRCard wrapped
        /// around its cardUI object, the ability, a name prefixed with the ability key, and the
        /// owner's name and slot color.
        /// </summary>
        public void Build(PlayerReceivedCardView receivedCard, ICardCategoryProvider cardCategoryProvider, CameraHighlightData highlightData, PlayerId playerId, bool burned)
        {
            receivedCard.Burned = burned;
            receivedCard.PlayerId = playerId;
            receivedCard.card = NonVRCard.BuildReceived(receivedCard.cardUI.gameObject);
            CardCategory cardCategory = cardCategoryProvider.GetCardCategory(highlightData.abilityKey);
            // The item carries only the ability key, and no piece is passed, so grabbability comes
            // from the item's default flags alone.
            Inventory.Item item = new Inventory.Item() { abilityKey = highlightData.abilityKey };
            receivedCard.card.SetAbility(item, cardCategory);
            receivedCard.gameObject.name = highlightData.abilityKey.ToString() + receivedCard.gameObject.name;

            gameContext.pieceAndTurnController.TryGetPlayerSlotFromPieceId(highlightData.targetPieceId, out int playerSlot);
            Piece targetPiece = gameContext.pieceAndTurnController.GetPiece(highlightData.targetPieceId, PieceAndTurnController.SearchPiece.All);

            gameContext.pieceAndTurnController.TryGetPlayerPieceIndexFromPieceId(targetPiece.networkID, out int pieceIndex);
            // In skirmish the piece's localized name is shown, otherwise the player's nickname;
            // the color comes from the player slot and the piece's index.
            receivedCard.SetUserName(GameHub.GameModeSkirmish && targetPiece != null ? PieceDataUtil.GetLocalizedPieceName(targetPiece) : PieceDataUtil.GetPlayerNickNameFromPiece(targetPiece, gameContext.pieceAndTurnController),
                                    gameContext.commonRegistry.colorConfigs.GetColorForPlayerSlot(playerSlot, pieceIndex));

            // Keeps the card hidden with zero alpha until ShowCard animates it in.
            receivedCard.Enable = false;
        }
    }
}
