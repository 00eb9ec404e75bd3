/*
 * Fluent move override: it limits moves to given tiles, can reset action points and clear on
 * success, and routes to states on success or failure. GoOnFail accepts one name or several.
 */
using Boardgame.Data;

namespace Onboarding
{
    public interface OBOverrideMovePiece
    {
        OBOverrideMovePiece ResetActionPoints();
        OBOverrideMovePiece ClearOnSuccess();
        OBOverrideMovePiece Tiles( params IntPoint2D[] tiles );
        OBOverrideMovePiece GoOnSuccess( string state );
        OBOverrideMovePiece GoOnFail( params string[] states );
        OBOverrideMovePiece GoOnFail( string state );
    }
}
