/*
 * Each frame turns this object's forward axis toward the camera, or away from it when
 * flipDirection is set, optionally flattened to the horizontal plane.
 */
using Prototyping;
using UnityEngine;

public class FaceCamera : MonoBehaviour
{
	public bool flipDirection;

	public bool onlyXZ;

	private Vector3 fwd;

	private Camera cam;

	private void Update()
	{
		// The camera is cached once found and fetched again only while still null.
		if (cam == null)
		{
			cam = RG.ActiveCamera;
		}
		if (cam != null)
		{
			if (flipDirection)
			{
				fwd = base.transform.position - cam.transform.position;
			}
			else
			{
				fwd = cam.transform.position - base.transform.position;
			}
			if (onlyXZ)
			{
				// Zeroing y keeps the object upright, turning it only about the vertical axis.
				fwd.y = 0f;
			}
			base.transform.forward = fwd;
		}
	}
}
