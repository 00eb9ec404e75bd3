using UnityEngine;

/// <summary>
/// Desktop fly camera. Hold the right mouse button to look, use WASD to move, Q/E to go down and
/// up, and Left Shift to run.
/// </summary>
public class StandaloneFakeCamera : MonoBehaviour{
    [SerializeField] private float mouseLookSensitivity = 5;
    /// <summary>
    /// Set to -1 to invert vertical look.
    /// </summary>
    [SerializeField] private float mouseYInverter = 1;
    [SerializeField] private Transform rotationTransform;
    [SerializeField] private float movementWalkSpeed = 1;
    [SerializeField] private float movementRunSpeed = 2.5f;
    private Transform moveTransform;

    private float rotationHeading;

    private float rotationPitch;
    private bool haveMouseFocus;

    private void Start(){
        this.rotationHeading = 0;
        this.rotationPitch = 0;
        this.moveTransform = transform;
    }

    private void Update(){
        haveMouseFocus = Input.GetMouseButton(1);
        Cursor.lockState = haveMouseFocus ? CursorLockMode.Locked : CursorLockMode.None;
        var movementSpeed = movementWalkSpeed;
        if (Input.GetKey(KeyCode.LeftShift)) movementSpeed = movementRunSpeed;

        float upDownQE = 0.0f;
        if (Input.GetKey(KeyCode.Q)) upDownQE -= 1.0f;
        if (Input.GetKey(KeyCode.E)) upDownQE += 1.0f;

        float forwardBackWASD = 0.0f;
        if (Input.GetKey(KeyCode.W)) forwardBackWASD += 1.0f;
        if (Input.GetKey(KeyCode.S)) forwardBackWASD -= 1.0f;

        float leftRightWASD = 0.0f;
        if (Input.GetKey(KeyCode.D)) leftRightWASD += 1.0f;
        if (Input.GetKey(KeyCode.A)) leftRightWASD -= 1.0f;

        var pos = this.moveTransform.position;
        // Unscaled delta time keeps movement working when Time.timeScale is 0 or reduced.
        pos += this.moveTransform.forward * (forwardBackWASD * Time.unscaledDeltaTime * movementSpeed);
        pos += this.moveTransform.right * (leftRightWASD * Time.unscaledDeltaTime * movementSpeed);
        pos += this.moveTransform.up * (upDownQE * Time.unscaledDeltaTime * movementSpeed);
        this.moveTransform.position = pos;

        if (Input.GetKeyDown(KeyCode.F)) haveMouseFocus = !haveMouseFocus;

        if (haveMouseFocus){
            // Look input is capped at ±5 degrees per frame. Pitch is clamped to ±80 so the view
            // cannot flip over, and heading wraps within 0–360.
            var yHeading = Mathf.Clamp(Input.GetAxis("Mouse X") * mouseLookSensitivity, -5.0f, 5.0f);
            var inverted = mouseYInverter;
            var xHeading = Mathf.Clamp(Input.GetAxis("Mouse Y") * inverted * mouseLookSensitivity, -5.0f, 5.0f);
            this.rotationPitch = Mathf.Clamp(this.rotationPitch + xHeading, -80f, 80f);
            this.rotationHeading = Mathf.Repeat(this.rotationHeading + yHeading, 360f);
            // Pitch goes on the child and heading on this transform. moveTransform.forward
            // therefore has no pitch, and W moves level however far the view tilts.
            this.rotationTransform.localEulerAngles = new Vector3(this.rotationPitch, 0, 0);
            this.moveTransform.localEulerAngles = new Vector3(0, this.rotationHeading, 0);
        }
    }
}
