using UnityEngine;

public class followCameraPosition : MonoBehaviour{
    public GameObject mainCamera;

    void Start(){
    }

    /// <summary>
    /// Copies position only, not rotation. mainCamera must be assigned.
    /// </summary>
    void LateUpdate(){
        this.transform.position = mainCamera.transform.position;
    }
}
