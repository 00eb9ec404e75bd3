/*
 * RGInput plus lifecycle calls: Init with a BaseHandTrackingController, Reset and Tick.
 */
using UnityEngine; 

namespace Prototyping 
{
    public interface IRGInputModule: RGInput
    {
        void Init(BaseHandTrackingController handTrackingController);
        void Reset();
        void Tick();
    }
}
