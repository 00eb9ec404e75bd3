/*
 * Coordinates a list of ambient events addressed by their position in that list and filtered by
 * game type and level index. Cooldowns advance per round through TickCooldowns, callers pick from
 * GetPlayableEventIndices and start one with PlayEvent, which hooks Tick onto RG.OnTickListener.
 * While any event plays, Tick forwards to the playing events; on the first tick with none playing
 * it stops and deactivates every event and unhooks itself. The list is held by reference, so its
 * owner and this controller see the same event objects.
 */
using System.Collections.Generic;
using Prototyping;
using UnityEngine;

namespace Boardgame.AmbientEvents
{
    public class AmbientEventController
    {
        private const string LOG_CAT = "AmbientEventController";
        private readonly List<IAmbientEvent> ambientEvents;
        /// <summary>
        /// Guards against subscribing Tick to RG.OnTickListener twice or unsubscribing it when it
        /// is not subscribed.
        /// </summary>
        private bool isTicking;

        private int currentEventIndex;

        public AmbientEventController(List<IAmbientEvent> ambientEvents)
        {
            this.ambientEvents = ambientEvents;
            // Starts every event at its initial cooldown with hasPlayed cleared.
            ResetAllEvents();
        }

        public void PlayEvent(int randomSeed, int index)
        {
            IAmbientEvent ambientEvent = FindEventByIndex(index);
            if (ambientEvent == null)
            {
                LogWarn($"No event found with type index {index}");
                return;
            }

            // Only an already playing event is refused here; the cooldown is not checked, so
            // cooldown filtering is left to GetPlayableEventIndices.
            if (ambientEvent.IsPlaying)
            {
                LogWarn($"Event with index {index} is not playable right now.");
                return;
            }

            Log($"Playing event with index {index}");
            ambientEvent.PlayEvent(randomSeed);
            StartTicking();
        }

        public void StopAllEvents()
        {
            Log($"Stopping all events");
            StopTicking();
            foreach (IAmbientEvent ambientEvent in ambientEvents)
            {
                ambientEvent.StopEvent();
            }
        }

        public void ResetAllEvents()
        {
            Log($"Resetting all events");
            foreach (IAmbientEvent ambientEvent in ambientEvents)
            {
                ambientEvent.ResetEvent();
            }
        }

        public void TickCooldowns(LevelSequence.GameType gameType, int levelIndex)
        {
            // Cooldowns are frozen while any event, of any game type or level, is still playing.
            if (IsAnyEventPlaying())
            {
                Log($"Not ticking cooldowns since events are playing");
                return;
            }
            
            // Unplayed events of this game type and level get the tick first; played ones advance
            // only when no unplayed matching event exists, so first plays come before repeats.
            if (TickCooldownsForEvents(false, gameType, levelIndex))
            {
                return;
            }

            TickCooldownsForEvents(true, gameType, levelIndex);
        }

        /// <summary>
        /// Returns the matching unplayed event with the greatest CurrentCooldown above -100,
        /// skipping indexToExclude, or null if none qualifies; with cooldowns 3, 5, 5 the strict
        /// comparison keeps index 1.
        /// </summary>
        private IAmbientEvent GetUnplayedEventWithHighestCurrentCooldown(int indexToExclude,
            LevelSequence.GameType gameType, int levelIndex)
        {
            int currentLowestCooldown = -100;
            IAmbientEvent result = null;
            for (var i = 0; i < ambientEvents.Count; i++)
            {
                if (i == indexToExclude)
                {
                    continue;
                }

                var ambientEvent = ambientEvents[i];
                if (!ambientEvent.HasPlayed &&
                    ambientEvent.CurrentCooldown > currentLowestCooldown &&
                    ambientEvent.GameType == gameType &&
                    ambientEvent.LevelIndex == levelIndex)
                {
                    result = ambientEvent;
                    currentLowestCooldown = ambientEvent.CurrentCooldown;
                }
            }

            return result;
        }

        public void ResetCooldown(int eventIndex, LevelSequence.GameType gameType, int levelIndex)
        {
            IAmbientEvent ambientEvent = FindEventByIndex(eventIndex);
            if (ambientEvent == null)
            {
                return;
            }

            // Reads HasPlayed, so calling MarkEventAsPlayed first selects CooldownAfterFirstPlay
            // instead of InitialCooldown.
            ambientEvent.CurrentCooldown = ambientEvent.HasPlayed
                ? ambientEvent.CooldownAfterFirstPlay
                : ambientEvent.InitialCooldown;
        }

        public void MarkEventAsPlayed(int eventIndex)
        {
            IAmbientEvent ambientEvent = FindEventByIndex(eventIndex);
            if (ambientEvent == null)
            {
                return;
            }

            ambientEvent.HasPlayed = true;
        }

        /// <summary>
        /// Returns list positions usable with PlayEvent, ResetCooldown and MarkEventAsPlayed, in
        /// ascending order; empty when nothing matches.
        /// </summary>
        public List<int> GetPlayableEventIndices(LevelSequence.GameType gameType, int levelIndex)
        {
            List<int> availableEvents = new List<int>();
            for (var i = 0; i < ambientEvents.Count; i++)
            {
                IAmbientEvent currentEvent = ambientEvents[i];
                if (currentEvent.IsPlayable && currentEvent.GameType == gameType && currentEvent.LevelIndex == levelIndex)
                {
                    availableEvents.Add(i);
                }
            }

            return availableEvents;
        }

        public void Tick()
        {
            if (IsAnyEventPlaying())
            {
                TickPlayingEvents();
            }
            else
            {
                // Reached once the last event finishes: StopAllEvents also unsubscribes this
                // method, so ticking ends until the next PlayEvent.
                StopAllEvents();
            }
        }

        private void StopTicking()
        {
            if (!isTicking)
            {
                return;
            }

            RG.OnTickListener -= Tick;
            isTicking = false;
        }

        private void StartTicking()
        {
            if (isTicking)
            {
                return;
            }

            RG.OnTickListener += Tick;
            isTicking = true;
        }

        private bool IsAnyEventPlaying()
        {
            foreach (var ambientEvent in ambientEvents)
            {
                if (ambientEvent.IsPlaying)
                {
                    return true;
                }
            }

            return false;
        }

        private void TickPlayingEvents()
        {
            foreach (var ambientEvent in ambientEvents)
            {
                if (ambientEvent.IsPlaying)
                {
                    ambientEvent.Tick();
                }
            }
        }

        private IAmbientEvent FindEventByIndex(int index)
        {
            // Out-of-range indices, negatives included, yield null so callers can log or ignore
            // them instead of throwing.
            if (index < 0 || index >= ambientEvents.Count)
            {
                return null;
            }

            return ambientEvents[index];
        }

        /// <summary>
        /// Returns whether any event matched the type, level and played state, which lets
        /// TickCooldowns decide whether to fall back to played events.
        /// </summary>
        private bool TickCooldownsForEvents(bool hasPlayed, LevelSequence.GameType gameType, int levelIndex)
        {
            bool didTickAny = false;
            foreach (var ambientEvent in ambientEvents)
            {
                if (ambientEvent.GameType != gameType || ambientEvent.LevelIndex != levelIndex)
                {
                    continue;
                }

                if (ambientEvent.HasPlayed != hasPlayed)
                {
                    continue;
                }

                ambientEvent.TickCooldown();
                didTickAny = true;
            }

            return didTickAny;
        }

        private void Log(string msg)
        {
            Debug.Log($"{LOG_CAT}: {msg}");
        }

        private void LogWarn(string msg)
        {
            Debug.LogWarning($"{LOG_CAT}: {msg}");
        }

        private void LogError(string msg)
        {
            Debug.LogError($"{LOG_CAT}: {msg}");
        }
    }
}
