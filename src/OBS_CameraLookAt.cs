/*
 * Inspector settings for an onboarding camera step: an optional angle, a target choice between
 * player piece, selected tile and a fixed tile, and a distance.
 */
using Boardgame.Data;
using Onboarding;

public class OBS_CameraLookAt : OBS_BaseClass
{
    public bool useCameraAngle;
    public float cameraAngle;

    public bool lookAtPlayerPiece;
    public bool lookAtSelectedTile;
    public bool lookAtTile;
    public IntPoint2D tile;
    public float distance = -1;
}
