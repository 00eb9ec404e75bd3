/*
 * Sets the demo build apart from the full game: which scenes and heroes it keeps, which game types
 * it offers and the network app ids for each build. Scene checks first match the fixed
 * always-included list by substring, then the scene names of a level sequence config. The
 * game-type checks read the demo sequence definitions, and GetDefaultGameType builds on them.
 */
using Data;
using UnityEngine;
using Boardgame;

namespace Boardgame
{
[CreateAssetMenu(menuName = "ScriptableObjects/DemoVersionConfig")]
public class DemoVersionConfiguration : ScriptableObject
{
	[SerializeField]
	private LevelSequenceConfiguration demoLevelSequenceConfig;
	[SerializeField]
	private LevelSequenceConfiguration defaultLevelSequenceConfig;

	/// <summary>
	/// Matching is by substring, so any path that merely contains one of these words counts.
	/// </summary>
	[SerializeField]
	[Header("If scene name contains that string it will be certainly added to the demo build")]
	private string[] alwaysIncludedScenes = new[] { "Startup", "Lobby", "Intro", "Onboarding" };

	[SerializeField]
	private DataKeys.BoardPieceId[] allowedHeroes = new[]
	{ DataKeys.BoardPieceId.HeroGuardian, 
		DataKeys.BoardPieceId.HeroHunter,
		DataKeys.BoardPieceId.HeroRogue,
		DataKeys.BoardPieceId.HeroSorcerer };

	[Header("DEMO version - Photon configuration")]
	[Tooltip("Photon Demeo Demo App ID")]
	[SerializeField]
	public string demoAppIdPUN = "YOUR_PHOTON_PUN_DEMO_APP_ID";
	
	[Tooltip("Photon Voice Demeo Demo App ID")]
	[SerializeField]
	public string demoAppIdVoice = "YOUR_PHOTON_VOICE_DEMO_APP_ID";
	
	[SerializeField]
	public string demoAppIdChat;
	
	[Header("FULL version - Photon configuration")]
	[Tooltip("Photon Demeo Full App ID")]
	[SerializeField]
	public string fullAppIdPUN = "YOUR_PHOTON_PUN_FULL_APP_ID";
	
	[Tooltip("Photon Voice Demeo Full App ID")]
	[SerializeField]
	public string fullAppIdVoice = "YOUR_PHOTON_VOICE_FULL_APP_ID";
	
	[SerializeField]
	public string fullAppIdChat;
	
	/// <summary>
	/// Throws rather than returning null, so callers get either the demo sequence or an exception.
	/// </summary>
	public LevelSequenceConfiguration GetLevelSequenceConfig()
	{
		if (demoLevelSequenceConfig == null)
		{
			throw new System.Exception($"[{GetType().Name}] - missing demo configuration");
		}

		return demoLevelSequenceConfig;
	}
	
	/// <summary>
	/// Returns at the first match, so a path containing "Lobby" passes without checking any level
	/// scene name.
	/// </summary>
	public bool IsDemoScene(string scenePath)
	{
		for (var index = 0; index < alwaysIncludedScenes.Length; index++)
		{
			if (scenePath.Contains(alwaysIncludedScenes[index]))
			{
				return true;
			}
		}

		for (int i = 0; i < demoLevelSequenceConfig.levelDefinitionsList.Count; i++)
		{
			if (scenePath.Contains(demoLevelSequenceConfig.levelDefinitionsList[i].sceneName))
			{
				return true;
			}	
		}

		return false;
	}
	
	/// <summary>
	/// Same test as IsDemoScene, except that the second pass reads the default sequence's scene
	/// names.
	/// </summary>
	public bool IsSceneInDefaultConfig(string scenePath)
	{
		for (var index = 0; index < alwaysIncludedScenes.Length; index++)
		{
			if (scenePath.Contains(alwaysIncludedScenes[index]))
			{
				return true;
			}
		}

		for (int i = 0; i < defaultLevelSequenceConfig.levelDefinitionsList.Count; i++)
		{
			if (scenePath.Contains(defaultLevelSequenceConfig.levelDefinitionsList[i].sceneName))
			{
				return true;
			}	
		}

		return false;
	}

	public bool IsHeroAllowed(DataKeys.BoardPieceId pieceId)
	{
		for (var index = 0; index < allowedHeroes.Length; index++)
		{
			if (allowedHeroes[index] == pieceId)
			{
				return true;
			}
		}

		return false;
	}

	public DataKeys.BoardPieceId[] GetAllowedHeroes()
	{
		return allowedHeroes;
	}

	/// <summary>
	/// Falls back to HeroGuardian when the list is empty; otherwise the first entry wins, so array
	/// order matters.
	/// </summary>
	public DataKeys.BoardPieceId GetDefaultHero()
	{
		if (allowedHeroes.Length > 0)
		{
			return allowedHeroes[0];
		}

		return DataKeys.BoardPieceId.HeroGuardian;
	}

	/// <summary>
	/// Custom is refused outright; any other type is allowed only if some demo sequence definition
	/// carries it.
	/// </summary>
	public bool IsGameTypeAllowed(LevelSequence.GameType verify)
	{
		if (verify == LevelSequence.GameType.Custom)
		{
			return false;
		}
		
		for (var i = 0; i < demoLevelSequenceConfig.sequenceDefinitions.sequenceDefinitionById.Length; i++)
		{
			if (demoLevelSequenceConfig.sequenceDefinitions.sequenceDefinitionById[i].gameType == verify)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Casts each number from 1 to count-1 to a GameType, so value 0 is never tried. The first
	/// allowed type wins, otherwise Invalid.
	/// </summary>
	public LevelSequence.GameType GetDefaultGameType()
	{
		var totalTypes = System.Enum.GetNames(typeof(LevelSequence.GameType)).Length;
		for (var i = 1; i < totalTypes; i++)
		{
			var nextGameType = (LevelSequence.GameType) i;
			if (IsGameTypeAllowed(nextGameType))
			{
				return nextGameType;
			}
		}

		return LevelSequence.GameType.Invalid;
	}
}
}
