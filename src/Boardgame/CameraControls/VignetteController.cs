/*
 * Fades a vignette in while a camera gesture runs and out after it ends, by driving the global
 * shader float _VignetteDriver. Start shows the vignette mesh at 0.5 and ramps it up when the user
 * setting is on and the app is not in AR. Each Update moves the value by Time.deltaTime, up to
 * 0.85, or after End down to 0.5, where Quit hides the mesh.
 */
using UnityEngine;

namespace Boardgame.CameraControls
{
    public class VignetteController : CameraController
    {
        MeshRenderer vignetteMeshRenderer;
        UserAdjustableSettings.IUserSettingsController userSettingsController;

        bool decreaseVignette = false;
        bool increaseVignette = false;

        int vignetteShaderHandle;

        const float minVignetteStrength = 0.5f;
        const float maxVignetteStrength = 0.85f;

        public VignetteController(UserAdjustableSettings.IUserSettingsController userSettingsController, MeshRenderer vignetteMeshRenderer)
        {
            this.userSettingsController = userSettingsController;

            this.vignetteShaderHandle = Shader.PropertyToID("_VignetteDriver");
            this.vignetteMeshRenderer = vignetteMeshRenderer;
        }

        public void Start()
        {
            // Clearing the fade-out lets a gesture that starts during a fade restart the ramp from
            // 0.5.
            decreaseVignette = false;

            if (userSettingsController.UseVignette && !MotherbrainGlobalVars.IsInAR)
            {
                vignetteMeshRenderer.enabled = true;
                Shader.SetGlobalFloat(vignetteShaderHandle, minVignetteStrength);
                increaseVignette = true;
            }
            else
            {
                increaseVignette = false;
            }
        }



        public void Update()
        {
            // With the setting off, no fade progresses, and End then hides the mesh at once
            // through Quit.
            if(!userSettingsController.UseVignette)
            {
                return;
            }

            if (decreaseVignette)
            {
                DecreaseVignetteStrength();
                return;
            }

            if(increaseVignette)
            {
                IncreaseVignetteStrength();
            }

        }

        public void End()
        {
            if (userSettingsController.UseVignette)
            {
                decreaseVignette = true;
                increaseVignette = false;
            }
            else
            {
                Quit();
            }
        }

        void IncreaseVignetteStrength()
        {
            // The value is read back from the global each step, so the ramp continues from
            // whatever it holds. It rises by 1 per second, taking about 0.35 s from 0.5 to 0.85,
            // and can overshoot by one frame's step.
            float strength = Shader.GetGlobalFloat(vignetteShaderHandle);

            strength += Time.deltaTime;

            Shader.SetGlobalFloat(vignetteShaderHandle, strength);

            if(strength >= maxVignetteStrength)
            {
                increaseVignette = false;
            }
        }

        void DecreaseVignetteStrength()
        {
            float strength = Shader.GetGlobalFloat(vignetteShaderHandle);

            strength -= Time.deltaTime;

            Shader.SetGlobalFloat(vignetteShaderHandle, strength);

            if (strength <= minVignetteStrength)
            {
                Quit();
            }
        }

        void Quit()
        {
            decreaseVignette = false;
            increaseVignette = false;
            vignetteMeshRenderer.enabled = false;
        }

    }
}
