using System;
using System.Collections.Generic;
using Boardgame;
using UnityEngine;
using Boardgame.CharacterClasses;

[Flags]
public enum MotherbrainPlatform
{
	None = 0,
	NonVrOculusWindows = 1 << 0,
	NonVrPlayStation5 = 1 << 1,
	NonVrSteamWindows = 1 << 2,
	Rift = 1 << 3,
	Quest = 1 << 4,
	SteamVR = 1 << 5,
	Pico = 1 << 7,
	Presto = 1 << 8,
	NonVrSteamDeckWindows = 1 << 9,
	Multicade = 1 << 10,
	NonVrEpicGamesWindows = 1 << 11,
	ViveXR = 1 << 12
}

public class MotherbrainGlobalVars
{
	public static bool allowRuntimePlatformSwapping = false;
	
	static readonly ICharacterClassMapper characterClassMapper = new CharacterClassMapper();
	
	public enum AssetFidelity
	{
		LowDef, HighDef
	}
	static MotherbrainPlatform selectedPlatform = MotherbrainPlatform.None;
	public static MotherbrainPlatform SelectedPlatform
	{
		get { return selectedPlatform;} 
		set { 
			if (BootSequenceCompleted && !allowRuntimePlatformSwapping)
				throw new Exception("Not allowed to change platform after Boot sequence has been completed");
			selectedPlatform = value;     
		}
	}
	
	public static bool IsUnityEditor
	{
		get
		{
			#if UNITY_EDITOR
			return true;
			#else
			return false;
			#endif
		}
	}
	
	public static AssetFidelity CurrentPlatformPrimaryAssetFidelity
	{
		get { return IsRunningOnAndroidPlatform ? AssetFidelity.LowDef : AssetFidelity.HighDef; }
	}
	
	static bool bootSequenceCompleted = false;
	public static bool BootSequenceCompleted
	{
		get { return bootSequenceCompleted; } 
		set {
			if (bootSequenceCompleted && !allowRuntimePlatformSwapping)
				throw new Exception("Cannot change boot flag after having set it to true");
			bootSequenceCompleted = value;     
		}
	}
	
	static bool bootFromParea = false;
	public static bool BootFromParea
	{
		get { return bootFromParea; } 
		set { bootFromParea = value; }
	}

	public static bool HasSpecifiedPlatform
	{
		get { return selectedPlatform != 0; }
	}

	public static bool HasAutoStartTutorial = false;
	public static bool TutorialPlayDebAnimation = false;
	public static bool HasAutoStartLoadLevelIntent = false;
	
	public const bool IsRunningDEMO = false;

	public static bool ForceIntroScene = false;
	
	public static bool showCloudSyncNotification = true;
	public static bool showNewsFlashInLobby = true;

	public static bool IsRunningPVP = false;
	public static bool IsInAR = false;
	public static bool IsMRMilestone = false;
	
	public static bool	IsRunningOnQuest			=>	SelectedPlatform == MotherbrainPlatform.Quest;
	
	public static bool	IsRunningOnNonVRPlatform	=>	IsNonVRPlatform(SelectedPlatform);
	public static bool	IsRunningOnVRPlatform		=>	IsVRPlatform(SelectedPlatform);
	
	public static bool	IsRunningOnRift				=>	SelectedPlatform == MotherbrainPlatform.Rift;
	public static bool	IsRunningOnSteamVR			=>	SelectedPlatform == MotherbrainPlatform.SteamVR;
	public static bool	IsRunningOnPico				=>	SelectedPlatform == MotherbrainPlatform.Pico;
	public static bool	IsRunningOnViveXR			=>	SelectedPlatform == MotherbrainPlatform.ViveXR;
	public static bool	IsRunningOnQuestOrRift		=>	SelectedPlatform == MotherbrainPlatform.Quest || SelectedPlatform == MotherbrainPlatform.Rift;
	public static bool	IsRunningOnPresto			=>	SelectedPlatform == MotherbrainPlatform.Presto;
	public static bool	IsRunningOnPlayStation5		=>	SelectedPlatform == MotherbrainPlatform.Presto || SelectedPlatform == MotherbrainPlatform.NonVrPlayStation5;
	
	public static bool	IsRunningOnAndroidPlatform	=>	SelectedPlatform == MotherbrainPlatform.Quest || SelectedPlatform == MotherbrainPlatform.Pico || SelectedPlatform == MotherbrainPlatform.ViveXR;
	
	public static bool HasAutoStartLoadLevel 
	{
		get 
		{
			return HasAutoStartTutorial || HasAutoStartLoadLevelIntent;
		} 
	}
	
	public static bool	isRunningBrainTests;
	public static bool	requestBraintestsSkipPauses;
	public static bool	isUsingTrailerCamera;
	public static bool disableAI;
	public static bool	showPointer;
	public static bool	showUI;
	public static bool	showTileHighlights;

	public static bool isOculusPlatformInitComplete;
	public static bool isOculusPlatformInitSuccessful; 
	
	private static bool isDebugToolsAllowed = false;
	private static bool isDebugToolsAllowedOverridden = false;
	public static bool IsDebugToolsAllowed
	{
		get
		{
			return isDebugToolsAllowedOverridden ? isDebugToolsAllowed : Debug.isDebugBuild;
		}
		set
		{
			if (value == IsDebugToolsAllowed)
				return;

			isDebugToolsAllowedOverridden = true;
			isDebugToolsAllowed = value;
			
			foreach (var devDebug in GameObject.FindObjectsOfType<DebugTag>())
				devDebug.gameObject.SetActive(isDebugToolsAllowed);
		}
	}
	
	public static Boardgame.InputControllerType connectedInputController = Boardgame.InputControllerType.None;

	public static int cameraDefaultCullingMask;

	public const Boardgame.GameConfigType defaultConfig = Boardgame.GameConfigType.Elven;
	static Boardgame.GameConfigType currentConfig = Boardgame.GameConfigType.None;
	public static Boardgame.GameConfigType CurrentConfig
	{
		get
		{
			if(isRunningBrainTests)
				return Boardgame.GameConfigType.Elven;
			
			return currentConfig;
		}
		set
		{
			currentConfig = value;
		}
	}

	public static bool IsPieceHeroClass(DataKeys.BoardPieceId pieceId)
	{
		return characterClassMapper.PieceBelongsToAnyCharacterClass(pieceId);
	}

	public static bool TryGetCharacterClassForBoardPieceId(DataKeys.BoardPieceId boardPieceId,
		out DataKeys.CharacterClass characterClass)
	{
		return characterClassMapper.TryGetCharClassByPieceId(boardPieceId, out characterClass);
	}

	public static DataKeys.BoardPieceId GetRandomHeroBoardPieceId(Utils.IRnd rnd)
	{
		if (characterClassMapper.TryGetRandomPieceIdForAnyCharacterClass(rnd, out DataKeys.BoardPieceId pieceId))
		{
			return pieceId;
		}
		
		throw new Exception("Could not get a random BoardPieceId from CharacterClassMapper.");
	}

	public static List<DataKeys.BoardPieceId> GetAllHeroBoardPieceIds()
	{
		return characterClassMapper.GetAllPieceIds();
	}

	public static bool IsNonVRPlatform(MotherbrainPlatform platform)
	{
		return (
			platform == MotherbrainPlatform.NonVrOculusWindows ||
			platform == MotherbrainPlatform.NonVrPlayStation5 ||
			platform == MotherbrainPlatform.NonVrSteamWindows ||
			platform == MotherbrainPlatform.NonVrSteamDeckWindows ||
			platform == MotherbrainPlatform.NonVrEpicGamesWindows
		);
	}

	public static bool IsVRPlatform(MotherbrainPlatform platform)
	{
		return (
			platform == MotherbrainPlatform.Rift ||
			platform == MotherbrainPlatform.Quest ||
			platform == MotherbrainPlatform.SteamVR ||
			platform == MotherbrainPlatform.Pico ||
			platform == MotherbrainPlatform.Presto ||
			platform == MotherbrainPlatform.ViveXR
		);
	}
	
	public static string GetCurrentPlatformFamilyDefinition()
	{
		switch (SelectedPlatform)
		{			
			case MotherbrainPlatform.Presto :
			case MotherbrainPlatform.NonVrPlayStation5:
				return "PlayStation";
			
			case MotherbrainPlatform.SteamVR :
			case MotherbrainPlatform.NonVrSteamWindows:
			case MotherbrainPlatform.NonVrSteamDeckWindows:
				return "Steam";
			
			case MotherbrainPlatform.Rift :
			case MotherbrainPlatform.Quest :
			case MotherbrainPlatform.NonVrOculusWindows :
				return "Oculus";

			case MotherbrainPlatform.Pico :
				return "Pico";
			
			case MotherbrainPlatform.NonVrEpicGamesWindows:
				return "Epic";
			
			case MotherbrainPlatform.ViveXR:
				return "Vive";

			case MotherbrainPlatform.None :
				throw new NotImplementedException("Current platform isn't defined yet! Can't check it now.");

			default :
				throw new NotImplementedException($"{SelectedPlatform} platform doesn't have any family. Please find one for it!");
		}
	}
	
	public static event Action OnControllerTrackingTypeChanged;

	public static ControllerTrackingType _controllerTrackingType = ControllerTrackingType.Controllers;

	public static ControllerTrackingType ControllerTrackingType
	{
		get => _controllerTrackingType;
		set
		{
			if (_controllerTrackingType == value)
			{
				return;
			}

			_controllerTrackingType = value;
			OnControllerTrackingTypeChanged?.Invoke();
		}
	}

	public static bool IsUsingHandTracking()
	{
		return ControllerTrackingType == ControllerTrackingType.Hands;
	}
}
