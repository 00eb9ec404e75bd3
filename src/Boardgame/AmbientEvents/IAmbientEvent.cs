/*
 * Contract for an ambient event tied to a game type and level index, with cooldown state, seeded
 * playback, stopping, resetting and ticking.
 */
using UnityEngine;

namespace Boardgame.AmbientEvents
{
	public interface IAmbientEvent
	{
		LevelSequence.GameType GameType { get; }
		int LevelIndex { get; }

		bool IsPlayable { get; }
		bool IsPlaying { get; }

		void PlayEvent(int randomSeed);
		void StopEvent();
		void ResetEvent();
		void TickCooldown();
		void Tick();

		bool HasPlayed { get; set; }
		int CurrentCooldown { get; set; }

		int InitialCooldown { get; }
		int CooldownAfterFirstPlay { get; }
	}
}
