/*
 * A static hub for the current game session. It answers level and mode queries through a shared
 * GameContext, stores the game mode and control type, and keeps session counters: duration, joins,
 * disconnects, turns and a game ID. SetGameContext must come first for members that read
 * gameContext without null checks, such as GameState and SetGameMode. Reset starts a session with
 * a fresh random ID. Serialize and Deserialize carry the counters, mode and control type as a
 * fixed-order binary blob, and deserializing can trigger a one-shot start-game tracking and
 * save-slot lookup.
 */
using System.IO;
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.BoardPiece;
using static Boardgame.LevelSequence;
using Boardgame.Networking;
using Boardgame.TurnOrder;
using Fidelity.Localization;
using UnityEngine;

public static class GameHub
{
	/// <summary>
	/// True only when a level with a config is loaded and the level manager reports onboarding. A
	/// null anywhere along the chain gives false.
	/// </summary>
	public static bool IsOnboarding => gameContext?.levelManager?.currentLevelSceneReferences?.levelConfig != null && gameContext.levelManager.IsOnboarding;

    public static bool NoActiveLevel => gameContext?.levelManager?.currentLevelSceneReferences?.levelConfig == null;

	public static GameStates GameState => gameContext.gameStateMachine.GetCurrentGameState();
	/// <summary>
	/// Gives -1 when there is no level manager or no level sequence.
	/// </summary>
	public static int CurrentFloorIndex => gameContext?.levelManager != null && gameContext.levelManager.GetLevelSequence() != null ? gameContext.levelManager.CurrentFloorIndex() : -1;


    public static long GameID => gameID;
    public static LevelSequence.GameType GameType => gameContext?.levelManager != null ? gameContext.levelManager.GetCurrentGameType() : LevelSequence.GameType.Invalid;
    public static bool GameModeSkirmish => gameMode == GameMode.Skirmish;
    public static GameMode GetGameMode => gameMode;
    public static bool GetISPVP => gameMode == GameMode.PVP;
    public static bool IsPVPGameType => gameContext?.levelManager?.GetLevelSequence()?.IsPVPGameType ?? false;

    private static GameContext gameContext;


	private static int totalGameDuration;
	private static int totalPlayersJoined;
	private static int totalPlayersDisconnected;
	private static long gameID;
	private static int previousTotalTurnNumber;

	private static GameMode gameMode;
	private static LevelSequence.ControlType controlType;

	private static float localTimeAtLastIncrement;

	public static bool trackAndSaveCheckAfterGameHubSync;

	public static bool showKickedMessageInMenu;
	public static bool showNoTeamChosenMessageInMenu;

	public enum GameMode
	{
		None,
		Multiplayer,
		Skirmish,
		PVP
	}


	public static void SetGameContext(GameContext context)
	{
		gameContext = context;
	}

	public static void SetGameMode(GameMode mode)
	{
		gameMode = mode;

		// During brain test runs the mode is only recorded, and the turn queue is left as it is.
		if (MotherbrainGlobalVars.isRunningBrainTests)
		{
			return;
		}

		// PVP gets a TurnQueuePVP and every other mode gets a plain TurnQueue. In each case the
		// previous queue object is replaced.
		switch (gameMode)
		{
			case GameMode.None:
			case GameMode.Multiplayer:
			case GameMode.Skirmish:
				gameContext.pieceAndTurnController.turnQueue = new TurnQueue();
				break;
			case GameMode.PVP:
				gameContext.pieceAndTurnController.turnQueue = new TurnQueuePVP();
				break;


		}

	}

	public static ControlType ControlType => controlType;

	/// <summary>
	/// The number of heroes a player controls at once: 1 or 2, or -1 for any other control type.
	/// </summary>
	public static int NumHeroesForControlType
	{
		get
		{
			switch (controlType)
			{

                case ControlType.OneHero:
					return 1;
				case ControlType.TwoHeroes:
					return 2; // When a player controls two heroes they will control both heroes at the same time
				default:
					return -1; // Not implemented
			}
		}
	}

	public static int MaxHeroesPerPlayerForGameMode
	{
		get
		{
			if (GameModeSkirmish)
			{
				// Skirmish returns 4 whatever the control type.
				return 4;
			}

			return NumHeroesForControlType;
		}
	}

	public static void SetControlType(ControlType control)
	{
		controlType = control;
	}

	/// <summary>
	/// True only if a network controller exists and the room's custom property "mm" reads as a
	/// boolean true.
	/// </summary>
	public static bool IsMatchmadeRoom => (
		gameContext?.networkController != null &&
		gameContext.networkController.TryGetCustomRoomProperty("mm", out bool isMatchmade)
		) && isMatchmade;

	#region tracking data

	//increments over the track the update time of play session
	public static void UpdateTimeOfSession()
	{
		// Adds the whole seconds elapsed since the last mark, then moves the mark to now. E.g.
		// with the mark at 10.0 and the time now 12.7, it adds 2 and the new mark is 12.7.
		totalGameDuration += (int)(Time.time - localTimeAtLastIncrement);
		localTimeAtLastIncrement = Time.time;

	}

	public static float GetGameDurationInSeconds()
	{
		return totalGameDuration;
	}

	public static void AddDisconnectedPlayer()
	{
		totalPlayersDisconnected++;
	}

	public static int GetDisconnectedPlayers()
	{
		return totalPlayersDisconnected;
	}

	public static void AddJoinedPlayer()
	{
		totalPlayersJoined++;
	}

	public static int GetJoinedPlayers()
	{
		return totalPlayersJoined;
	}

	public static void UpdatePreviousTotalTurnNumber(int turns)
	{
		// Accumulates rather than replaces, so each call adds its turns to the running total.
		previousTotalTurnNumber += turns;
	}

	public static int GetPreviousTotalTurnNumber()
	{
		return previousTotalTurnNumber;
	}
	#endregion

	#region serialize


	public static void Reset()
	{
		totalGameDuration = 0;
		totalPlayersJoined = 0;
		totalPlayersDisconnected = 0;

		localTimeAtLastIncrement = Time.time;

		// The low 32 bits come from any int reinterpreted as a uint. The high bits come from a
		// non-negative int shifted up 32, so the top bit stays clear and the ID is never negative.
		uint uLower = (uint)Random.Range(int.MinValue, int.MaxValue);
		ulong uUpper = (ulong)Random.Range(0, int.MaxValue) << 32;
		gameID = (long)(uUpper | uLower);

		previousTotalTurnNumber = 0;
	}

	public static void SerializeTo(BinaryWriter writer)
	{
		// Brings the duration up to date first, so the value written includes the time since the
		// last increment.
		UpdateTimeOfSession();

		// The write order is five ints with the long ID in fourth place, then mode and control
		// type as ints. It must match DeserializeFrom field for field.
		writer.Write(totalGameDuration);
		writer.Write(totalPlayersJoined);
		writer.Write(totalPlayersDisconnected);
		writer.Write(gameID);
		writer.Write(previousTotalTurnNumber);
		writer.Write((int)gameMode);
		writer.Write((int)controlType);
	}

	public static void DeserializeFrom(BinaryReader reader)
	{
		totalGameDuration = reader.ReadInt32();
		totalPlayersJoined = reader.ReadInt32();
		totalPlayersDisconnected = reader.ReadInt32();
		gameID = reader.ReadInt64();
		previousTotalTurnNumber = reader.ReadInt32();

		gameMode = (GameMode)reader.ReadInt32();
		controlType = (LevelSequence.ControlType)reader.ReadInt32();

		// Restarts the duration clock at local time, so time before the data arrived is not added
		// to the received total.
		localTimeAtLastIncrement = Time.time;

		// Runs after every field is restored, because the save-slot lookup compares against the
		// new gameID and mode.
		TrackAndSaveCheckAfterSerialize();
	}

	public static byte[] Serialize()
	{
		using (MemoryStream memoryStream = new MemoryStream())
		{
			using (BinaryWriter writer = new BinaryWriter(memoryStream))
			{
				SerializeTo(writer);

				// The bytes are copied out before the writer and the stream are disposed.
				return memoryStream.ToArray();
			}
		}
	}

	public static void Deserialize(byte[] data)
	{
		using (MemoryStream memoryStream = new MemoryStream(data))
		{
			using (BinaryReader reader = new BinaryReader(memoryStream))
			{
				DeserializeFrom(reader);
			}
		}
	}

	private static void TrackAndSaveCheckAfterSerialize()
	{
		// One-shot: the flag is cleared before the rest runs, so tracking and the slot search
		// happen once for each time the flag is set.
		if (trackAndSaveCheckAfterGameHubSync)
		{
			trackAndSaveCheckAfterGameHubSync = false;
			MotherTracker.TrackStartGame();

			// The master client stops after tracking, and only the other clients look for a
			// matching save.
			if (gameContext.networkController.IsMasterClient)
			{
				return;
			}

			// Skirmish checks slots 3 to 5 and other modes check slots 0 to 2.
			int saveSlotOffset = GameModeSkirmish ? 3 : 0;
			for (int i = 0; i < 3; i++)
			{
				// Each load replaces the active save, so on a match that slot stays loaded.
				SaveGameManager.instance.LoadFromSlot(i + saveSlotOffset);
				if (SaveGameManager.instance.activeSave != null
					&& SaveGameManager.instance.activeSave.GameID == gameID)
				{
					string detectedJoinFormat = Fidelity.Singleton.Singleton<Locale>.Instance.GetString("Ui/saveFile/detectedJoin");
					// Shows the 1-based slot within its group for 7 seconds, e.g. slot 4 in
					// skirmish shows as 2.
					GameUI.ShowCameraMessage(string.Format(detectedJoinFormat, i + 1), 7f);
					return;
				}
			}

			//Run out of save slot
			SaveGameManager.instance.currentSlot = -1;
		}
	}
	#endregion

	#region api

	/// <summary>
	/// Overwrites the session fields from outside. Unlike DeserializeFrom, it leaves controlType
	/// and the duration clock mark unchanged.
	/// </summary>
	public static void SetGameHubData(
		int newTotalGameDuration,
		int newTotalPlayersJoined,
		int newTotalPlayersDisconnected,
		long newGameID,
		int newPreviousTotalTurnNumber,
		GameMode newGameMode)
	{
		totalGameDuration = newTotalGameDuration;
		totalPlayersJoined = newTotalPlayersJoined;
		totalPlayersDisconnected = newTotalPlayersDisconnected;
		gameID = newGameID;
		previousTotalTurnNumber = newPreviousTotalTurnNumber;
		gameMode = newGameMode;
	}

	/// <summary>
	/// Returns a struct by value, so changing the copy does not change GameHub.
	/// </summary>
	public static GameHubData GetGameHubData()
	{
		return new GameHubData(
			totalGameDuration,
			totalPlayersJoined,
			totalPlayersDisconnected,
			gameID,
			previousTotalTurnNumber,
			gameMode
		);	
	}


	/// <summary>
	/// A value bundle of the session fields passed through SetGameHubData and GetGameHubData. It
	/// has no controlType.
	/// </summary>
	public struct GameHubData
	{
		public int totalGameDuration;
		public int totalPlayersJoined;
		public int totalPlayersDisconnected;
		public long gameID;
		public int previousTotalTurnNumber;
		public GameMode gameMode;

		public GameHubData(int totalGameDuration, int totalPlayersJoined, int totalPlayersDisconnected, long gameID, int previousTotalTurnNumber, GameMode gameMode)
		{
			this.totalGameDuration = totalGameDuration;
			this.totalPlayersJoined = totalPlayersJoined;
			this.totalPlayersDisconnected = totalPlayersDisconnected;
			this.gameID = gameID;
			this.previousTotalTurnNumber = previousTotalTurnNumber;
			this.gameMode = gameMode;
		}

	}

    #endregion
}
