/*
 * Spins the object every frame at per-axis speeds that are randomly reduced once at start.
 */
using System;
using UnityEngine;

public class Rotate : MonoBehaviour
{
    [SerializeField] private float speedX;
    [SerializeField] private float speedY = 1f;
    [SerializeField] private float speedZ;
    [SerializeField] private float randomRange;

    private void Start()
    {
        // Each speed becomes a value between itself and (1 - randomRange) times itself, so speedY
        // 1 with randomRange 0.2 lands between 0.8 and 1.
        speedX = UnityEngine.Random.Range(speedX, (1 - randomRange) * speedX);
        speedY = UnityEngine.Random.Range(speedY, (1 - randomRange) * speedY);
        speedZ = UnityEngine.Random.Range(speedZ, (1 - randomRange) * speedZ);
    }
        
    // Update is called once per frame
    void Update()
    {
        // No deltaTime scaling is applied, so the speeds are degrees per frame.
        gameObject.transform.Rotate(speedX, speedY, speedZ);
    }
}
