/*
 * A networked action that lets a piece buy a PVP unit. Its single sequence node checks that the
 * spawn settings are valid and that the buyer can afford the cost. It then deducts the gold and
 * refreshes the shop visuals when the buyer belongs to the local player. Finally it spawns the
 * unit on a free tile, updates the fog of war, and tracks the purchase when a piece was spawned.
 */
using System.Linq;
using Boardgame;
using Boardgame.Board;
using Boardgame.BoardEntities;
using Boardgame.BoardgameActions;

public class BoardGameActionBuyPVPUnit : BoardgameAction
{
    readonly GameContext gameContext;
    PieceSpawnSettings spawnSettings;
    int cost;
    int buyerPieceId;

    public BoardGameActionBuyPVPUnit(GameContext gameContext, int buyerPieceId, PieceSpawnSettings spawnSettings, int cost, int randomSeed)
    {
        this.gameContext = gameContext;
        this.spawnSettings = spawnSettings;
        this.cost = cost;
        this.buyerPieceId = buyerPieceId;
        AddSequence(new Boardgame.Sequence.LambdaSequenceNode(CreatePVPUnit));
    }

    public void CreatePVPUnit()
    {
        if (!spawnSettings.IsValid())
        {
            return;
        }

        Piece buyerPiece = gameContext.pieceAndTurnController.GetPiece(buyerPieceId, PieceAndTurnController.SearchPiece.All);
        bool currentPieceTurn = buyerPiece != null;
        // A buyer with 5 gold buying at cost 8 returns here, with no gold deducted and nothing
        // spawned.
        if (currentPieceTurn && buyerPiece.GetGoldAmount() < cost)
        {
            return;
        }
        // subtract gold
        buyerPiece.AddGold(-cost);

        System.Collections.Generic.List<Piece> myPlayerPieces = gameContext.pieceAndTurnController.GetPlayerPieces(PlayerHub.MyPlayerID);
        // Shop visuals are refreshed only if the buyer is one of the local player's pieces.
        if (myPlayerPieces.Count > 0 && myPlayerPieces.Any(p => p.networkID == buyerPieceId))
        {
            gameContext.pvpShopController.UpdateInventoryVisuals();
        }

        Piece spawnedPiece = SpawnUnit();
        if (spawnedPiece != null)
        {
            MotherTracker.TrackBuyUnit(spawnedPiece, buyerPiece, -cost, gameContext.pieceAndTurnController);
        }
    }

    Piece SpawnUnit()
    {
        // Refuses to spawn if a piece in the turn queue already occupies the requested position.
        if (gameContext.pieceAndTurnController.FindPieceWithPosition(spawnSettings.pos, PieceAndTurnController.SearchPiece.TurnQueue) != null)
        {
            Prototyping.RG.LogWarn($"Cannot spawn piece, tile is occupied! {spawnSettings}");
            return null;
        }
        TransientBoardState transientBoardState = TransientBoardState.CreateTransientBoardState(gameContext.boardModel, gameContext.pieceAndTurnController);
        // The spawn position is recomputed from a snapshot of the board and pieces, the team's PVP
        // starting points and the tileset size.
        spawnSettings.UpdateSpawnPosition(ref transientBoardState, gameContext.levelManager.GetPVPStartingPoints(spawnSettings.Team), gameContext.boardModel.tileSet.Size);
        Piece newPiece = gameContext.pieceSpawner.SpawnNewPiece(spawnSettings);
        Boardgame.BoardgameActions.BoardgameActionUpdateFog.UpdateFogOfWarImmediately(gameContext, gameContext.boardModel);
        return newPiece;
    }
}
