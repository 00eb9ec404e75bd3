/*
 * Applies a height adjustment value by moving the data's offset transform to that local height,
 * with its local x and z set to zero.
 */
namespace Bowser
{
    using UnityEngine;

    public class HeightAdjustCameraManager
    {
        private HeightAdjustCameraData data;

        public HeightAdjustCameraManager(HeightAdjustCameraData data)
        {
            this.data = data;
        }

        public void OnHeightAdjustChanged(float value)
        {
            data.offsetTransform.localPosition = new Vector3(0f, value, 0f);
        }
    }
}
