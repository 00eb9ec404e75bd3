using UnityEngine;

namespace Bowser.PaintingRoom
{
	public class ModelScaleData : MonoBehaviour
	{
		public enum ScaleMode
		{
			ScaleAroundBase,
			ScaleAroundModelCenter
		}
		
		/// <summary>
		/// Center mode also moves the grab offset so the model grows about its middle.
		/// </summary>
		public ScaleMode scaleMode = ScaleMode.ScaleAroundModelCenter;
		
		//The model gets scaled by a physical movement of your hands
		//This is the scale change per unit of movement distance, from hand to hand
		public float scaleProgressPerUnit = 10f;

		//Curve allows for manipulation of the way the scale feels when moving the hands
		public AnimationCurve scaleSnapCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

		//The model can't be scaled past these points
		public float minScale = 0.5f;
		/// <summary>
		/// Also the range that scaleSnapCurve maps onto.
		/// </summary>
		public float maxScale = 2f;
		
		//Haptics feedback when reaching max or min scale
		public float scaleHapticsAmplitude = 0.25f;
		/// <summary>
		/// Shortest time allowed between haptic pulses while scaling.
		/// </summary>
		public float maxHapticInterval = 0.1f;
	}
}
