/*
 * Asset that maps each game config type to a key config asset and hands out that config's two
 * status-effect key view prefabs. Lookup is a linear scan where the first matching entry wins.
 */
using UnityEngine;

namespace Boardgame.Ui
{
	[CreateAssetMenu(menuName = "ScriptableObjects/AbovePieceInfo/ConfigContainer")]
	public class AbovePieceInfoConfigContainer : ScriptableObject
	{
		[SerializeField]
		private EntryWithGameConfig[] configs;


		public GameObject GetKeyStatusEffectKeyViewGO(GameConfigType gameConfigType)
		{
			return GetKeyConfig(gameConfigType).keyStatusEffectKeyViewGO;
		}

		public GameObject GetBossKeyStatusEffectKeyViewGO(GameConfigType gameConfigType)
		{
			return GetKeyConfig(gameConfigType).bossKeyStatusEffectKeyViewGO;
		}


		/// <summary>
		/// Returns null when no entry matches, so both public getters then fail on the field
		/// access.
		/// </summary>
		private AbovePieceInfoKeyConfig GetKeyConfig(GameConfigType gameConfigType)
		{
			for (int i = 0; i < configs.Length; i++)
			{
				if (configs[i].gameConfigType == gameConfigType)
				{
					return configs[i].keyConfig;
				}
			}
			return null;
		}
	}
}
