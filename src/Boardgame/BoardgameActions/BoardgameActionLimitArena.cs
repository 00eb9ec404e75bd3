/*
 * Shrinks a PVP arena in two stages each time it runs. First, every tile that already carries a
 * limit-arena hint becomes a limit-arena tile. Then, if the current round is inside a configured
 * window, new hint tiles are placed using a pattern chosen from the game ID. Both stages run as
 * sequence nodes and yield once before each tile change, so every change is its own step. A
 * generator seeded with the given seed shuffles the tile order, so clients that share the seed
 * change tiles in the same order.
 */
using System.Collections.Generic;
using Boardgame.Board;
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.Sequence;
using Utils;

namespace Boardgame.BoardgameActions
{
    public class BoardgameActionLimitArena : BoardgameAction
    {
        private readonly GameContext gameContext;
        private readonly IRnd random;

        /// <summary>
        /// There are seven patterns, picked by game ID. The four straight sweeps use
        /// LimitArenaTiles, while the two diagonal patterns and the edge-to-center pattern each use
        /// their own configured setting.
        /// </summary>
        private static readonly LimitArenaPattern[] patterns =
        {
            new LimitArenaPatternTopToBot(PVPGameConfiguration.Instance.LimitArenaTiles),
            new LimitArenaPatternBotToTop(PVPGameConfiguration.Instance.LimitArenaTiles),
            new LimitArenaPatternRightToLeft(PVPGameConfiguration.Instance.LimitArenaTiles),
            new LimitArenaPatternLeftToRight(PVPGameConfiguration.Instance.LimitArenaTiles),
            new LimitArenaPatternBotLeftToTopRight(PVPGameConfiguration.Instance.LimitArenaTilesDiagonalPattern),
            new LimitArenaPatternTopRightToBotLeft(PVPGameConfiguration.Instance.LimitArenaTilesDiagonalPattern),
            new LimitArenaPatternEdgeToCenter(PVPGameConfiguration.Instance.LimitArenaTilesEdgePattern)
        };

        public BoardgameActionLimitArena(GameContext gameContext, int randomSeed)
        {
            this.gameContext = gameContext;
            this.random = Rnd.Factory(randomSeed);

            // Without a tile set there is no board to limit, so no sequence nodes are queued.
            if (gameContext.boardModel.tileSet == null)
            {
                return;
            }

            // Existing hints are filled before new ones are placed, so hints added this run only
            // become limit tiles the next time the action runs.
            AddSequence(new EnumerableSequenceNode(FillLimitArenaHints));

            var currentGameRound = gameContext.pieceAndTurnController.CurrentRound;
            // Both bounds are inclusive. For example, with LimitArenaAfterTurns 5 and
            // StopLimitArenaAfterTurns 8, rounds 5 through 8 place new hints, while filling
            // existing hints happens in any round.
            if (currentGameRound >= PVPGameConfiguration.Instance.LimitArenaAfterTurns && currentGameRound <= PVPGameConfiguration.Instance.StopLimitArenaAfterTurns)
            {
                AddSequence(new EnumerableSequenceNode(PlaceNewLimitArenaHints));
            }
        }

        private IEnumerator<ISequenceNode> PlaceNewLimitArenaHints()
        {
            var pattern = GetPatternForCurrentGame();
            var mapSize = gameContext.boardModel.tileSet.Size;
            var transientBoardState = TransientBoardState.CreateTransientBoardState(gameContext.boardModel,
                gameContext.pieceAndTurnController, -1);

            int firstRound = PVPGameConfiguration.Instance.LimitArenaAfterTurns;
            var gameRound = gameContext.pieceAndTurnController.CurrentRound;
            // The pattern receives both the first limit round and the current round, so the
            // positions it returns can depend on how many rounds have passed since limiting began.
            var positions = pattern.GetNewHintPositions(mapSize, firstRound, gameRound);

            random.DeterministicShuffle(ref positions);

            foreach (var position in positions)
            {
                // Positions that are off the board, blocked in the transient board state, or
                // already holding a limit tile or hint are skipped without yielding.
                if (TileIsValidForLimitArea(position, ref transientBoardState))
                {
                    yield return null;
                    gameContext.boardModel.AddTileLayer(TileEffect.LimitArenaHint, new TileRect(position));
                }
            }
        }

        /// <summary>
        /// For example, with seven patterns and game ID 10, the index is 10 % 7 = 3, which picks
        /// the left-to-right sweep.
        /// </summary>
        public static LimitArenaPattern GetPatternForCurrentGame()
        {
            return patterns[GameHub.GameID % patterns.Length];
        }

        private IEnumerator<ISequenceNode> FillLimitArenaHints()
        {
            var maxX = gameContext.boardModel.tileSet.MaxCoordinate.x;
            var maxY = gameContext.boardModel.tileSet.MaxCoordinate.y;
            var minX = gameContext.boardModel.tileSet.MinCoordinate.x;
            var minY = gameContext.boardModel.tileSet.MinCoordinate.y;
            //  get all tiles with hints
            var hintTilePositions = new List<IntPoint2D>();
            // Every coordinate in the tile set's bounding box is scanned inclusively, row by row,
            // because hint tiles are found by layer lookup rather than kept in a list.
            for (int i = minY; i <= maxY; i++)
            {
                for (int j = minX; j <= maxX; j++)
                {
                    if (gameContext.boardModel.ContainsLayer(TileEffect.LimitArenaHint, new TileRect(j, i, 1)))
                    {
                        hintTilePositions.Add(new IntPoint2D(j, i));
                    }
                }
            }

            // get hintpositions as a shuffled list
            random.DeterministicShuffle(ref hintTilePositions);

            // turn each hint into a limit arena tile
            foreach (var hintTilePosition in hintTilePositions)
            {
                yield return null;
                // The hint layer is removed before the limit layer is added, so the converted tile
                // loses its hint as it gains the limit-arena layer.
                gameContext.boardModel.RemoveTileLayer(TileEffect.LimitArenaHint, hintTilePosition);
                gameContext.boardModel.AddTileLayer(TileEffect.LimitArena, new TileRect(hintTilePosition.x, hintTilePosition.y, 1));                
            }
        }
        /// <summary>
        /// All four checks must pass. The two layer checks keep a tile from being hinted twice, or
        /// hinted after it is already a limit tile.
        /// </summary>
        private bool TileIsValidForLimitArea(IntPoint2D position, ref TransientBoardState transientBoardState)
        {
            return gameContext.boardModel.tileSet.TileExist(position) &&
                   transientBoardState.CanSpawnLimitArenaTileEffect(position) &&
                   !gameContext.boardModel.ContainsLayer(TileEffect.LimitArena, position) &&
                   !gameContext.boardModel.ContainsLayer(TileEffect.LimitArenaHint, position);
        }
    }
}
