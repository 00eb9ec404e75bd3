/*
 * Scene component holding the hand pose blended in while the local player presses the camera
 * button.
 */
using Bowser.Core;
using UnityEngine;

namespace Bowser.GameIntegration
{
    public class MotherbrainPhotoCameraData : MonoBehaviour
    {
        public HandPoseDefinition cameraPressHandPose;
    }
}
