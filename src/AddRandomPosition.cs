/*
 * Offsets the object once at start by a random vector, with each axis drawn between the negative
 * and the positive of its configured spread.
 */
using UnityEngine;

public class AddRandomPosition : MonoBehaviour
{
    public float positionRandomX;
    public float positionRandomY;
    public float positionRandomZ;

    private Vector3 randomPosition;

    // Start is called before the first frame update
    void Start()
    {
        randomPosition = new Vector3(Random.Range(positionRandomX, -positionRandomX), Random.Range(positionRandomY, -positionRandomY), Random.Range(positionRandomZ, -positionRandomZ));
        transform.position += randomPosition;
    }
}
