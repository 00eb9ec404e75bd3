/*
 * Serializable audio settings for one adventure: a label, a game type, a reverb preset, fallback
 * playlists and ambiences, per-level configs, boss audio and end-sequence voice-over. Callers
 * fetch a level's config by index through TryGetLevelConfig, which returns false for a bad index
 * instead of throwing. Boss and end-sequence voice-over lookups are handed to the nested config
 * objects. These report a miss differently: the boss lookup returns null and the end-sequence
 * lookup returns an empty string.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Boardgame.Sound
{
	[System.Serializable]
	public class AdventureAudioConfiguration
	{
		public string label;
        public LevelSequence.GameType gameType;
		public AudioReverbPreset reverbZonePreset;

		/// Playlist and ambiences on top level are used when we can't fetch one from a specific level
		[MotherbrainPlaylist]
		public List<string> playlists = new List<string>();
		[MotherbrainSoundGroup]
		public List<string> ambiences = new List<string>();

		/// Config for each level
		public List<StateAudioConfig> levels = new List<StateAudioConfig>();

		/// Config for boss audio
		public BossAudioConfig boss = new BossAudioConfig();

		/// Config for end sequence audio
		public EndSequenceConfig endSequenceConfig = new EndSequenceConfig();

		/// <summary>
		/// Returns false with a null config for any index outside 0..levels.Count-1. For example,
		/// with three levels, both 3 and -1 fail.
		/// </summary>
		public bool TryGetLevelConfig(int levelIndex, out StateAudioConfig levelConfig)
		{
			if (!IsValidLevelIndex(levelIndex))
			{
				levelConfig = null;
				return false;
			}

			levelConfig = levels[levelIndex];
			return true;
		}

		private bool IsValidLevelIndex(int levelIndex)
		{
			int levelCount = levels.Count;
			if (levelCount == 0 || levelIndex < 0 || levelIndex >= levelCount)
				return false;
			return true;
		}

		public string GetEndSequenceVOSoundGroup(int endSequenceIndex)
		{
			return endSequenceConfig.GetVOSoundGroup(endSequenceIndex);
		}

		public string GetBossKilledDmVOSoundGroup(DataKeys.BoardPieceId bossBoardPieceId)
		{
			return boss.GetKilledBossDmVO(bossBoardPieceId);
		}
	}

	[System.Serializable]
	public class StateAudioConfig
	{
		public string label;
		public AudioStateType type;
		public bool IsShop => type == AudioStateType.Shop;
		[MotherbrainPlaylist]
		public List<string> playlists = new List<string>();
		[MotherbrainSoundGroup]
		public List<string> ambiences = new List<string>();
		public SoundTriggerCollection onEnterTrigger;
	}


	[System.Serializable]
	public class BossAudioConfig
	{
		[MotherbrainPlaylist]
		public List<string> playlists = new List<string>();
		[MotherbrainSoundGroup]
		public List<string> ambiences = new List<string>();

		public List<KilledBossPieceSpecificVO> killedBossDmVOs = new List<KilledBossPieceSpecificVO>();

		/// <summary>
		/// Scans the list in order and returns the dmVO of the first entry whose bossId matches, so
		/// later duplicates are ignored. No match gives null.
		/// </summary>
		public string GetKilledBossDmVO(DataKeys.BoardPieceId boardPieceId)
		{
			foreach(var bossToDmVo in killedBossDmVOs)
            {
				if (bossToDmVo.bossId == boardPieceId)
					return bossToDmVo.dmVO;
            }
			return null;
		}
	}

	[System.Serializable]
	public class KilledBossPieceSpecificVO
	{
		public DataKeys.BoardPieceId bossId;
		[MotherbrainSoundGroup]
		public string dmVO;
	}

	[System.Serializable]
	public class EndSequenceConfig
	{
		public List<EndSequenceVO> orderedVOs = new List<EndSequenceVO>();

		/// <summary>
		/// Any out-of-range index returns an empty string instead of throwing, and that includes
		/// every index into an empty list.
		/// </summary>
		public string GetVOSoundGroup(int index)
        {
			if (index < 0 || index >= orderedVOs.Count)
				return "";

			return orderedVOs[index].voSoundGroup;
		}

	}

	[System.Serializable]
	public class EndSequenceVO
	{
		public string label;
		[MotherbrainSoundGroup]
		public string voSoundGroup;
	}
}
