/*
 * Decides which pieces panic and which tile each one flees to. This happens in two cases: when a
 * piece dies, its living teammates that pass their configured panic roll and are within its view
 * panic; when a Fearless player piece moves, enemies in its view that pass a 0.25 roll panic. Both
 * paths pick candidates from the turn queue through a board query built from the triggering
 * piece's point of view. They then choose a flee tile for each candidate and append network IDs
 * and tiles to the same container as parallel lists. Random draws come from generators seeded by
 * tile coordinates or by a caller's seed, so the same board state gives the same result.
 */
using Boardgame.Data;
using Boardgame.GameplayEffects;
using Boardgame.Sequence;
using Boardgame.SerializableEvents;
using System.Collections.Generic;
using UnityEngine;

namespace Boardgame.BoardEntities.BoardPieceBehaviourHelpers
{
    public static class PanicHelper
    {
        /// <summary>
        /// Largest view distance, counted from the dead piece, at which a teammate can still panic
        /// from its death.
        /// </summary>
        public const int MAX_RADIUS = 5;

        /// <summary>
        /// Used together with the radius below only by the Fearless path: each enemy that is
        /// otherwise eligible panics when a draw falls below 0.25.
        /// </summary>
        const float CHANCE_OF_PANIC_FROM_FEARLESS_PLAYER = 0.25f;
        const int MAX_RADIUS_FOR_PANIC_FROM_FEARLESS_PLAYER = 5;

        /// <summary>
        /// Adds to the container the teammates that panic because this piece died, with a flee tile
        /// for each. The container is passed by ref so that several deaths can add to one result; a
        /// piece listed by an earlier call is not added again.
        /// </summary>
        public static void GetPiecesWithPanicFromKill(Piece pieceThatDied, ref SerializableEventStartPanicOnPieces.PanicingPiecesContainer container, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            // The lists are created only when missing, so a container that already holds results
            // keeps them; pieces[i] and moves[i] always describe the same panicking piece.
            if (container.pieces == null)
            {
                container.pieces = new List<int>();
                container.moves = new List<IntPoint2D>();
            }

            //Only pieces that died can cause panic
            if (pieceThatDied.GetHealth() > 0)
                return;

            // The seed is the sum of the dead piece's min tile coordinates, e.g. (4,7) gives 11,
            // so a death on the same tile replays the same rolls and flee choices.
            var rnd = global::Utils.Rnd.Factory(pieceThatDied.gridPos.min.x + pieceThatDied.gridPos.min.y);
            foreach (var piece in GetPanickedPieces(pieceThatDied, rnd, pieceAndTurnController, boardModel))
            {
                // Skipping known IDs keeps the two lists aligned and stops a piece from getting a
                // second flee tile.
                if (container.pieces.Contains(piece.networkID))
                    continue;

                // The tiles chosen so far are passed on so that the flee search can take them into
                // account for this piece.
                var moveTo = GetPanicMoveTo(piece, container.moves, pieceAndTurnController.GetPlayerPieces(), pieceAndTurnController, boardModel, rnd);
                container.pieces.Add(piece.networkID);
                container.moves.Add(moveTo);
            }
        }

        /// <summary>
        /// Runs the status-based panic check with the Fearless status and its fixed chance and
        /// radius.
        /// </summary>
        static void GetEnemiesWithPanicFromSeeingFearlessPlayer(Piece fearlessPlayer, ref SerializableEventStartPanicOnPieces.PanicingPiecesContainer container, PieceAndTurnController pieceAndTurnController, BoardModel boardModel, global::Utils.IRnd rnd)
        {
            GetEnemiesWithPanicFromSeeingPlayerWithStatus(fearlessPlayer, DataKeys.EffectStateType.Fearless, CHANCE_OF_PANIC_FROM_FEARLESS_PLAYER, ref container, MAX_RADIUS_FOR_PANIC_FROM_FEARLESS_PLAYER, pieceAndTurnController, boardModel, rnd);
        }

        /// <summary>
        /// Same accumulation rule as the death path, but for enemies of a player piece that has the
        /// given status. It also plays the fearless panic effect on each piece it adds.
        /// </summary>
        static void GetEnemiesWithPanicFromSeeingPlayerWithStatus(Piece playerPiece, DataKeys.EffectStateType playerStatus, float chanceOfPanic, ref SerializableEventStartPanicOnPieces.PanicingPiecesContainer container, int maxRadius, PieceAndTurnController pieceAndTurnController, BoardModel boardModel, global::Utils.IRnd rnd)
        {
            // This runs before either early return, so a default container always leaves with
            // non-null lists, and callers may read Count afterwards.
            if (container.pieces == null)
            {
                container.pieces = new List<int>();
                container.moves = new List<IntPoint2D>();
            }

            if (!playerPiece.HasEffectState(playerStatus))
                return;

            // A Fearless piece that is Stealthed, PVPStealthed or Invisible causes no panic at
            // all.
            if (playerStatus == DataKeys.EffectStateType.Fearless && playerPiece.HasAnyEffectState(DataKeys.EffectStateType.Stealthed, DataKeys.EffectStateType.PVPStealthed, DataKeys.EffectStateType.Invisibility))
                return;

            // The candidate filter uses its own generator, seeded from the seen piece's tile. The
            // rnd passed into this method is used only for choosing flee tiles.
            foreach (var piece in GetEnemiesPanickingWhenSeeingPiece(playerPiece, chanceOfPanic, maxRadius, pieceAndTurnController, boardModel))
            {
                if (container.pieces.Contains(piece.networkID))
                    continue;

                var moveTo = GetPanicMoveTo(piece, container.moves, pieceAndTurnController.GetPlayerPieces(), pieceAndTurnController, boardModel, rnd);
                container.pieces.Add(piece.networkID);
                container.moves.Add(moveTo);
                StrengthenCourage.PlayFearlessPanicVFX(piece);
            }
        }

        /// <summary>
        /// Asks a board query, made for the fleeing piece, for a tile within that piece's move
        /// range that flees from the player pieces. The result comes back through the out
        /// parameter.
        /// </summary>
        static IntPoint2D GetPanicMoveTo(Piece piece, List<IntPoint2D> alreadyPanickedPositions, List<Piece> playerPieces, PieceAndTurnController pieceAndTurnController, BoardModel boardModel, global::Utils.IRnd rnd)
        {
            IntPoint2D moveTo;
            boardModel.CreateBoardQuery(piece.networkID, pieceAndTurnController, boardModel, rnd).FindFleeFromPiecesTile(piece.GetMoveRange(), piece.Team, out moveTo, playerPieces, alreadyPanickedPositions);
            return moveTo;
        }

        private static Piece[] GetPanickedPieces(Piece deadPiece, global::Utils.IRnd rnd, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            Board.BoardQuery boardQuery = null;

            // One random value is drawn for each same-team piece that is not confused, before the
            // health and visibility checks. Reordering these checks changes which draws each piece
            // gets, and so changes the outcome.
            return pieceAndTurnController.GetPieces(PieceAndTurnController.SearchPiece.TurnQueue, (checkPiece) =>
            {
                //Only pieces on same team can receive panic
                if (checkPiece.Team != deadPiece.Team)
                    return false;

                //Confused pieces won't panic
                if (checkPiece.IsConfused())
                    return false;

                //only pieces with enough morale can panic
                if (rnd.Value >= checkPiece.GetPieceConfig().ChanceOfDeathPanic)
                    return false;

                //only living pieces can panic
                if (checkPiece.GetHealth() <= 0)
                    return false;

                // The board query is built from the dead piece's point of view, and only once some
                // candidate has passed the cheap checks.
                if (boardQuery == null)
                {
                    boardQuery = boardModel.CreateBoardQuery(deadPiece.networkID, pieceAndTurnController, boardModel, rnd);
                }

                // only pieces that are visible for the killed piece can panic
                if (!boardQuery.IsVisible(checkPiece.gridPos))
                    return false;

                //only pieces that could actually see the killed piece will panic
                int d = boardQuery.GetViewDistance(checkPiece.gridPos.min);
                // A distance of -1 means the query found no view path. Anything farther than
                // MAX_RADIUS (5) is also rejected.
                if (d == -1 || d > MAX_RADIUS)
                    return false;

                return true;
            });
        }

        /// <summary>
        /// Same filter as the death path, but for pieces on another team. It also skips pieces that
        /// are immune to Panic or already panicking, and it takes chance and radius as parameters.
        /// </summary>
        private static Piece[] GetEnemiesPanickingWhenSeeingPiece(Piece seenPiece, float chanceOfPanic, int maxRadius, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            Board.BoardQuery boardQuery = null;
            // Seeded by the sum of the seen piece's min coordinates, so the same tile gives the
            // same rolls for every call.
            var rnd = global::Utils.Rnd.Factory(seenPiece.gridPos.min.x + seenPiece.gridPos.min.y);

            return pieceAndTurnController.GetPieces(PieceAndTurnController.SearchPiece.TurnQueue, (checkPiece) =>
            {
                //Only pieces on the other team can receive panic
                if (checkPiece.Team == seenPiece.Team)
                    return false;

                //Confused pieces won't panic
                if (checkPiece.IsConfused())
                    return false;

                //ignore pieces that are immune to panic
                if (checkPiece.IsImmuneToStatusEffect(DataKeys.EffectStateType.Panic))
                    return false;

                //ignore pieces that are panicing
                if (checkPiece.HasEffectState(DataKeys.EffectStateType.Panic))
                    return false;

                //only pieces that pass the panic chance can panic
                if (rnd.Value >= chanceOfPanic)
                    return false;

                //only living pieces can panic
                if (checkPiece.GetHealth() <= 0)
                    return false;

                if (boardQuery == null)
                {
                    boardQuery = boardModel.CreateBoardQuery(seenPiece.networkID, pieceAndTurnController, boardModel, rnd);
                }

                // only pieces that are visible for the seen piece can panic
                if (!boardQuery.IsVisible(checkPiece.gridPos))
                    return false;

                //only pieces that could actually see the seen piece will panic
                int d = boardQuery.GetViewDistance(checkPiece.gridPos.min);
                if (d == -1 || d > maxRadius)
                    return false;

                return true;
            });
        }

        /// <summary>
        /// Returns a start-panic action for the enemies that panic on seeing this Fearless piece.
        /// It returns null when the piece is missing, lacks Fearless, or scares nobody. The seed
        /// both drives the flee-tile choices and is handed to the action.
        /// </summary>
        public static ISequenceNode CreatePanickingPiecesSequenceIfMovedPlayerIsFearless(GameContext gameContext, Piece playerPiece, int randomSeed, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            if (playerPiece == null || !playerPiece.HasEffectState(DataKeys.EffectStateType.Fearless))
                return null;

            // A default container starts with null lists; the callee fills them in before it can
            // return.
            SerializableEventStartPanicOnPieces.PanicingPiecesContainer container = default;
            GetEnemiesWithPanicFromSeeingFearlessPlayer(playerPiece, ref container, pieceAndTurnController, boardModel, global::Utils.Rnd.Factory(randomSeed));

            if (container.pieces.Count == 0)
                return null;

            return new BoardgameActions.BoardgameActionStartPanicOnPieces(gameContext, playerPiece.networkID, container.pieces, container.moves, randomSeed);
        }
    }
}
