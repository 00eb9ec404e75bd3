using UnityEngine;

public class RandomTransformVFX : MonoBehaviour
{
    [SerializeField]private bool rotate = true;
    [SerializeField]private bool scale = true;
    Quaternion randomRotation;
    int min = 0;
    int max = 3;
    [SerializeField] private float minScale = 0.5f;
    [SerializeField] private float maxScale = 1f;
    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        rotateWeb();
        ScaleWeb();
    }

    private void rotateWeb()
    {

        if (rotate)
        {
            // The int overload of Random.Range excludes max, so randomInt is 0, 1 or 2, giving 0,
            // 90 or 180 degrees.
            int randomInt = Random.Range(min, max); //gets a random int value between 0-3

            transform.Rotate(0, 90 * randomInt, 0); //rotates x degrecees in a random direction
        }

    }
    private void ScaleWeb()
    {
        if (scale)
        {
            float randomScale = Random.Range(minScale, maxScale);

            // Only Y is randomised, and the X and Z scale are reset to 1.
            transform.localScale = new Vector3(1, randomScale, 1);
        }

    }
}
