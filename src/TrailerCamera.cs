using UnityEngine;

/// <summary>
/// Follow camera for trailers: smoothly tracks a target with offsets, optionally orbiting it, using
/// unscaled time so pausing or slow motion does not affect it.
/// </summary>
public class TrailerCamera : MonoBehaviour
{
    /// <summary>
    /// Field of view
    /// </summary>
    public float CameraFOV
    {
        get
        {
            return this.cam.fieldOfView;
        }
        set
        {
            this.cam.fieldOfView = value;
        }
    }

    /// <summary>
    /// Public API to set the target - useful when the target is
    /// dynamic (like an individual character) and
    /// there is no "scene" to be passed into a scene setup method.
    /// </summary>
    /// <param name="newTarget">The new focus of the camera</param>
    public void SetTarget(Transform newTarget)
    {
        this.target = newTarget;
    }

    /// <summary>
    /// Public API that returns the set target - Useful for debug purposes.
    /// </summary>
    public string GetCurrentTarget()
    {
        return (this.target == null) ? "None" : this.target.gameObject.name;
    }

    #region Unity Events

    // Initialize variables
    private void Start()
    {
        // Helper transform with no parent that holds the desired camera pose each frame.
        this.followPoint = new GameObject("Follow Point").transform;
    }

    // When the Controller updates...
    private void Update()
    {
        // If no target is set - do not update the camera
        if (this.target == null)
        {
            return;
        }

        // Make the character's position global and adjust it with the '
        // global' offset
        this.followPoint.transform.position = this.target.transform.position
            + this.globalPositionOffset
            + this.followPoint.TransformDirection(this.localPositionOffset);

        // Are we orbiting the target while it rotates?
        if (this.rotateAroundTarget)
        {

            // First time setup
            if (!this.wasRotating)
            {
                this.wasRotating = true;
                // On the first orbiting frame the follow point faces the target, so the orbit
                // starts looking at it.
                this.followPoint.LookAt(this.target.position, Vector3.up);
            }

            // Zero damping times make SmoothDamp snap straight to the pose, so the orbit follows
            // exactly.
            this.movementTime = 0.0f;
            this.rotationTime = 0.0f;

            // Rotate around the target
            this.followPoint.RotateAround(
                this.target.position,
                Vector3.up,
                Time.unscaledDeltaTime * this.rotationSpeed);

        }
        else
        {
            this.wasRotating = false;
            // When not orbiting, the follow point copies the target's rotation and the camera sits
            // behind the character.
            this.followPoint.transform.rotation = this.target.transform.rotation;
        }

        // The position we want to move the camera to is where the character
        // currently is, with the global offset - additionally adjusted
        // by the local offset defined by the designers.
        var positionWanted = this.followPoint.position;

        Quaternion rotationWanted;
        if (this.keepHorizontal)
        {
            // Keep the current character's direction as far as horizontal direction
            rotationWanted = Quaternion.LookRotation(this.followPoint.rotation * Vector3.forward);
        }
        else
        {
            rotationWanted = this.followPoint.rotation;
        }
        // Rotation offset
        rotationWanted *= Quaternion.Euler(this.rotationOffset);
        // Move and turn the camera to its desired positions
        transform.position = Vector3.SmoothDamp(transform.position, positionWanted, ref movementVelocity, movementTime);
        transform.rotation = TTHelpers.SmoothDamp(transform.rotation, rotationWanted, ref rotationVelocity, rotationTime);
    }
    #endregion

    /// <summary>
    /// The target to focus the camera on
    /// </summary>
    public Transform target;

    /// <summary>
    /// The actual camera component - needed for setting up
    /// intrinsic (FOV) camera parameters.
    /// </summary>
    public Camera cam;

    /// <summary>
    /// The global offset
    /// </summary>
    public Vector3 globalPositionOffset;

    /// <summary>
    /// The local offset
    /// </summary>
    public Vector3 localPositionOffset;

    /// <summary>
    /// The rotation offset - where does the camera look?
    /// </summary>
    public Vector3 rotationOffset;

    /// <summary>
    /// Transform to use for tracking
    /// </summary>
    private Transform followPoint;

    /// <summary>
    /// Internal damping movement velocity.
    /// </summary>
    private Vector3 movementVelocity;

    /// <summary>
    /// Internal damping rotation velocity.
    /// </summary>
    private Quaternion rotationVelocity;

    /// <summary>
    /// Camera movement time.
    /// </summary>
    public float movementTime;

    /// <summary>
    /// Camera rotation time.
    /// </summary>
    public float rotationTime;

    /// <summary>
    /// How fast will the camera rotate while it is following the character?
    /// </summary>
    public float rotationSpeed;

    /// <summary>
    /// Should the camera horizon (local vertical)
    /// be kept when the character rotates?
    /// </summary>
    public bool keepHorizontal;

    /// <summary>
    /// Does the camera rotate around the target continously?
    /// </summary>
    public bool rotateAroundTarget;

    /// <summary>
    /// Was the camera orbiting last frame?
    /// </summary>
    public bool wasRotating;
}

/// <summary>
/// Helpers for smoothing rotations.
/// </summary>
public static class TTHelpers
{
    /// <summary>
    /// Smooths each quaternion component separately, then normalizes, which approximates nlerp;
    /// deriv holds per-component velocity between calls.
    /// </summary>
    public static Quaternion SmoothDamp(Quaternion rot, Quaternion target, ref Quaternion deriv, float time)
    {
        // account for double-cover
        var Dot = Quaternion.Dot(rot, target);
        // q and -q give the same rotation; flipping the target into rot's hemisphere makes the
        // damp take the shorter path.
        var Multi = Dot > 0f ? 1f : -1f;
        target.x *= Multi;
        target.y *= Multi;
        target.z *= Multi;
        target.w *= Multi;
        // smooth damp (nlerp approx)
        var Result = new Vector4(
            Mathf.SmoothDamp(rot.x, target.x, ref deriv.x, time, float.PositiveInfinity, Time.unscaledDeltaTime),
            Mathf.SmoothDamp(rot.y, target.y, ref deriv.y, time, float.PositiveInfinity, Time.unscaledDeltaTime),
            Mathf.SmoothDamp(rot.z, target.z, ref deriv.z, time, float.PositiveInfinity, Time.unscaledDeltaTime),
            Mathf.SmoothDamp(rot.w, target.w, ref deriv.w, time, float.PositiveInfinity, Time.unscaledDeltaTime)
        ).normalized;

        // compute deriv
        if (Time.unscaledDeltaTime <= 0f)
            return rot;
        var dtInv = 1f / Time.unscaledDeltaTime;
        // Velocity is rebuilt from the normalized result so the next call starts from the value
        // actually returned.
        deriv.x = (Result.x - rot.x) * dtInv;
        deriv.y = (Result.y - rot.y) * dtInv;
        deriv.z = (Result.z - rot.z) * dtInv;
        deriv.w = (Result.w - rot.w) * dtInv;
        return new Quaternion(Result.x, Result.y, Result.z, Result.w);
    }
}
