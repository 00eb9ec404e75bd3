/*
 * Overview shot for the fixed-camera template: the camera rises 20 units above its current height,
 * moves over the world origin in x and z, and looks straight down.
 */
using UnityEngine;

namespace Boardgame.NonVR.CameraControl
{
  public class CameraBehaviorFixedPositionOverview : CameraBehaviorFixedBase
  {
    public CameraBehaviorFixedPositionOverview(NonVrCameraUtils utils) : base(utils)
    {
    }

    protected override Vector3 GetTargetPosition()
    {
      Vector3 pos = mainCameraRoot.position;
      pos.x = 0;
      pos.z = 0;
      pos.y += 20f;
      return pos;
    }

    protected override Quaternion GetTargetRotation()
    {
      return Quaternion.LookRotation(Vector3.down, Vector3.up);
    }
  }
}
