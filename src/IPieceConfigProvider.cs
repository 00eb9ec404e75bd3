/*
 * Piece config lookup by piece id and game config, either with a bool-returning out method or by
 * returning the data directly.
 */
using Boardgame;
using DataKeys;

public interface IPieceConfigProvider
{
    bool GetPieceConfig(BoardPieceId id, GameConfigType config, out PieceConfigData dto);
    PieceConfigData GetPieceConfig(BoardPieceId id, GameConfigType config);
}
