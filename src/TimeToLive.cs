/*
 * Counts timeToLive down by frame time and destroys its GameObject once it reaches zero.
 */
using UnityEngine;

public class TimeToLive : MonoBehaviour
{
    public float timeToLive = 5;

    private void Update()
    {
        timeToLive -= Time.deltaTime;
        if (timeToLive <= 0)
        {
            Destroy(gameObject);
        }
    }
}
