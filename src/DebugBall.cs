/*
 * A marker object whose world position debug code reads and whose renderer child can be shown or
 * hidden.
 */
using UnityEngine;

public class DebugBall : MonoBehaviour
{
    [SerializeField]
    private GameObject rendererGO;

    public Vector3 WorldPos
    {
        get => transform.position;
    }

    public void ShowOrHide(bool show)
    {
        rendererGO.SetActive(show);
    }
}
