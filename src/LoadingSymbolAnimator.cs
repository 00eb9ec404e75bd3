using UnityEngine;

public class LoadingSymbolAnimator : MonoBehaviour
{
    // Update is called once per frame
    void Update()
    {
        // Turns 105 degrees per second clockwise about local Z; scaling by deltaTime keeps the
        // speed independent of frame rate.
        transform.Rotate(0, 0, -Time.deltaTime * 105f,Space.Self);
    }
}
