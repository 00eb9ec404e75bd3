/*
 * Runs a trailer-recording camera. Start loads a settings asset from Resources, then creates or
 * instantiates a TrailerCamera and records its starting FOV as the default. It applies the default
 * tuning, aims the camera at the active game camera (which also becomes target 0), raises the LOD
 * bias and mutes the listed audio. Each frame, Update reads TrailerKeybinds keys to cycle targets
 * and nudge FOV, speeds, smoothing times and offsets by tweakSpeed. OnGUI draws a panel, toggled
 * with L, that edits the same TrailerCamera fields. Both input paths share cameraTargets and
 * currentTarget. In Start, trailerCam must exist before defaultFOV and ResetCameraSettings read
 * it.
 */
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

namespace TrailerTools
{
    public class TrailerToolsController : Fidelity.Singleton.SingleInstanceBehavior<TrailerToolsController>
    {             
        /// <summary>
        /// MuteAudio walks these names in Start, zeroing each bus's volume and then muting it.
        /// </summary>
        public string[] muteBuses = new string[] { "announcer", "VoDm", "VoSorcerer", "VoHunter", "VoGuardian", "VoAssassin", "music", "vo", "voiceducktest" };

        /// <summary>
        /// When false, Update still toggles the menu but ignores every other key.
        /// </summary>
        private bool keybindsEnabled = true;        
        /// <summary>
        /// Used to centre the panel: on a 1920x1080 screen its corner lands at (560, 240), using
        /// integer division.
        /// </summary>
        private int menuWidth = 800;
        private int menuHeight = 600;

        private KeyCode showMenuKey = KeyCode.L;

        public TrailerKeybinds trailerKeybinds;


        /// <summary>
        /// Held keys add this once per frame, so the rate follows frame rate; at 60 fps, holding a
        /// FOV key changes it by 6 per second. It is also the step for the GUI's +/- buttons.
        /// </summary>
        private float tweakSpeed = 0.1f;
        
        /// <summary>
        /// These defaults feed ResetCameraSettings, the per-setting reset keys and the GUI Reset
        /// buttons.
        /// </summary>
        private float defaultMovementTime = 0.2f;
        private float defaultRotationTime = 0.2f;
        private float defaultRotationSpeed = 5.0f;

        private Vector3 defaultLocalOffset = new Vector3(0, 0, 0);
        private Vector3 defaultRotationOffset = new Vector3(0, 0, 0);
        private Vector3 defaultGlobalOffset = new Vector3(0, 0, 0);

        /// <summary>
        /// Found lazily on the first F2 press and then reused.
        /// </summary>
        GameObject debugCardMenu;
        /// <summary>
        /// Collected once, on the first toggle. Reuse matters because FindObjectsOfType only
        /// returns active objects, so after they are hidden a fresh search would miss them.
        /// </summary>
        DebugTag[] deubugObjects;

        public GameObject debugEnemySpawnMenu;

        private TrailerCamera trailerCam;
        private bool showDebugUI;

        /// <summary>
        /// Taken from the camera's field of view in Start, before any reset writes it back.
        /// </summary>
        private float defaultFOV;

        [Tooltip("Targets to rotate")]
        public RotateAroundComponent[] rotatingObjects;

        /// <summary>
        /// Index into cameraTargets, shared by the target keys, the GUI selection grid and
        /// RemoveTarget.
        /// </summary>
        private int currentTarget = 0;

        /// <summary>
        /// Index 0 is the active game camera, inserted in Start. AddTarget appends after it.
        /// </summary>
        [Tooltip("The object to follow if not main camera")]
        private List<Transform> cameraTargets = new List<Transform>();


        TrailerToolsSettings settings;

        void Start()
        {
            trailerKeybinds = new TrailerKeybinds();

            // The "as" cast yields null if the asset is missing or of another type, and
            // SetupTrailerCamera reads settings straight away.
            settings = Resources.Load("TrailerToolsSettings") as TrailerToolsSettings;

            // The cursor stays hidden until the menu key shows the panel.
            Cursor.visible = false;

            SetupTrailerCamera();

            SetupPostProcessing();

            // Must come after SetupTrailerCamera and before ResetCameraSettings, which writes
            // defaultFOV back to the camera.
            defaultFOV = trailerCam.cam.fieldOfView;                       

            ResetCameraSettings();


            // Stops the XR headset view from being mirrored to the game window, so the trailer
            // camera's image is what shows.
            UnityEngine.XR.XRSettings.showDeviceView = false;

            trailerCam.SetTarget(Prototyping.RG.ActiveCamera.transform);

            // Inserting at 0 makes the active camera the entry the resetTarget key returns to.
            cameraTargets.Insert(0, Prototyping.RG.ActiveCamera.transform);

            trailerCam.cam.ResetAspect();
            
            // Raises the LOD bias so detailed LOD levels stay in use farther away.
            QualitySettings.lodBias = 100;

            MuteAudio();
        }

        void SetupTrailerCamera()
        {
            // A prefab must carry a TrailerCamera with its cam already assigned. Without one, a
            // Camera and TrailerCamera are added to this GameObject.
            if (settings.cameraPrefab != null)
            {
                var cam = Instantiate(settings.cameraPrefab).GetComponent<TrailerCamera>();
                trailerCam = cam;
            }
            else
            {
                var cam = gameObject.AddComponent<Camera>();
                trailerCam = cam.gameObject.AddComponent<TrailerCamera>();
                // cam.GetComponent<Camera>() returns cam itself here.
                trailerCam.cam = cam.GetComponent<Camera>();
            }

            // None makes the camera render as a flat, non-stereo view.
            trailerCam.cam.stereoTargetEye = StereoTargetEyeMask.None;
        }

        void SetupPostProcessing()
        {
        }

        void MuteAudio()
        {
            // Playlists are muted as a whole, and each listed bus is silenced individually.
            DarkTonic.MasterAudio.MasterAudio.MuteAllPlaylists();
            for (int i = 0; i < muteBuses.Length; i++)
            {
                DarkTonic.MasterAudio.MasterAudio.GrabBusByName(muteBuses[i]).volume = 0;
                DarkTonic.MasterAudio.MasterAudio.MuteBus(muteBuses[i]);
            }
        }

        public void NextTarget()
        {
            // Wraps forward: with 3 targets, moving on from index 2 gives 0.
            int nextIndex = currentTarget + 1;
            if (nextIndex >= cameraTargets.Count)
            {
                nextIndex = 0;
            }
            currentTarget = nextIndex;
            trailerCam.SetTarget(cameraTargets[currentTarget]);
        }

        public void PreviousTarget()
        {
            // Wraps backward: from index 0 it goes to Count - 1. This relies on cameraTargets
            // holding at least one entry, which Start provides.
            int previousIndex = currentTarget - 1;
            if (previousIndex < 0)
            {
                previousIndex = cameraTargets.Count - 1;
            }
            currentTarget = previousIndex;
            trailerCam.SetTarget(cameraTargets[currentTarget]);
        }

        void Update()
        {
            // Checked before keybindsEnabled, so the panel can be opened even when other keys are
            // off.
            if (Input.GetKeyDown(showMenuKey))
            {
                showDebugUI = !showDebugUI;
                Cursor.visible = showDebugUI;
            }

            if (!keybindsEnabled)
                return;

            // All camera keys are skipped while text input is modal, so typing does not move the
            // camera.
            if (!Prototyping.RG.HasModalTextInput)
            {
                if (Input.GetKeyDown(KeyCode.F2))
                {
                    // Unity's null check also treats a destroyed menu as missing, so the search
                    // runs again.
                    if (!debugCardMenu)
                    {
                        var cardMenu = FindObjectsOfType<CardDebugMenu>();

                        if(cardMenu.Length > 0)
                            debugCardMenu = cardMenu[0].gameObject;
                    }

                    if (debugCardMenu)
                    {
                        // The DebugTag objects follow the menu's new state, so one press shows or
                        // hides both together.
                        var active = !debugCardMenu.activeSelf;

                        debugCardMenu.SetActive(active);

                        if(deubugObjects == null)
                            deubugObjects = FindObjectsOfType<DebugTag>();

                        for(int i = 0; i < deubugObjects.Length; i++)
                        {
                            deubugObjects[i].gameObject.SetActive(active);
                        }
                    }
                }
                
                // Switch Target
                if (Input.GetKeyDown(trailerKeybinds.nextTarget))
                {
                    NextTarget();
                }

                if (Input.GetKeyDown(trailerKeybinds.previousTarget))
                {
                    PreviousTarget();
                }

                if(Input.GetKeyDown(trailerKeybinds.resetTarget))
                {
                    currentTarget = 0;
                    trailerCam.SetTarget(cameraTargets[currentTarget]);
                }

                // FOV control
                var cameraFOV = trailerCam.CameraFOV;

                if (Input.GetKey(trailerKeybinds.increaseFov))
                {
                    cameraFOV += tweakSpeed;
                }

                if (Input.GetKey(trailerKeybinds.decreaseFov))
                {
                    cameraFOV -= tweakSpeed;
                }

                if (Input.GetKey(trailerKeybinds.resetFov))
                {
                    cameraFOV = defaultFOV;
                }

                trailerCam.CameraFOV = cameraFOV;

                // Rotation Speed
                if (Input.GetKey(trailerKeybinds.increaseRotationSpeed))
                {
                    // Increases and decreases use GetKey and repeat each frame. Resets below use
                    // GetKeyDown and fire once per press.
                    trailerCam.rotationSpeed += tweakSpeed;
                }

                if (Input.GetKey(trailerKeybinds.decreaseRotationSpeed))
                {
                    trailerCam.rotationSpeed -= tweakSpeed;
                }

                if (Input.GetKeyDown(trailerKeybinds.resetRotationSpeed))
                {
                    trailerCam.rotationSpeed = defaultRotationSpeed;
                }

                // Movement Smoothing

                if (Input.GetKey(trailerKeybinds.increaseMovementSmoothing))
                {
                    trailerCam.movementTime += tweakSpeed;
                }

                if (Input.GetKey(trailerKeybinds.decreaseMovementSmoothing))
                {
                    trailerCam.movementTime -= tweakSpeed;
                }

                if (Input.GetKeyDown(trailerKeybinds.resetMovementSmoothing))
                {
                    trailerCam.movementTime = defaultMovementTime;
                }

                // Rotation Smoothing
                if (Input.GetKey(trailerKeybinds.increaseRotationSmoothing))
                {
                    trailerCam.rotationTime += tweakSpeed;
                }

                if (Input.GetKey(trailerKeybinds.decreaseRotationSmoothing))
                {
                    trailerCam.rotationTime -= tweakSpeed;
                }

                if (Input.GetKeyDown(trailerKeybinds.resetRotationSmoothing))
                {
                    trailerCam.rotationTime = defaultRotationTime;
                }

                // Locale Position Offset
                if (Input.GetKey(trailerKeybinds.localOffsetUp))
                {
                    // Writing a single component like this compiles only because
                    // localPositionOffset is a field, not a property.
                    trailerCam.localPositionOffset.y += tweakSpeed;
                }

                if (Input.GetKey(trailerKeybinds.localOffsetDown))
                {
                    trailerCam.localPositionOffset.y -= tweakSpeed;
                }

                if (Input.GetKey(trailerKeybinds.localOffsetLeft))
                {
                    trailerCam.localPositionOffset.x -= tweakSpeed;
                }

                if (Input.GetKey(trailerKeybinds.localOffsetRight))
                {
                    trailerCam.localPositionOffset.x += tweakSpeed;
                }

                if (Input.GetKey(trailerKeybinds.localOffsetForw))
                {
                    trailerCam.localPositionOffset.z += tweakSpeed;
                }

                if (Input.GetKey(trailerKeybinds.localOffsetBackw))
                {
                    trailerCam.localPositionOffset.z -= tweakSpeed;
                }

                if (Input.GetKeyDown(trailerKeybinds.localOffsetReset))
                {
                    trailerCam.localPositionOffset = defaultLocalOffset;
                }

                // Local Rotation
                if (Input.GetKey(trailerKeybinds.localNegativePitchRotation))
                {
                    // x is pitch and y is yaw; no key changes z.
                    trailerCam.rotationOffset.x -= tweakSpeed;
                }

                if (Input.GetKey(trailerKeybinds.localNegativeYawRotation))
                {
                    trailerCam.rotationOffset.y -= tweakSpeed;
                }

                if (Input.GetKey(trailerKeybinds.localPositivePitchRotation))
                {
                    trailerCam.rotationOffset.x += tweakSpeed;
                }

                if (Input.GetKey(trailerKeybinds.localPositiveYawRotation))
                {
                    trailerCam.rotationOffset.y += tweakSpeed;
                }

                if (Input.GetKeyDown(trailerKeybinds.localeRotationReset))
                {
                    trailerCam.rotationOffset = defaultRotationOffset;
                }

                // Restores tuning and offsets but leaves the current target as it is.
                if (Input.GetKeyDown(trailerKeybinds.resetAll))
                {
                    ResetCameraSettings();
                }
            }
        }

        private void OnGUI()
        {
            if (!showDebugUI)
                return;

            // The area is centred with menuWidth and menuHeight, then drawn with a fixed 800 by
            // 600 size.
            GUILayout.BeginArea(new Rect((Screen.width / 2) - (menuWidth / 2), (Screen.height / 2) - (menuHeight / 2), 800, 600), GUI.skin.box);

            GUILayout.Box("Trailer Camera Controls");



            GUILayout.BeginHorizontal();
            //Left side control
            GUILayout.BeginVertical(GUILayout.Width(200));           

            GUILayout.BeginHorizontal();
            GUILayout.Label("Current Target: ");
            GUILayout.Label(trailerCam.GetCurrentTarget());
            GUILayout.EndHorizontal();

            // CameraFOV is a property, so it is copied to a local to pass by ref and then written
            // back.
            float cameraFOV = trailerCam.CameraFOV;
            FloatValue("Camera FOV", ref cameraFOV, defaultFOV);
            trailerCam.CameraFOV = cameraFOV;

            // Each value is clamped to 0..100 right after editing, but only while the panel is
            // drawn.
            FloatValue("Movement Time", ref trailerCam.movementTime, defaultMovementTime);
            trailerCam.movementTime = Mathf.Clamp(trailerCam.movementTime, 0.0f, 100.0f);

            FloatValue("Rotation Time", ref trailerCam.rotationTime, defaultRotationTime);
            trailerCam.rotationTime = Mathf.Clamp(trailerCam.rotationTime, 0.0f, 100.0f);

            FloatValue("Rotation Speed", ref trailerCam.rotationSpeed, defaultRotationSpeed);
            trailerCam.rotationSpeed = Mathf.Clamp(trailerCam.rotationSpeed, 0.0f, 100.0f);

            // Toggle returns the new state, which is stored straight back.
            trailerCam.keepHorizontal = GUILayout.Toggle(trailerCam.keepHorizontal, "Keep Horizontal");
            trailerCam.rotateAroundTarget = GUILayout.Toggle(trailerCam.rotateAroundTarget, "Rotate Around Target");

            if (GUILayout.Button("Reset All"))
            {
                ResetCameraSettings();
            }

            GUILayout.EndVertical();


            //Right side control
            GUILayout.BeginVertical();
            GUILayout.BeginHorizontal();


            // Offsets are edited in place through ref and are not clamped.
            Vector3Value("Global Offset", ref trailerCam.globalPositionOffset, defaultGlobalOffset);
            Vector3Value("Local Offset", ref trailerCam.localPositionOffset, defaultLocalOffset);
            Vector3Value("Rotation Offset", ref trailerCam.rotationOffset, defaultRotationOffset);

            GUILayout.EndHorizontal();    

       
            // The grid labels are just list indices, e.g. "0", "1", "2".
            string[] labels = new string[cameraTargets.Count];
            for (int i = 0; i < cameraTargets.Count; i++)
            {
                labels[i] = i.ToString();
            }
            
            GUILayout.Label("Targets: ");
            // SelectionGrid lays the targets out 5 per row and returns the old index when nothing
            // is clicked. SetTarget is reapplied on each OnGUI event while the panel is open.
            currentTarget =  GUILayout.SelectionGrid(currentTarget, labels, 5);
            trailerCam.SetTarget(cameraTargets[currentTarget]);

                       
            GUILayout.EndVertical();
            GUILayout.EndHorizontal();
            GUILayout.EndArea();
        }
        
        void FloatValue(string label, ref float floatValue, float defaultValue)
        {
            // A RepeatButton stays true while held, so inc collects one tweakSpeed step per GUI
            // event.
            float inc = 0.0f;

            GUILayout.BeginVertical();

            GUILayout.Label(label);

            GUILayout.BeginHorizontal();
            if (GUILayout.RepeatButton("-", GUILayout.Width(25)))
            {
                inc -= tweakSpeed;
            }
            GUILayout.FlexibleSpace();
            GUILayout.Label(floatValue.ToString());
            GUILayout.FlexibleSpace();
            if (GUILayout.RepeatButton("+", GUILayout.Width(25)))
            {
                inc += tweakSpeed;
            }

           

            // Reset sets the default first; the final RoundFloat then adds any held step.
            if (GUILayout.Button("Reset", GUILayout.Width(50)))
            {
                floatValue = defaultValue;
            }
            GUILayout.EndHorizontal();


            GUILayout.EndVertical();



            // Every call snaps the value to hundredths: 0.2 with "+" held gives 0.3.
            floatValue = RoundFloat(floatValue, inc);
        }


        /// <summary>
        /// The buttons change the components directly, and the closing RoundFloat calls snap each
        /// one to hundredths.
        /// </summary>
        void Vector3Value(string label, ref Vector3 vector3Value, Vector3 defaultValue)
        {
            float incX = 0.0f;
            float incY = 0.0f;
            float incZ = 0.0f;

            GUILayout.BeginVertical();

            GUILayout.BeginHorizontal();

            GUILayout.Label(label + " (x, y, z)");

            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();


            GUILayout.BeginVertical();
            // Each axis gets a column with "+" above its value and "-" below.
            if (GUILayout.RepeatButton("+"))
            {
                vector3Value.x += tweakSpeed;
            }

            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            GUILayout.Label(vector3Value.x.ToString());
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();

            if (GUILayout.RepeatButton("-"))
            {
                vector3Value.x -= tweakSpeed;
            }

            GUILayout.EndVertical();

            GUILayout.BeginVertical();
            if (GUILayout.RepeatButton("+"))
            {
                vector3Value.y += tweakSpeed;
            }

            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            GUILayout.Label(vector3Value.y.ToString());
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();

            if (GUILayout.RepeatButton("-"))
            {
                vector3Value.y -= tweakSpeed;
            }

            GUILayout.EndVertical();

            GUILayout.BeginVertical();
            if (GUILayout.RepeatButton("+"))
            {
                vector3Value.z += tweakSpeed;
            }

            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            GUILayout.Label(vector3Value.z.ToString());
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            if (GUILayout.RepeatButton("-"))
            {
                vector3Value.z -= tweakSpeed;
            }

            GUILayout.EndVertical();


            GUILayout.EndHorizontal();

            // Reset restores all three components together.
            if (GUILayout.Button("Reset"))
            {
                vector3Value = defaultValue;
            }



            GUILayout.EndVertical();


            vector3Value.x = RoundFloat(vector3Value.x, incX);
            vector3Value.y = RoundFloat(vector3Value.y, incY);
            vector3Value.z = RoundFloat(vector3Value.z, incZ);
        }

        /// <summary>
        /// Adds increment to value then rounds to hundredths: value = 1.234, increment = 0.1 gives 1.33.
        /// </summary>
        private float RoundFloat(float value, float increment)
        {
            return Mathf.Round((value + increment) * 100) / 100;
        }

        public void AddTarget(Transform newTarget)
        {
            // Duplicates are kept and show up as separate grid entries.
            cameraTargets.Add(newTarget);
        }

        public void RemoveTarget(Transform oldTarget)
        {
            // Removing can leave currentTarget past the end, so it is pulled back to the last index.
            cameraTargets.Remove(oldTarget);
            // With 3 targets and currentTarget 2, removing one leaves a Count of 2, so the index
            // becomes 1. Emptying the list leaves 0. The camera itself is not retargeted here.
            if (currentTarget >= cameraTargets.Count)
                currentTarget = Mathf.Max(0, cameraTargets.Count - 1);
        }

        /// <summary>
        /// keepHorizontal, rotateAroundTarget and the current target are left untouched.
        /// </summary>
        void ResetCameraSettings()
        {       
            trailerCam.movementTime = defaultMovementTime;
            trailerCam.rotationTime = defaultRotationTime;

            trailerCam.rotationSpeed = defaultRotationSpeed;

            trailerCam.CameraFOV = defaultFOV;

            trailerCam.localPositionOffset = defaultLocalOffset;
            trailerCam.rotationOffset = defaultRotationOffset;
            trailerCam.globalPositionOffset = defaultGlobalOffset;
        }
    }
}
