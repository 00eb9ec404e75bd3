using Bowser.GameIntegration;
using UnityEngine;

namespace Bowser.PaintingRoom
{
	public class PaintingFeedbackData : MonoBehaviour
	{
		//The speed (in local space) at which the tool always tries to move back to its default position
		public float paintingResistanceSpeed = 1f;
		//The speed (in rotation) at which the tool always tries to move back to its default position
		public float paintingResistanceAngle = 0.5f;
		//Resistance scalar, for adjusting while grabbing vs colliding
		public float paintingResistanceScalar = 1f;
	}
}
