/*
 * Shifts the object's world position once at start by a random offset on each axis, drawn between
 * plus and minus that axis's configured value.
 */
using UnityEngine;

public class AddRandomPosition_VFX : MonoBehaviour
{
    public float positionRandomX;
    public float positionRandomY;
    public float positionRandomZ;
    private Vector3 randomPosition;
	// Use this for initialization
	void Start ()
	{
	    randomPosition = new Vector3(Random.Range(positionRandomX, -positionRandomX),Random.Range(positionRandomY,-positionRandomY),Random.Range(positionRandomZ,-positionRandomZ));
	    transform.position+=randomPosition;
	}
	
}
