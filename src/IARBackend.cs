using System;
using UnityEngine;

/// <summary>
/// Contract between ARAbstractionManager and a platform backend for cameras, surfaces, raycasts and
/// content transform.
/// </summary>
public interface IARBackend{
    void SetEnabled(bool newEnabled);

    Camera GetPhysicalCamera();
    
    /// <summary>
    /// Defaults to the physical camera. A backend with a separate content camera supplies its own.
    /// </summary>
    public Camera GetContentCamera(){
        return GetPhysicalCamera();
    }
    void SetTrackablesEnabled(bool enabled);
    
    void SetPlaneDetectionMode(PlaneDetectionMode newDetectionMode);
    
    public enum PlaneDetectionMode{
        Horizontal,
        Vertical,
        Everything,
        None
    }
    
    void AddOnCameraUpdated(Action onCameraUpdated);
    void RemoveOnCameraUpdated(Action onCameraUpdated);

    bool TryRaycastAgainstPlanes(Ray ray, out Vector3 hitPoint);
    void SetVrTableVisible(bool tableVisible);
    Transform GetOriginTransform();
    PhysicalSpaceAligner GetPhysicalSpaceAligner();
    void SetOrigin(Vector3 origin);
    void SetRotation(Quaternion rotation);
    void SetScale(float scale);
}
