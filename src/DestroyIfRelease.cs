/*
 * Destroys its own GameObject in Awake, with no condition checked.
 */
using UnityEngine;

public class DestroyIfRelease : MonoBehaviour
{
	private void Awake()
	{
		Object.Destroy(base.gameObject);
	}
}
