/*
 * Fluent camera targeting: each call returns OBCameraLookAt, so target and settings chain, e.g.
 * Tile(2, 3).WithDistance(5f).
 */
namespace Onboarding
{
    public interface OBCameraLookAt
    {
        OBCameraLookAt Tile( int x, int y );
        OBCameraLookAt SelectedTile();
        OBCameraLookAt PlayerPiece();
        OBCameraLookAt WithYawAngle( float angle );
        OBCameraLookAt WithDistance( float distance );
    }
}
