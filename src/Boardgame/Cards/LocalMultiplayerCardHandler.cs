/*
 * When a new turn starts for a piece the local player owns, this switches the card hand on this
 * object to that piece's inventory.
 */
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Cards;
using Boardgame.Data;
using Prototyping;
using UnityEngine;
using DataKeys;

namespace Boardgame.Cards
{
    public class LocalMultiplayerCardHandler : MonoBehaviour
    {
        ICardHandController cardHand;
        PieceAndTurnController pieceAndTurnController;

        public void Init(PieceAndTurnController pieceAndTurnController)
        {
            this.pieceAndTurnController = pieceAndTurnController;

            // Init subscribes to the static turn event and then handles the current piece at once,
            // so the hand matches it without waiting for the next turn change.
            cardHand = GetComponent(typeof(ICardHandController)) as ICardHandController;
            PieceAndTurnController.OnNewTurn += OnNewTurn;
            OnNewTurn(pieceAndTurnController.CurrentPieceId);
        }

        void OnNewTurn(int pieceId)
        {
            if (pieceAndTurnController.PieceBelongsToMe(pieceId))
            {
                RG.Log("New turn, piece belongs to me!");
                cardHand.OverridePieceInventory(pieceId);
            }
        }

        public void OnDestroy()
        {
            // The event is static, so it must be unhooked here or it would keep calling this
            // destroyed handler.
            PieceAndTurnController.OnNewTurn -= OnNewTurn;
        }
    }
}
