/*
 * Pulses the object's scale each frame by adding or subtracting speed times frame time on every
 * axis. It grows until x reaches maxScale, then shrinks until x reaches minScale. The bound is
 * checked after each step, so the scale can pass a bound by up to one frame's step before
 * reversing.
 */
using UnityEngine;

public class Scaler : MonoBehaviour
{
    [SerializeField]
    private float maxScale = 0.6f;

    [SerializeField]
    private float minScale = 0.4f;

    [SerializeField]
    private float speed = 0.5f;

    private bool increase = true;

    private void Update()
    {
        Vector3 addScale = new Vector3(Time.deltaTime, Time.deltaTime, Time.deltaTime);
        addScale *= speed;

        if (increase)
        {
            transform.localScale += addScale;
            if (transform.localScale.x >= maxScale)
            {
                increase = !increase;
            }
        }
        else // Abnahme
        {
            transform.localScale -= addScale;
            if (transform.localScale.x <= minScale)
            {
                increase = !increase;
            }
        }
    }
}
