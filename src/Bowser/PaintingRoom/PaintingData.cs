/*
 * Unity component holding the layer mask and the maximum UV distance used for painting.
 */
using UnityEngine;

namespace Bowser.PaintingRoom
{
	public class PaintingData : MonoBehaviour
	{
		public LayerMask paintingLayerMask;

		public float maxUVDistance = 0.02f;
	}
}
