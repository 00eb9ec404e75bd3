/*
 * Queues a gold reward for a piece. Dead pieces get nothing and no node is queued. Otherwise one
 * node adds the gold and shows a "+amount" coin text. It then plays the gold pile's interaction
 * sound, with the haptic module injected, at the local position of the piece's minimum grid tile.
 */
using Boardgame;
using Boardgame.BoardgameActions;
using Boardgame.Sequence;
using UnityEngine;
using Boardgame.Data;
using Boardgame.BoardEntities;
using DataKeys;

public class BoardgameActionAddGoldToPiece : BoardgameAction
{
    public BoardgameActionAddGoldToPiece(GameContext gameContext, int goldAmount, int pieceId, int randomSeed)
    {
        Piece targetPiece = gameContext.pieceAndTurnController.GetPiece(pieceId, PieceAndTurnController.SearchPiece.All);
        if (targetPiece.IsDead())
        {
            return;
        }

        AddSequence(new LambdaSequenceNode(() =>
        {
            targetPiece.AddGold(goldAmount);
            Notification.ShowGoldenTextWithCoinSprite(targetPiece, targetPiece.GameObject, $"+{goldAmount}");
            Vector3 pos = gameContext.boardModel.GetLocalPosForTile(targetPiece.gridPos.min);
            PieceConfigData goldPileConfigData = gameContext.gameDataAPI.GetPieceConfig(BoardPieceId.GoldPile, MotherbrainGlobalVars.CurrentConfig);
            goldPileConfigData.soundTriggers.onInteractedWith.InjectHapticModule(gameContext.hapticModule);
            goldPileConfigData.soundTriggers.onInteractedWith.Play(pos);
        }));
    }
}
