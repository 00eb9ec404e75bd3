using UnityEngine;

/// <summary>
/// Owns the single AR backend and the enemy prop. The constructor sets the static field, so the
/// most recently built instance is the one it holds.
/// </summary>
public class ARAbstractionManager
{        
    public static ARAbstractionManager singelton;

    private bool arEnabled = false;
    private bool arContentCameraEnabled = false;
    private IARBackend backend;
    private EnemyProps enemyProps;

    public ARAbstractionManager(ARAbstractionManagerData data)
    {
        singelton = this;
        
        // Only the standalone backend is created here. backendARFoundation in the data is not used
        // by this class.
        backend = GameObject.Instantiate(data.backendStandalone);
        
        // Setup enemy Copy, can't be in the ARsetup since enemy isn't instantiated at that point
        enemyProps = GameObject.Instantiate(data.enemyProps);
        // Init reads the physical space aligner from the backend, so the backend has to exist
        // before this call.
        enemyProps.Init(this);

        // Applies the initial off state. The backend's first SetEnabled call captures Camera.main,
        // so this has to run while the game camera still holds the MainCamera tag.
        SetAREnabled(arEnabled);
    }

    /// <summary>
    /// Passes the flag to the backend and records it as "true" or "false" in crash report metadata.
    /// </summary>
    public void SetAREnabled(bool enabled)
    {
        arEnabled = enabled;
        backend.SetEnabled(arEnabled);
        DemeoCrashReporter.SetMetaData("IsAREnabled", arEnabled ? "true" : "false");
    }

    public bool GetAREnabled()
    {
        return arEnabled;
    }

    public Camera GetPhysicalCamera()
    {
        return backend.GetPhysicalCamera();
    }

    public Camera GetContentCamera()
    {
        return backend.GetContentCamera();
    }

    public IARBackend GetBackend()
    {
        return backend;
    }
    
    public void SetVrTableVisible(bool tableVisible)
    {
        backend.SetVrTableVisible(tableVisible);
    }

    public EnemyProps GetEnemyProps()
    {
        return enemyProps;
    }

    public PhysicalSpaceAligner GetPhysicalSpaceAligner()
    {
        return backend.GetPhysicalSpaceAligner();
    }

    public Transform GetOriginTransform()
    {
        return backend.GetOriginTransform();
    }

    public void SetOrigin(Vector3 origin)
    {
        backend.SetOrigin(origin);
    }
    public void SetRotation(Quaternion rotation)
    {
        backend.SetRotation(rotation);
    }

    public void SetScale(float scale)
    {
        backend.SetScale(scale);
    }
}
