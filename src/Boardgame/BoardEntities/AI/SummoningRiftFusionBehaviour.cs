/*
 * Lets small and medium summoning rifts fuse with another rift of the same id. With a 50% chance,
 * a rift looks for such a rift that is visible and at most 8 walk steps away, taking the nearest.
 * It then uses the fusion ability on that rift with score 999, unless a cap blocks it: 4 big rifts
 * block medium fusions and 16 medium rifts block small ones.
 */
using Boardgame.Board;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Boardgame.SerializableEvents;

namespace Boardgame.BoardEntities.AI
{
    public class SummoningRiftFusionBehaviour : Behaviour
    {
        private const float fusionChance = 0.50f;
        private const int maxMediumRifts = 16;
        private const int maxBigRifts = 4;
        private const int maxFusionDistance = 8;
        private const bool allowFuseWhenSummoning = true;

        public override void PlanNextAction(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            DataKeys.BoardPieceId type = boardQuery.piece.boardPieceId;
            if (type != DataKeys.BoardPieceId.SummoningRiftSmall && type != DataKeys.BoardPieceId.SummoningRiftMedium) return;
            if (!GetPassesRandomChance(fusionChance)) return;

            int bigRifts = 0;
            int mediumRifts = 0;
            int bestDistance = int.MaxValue;
            Piece bestPieceToFuse = null;

            // Every rift is counted toward the caps, including this one, before the filters below.
            foreach (Piece riftPiece in pieceAndTurnController.GetPieceByType(DataKeys.PieceType.SummoningRift))
            {
                if (riftPiece.boardPieceId == DataKeys.BoardPieceId.SummoningRiftBig) bigRifts++;
                else if (riftPiece.boardPieceId == DataKeys.BoardPieceId.SummoningRiftMedium) mediumRifts++;

                if (riftPiece == boardQuery.piece) continue;
                if (type != riftPiece.boardPieceId) continue;

                bool visible = boardQuery.IsVisible(riftPiece.gridPos);
                int distance = boardQuery.GetWalkDistance(riftPiece.gridPos);
                bool close = distance <= maxFusionDistance;
                // Only a strictly closer rift replaces the best, so ties keep the first found, and
                // a rift at distance 9 never qualifies.
                if (!(visible && close && distance < bestDistance)) continue;

                bestDistance = distance;
                bestPieceToFuse = riftPiece;
            }

            if (bestPieceToFuse is null) return;
            // The caps use the counts gathered over all rifts in the loop above.
            if (type == DataKeys.BoardPieceId.SummoningRiftMedium && bigRifts >= maxBigRifts) return;
            if (type == DataKeys.BoardPieceId.SummoningRiftSmall && mediumRifts >= maxMediumRifts) return;

            events.Add(SerializableEvent.CreateUseAbility(
                boardQuery.piece.networkID, 
                DataKeys.AbilityKey.SummoningRiftFusion, 
                bestPieceToFuse.gridPos.min,
                boardQuery.piece.gridPos.min));

            CurrentScore = 999f;
        }
    }
}
