/*
 * Makes UI raycasts hit this object only at screen points inside its RectTransform, tested with
 * the event camera. The RectTransform is cached in Awake and is guaranteed by RequireComponent.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Boardgame.NonVR.Ui {
[RequireComponent(typeof(RectTransform))]
public class RectCanvasRaycastFilter : MonoBehaviour, ICanvasRaycastFilter {
    private void Awake()
    {
        this.rectTransform = base.GetComponent<RectTransform>();
    }

    public bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
    {
        return this.rectTransform.ContainsScreenPoint(screenPoint, eventCamera);
    }

    private RectTransform rectTransform;
}
}
