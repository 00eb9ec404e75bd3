/*
 * Stores level names with their LevelGrid as a ScriptableObject asset. Entries set in the asset
 * are searched first, then entries added at runtime through AddTempTestLevel, so if a name appears
 * in both, the asset's grid wins.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace Boardgame.LevelLoading
{
	[CreateAssetMenu(menuName = "ScriptableObjects/LevelRegistry")]
	public class LevelRegistry : ScriptableObject, ILevelRegistry
	{
		[Serializable]
		struct LevelData
		{
			public string levelName;
			public LevelGrid levelGrid;
		}
		[SerializeField] private LevelData[] levels;
		/// <summary>
		/// Marked NonSerialized, so temp levels live only in memory and are not saved into the
		/// asset.
		/// </summary>
		[NonSerialized] private List<LevelData> tempLevels = new List<LevelData>();

		public void AddTempTestLevel(string levelName, LevelGrid levelGrid)
		{
			tempLevels.Add(new LevelData() { levelName = levelName, levelGrid = levelGrid });
		}

		public bool HasGridByLevelName(string levelName)
		{
			foreach (var levelData in levels)
				if (levelData.levelName == levelName) return true;
			foreach (var levelData in tempLevels)
				if (levelData.levelName == levelName) return true;
			return false;
		}
		public LevelGrid GetGridByLevelName(string levelName)
		{
			foreach (var levelData in levels)
				if (levelData.levelName == levelName) return levelData.levelGrid;
			foreach (var levelData in tempLevels)
				if (levelData.levelName == levelName) return levelData.levelGrid;
			// An unknown name throws; HasGridByLevelName can be called first to check.
			throw new Exception($"Level {levelName} has no levelgrid set in {nameof(LevelRegistry)}.");
		}
	}
}
