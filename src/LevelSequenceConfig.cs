/*
 * Looks up per-scene level settings and per-index sequence settings stored in this
 * ScriptableObject asset, and builds new LevelSequence objects from them. GetNewLevelSequence
 * turns a game type's array of sequence slots into a concrete scene order through
 * GenerateSceneOrder. GenerateSceneOrder first filters levels to the enabled ones, or on Android
 * outside PVP to enabled low-def scenes. It then fills each slot either with its custom scene name
 * or with a level picked by GetLevelFromCriterias, passing along the scenes already chosen.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Boardgame;
using Boardgame.Board;
using Boardgame.Data;
using static LevelDefinition;
using Boardgame.LevelLoading;
using Prototyping;

[CreateAssetMenu(menuName = "ScriptableObjects/LevelSequenceConfig")]
public class LevelSequenceConfiguration : ScriptableObject
{
	public const string LOG_TAG = "LevelSequenceConfig";

	[Header("Sequence definitions (order and tags)")]
	[SerializeField] public SequenceDefinitionList sequenceDefinitions;
	[Header("Level definitions (name and tags)")]
	[SerializeField] public List<LevelDefinition> levelDefinitionsList;

	/// <summary>
	/// Pairs the LevelDefinition of a scene with the SequenceDefinition for its position in the
	/// sequence.
	/// </summary>
	public struct Level
	{
		public LevelDefinition levelDefinition;
		public SequenceDefinition sequenceDefinition;
	}

	/// <summary>
	/// The current scene name selects the LevelDefinition, and the current index with the
	/// sequence's game type selects the SequenceDefinition.
	/// </summary>
	public Level GetLevelData(LevelSequence levelSequence)
	{
		return GetLevelData(levelSequence.GetCurrentLevelSceneName(), levelSequence.GetCurrentLevelIndex(), levelSequence.gameType);
	}

	public Level GetLevelData(string scene, int sequence, LevelSequence.GameType gameType = LevelSequence.GameType.Invalid)
	{
		return new Level
		{
			levelDefinition = GetLevelDefinition(scene),
			sequenceDefinition = GetSequenceDefinition(sequence, gameType)
		};
	}
	
	/// <summary>
	/// Linear search on exact scene name, so with duplicate names the first entry wins. An unknown
	/// name does not fail: it yields a new enabled CustomScene definition with Medium size and
	/// Elven theme.
	/// </summary>
	public LevelDefinition GetLevelDefinition(string scene)
	{
		for (int i = 0; i < levelDefinitionsList.Count; i++)
		{
			if (levelDefinitionsList[i].sceneName == scene)
			{
				return levelDefinitionsList[i];
			}
		}
		
		return new LevelDefinition
		{
			isEnabled = true,
			sceneName = scene,
			size = LevelSize.Medium,
			theme = LevelTheme.Elven,
			type = LevelDefinition.LevelType.CustomScene
		};
	}

	/// <summary>
	/// Both negative indices and indices at or past the game type's array length throw rather than
	/// clamp.
	/// </summary>
	public SequenceDefinition GetSequenceDefinition(int index, LevelSequence.GameType gameType = LevelSequence.GameType.Invalid)
	{
		var sequenceDefinition = sequenceDefinitions.GetSequenceFromId(gameType, out _);
		if (index < 0 || index >= sequenceDefinition.Length)
		{
			throw new Exception(string.Format("SequenceDefinition index: '{0}' for gameType: '{1}' out of bounds! Length: {2}", index, gameType, sequenceDefinition.Length));
		}
		return sequenceDefinition[index];
	}

	public LevelSequence GetNewLevelSequence(int randomSeed, LevelSequence.GameType gameType, LevelSequence.ControlType controlType)
	{
		var seqDefinition = sequenceDefinitions.GetSequenceFromId(gameType, out var config);
		
		// A seed of -1 asks for a fresh seed. A fresh draw that happens to be -1 is replaced by 1,
		// so the LevelSequence never stores -1 as its seed.
		if(randomSeed == -1)
		{
			randomSeed = Utils.Rnd.NetworkUnsafeRandom().Next();
			if(randomSeed == -1)
			{
				randomSeed = 1;
			}
		}

		return new LevelSequence(
			GenerateSceneOrder(levelDefinitionsList, seqDefinition, Utils.Rnd.Factory(randomSeed)),
			gameType,
			config,
			controlType,
			randomSeed);
	}

	/// <summary>
	/// Playable names keep list order after filtering. An index past the end wraps to the first
	/// level; for example, with 5 playable levels an index of 7 returns the first one.
	/// </summary>
	public string GetLevelSelection(int levelIndex)
	{
		List<string> playableLevels = new List<string>();

		bool filterOutHighDefLevels = MotherbrainGlobalVars.IsRunningOnAndroidPlatform && !MotherbrainGlobalVars.IsRunningPVP;
		
		foreach (var levelDefinition in FilterOutDisabledLevels(levelDefinitionsList, filterOutHighDefLevels))
		{
			playableLevels.Add(levelDefinition.sceneName);
		}
			
		if (levelIndex >= playableLevels.Count)
			levelIndex = 0;

		return playableLevels[levelIndex];
	}

	public static LevelSequence GetNewSingleLevelSequence(string sceneName)
	{
		// Values of 0 or less, or not below the number of GameConfigType names, fall back to 1,
		// and brain tests always use 1. For example, a configured 0 becomes 1.
		int gameTypeIndex = AlmeTo.Config.Int("singleLevelGameConfigType", 1);
		
		// 0 is none
		string[] names = Enum.GetNames(typeof(GameConfigType));
		if(gameTypeIndex <= 0 || gameTypeIndex >= names.Length)
		{
			gameTypeIndex = 1;
		}

		if(MotherbrainGlobalVars.isRunningBrainTests)
			gameTypeIndex = 1;
		var configType = (GameConfigType) gameTypeIndex;
		
		return new LevelSequence(sceneName, configType, LevelSequence.ControlType.OneHero, -1);
	}

	static string[] GenerateSceneOrder(List<LevelDefinition> setupLevelDefinitions, SequenceDefinition[] sequenceDefinitions, Utils.IRnd rnd)
	{
		List<string> builtSceneOrders = new List<string>();

		bool filterOutHighDefLevels = MotherbrainGlobalVars.IsRunningOnAndroidPlatform && !MotherbrainGlobalVars.IsRunningPVP;
		
		List<LevelDefinition> levelDefinitions = FilterOutDisabledLevels(setupLevelDefinitions, filterOutHighDefLevels);

		foreach (var seq in sequenceDefinitions)
		{
			if (seq.levelType == LevelType.CustomScene)
			{
				var customSceneName = seq.customSceneName;
				// An empty custom name throws here, so bad sequence data fails while the sequence
				// is being built rather than at scene load.
				if (string.IsNullOrEmpty(customSceneName))
				{
					throw new Exception("Custom scene cannot have empty name!");
				}
				builtSceneOrders.Add(customSceneName);
			}
			else
			{
				var sequenceTypeToGet = seq.levelType;
				// Boss slots are filled from Regular levels, but only those flagged as boss
				// compatible count as preferred.
				bool enforceBossCompatible = sequenceTypeToGet == LevelType.Boss;
				if (enforceBossCompatible) sequenceTypeToGet = LevelType.Regular;

				// The scenes chosen so far are passed in, so a later slot avoids repeating an
				// earlier scene whenever another match exists.
				var newLevel = GetLevelFromCriterias(sequenceTypeToGet, seq.levelSize, seq.LevelTheme, 
					ref builtSceneOrders, ref levelDefinitions, enforceBossCompatible, rnd);

				builtSceneOrders.Add(newLevel);
			}
		}
	
		return builtSceneOrders.ToArray();
	}

	/// <summary>
	/// The result is never empty, because an empty result throws. Callers rely on this:
	/// GetLevelSelection indexes the list, and GetLevelFromCriterias falls back to a random entry
	/// of it.
	/// </summary>
	static List<LevelDefinition> FilterOutDisabledLevels(List<LevelDefinition> original, bool allowOnlyLowDefLevels)
	{
		var levelDefinitions = new List<LevelDefinition>();

		for (int i = 0; i < original.Count; i++)
		{
			if (original[i].isEnabled)
			{
				if (allowOnlyLowDefLevels && !MotherbrainSceneUtil.IsValidLowDefScene(original[i].sceneName))
					continue;
				levelDefinitions.Add(original[i]);
			}
		}
		if (levelDefinitions.Count == 0)
		{
			throw new Exception("Filtered out all levels! Nothing to play");
		}

		return levelDefinitions;
	}

	/// <summary>
	/// A level matches on type and theme, and on size unless Any is asked for. Every match that is
	/// unused, and boss compatible when required, draws a random number, and the lowest draw wins;
	/// this is one-pass uniform selection. Otherwise the first match that failed a requirement is
	/// returned. With no match at all, any level from the filtered list is returned regardless of
	/// criteria.
	/// </summary>
	static string GetLevelFromCriterias(LevelType type, LevelSize size, LevelTheme theme, ref List<string> alreadyChosenLevels, ref List<LevelDefinition> levelList, bool checkForBossCompatible, Utils.IRnd rnd)
	{
		bool foundPreferred = false;
		LevelDefinition preferred = default;
		LevelDefinition failsafe = default;

		int winningLevelRandomSeed = int.MaxValue;

		for (int i = 0; i < levelList.Count; i++)
		{
			// With Any, the required size becomes the candidate's own size, so the size test
			// always passes.
			LevelSize levelSizeRequired = size == LevelSize.Any ? levelList[i].size : size;
			
			if (levelList[i].size == levelSizeRequired && levelList[i].theme == theme && levelList[i].type == type)
			{
				bool requiredBossCompatible = checkForBossCompatible ? levelList[i].isBossCompatible : true;
				
				bool haveNotAlreadyUsedLevel = !alreadyChosenLevels.Contains(levelList[i].sceneName);

				if (!requiredBossCompatible || !haveNotAlreadyUsedLevel)
				{
					// Found a level but didn't meet all the requirements
					if (!foundPreferred && string.IsNullOrEmpty(failsafe.sceneName))
					{
						failsafe = levelList[i];
					}
				}
				else
				{
					// Compete with other levels that match all our criteras
					int candidateLevelRandomSeed = rnd.Range(0,int.MaxValue);
					
					// The comparison is strict, so on equal draws the earlier level in the list
					// keeps the win.
					if(candidateLevelRandomSeed < winningLevelRandomSeed)
					{
						winningLevelRandomSeed = candidateLevelRandomSeed;
						preferred = levelList[i];
						foundPreferred = true;
					}
				}
			}
		}

		if(foundPreferred)
			return preferred.sceneName;
		
		return !string.IsNullOrEmpty(failsafe.sceneName) ? failsafe.sceneName : levelList[rnd.Range(0, levelList.Count)].sceneName;
	}

	/// <summary>
	/// Game types with no entry log an error and return None instead of throwing.
	/// </summary>
	public GameConfigType GetGameConfigType(LevelSequence.GameType gameType)
	{
		for (int i = 0; i < sequenceDefinitions.sequenceDefinitionById.Length; i++)
		{
			if (sequenceDefinitions.sequenceDefinitionById[i].gameType == gameType)
				return sequenceDefinitions.sequenceDefinitionById[i].gameConfig;
		}
		
		RG.LogError($"Missing config definition for {gameType}");
		return GameConfigType.None;
	}
}

/// <summary>
/// Settings for one slot of a sequence. Equals compares only levelType, difficultyTweakMultiplier,
/// customSceneName and expForCompletion. GetHashCode calls GetHashCode on customSceneName and
/// floorTileEffects, so both must be non-null when an instance is hashed.
/// </summary>
[Serializable]
public class SequenceDefinition
{
	public string label;

	public bool disableEnemySpawning;

	public float difficultyTweakMultiplier = 1;
	public LevelType levelType;
	public LevelSize levelSize;
	public LevelTheme LevelTheme;
	public string customSceneName;
	public int expForCompletion;

	public int visionRangeOverride;

	public List<TileEffect> floorTileEffects;
	public float tileEffectSpawnChance;

	/// <summary>
	/// Sets only these four fields; the others keep their default values.
	/// </summary>
	public SequenceDefinition(LevelType levelType, float difficultyTweakMultiplier, string customSceneName, int expForCompletion)
	{
		this.levelType = levelType;
		this.difficultyTweakMultiplier = difficultyTweakMultiplier;
		this.customSceneName = customSceneName;
		this.expForCompletion = expForCompletion;
	}

	public override bool Equals(object obj)
	{
		var definition = obj as SequenceDefinition;
		if (definition == null)
		{
			return false;
		}

		return levelType == definition.levelType &&
		       difficultyTweakMultiplier == definition.difficultyTweakMultiplier &&
		       customSceneName == definition.customSceneName && expForCompletion == definition.expForCompletion;
	}

	public override int GetHashCode()
	{
		return levelType.GetHashCode() ^ levelSize.GetHashCode() ^ difficultyTweakMultiplier.GetHashCode() ^
		       customSceneName.GetHashCode() ^ expForCompletion.GetHashCode() ^ visionRangeOverride.GetHashCode() 
		       ^ floorTileEffects.GetHashCode() ^ tileEffectSpawnChance.GetHashCode();
	}
}
