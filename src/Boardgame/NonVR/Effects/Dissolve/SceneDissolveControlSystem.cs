using System;
using UnityEngine;
using Boardgame.NonVR.CameraControl;
using Prototyping;
using UnityEngine.SceneManagement;

#if UNITY_EDITOR
#endif

namespace Boardgame.NonVR.Effects.Dissolve
{
    public class SceneDissolveControlSystem : StartupBehaviour
    {
        
        public enum SDFType
        {
            Point,
            Line,
            RoundedCone
        }

        #region Settings

        [SerializeField] private float falloff = 0.5f;
        public SDFType dissolveStyle = SDFType.RoundedCone;
        public float offsetHeight = 0.85f;
        public float offsetDistance = 2.5f;
        public float defaultDistance = 10f;
        private const string keywordFromPoint = "_FROMLINE_POINT";
        private const string keywordFromLine = "_FROMLINE_LINE";
        private const string keywordFromRoundedCone = "_FROMLINE_ROUNDEDCONE";
        private const string keywordEnableEffectGlobally = "RG_POSTPROCESSING";
        private const string keywordGlobalTexture = "_DissTexture";
        private const string keywordEnableEffectOnMaterial = "DISSOLVE_ON";
        private const string keywordDissolveTextureSize = "_DissTexture_Size";
        private int targetID, falloffID;
        private const NonVrSettingType effectSetting = NonVrSettingType.HideWallssEffect;
        private const NonVrSettingType enabledSetting = NonVrSettingType.HideWallsEnabled;
        #endregion

        private bool effectEnabled;
        private float currentRadius, targetRadius;
        private Vector3 lineTarget;
        private Camera activeCamera;
        private Transform cameraTransform;
        private CameraControlSettings cameraSettings;
        private NonVREffectsSettings settings;
        private DesktopInputSettings inputSettings;

        public override void InternalSetup()
        {
            targetID = Shader.PropertyToID("_Target");
            falloffID = Shader.PropertyToID("_Falloff");
        }

        public override void Init()
        {
            SceneManager.sceneLoaded += OnSceneLoaded;
            
            settings = gameContext.nonVr.settings.effects;
            cameraSettings = gameContext.nonVr.settings.cameraControlSettings;
            inputSettings = gameContext.nonVr.settings.desktopInputSettings;
            activeCamera = RG.ActiveCamera;
            cameraTransform = activeCamera.transform;
            var userSettings = gameContext.nonVr.userSettings;
            if (userSettings.AreSettingsLoaded)
            {
                OnSettingChanged(userSettings.Current.GetSetting(enabledSetting));
                OnSettingChanged(userSettings.Current.GetSetting(effectSetting));
            }
            userSettings.SettingChanged += OnSettingChanged;
        }

        private void OnSettingChanged(NonVrSetting setting)
        {
            switch (setting.type)
            {
                case NonVrSettingType.HideWallsEnabled:
                    bool enabled = !setting.state.Equals(0);
                    settings.hideWalls.enabled = enabled;
                    EnableEffect(enabled);
                    break;
                case NonVrSettingType.HideWallssEffect:
                    if (Enum.IsDefined(typeof(NonVREffectsSettings.DissolveProfileId), setting.state))
                    {
                        SetEffectProfile((NonVREffectsSettings.DissolveProfileId) setting.state);
                        UpdateDissolveEffect(settings.hideWalls.CurrentProfile);
                    }
                    else
                    {
                        throw new Exception($"Missing dissolve profile definition for state '{setting.state}'");
                    }

                    break;
            }
        }

        private void Update()
        {
            if (activeCamera == null || cameraSettings == null)
                return;
            
            if (!settings.hideWalls.enabled)
                return;

            if (inputSettings.GrabbedPiece.IsGrabbing)
            {
                lineTarget = inputSettings.GrabbedPiece.Position;
            }
            else
            {
                lineTarget = cameraSettings.DissolveEffectTargetPosition;    
            }            

            //Offset the Dissolved spot
            lineTarget += Vector3.up*0.2f;
            
            var direction = (lineTarget - RG.ActiveCamera.transform.position).normalized;
           
            Ray ray = new Ray(cameraTransform.position - direction*2, direction);

            float distanceToTarget = Vector3.Distance(cameraTransform.position, lineTarget);
         
            if (Physics.Raycast(ray, out var hit, float.MaxValue, (int)gameContext.nonVr.settings.desktopInputSettings.dissolveEffectDetectionMask))
            {
                var distancePastTarget = Vector3.Distance(cameraTransform.position, hit.point) - distanceToTarget;

                targetRadius = distancePastTarget < -1 ? 1.3f : -falloff;
            }
            else
            {
                targetRadius = -falloff;
            }

            float approachSpeed = Mathf.Clamp(distanceToTarget/defaultDistance,0,1);
            
            lineTarget += Vector3.up*offsetHeight;
            var directionToCamera = cameraTransform.position - lineTarget;
            lineTarget += directionToCamera.normalized * offsetDistance*approachSpeed;
            
            currentRadius = Mathf.Lerp(currentRadius, targetRadius, Time.deltaTime * 5);
            currentRadius = (float)System.Math.Round(currentRadius, 3);
            Shader.SetGlobalVector(targetID, new Vector4(lineTarget.x, lineTarget.y, lineTarget.z, currentRadius));
            
            switch (dissolveStyle)
            {
                case SDFType.Point:
                    Shader.EnableKeyword(keywordFromPoint);
                    Shader.DisableKeyword(keywordFromLine);
                    Shader.DisableKeyword(keywordFromRoundedCone);
                    break;
                case SDFType.Line:
                    Shader.EnableKeyword(keywordFromLine);
                    Shader.DisableKeyword(keywordFromPoint);
                    Shader.DisableKeyword(keywordFromRoundedCone);
                    break;
                case SDFType.RoundedCone:
                    Shader.EnableKeyword(keywordFromRoundedCone);
                    Shader.DisableKeyword(keywordFromPoint);
                    Shader.DisableKeyword(keywordFromLine);
                    break;
                default:
                    Shader.DisableKeyword(keywordFromPoint);
                    Shader.DisableKeyword(keywordFromLine);
                    Shader.DisableKeyword(keywordFromRoundedCone);
                    break;
            }

        }

        void OnSceneLoaded(Scene scene, LoadSceneMode loadMode)
        {
            activeCamera = RG.ActiveCamera;
            cameraTransform = activeCamera != null ? activeCamera.transform : null;

            EnableEffectOnSpecificMaterials(settings.hideWalls.effectedMaterialsNames);
        }

        public void EnableEffect(bool enable)
        {
            if (enable && !settings.hideWalls.enabled)
            {
                RG.LogWarn("[" + GetType().Name + "] - effect can't be enabled since it's disabled in settings");
                return;
            }

            if (effectEnabled != enable)
            {
                effectEnabled = enable;
                if (enable)
                    Shader.EnableKeyword(keywordEnableEffectGlobally);
                else
                    Shader.DisableKeyword(keywordEnableEffectGlobally);
            }
        }

        private void UpdateDissolveEffect(NonVREffectsSettings.DissolveEffectProfile profile)
        {
            falloff = profile.falloff;
            Shader.SetGlobalFloat(falloffID, falloff);
            Shader.SetGlobalFloat(keywordDissolveTextureSize, profile.textureSize);
            Shader.SetGlobalTexture(keywordGlobalTexture, profile.dissolveTexture);
        }

        private void SetEffectProfile(NonVREffectsSettings.DissolveProfileId profileId)
        {
            settings.SetCurrentHideWallsEffectProfile(profileId);
        }

        void OnApplicationQuit()
        {
            Shader.DisableKeyword(keywordEnableEffectGlobally);
        }

        void EnableEffectOnSpecificMaterials(string[] materialsNames)
        {
            if (gameContext.levelSequenceConfiguration == null)
            {
                return;
            }
            if (gameContext.levelManager.GetCurrentGameType() == LevelSequence.GameType.Freeplay)
            {
                return;
            }
            
            var currentLevelType = gameContext.levelManager.GetCurrentLevelType();
            if (currentLevelType != LevelDefinition.LevelType.Boss && currentLevelType != LevelDefinition.LevelType.Entrance 
                && currentLevelType != LevelDefinition.LevelType.Vehicle)
            {
                return;
            }
            
            Renderer[] allRenderers = FindObjectsOfType<Renderer>();
            for (int i = 0; i < allRenderers.Length; i++)
            {
                if (allRenderers[i].materials == null)
                    continue;
                for (int j = 0; j < allRenderers[i].materials.Length; j++)
                {
                    if (allRenderers[i].materials[j] == null)
                        continue;
                    
                    for (int k = 0; k < materialsNames.Length; k++)
                    {
                        if (allRenderers[i].materials[j].name.StartsWith(materialsNames[k],
                                StringComparison.OrdinalIgnoreCase))
                        {
                            allRenderers[i].materials[j].EnableKeyword(keywordEnableEffectOnMaterial);
                            break;
                        }
                    }
                }
            }
        }
    }
}
