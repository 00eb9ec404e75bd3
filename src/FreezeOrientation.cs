/*
 * Resets the world rotation to zero every frame, cancelling out any parent rotation.
 */
using UnityEngine;

public class FreezeOrientation : MonoBehaviour {

	void Update()
	{
		this.transform.eulerAngles = Vector3.zero;
	}
}
