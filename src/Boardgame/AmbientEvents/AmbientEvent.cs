/*
 * Drives one timeline-based ambient event: a per-round cooldown counter decides when it may play,
 * and playing switches the object on, seeds its sound triggers and starts the PlayableDirector.
 * Stopping reverses those steps, and ResetEvent restores the first-play state.
 */
using UnityEngine;
using UnityEngine.Playables;
using Boardgame.Sound;
using Prototyping;

namespace Boardgame.AmbientEvents
{
    /// <summary>
    /// A class that represents an ambient event in the game. Attach to a PlayableDirector component
    ///
    /// Makes use of a Cooldown system.
    /// </summary>
    public class AmbientEvent : MonoBehaviour, IAmbientEvent
    {
        [SerializeField] private AmbientEventSettings settings;
        [SerializeField] private PlayableDirector playableDirector;
        [SerializeField] private TimelineSoundTriggerController soundTriggerController;

        private int currentCooldown;
        private bool hasPlayed;

        /// <summary>
        /// Playable only once the cooldown has gone below zero; TickCooldown parks it at -1, so an
        /// event with initialCooldown 2 becomes playable after three ticks (2, 1, 0, -1).
        /// </summary>
        public bool IsPlayable => currentCooldown < 0 && !IsPlaying;

        public bool IsPlaying => playableDirector.state == PlayState.Playing;

        public LevelSequence.GameType GameType => settings.playableGameType;

        public int LevelIndex => settings.playableOnLevel;

        public int CurrentCooldown
        {
            get => currentCooldown;
            set => currentCooldown = value;
        }

        public bool HasPlayed
        {
            get => hasPlayed;
            set => hasPlayed = value;
        }

        public int InitialCooldown => settings.initialCooldown;

        public int CooldownAfterFirstPlay => settings.cooldownAfterFirstPlay;
        
        public void TickCooldown()
        {
            currentCooldown--;
            currentCooldown = Mathf.Max(-1, currentCooldown);
        }

        public void PlayEvent(int randomSeed)
        {
            if (playableDirector.state != PlayState.Playing)
            {
                // The object is activated before Play, since StopEvent leaves it inactive.
                gameObject.SetActive(true);
                soundTriggerController.SetSoundTriggerRandomSeed(randomSeed);
                playableDirector.Play();
            }
        }

        public void StopEvent()
        {
            playableDirector.Stop();
            soundTriggerController.StopAllSound();
            gameObject.SetActive(false);
        }

        public void Tick()
        {
        }

        public void ResetEvent()
        {
            // Clearing hasPlayed makes the controller's ResetCooldown pick initialCooldown again.
            currentCooldown = settings.initialCooldown;
            hasPlayed = false;
        }
    }
}
