/*
 * On start, randomly turns the object about its Y axis in quarter turns and randomly stretches its
 * height, each step gated by its own flag.
 */
using System;
using UnityEngine;

public class RandomTransform : MonoBehaviour
{
    [SerializeField] private bool rotate = true;
    [SerializeField] private bool scale = true;
    private int max = 3;
    [SerializeField] private float minScale = 0.5f;
    [SerializeField] private float maxScale = 1f;

    private Quaternion randomRotation;
    private int min = 0;

    private void Start()
    {
        rotateWeb();
        ScaleWeb();
    }

    private void rotateWeb()
    {
        if (rotate)
        {
            // The integer Range excludes max, so with 0 and 3 the multiplier is 0, 1 or 2, giving
            // 0, 90 or 180 degrees.
            int rotateMultiplier = UnityEngine.Random.Range(min, max);
            gameObject.transform.Rotate(0, 90 * rotateMultiplier, 0);
        }
    }
    
    private void ScaleWeb()
    {
        if (scale)
        {
            float randScale = UnityEngine.Random.Range(minScale, maxScale);
            // Only Y is randomized, and X and Z are reset to 1 whatever they were before.
            transform.localScale = new Vector3(1, randScale, 1);

        }
    }
}
