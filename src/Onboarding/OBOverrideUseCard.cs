/*
 * Fluent card use override: it can forbid use or restrict targets to tiles, a board piece or the
 * selected tile, and it sets the success and failure states. GoOnFail takes params, so a single
 * name also compiles.
 */
using Boardgame.Data;
using DataKeys;

namespace Onboarding
{
    public interface OBOverrideUseCard
    {
        OBOverrideUseCard DontAllow();
        OBOverrideUseCard OnlyOnTile( params IntPoint2D[] tiles );
        OBOverrideUseCard OnlyOnBoardPiece( BoardPieceId bpid );
        OBOverrideUseCard OnlyOnSelectedTile();
        OBOverrideUseCard ClearOnSuccess();
        OBOverrideUseCard ResetActionPoints();

        OBOverrideUseCard GoOnSuccess( string state );
        OBOverrideUseCard GoOnFail( params string[] states );
    }
}
