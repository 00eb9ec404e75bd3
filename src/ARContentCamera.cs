using System;
using JetBrains.Annotations;
using UnityEngine;

/// <summary>
/// Camera that follows the tracked physical camera with its offset from scaledObjectOrigin divided
/// by cameraScale. At scale 2, content therefore looks twice as large.
/// </summary>
public class ARContentCamera : MonoBehaviour{
    [SerializeField] private Camera scaledContentCamera;

    private bool hasFoundARCamera;
    private Camera trackingDataCamera;
    public float scaleParty;
    private IARBackend arBackend;
    private bool updateAttached;
    public Vector3 scaledObjectOrigin = Vector3.zero;

    private void AttachUpdate(){
        // These guards stop the callback being added twice, since both OnEnable and Setup call
        // this. The first call before Setup finds no backend and returns.
        if (updateAttached) return;

        if (arBackend == null){
            return;
        }

        arBackend.AddOnCameraUpdated(OnCameraUpdated);
        updateAttached = true;
    }

    private void DetachUpdate(){
        if (!updateAttached) return;

        if (arBackend == null){
            return;
        }

        arBackend.RemoveOnCameraUpdated(OnCameraUpdated);
        updateAttached = false;
    }


    public class ScaleEventArgs : EventArgs{
        public float Scale;

        public ScaleEventArgs(float newScale){
            Scale = newScale;
        }
    }
    
    public event EventHandler onCameraTransformUpdated;
    public event EventHandler<ScaleEventArgs> OnScaleChanged = (a, d) => { };

    /// <summary>
    /// Inspector edits to scaleParty go through the same clamp and event as code calls.
    /// </summary>
    private void OnValidate(){
        SetScale(scaleParty);
    }

    public void SetScale(float newScale){
        // Clamped to 0.0001–10000. For example, 0 becomes 0.0001, so the divisions below never
        // divide by zero.
        this.cameraScale = Mathf.Clamp(newScale, 1.0e-4f, 1.0e+4f);
        scaleParty = cameraScale;
        OnScaleChanged(this, new ScaleEventArgs(cameraScale));
    }

    public void SetCullingMask(LayerMask cullingMask){
        scaledContentCamera.cullingMask = cullingMask;
    }
    
    public Camera contentCamera => scaledContentCamera;
        
    public float cameraScale{ get; private set; }
    public Quaternion rotationDelta;
    public bool useDeltas;

    private void OnEnable(){
        AttachUpdate();
    }

    private void OnDisable(){
        DetachUpdate();
    }

    /// <summary>
    /// Sets the tracked camera, subscribes, and resets the scale to 1. Pose updates stay off until
    /// this has run.
    /// </summary>
    public void Setup(IARBackend arBackend){
        this.arBackend = arBackend;
        trackingDataCamera = arBackend.GetPhysicalCamera();
        AttachUpdate();
        hasFoundARCamera = true;
        SetScale(1);
    }

    private void OnCameraUpdated(){
        if (!hasFoundARCamera) return;
        
        // The pose is left unchanged while cameraScale is 0 (before any SetScale) or exactly at
        // either clamp limit.
        if (cameraScale > 0.0001f && cameraScale < 10000f){
            if (useDeltas){
                // The result is placed about scaledObjectOrigin, as in non-delta mode. With scale
                // 2, origin (0,0,0), the camera at (0,1,2) and identity rotation, it lands at
                // (0,0.5,1).
                scaledContentCamera.transform.rotation = rotationDelta * trackingDataCamera.transform.rotation;

                var posDelta = trackingDataCamera.transform.position - scaledObjectOrigin;
                scaledContentCamera.transform.position = scaledObjectOrigin + rotationDelta * (posDelta / cameraScale);
            }
            else{
                // Local values, so this is relative to the content camera's parent.
                // scaledObjectOrigin stays fixed and other points move toward it by 1/scale.
                var posDelta = trackingDataCamera.transform.position - scaledObjectOrigin;
                scaledContentCamera.transform.localPosition = scaledObjectOrigin + posDelta / cameraScale;
                scaledContentCamera.transform.localRotation = trackingDataCamera.transform.rotation;
            }

            scaledContentCamera.fieldOfView = trackingDataCamera.fieldOfView;
        }

        // Raised on every callback, even when the pose was not updated.
        onCameraTransformUpdated?.Invoke(this, null);
    }
}
