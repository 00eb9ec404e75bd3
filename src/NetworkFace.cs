/*
 * Each frame copies the active camera's position and rotation onto this object.
 */
using Prototyping;
using UnityEngine;

public class NetworkFace : MonoBehaviour
{
    public void Update()
    {
        transform.position = RG.ActiveCamera.transform.position;
        transform.rotation = RG.ActiveCamera.transform.rotation;
    }
}
