/*
 * Decides at sequence start whether a piece standing on a tile picks up an item there. If so, it
 * queues the pickup action with a luck value rolled from a seed. The pickup is searched only among
 * pieces outside the turn queue and must report IsPickup. Pickups happen in PVP mode, or otherwise
 * only for Team.One pieces.
 */
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.BoardgameActions;
using Boardgame.Sequence;
using Utils;

public class PickupSequence : SequentialSequence
{
    private readonly GameContext gameContext;
    private Piece piece;
    private Boardgame.Data.IntPoint2D tile;
    private int randomSeed;
    private PieceAndTurnController pieceAndTurnController;

    public PickupSequence(GameContext gameContext, Piece piece, Boardgame.Data.IntPoint2D tile, int randomSeed, Boardgame.PieceAndTurnController pieceAndTurnController)
    {
        this.gameContext = gameContext;
        this.piece = piece;
        this.tile = tile;
        this.randomSeed = randomSeed;
        this.pieceAndTurnController = pieceAndTurnController;
    }

    protected override void PopulateOnStart()
    {
        Piece pickup = pieceAndTurnController.FindPieceWithPosition(tile, PieceAndTurnController.SearchPiece.NonTurnQueue);

        if (pickup != null && pickup.IsPickup())
        {
            if (GameHub.GetGameMode == GameHub.GameMode.PVP || piece.Team == Team.One)
            {
                // Seeded from randomSeed, so every machine given the same seed rolls the same
                // luck. The same seed also goes on to the action.
                IRnd rnd = Rnd.Factory.Invoke(randomSeed);
                int luckyChance;
                // If the first roll is 20 or lower, luck comes from the high band starting at 95.
                // Otherwise it comes from the band starting at 75.
                if (rnd.Range(0, 100) <= 20)
                {
                    luckyChance = rnd.Range(95, 105);
                }
                else
                {
                    luckyChance = rnd.Range(75, 85);
                }

                AddSequence(new BoardgameActionPiecePickup(gameContext, piece.networkID, tile, luckyChance, randomSeed));
            }
        }
    }
}
