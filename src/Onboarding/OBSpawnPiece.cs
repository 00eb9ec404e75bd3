/*
 * Fluent spawn setup: an absolute tile, the selected tile or an x, y offset from the player, plus
 * status effects and a health override, each call returning OBSpawnPiece.
 */
using Boardgame.Data;
using DataKeys;

namespace Onboarding
{
    public interface OBSpawnPiece
    {
        OBSpawnPiece OnTile( int x, int y );
        OBSpawnPiece OnSelectedTile();
        OBSpawnPiece OnTileRelativeToPlayer( int x, int y );
        OBSpawnPiece SpawnWithStatusEffect( params EffectStateType[] effects );
        OBSpawnPiece OverridePieceHealth( int overriddenHealth );
    }
}
