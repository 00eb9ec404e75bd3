/*
 * Shows a dice outcome in one of two ways, chosen by the configured animation type. One way plays
 * a particle effect rendered through its own camera, and the other fires an animator trigger. In
 * particle mode, a coroutine activates the effect for the outcome, waits four unscaled seconds,
 * then hides every effect and the camera. Disabling the view stops that coroutine and hides them
 * at once.
 */
using UnityEngine;
using System.Collections;

namespace Boardgame.NonVR.Ui
{
    [RequireComponent(typeof(Animator))]
    public class NonVRDiceOutcomeView : MonoBehaviour
    {
        public enum AnimationType
        {
            Particles,
            Sprite,
        }

        [SerializeField]
        private AnimationType animationType;
        [SerializeField]
        private Camera particleCamera;

        [SerializeField]
        private ParticleSystem particleCrit;

        [SerializeField]
        private ParticleSystem particleMiss;

        [SerializeField]
        private ParticleSystem particleHit;

        [SerializeField]
        private Transform particlesParent;

        private Animator animator;
        private Dice.Outcome currentOutcome;

        public void Awake()
        {
            animator = GetComponent<Animator>();
            DisableParticles();
            // Detaching the particle root to the scene root means it no longer follows this view's
            // transform or active state.
            particlesParent.SetParent(null);
        }
        public void Show(Dice.Outcome outcome)
        {
            switch (animationType)
            {
                case AnimationType.Particles:
                    // Coroutines cannot start on an inactive object, so particle mode does nothing
                    // in that case.
                    if (!gameObject.activeInHierarchy) return;
                    currentOutcome = outcome;
                    // Started by name so that OnDisable can stop it by the same name. The outcome
                    // reaches the coroutine through currentOutcome.
                    StartCoroutine(nameof(PlayParticles));
                    break;
                case AnimationType.Sprite:
                    // The Animator needs a trigger named exactly like the outcome's enum value.
                    animator.SetTrigger(outcome.ToString());
                    break;
            }
        }

        private IEnumerator PlayParticles()
        {
            switch (currentOutcome)
            {
                case Dice.Outcome.Miss:
                    Play(particleMiss);
                    break;
                case Dice.Outcome.Hit:
                    Play(particleHit);
                    break;
                case Dice.Outcome.Crit:
                    Play(particleCrit);
                    break;
            }
            // Uses a realtime wait, so the effect still clears while the time scale is zero.
            yield return new WaitForSecondsRealtime(4);
            DisableParticles();
        }

        private void OnDisable()
        {
            StopCoroutine(nameof(PlayParticles));
            DisableParticles();
        }

        private void Play(ParticleSystem particle)
        {
            particleCamera.gameObject.SetActive(true);
            particle.gameObject.SetActive(true);
            particle.Play(true);
        }
        private void DisableParticles()
        {
            particleCamera?.gameObject.SetActive(false);
            particleCrit?.gameObject.SetActive(false);
            particleMiss?.gameObject.SetActive(false);
            particleHit?.gameObject.SetActive(false);
        }

    }
}
