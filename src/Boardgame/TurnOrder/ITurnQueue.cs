/*
 * Declares the turn order queue over board pieces, which is also serialized as part of game state.
 * It holds player pieces added with a PlayerId and creature pieces added without one, and it
 * tracks a current piece by index and id. It maps pieces to players, teams and tile positions, and
 * lets callers find pieces by id, index or predicate. It also exposes counts for players, bots and
 * enemies, reorders player pieces, and moves ownership from one player to another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Boardgame.BoardEntities;
using Boardgame.Data;

namespace Boardgame.TurnOrder
{
    public interface ITurnQueue : IGameStateSerializable
    {
        Piece GetPieceByIndex(int i);
        Piece GetNextPiece();
        bool SetCurrentPiece(int pieceId);
        int GetCurrentIndex();
        bool HasCurrentPiece();
        Piece GetCurrentPiece();
        bool CurrentPieceIsLastInTurnOrder();
        bool CurrentPieceIsFirstEnemy();
        bool IsPlayersTurn();
        void AddPlayer(PlayerId playerId, Piece piece);
        void AddCreature(Piece piece);
        /// <summary>
        /// Returns the removed Piece, so callers can keep working with it.
        /// </summary>
        Piece Remove(int pieceId);
        void Clear();
        string DebugTurnQueue(PlayerId playerId);
        Piece GetPiece(int pieceId);
        /// <summary>
        /// Uses the Try pattern: the bool tells whether a piece sits at tilePos, and the piece
        /// comes back through the out parameter.
        /// </summary>
        bool TryFindPieceWithPosition(IntPoint2D tilePos, out Piece piece);
        Dictionary<IntPoint2D, Piece> GetPiecePositionMap();
        PlayerId GetPlayerFromPieceId(int pieceId);
        List<Piece> GetPiecesByPlayerId(PlayerId playerId);
        int GetTurnOrderForPiece(int pieceId);
        PlayerId GetCurrentPlayer();
        bool IsCurrentPiece(int pieceId);
        bool IsPlayerTurn(PlayerId playerId);
        Piece[] GetPieces(Func<Piece, bool> predicate);
        Piece FindFirstPiece(Func<Piece, bool> pred);
        [Obsolete("ForEachPiece allocates if the lambda captures. Use a foreach over this object instead. (Boardgame.TurnOrder namespace must be in usings)")]
        void ForEachPiece(Action<Piece> action);
        int GetPlayerCount();
        int GetTotalCount();
        int GetBotsCount();
        int GetEnemyCount();
        bool HasPlayer(PlayerId playerId);
        /// <summary>
        /// Unlike the plain game-state interface, this overload takes the number of pieces to read
        /// and a provider for piece configs.
        /// </summary>
        void DeserializeFrom(BinaryReader reader, int numPiecesToDeserialize, IPieceConfigProvider pieceConfigProvider);
        List<Piece> GetPlayerPieces();
        List<Piece> GetPlayerPiecesInTeam(Team team);
        List<Piece> GetTeamPieces(Team team);
        Piece GetPreviousPiece(Piece piece);
        /// <summary>
        /// Takes piece ids in the new order they should have.
        /// </summary>
        void RearrangePlayerPieces(int[] pieceIdsNewOrder);
        bool HasAnyPlayer();
        bool InteractingWithNPCs { get; set; }
        List<TurnNode> TurnList { get; }
        void MigratePlayerOwnership(PlayerId fromPlayerId, PlayerId toPlayerId);
    }
}
