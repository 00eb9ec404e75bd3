/*
 * Maps a raycast hit on a surface showing a proxy camera's view into a second raycast through that
 * camera, and returns the Grabbable on whatever collider the second ray strikes.
 */
using UnityEngine;

namespace Prototyping
{
	public class GrabbableProxy : MonoBehaviour
	{
		public Camera proxyCamera;

		public RaycastHit RaycastProxy(RaycastHit proxyHit)
		{
			// The hit's texture coordinate, from 0 to 1 across the surface, is used as a viewport
			// point; Unity reports texture coordinates only for mesh colliders.
			var textCoords = proxyHit.textureCoord;
			var screenRealHit = proxyCamera.ViewportToScreenPoint(textCoords);

			var ray = proxyCamera.ScreenPointToRay(screenRealHit);

			// On a miss, hit keeps its default value with a null collider, which
			// RaycastForGrabbableProxy turns into null.
			Physics.Raycast(ray, out RaycastHit hit);
			return hit;
		}

		public Grabbable RaycastForGrabbableProxy(RaycastHit proxyHit)
		{
			var check = RaycastProxy(proxyHit);
			if (check.collider != null)
			{
				return check.collider.GetComponent<Grabbable>();
			}
			else
			{
				return null;
			}
		}

	}
}
