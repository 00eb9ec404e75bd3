using System;
using UnityEngine;

/// <summary>
/// Backend driven by a serialized physical camera and a content camera spawned in Awake. Exactly
/// one of its cameras is main at a time.
/// </summary>
public class ARBackendStandalone : MonoBehaviour, IARBackend{
    [SerializeField] private Camera physicalCamera;
    [SerializeField] private ARContentCamera contentCameraPrefab;

    private PhysicalSpaceAligner physicalSpaceAligner;
    private ARContentCamera contentCamera;
    private Camera nonARCamera;
    private bool initialized;
    private event Action cameraUpdatedEvent;

    public void Awake(){
        physicalSpaceAligner = GetComponent<PhysicalSpaceAligner>();

        // The content camera is created here, so it exists before SetEnabled reads
        // contentCamera.contentCamera.
        contentCamera = Instantiate(contentCameraPrefab);
        contentCamera.Setup(this);
    }

    void IARBackend.SetEnabled(bool newEnabled){
        // Camera.main is read only on the first call. Later calls retag cameras, after which
        // Camera.main could return an AR camera instead.
        if (!initialized){
            nonARCamera = Camera.main;
            initialized = true;
        }

        // Deactivating this object also stops LateUpdate, so camera-updated callbacks fire only
        // while AR is on.
        gameObject.SetActive(newEnabled);
        if (newEnabled){
            this.nonARCamera.enabled = false;
            this.physicalCamera.enabled = true;
            this.RefreshARCameras();
        } else{
            this.physicalCamera.enabled = false;
            this.contentCamera.contentCamera.enabled = false;
            this.nonARCamera.enabled = true;
            this.SetMainCameraAndListener(this.nonARCamera);
        }
    }

    /// <summary>
    /// Exactly one of the three cameras keeps the MainCamera tag and an enabled AudioListener.
    /// Camera.main and audio therefore never have two sources.
    /// </summary>
    private void SetMainCameraAndListener(Camera newMainCamera){
        this.SetMainCameraAndListenerIfSelected(nonARCamera, newMainCamera);
        this.SetMainCameraAndListenerIfSelected(physicalCamera, newMainCamera);
        this.SetMainCameraAndListenerIfSelected(contentCamera.contentCamera, newMainCamera);
    }

    private void SetMainCameraAndListenerIfSelected(Camera camera, Camera selectedCamera){
        var isSelectedCamera = camera == selectedCamera;
        camera.gameObject.tag = isSelectedCamera ? "MainCamera" : "Untagged";
        var audioListener = camera.gameObject.GetComponent<AudioListener>();
        if (audioListener != null) audioListener.enabled = isSelectedCamera;
    }

    private void RefreshARCameras(){
        var cam = this.contentCamera.contentCamera;
        cam.enabled = true;
        this.SetMainCameraAndListener(cam);
    }

    Camera IARBackend.GetPhysicalCamera(){
        return physicalCamera;
    }

    Camera IARBackend.GetContentCamera(){
        return contentCamera.contentCamera;
    }

    void IARBackend.SetTrackablesEnabled(bool enabled){
        
    }

    void IARBackend.SetPlaneDetectionMode(IARBackend.PlaneDetectionMode newMode){
    }

    void IARBackend.AddOnCameraUpdated(Action cameraUpdatedCallback){
        this.cameraUpdatedEvent += cameraUpdatedCallback;
    }

    void IARBackend.RemoveOnCameraUpdated(Action cameraUpdatedCallback){
        this.cameraUpdatedEvent -= cameraUpdatedCallback;
    }

    bool IARBackend.TryRaycastAgainstPlanes(Ray ray, out Vector3 hitPoint){
        // Tests only layer 31, up to 100 units away. At most five hits are stored, and the first
        // one is returned.
        RaycastHit[] results = new RaycastHit[5];
        var hitSomething = Physics.RaycastNonAlloc(ray, results, 100f, 1 << 31) > 0;
        if (hitSomething){
            hitPoint = results[0].point;
            return true;
        }

        hitPoint = Vector3.zero;
        return false;
    }

    /// <summary>
    /// Runs after every Update, so subscribers such as the content camera see the physical camera's
    /// pose for this frame.
    /// </summary>
    private void LateUpdate(){
        this.cameraUpdatedEvent?.Invoke();
    }

    void IARBackend.SetVrTableVisible(bool tableVisible){
    }

    public PhysicalSpaceAligner GetPhysicalSpaceAligner(){
        return physicalSpaceAligner;
    }

    public Transform GetOriginTransform(){
        return contentCamera.transform;
    }

    public void SetOrigin(Vector3 origin){
        contentCamera.scaledObjectOrigin = origin;
    }

    /// <summary>
    /// Switches the content camera into delta mode. Nothing in this class turns useDeltas back off.
    /// </summary>
    public void SetRotation(Quaternion rotation){
        contentCamera.useDeltas = true;
        contentCamera.rotationDelta = rotation;
    }

    public void SetScale(float scale){
        contentCamera.SetScale(scale);
    }
}
