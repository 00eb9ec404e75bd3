/*
 * Animates two dissolve progress values, walls (base) and table, each moving at 0.35 per second in
 * the direction set by the Switch methods. Every frame, both values are pushed to global shader
 * properties, mapped onto startAndEndValues. The walls value also widens a particle shape and
 * fires a completion callback. The table value drives fog and, once fully off, switches the
 * lightmap. Scene loads and unloads repeat the lightmap and shadow step while the table is off.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class VR_MR_SwitchFX : MonoBehaviour
{
    /// <summary>
    /// Not serialized, so both values start each session at 1 instead of at a saved inspector
    /// value.
    /// </summary>
    [Range(0,1), System.NonSerialized] public float base_transition = 1;
    [Range(0,1), System.NonSerialized] public float table_transition = 1;
    /// <summary>
    /// -1 moves a value toward 0, +1 toward 1, and 0 means idle.
    /// </summary>
    private int base_trans_dir = 0;
    private int table_trans_dir = 0;

    public Color transitionColor;
    /// <summary>
    /// The shader receives Lerp(x, y, progress); with the defaults, a progress of 0.5 gives
    /// Lerp(-3, 9, 0.5) = 3.
    /// </summary>
    public Vector2 startAndEndValues = new Vector2(-3, 9);

    public Texture2D dissolveTexture;

    public ParticleSystem particles;
    public static FogOfWarLevelSettings fogSettings;

    LightmapBaker lightmapControl;
    [System.NonSerialized] public bool skipTransition = false;
    private int last_table_trans_dir = 0;

    private void SwitchLightmapTo(int lightmapIndex)
    {
        if (lightmapControl == null)
        {
            lightmapControl = Object.FindObjectOfType<LightmapBaker>();
        }

        if (lightmapControl != null)
        {
            Debug.Log("switching lightmap");
            lightmapControl.switch_lightmap(lightmapIndex);
        }
        else
        {
            Debug.Log("Can't find Lightmap baker object");
        }
    }

    private void Awake()
    {
        Shader.SetGlobalColor("_transitionColor", transitionColor);
        Shader.SetGlobalTexture("_basementDissolveTex", dissolveTexture);
    }


    public void SwitchOffWalls(System.Action onFinished)
    {
        base_trans_dir = -1;
        // Particles start only when the walls begin from fully at 1 and the transition is not
        // skipped.
        if (particles != null && base_transition >= 1.0f && skipTransition == false)
            particles.Play();

        onAnimationFinished = onFinished;
    }

    public void SwitchOffTable()
    {
        int target_direction = -1;
        // Repeat calls in the same direction are ignored. last_table_trans_dir starts at 0, so the
        // first call in either direction goes through.
        if (last_table_trans_dir == target_direction)
            return;

        // Starts the table at no less than 0.25; with base at 0.1 the table starts at 0.25, so the
        // fog's InverseLerp over 0–0.25 begins at 1 and reaches 0 after about 0.7 s.
        table_transition = Mathf.Max(0.25f, base_transition); //transitioning
        table_trans_dir = target_direction;
        GetComponentInChildren<MRShadowCatcher>().BakeShadows();
        last_table_trans_dir = table_trans_dir;
    }
    public void SwitchOnWalls(System.Action onFinished)
    {
        base_trans_dir = 1;
        onAnimationFinished = onFinished;
    }

    public void SwitchOnTable()
    {
        int target_direction = 1;
        if (last_table_trans_dir == target_direction)
            return;
        // table_transition is not reset here; it resumes from wherever the last off transition
        // left it, slightly below 0.
        table_trans_dir = target_direction;
        SwitchLightmapTo(1);
        GetComponentInChildren<MRShadowCatcher>().hideShadows();
        last_table_trans_dir = table_trans_dir;
    }

    void Update()
    {
        if (base_trans_dir != 0)
        {
            // Besides the tilt case, skipTransition jumps the walls straight to 1 when turning on,
            // and to 0 when turning off.
            if (base_trans_dir == 1 && (Boardgame.StartupSingleInstanceBehaviour<Boardgame.AvatarController>.Instance.IsMyAvatarTilted() || skipTransition))
            { // skip animation when tilted
                base_transition = 1;
            }
            else if (base_trans_dir == -1 && skipTransition)
            {
                base_transition = 0;
            }
            else
                base_transition += Time.deltaTime * 0.35f * base_trans_dir;

            //Set global values
            SetTransitionOnMaterials();
            
            SetParticleSettings();


            //Stop transition
            if (base_transition <= 0 && base_trans_dir == -1)
            {
                base_trans_dir = 0;
                // Fires the callback given by the latest SwitchOffWalls or SwitchOnWalls call,
                // once, as the direction resets to idle.
                onAnimationFinished();
            }
            else if (base_transition >= 1 && base_trans_dir == 1)
            {
                base_trans_dir = 0;
                onAnimationFinished();
            }
        }

        if (table_trans_dir != 0)
        {
            // The table is not clamped and its end tests are strict, so it stops slightly past 0
            // or 1. Mathf.Lerp and InverseLerp clamp, so the overshoot maps to the end values.
            table_transition += Time.deltaTime * 0.35f * table_trans_dir;
            SetTransitionOnMaterials();
            if(fogSettings != null)
                fogSettings.lerp(Mathf.InverseLerp(0, 0.25f, table_transition));

            if (table_transition < 0 && table_trans_dir == -1)
            {
                table_trans_dir = 0;
                SwitchLightmapTo(2);
            }
            else if (table_transition > 1 && table_trans_dir == 1)
            {
                table_trans_dir = 0;
            }}
    }

    private void SetParticleSettings()
    {
        if (particles != null)
        {
            ParticleSystem.ShapeModule shape = particles.shape;
            // The radius grows linearly from 1 at progress 0 to 341 at progress 1.
            shape.radius = 1 + base_transition * 340;
        }
    }

    private void SetTransitionOnMaterials()
    {
        Shader.SetGlobalFloat("_transition_table", Mathf.Lerp(startAndEndValues.x, startAndEndValues.y, table_transition));
        Shader.SetGlobalFloat("_transition_base", Mathf.Lerp(startAndEndValues.x, startAndEndValues.y, base_transition));

        // The dissolve switch is 1 whenever a value is below 1, so the dissolve stays active
        // everywhere except at the fully-on end.
        Shader.SetGlobalInt("_dissolve_switch_table", table_transition < 1 ? 1 : 0);
        Shader.SetGlobalInt("_dissolve_switch_base", base_transition < 1 ? 1 : 0);
    }

    void OnEnable()
    {
        SceneManager.sceneLoaded += OnSceneLoad;
        SceneManager.sceneUnloaded += OnSceneUnload;
    }

    void OnSceneLoad(Scene scene, LoadSceneMode mode)
    {
        // On a load, UpdateBaking waits half a second; on an unload it is scheduled with no delay.
        Invoke("UpdateBaking", 0.5f);
    }

    void OnSceneUnload( Scene scene)
    {
        Invoke("UpdateBaking", 0);
    }

    void OnDisable()
    {
        SceneManager.sceneLoaded -= OnSceneLoad;
        SceneManager.sceneUnloaded -= OnSceneUnload;

    }


    /// <summary>
    /// Defaults to an empty delegate so Update can call it even before any Switch…Walls call has
    /// set one.
    /// </summary>
    System.Action onAnimationFinished = delegate { };
    private void UpdateBaking()
    {
        // Acts only when the table transition has fully reached the off end.
        if (table_transition <= 0)
        {
			Debug.Log("Scene loaded/unloaded in MR - update baking");
            SwitchLightmapTo(2);
            GetComponentInChildren<MRShadowCatcher>().BakeShadows();
            if(fogSettings != null)
                fogSettings.lerp(0);
        }
    }
}
