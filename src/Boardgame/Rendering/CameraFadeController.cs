/*
 * Fades the view to a colour and back by animating the alpha of a fader mesh's material with
 * LeanTween, and tracks progress in State. FadeOut tweens the alpha to 1 and then calls the
 * caller's callback. FadeIn tweens it to 0 and hides the fader mesh when done. SetFadedOut jumps
 * straight to opaque. FadeOut and FadeIn cancel any running tween with callOnComplete, so the
 * interrupted fade's completion step runs before the new fade begins. On non-VR platforms these
 * methods do nothing, except that FadeOut still calls its callback immediately.
 */
using System;
using Boardgame;
using Prototyping;
using UnityEngine;

namespace Boardgame.Rendering
{
    public class CameraFadeController
    {
        private readonly CameraFadeView cameraFadeView;
        private readonly Material fadeMaterial;
        private Color fadeColor = Color.black;
        
        private int currentTweenId = -1;
        
        public FadeState State { get; private set; }

        public CameraFadeController(CameraFadeView cameraFadeView)
        {
            this.cameraFadeView = cameraFadeView;
            // Layer 2 is Unity's built-in Ignore Raycast layer.
            this.cameraFadeView.faderMeshRenderer.gameObject.layer = 2;
            // Renderer.material returns this renderer's own material instance, so alpha changes
            // affect only the fader.
            this.fadeMaterial = this.cameraFadeView.faderMeshRenderer.material;
            State = FadeState.FadedIn;

        }

        public void FadeOut(Action onFadeOutComplete, float duration = 0.4f, bool useCurrentAlphaAsInit = false)
        {
            //Do not use fader on non-vr platfroms
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                onFadeOutComplete?.Invoke();
                return;
            }
            
            // Cancelling with completion finishes the running fade. An interrupted fade-out sets
            // FadedOut and calls its callback, so the check below then returns early and calls
            // this new callback at once.
            if (State != FadeState.FadedIn)
                LeanTween.cancel(currentTweenId, callOnComplete: true);

            if (State == FadeState.FadedOut)
            {
                RG.Log("Already faded out. Not doign fade again.");
                onFadeOutComplete?.Invoke();
                return;
            }

            State = FadeState.FadingOut;

            if (!MotherbrainGlobalVars.isRunningBrainTests)
            {
                cameraFadeView.faderMeshRenderer.gameObject.SetActive(true);
            }

            // With useCurrentAlphaAsInit, an interrupted fade resumes from where it stopped, for
            // example 0.3, instead of restarting from 0.
            float startValue = useCurrentAlphaAsInit ? this.fadeColor.a : 0; 
            
            this.currentTweenId = LeanTween.value(startValue, 1, duration).setOnUpdate(OnUpdate)
                                              .setOnComplete(() =>
                                                             {
                                                                 State = FadeState.FadedOut;
                                                                 onFadeOutComplete?.Invoke();
                                                             }).id;
        }

        /// <summary>
        /// Shared by both tweens; the alpha is written into the fadeColor field and then reassigned
        /// to the material.
        /// </summary>
        private void OnUpdate(float f)
        {
            fadeColor.a = f;
            fadeMaterial.color = fadeColor;
        }

        public void FadeIn(float duration = 0.4f, bool useCurrentAlphaAsInit = false)
        {
            //Do not use fader on non-vr platfroms
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                return;
            }

            // Interrupting a fade-out this way still fires that fade-out's callback before the
            // fade-in starts.
            if (State != FadeState.FadedOut)
                LeanTween.cancel(currentTweenId, callOnComplete: true);

            State = FadeState.FadingIn;

            float startValue = useCurrentAlphaAsInit ? this.fadeColor.a : 1;
            
            this.currentTweenId = LeanTween.value(startValue, 0, duration).setOnUpdate(OnUpdate)
                                              .setOnComplete(() =>
                                                             {
                                                                 State = FadeState.FadedIn;
                                                                 // The fader is hidden only once fully transparent,
                                                                 // so it stays visible during the whole fade-in.
                                                                 this.cameraFadeView.faderMeshRenderer.gameObject.SetActive(false);
                                                             }).id;
        }


        public void SetFadedOut()
        {
            //Do not use fader on non-vr platfroms
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                return;
            }
            
            fadeColor.a = 1;
            fadeMaterial.color = fadeColor;
            
            // During brain tests the mesh is not activated, although the state is still set.
            if (!MotherbrainGlobalVars.isRunningBrainTests)
            {
                cameraFadeView.faderMeshRenderer.gameObject.SetActive(true);
            }

            State = FadeState.FadedOut;
        }

        public enum FadeState
        {
            FadedIn,
            FadedOut,
            FadingIn,
            FadingOut,
        }
    }
}
