/*
 * Action-type camera target; CameraTargetsData creates one shared instance of it.
 */
namespace Boardgame.NonVR.CameraControl
{
	public class CameraTargetAction : CameraTargetBase
	{
		private const CameraTargetType cameraTargetType = CameraTargetType.Action;
		public override CameraTargetType targetType => CameraTargetType.Action;
	}
}
