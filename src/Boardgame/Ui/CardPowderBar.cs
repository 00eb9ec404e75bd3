/*
 * Sets a fill bar's x scale to the card powder value at start, keeping y and z at 1, and
 * subscribes OnPowderChanged to later changes. The controller is kept so OnDestroy can unsubscribe
 * from the same CardPowder.
 */
using Boardgame.BoardEntities;
using UnityEngine;

namespace Boardgame.Ui
{
    /// <summary>
    /// Has knowledge of how to display card powder to the player.
    /// </summary>
    public class CardPowderBar : PowderBarBase
    {
        private PieceAndTurnController pieceAndTurnController;
        
        protected override void InitializeView(Piece piece, PieceAndTurnController pieceAndTurnController)
        {
            this.pieceAndTurnController = pieceAndTurnController;
            fillScalerTrans.localScale = new Vector3(pieceAndTurnController.CardPowder.GetPowderBarValue(), 1, 1);
            pieceAndTurnController.CardPowder.OnPowderChanged += OnPowderChanged;
        }

        private void OnDestroy()
        {
            pieceAndTurnController.CardPowder.OnPowderChanged -= OnPowderChanged;
        }
    }
}
