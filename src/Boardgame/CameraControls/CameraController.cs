/*
 * Camera control contract driven through Start, Update and End calls.
 */
namespace Boardgame.CameraControls
{
    public interface CameraController
	{
        void Start();

        void Update();

        void End();
	}
}
