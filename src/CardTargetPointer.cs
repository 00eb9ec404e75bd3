/*
 * While active, draws a two-point line from this object's position to the height of a set target.
 * Activate and Deactivate switch both the renderer and the per-frame update.
 */
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class CardTargetPointer : MonoBehaviour
{
    Vector3[] points;
    int numPoints = 2;     // A start and end point for each line segment
    Vector3 startPosition;
    Vector3 targetPosition;
    Vector3 currentPosition;
    Transform followTransform;  // Other transform to follow

    public AnimationCurve lerpCurve;

    LineRenderer lineRend;
    bool showLine;

    void Awake()
    {
        // The line's start follows this object's own transform.
        followTransform = transform;
        lineRend = GetComponent<LineRenderer>();

        points = new Vector3[numPoints];
        lineRend.positionCount = numPoints;
    }

    public void SetTarget(Vector3 target) { targetPosition = target; }

    public void Activate() { lineRend.enabled = true; showLine = true; }

    public void Deactivate() { lineRend.enabled = false; showLine = false; }

    void Update()
    {
        if (showLine == false) { return; }

        startPosition = followTransform.position;
        points[0].x = startPosition.x;
        points[0].z = startPosition.z;
        points[0].y = startPosition.y;

        // The end point keeps the start's X and Z, so only the target's height is used and the
        // line is always vertical.
        points[1].x = startPosition.x;
        points[1].z = startPosition.z;
        points[1].y = targetPosition.y;     // Only second point's Y position matters for card target

        lineRend.SetPositions(points);
    }
}
