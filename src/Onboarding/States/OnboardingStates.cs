using System;
using System.Linq;
using UnityEngine;
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.NonVR;
using Boardgame.SerializableEvents;
using DarkTonic.MasterAudio;
using DataKeys;
using Fidelity.Singleton;
using Fidelity.Localization;
using Prototyping;


namespace Onboarding.States
{
	
	
	public class Text : OnboardingStateNode
	{
		const string LOG_TAG = "Onboarding:Text";

        public float timeUntilButtonShows;

		public TextTarget target;
		public IntPoint2D tile;
		public DisposeType disposeText;
		public TimeDisposeSettings timeDisposeSettings;
		public SoundFinishedDisposeSettings speakingFinishedDisposeSettings;
		
		public string localizedKey;
		
		public string audioKey;
		//overrideKeys are the keys to use if/when overrideVariantKey is
		//whatever the current version is set to (and the audio override key isn't empty)
		//i.e, if we're on mobile vr, and overrideLocalizedKeyForVR isn't empty, use it instead of localizedKey
		[TextAreaAttribute(1,8)]
		public string overrideLocalizedKeyForVR;
		public string overrideAudioKeyForVR;
		
		[TextAreaAttribute(1,8)]
		public string overrideLocalizedKeyForNonVR;
		public string overrideAudioKeyForNonVR;

		public GmExpression gmExpression;
		public OnboardingImageAsset.ImageId imageId;

		public TutorialAction action;
		
		// Set true if key is to be removed in next update!
		public bool warnIfAudioIsMissing = false;
		public bool forceShowInSidePanelOnDesktop = false;

		public Text(string localizedKey)
		{
			this.localizedKey = localizedKey;
		}
		
		public override void Enter(OnboardingFSM fsm)
		{
			fsm.StopSpeaking();

			// Only the two floating targets need per-frame repositioning. Any other target clears
			// the tick so an earlier floating textbox stops following the player.
			fsm.updateTextBoxPositionTick = (target == TextTarget.PlayersFace || target == TextTarget.InFrontOfAvatar) ? this : null;
			
			//override the keys as neccesary
			bool isNonVR = MotherbrainGlobalVars.IsRunningOnNonVRPlatform;
			string localizedKey = this.localizedKey;
			string audioKey = this.audioKey;
			if (isNonVR)
			{
				//the nonVR versions of the text
				if (!string.IsNullOrEmpty(overrideLocalizedKeyForNonVR))
				{
					localizedKey = overrideLocalizedKeyForNonVR;
				}
				if (!string.IsNullOrEmpty(overrideAudioKeyForNonVR))
				{
					audioKey = overrideAudioKeyForNonVR;
				}
			}
			else if (MotherbrainGlobalVars.IsRunningOnPresto)
			{
				//the mobile vr (presto) versions of text
				if (!string.IsNullOrEmpty(overrideLocalizedKeyForVR))
				{
					localizedKey = overrideLocalizedKeyForVR;
				}
				if (!string.IsNullOrEmpty(overrideAudioKeyForVR))
				{
					audioKey = overrideAudioKeyForVR;
				}
			}
			
			// With no audio key nothing is spoken. A SpeakingFinished dispose then finds no
			// playing audio and falls back to a fixed time.
			if (!string.IsNullOrEmpty(audioKey))
			{
				fsm.StartSpeaking(audioKey);
			}
			
			var text = Locale.Instance.GetString(localizedKey);
			if(string.IsNullOrEmpty(text))
			{
				// A missing key still shows a visible placeholder instead of an empty box, so the
				// state keeps advancing.
				text = "No localized key exist for " + localizedKey;
			}
			text = fsm.defaultConfig.FormatText(text);
			
			fsm.tutorialGUIController.SetGmExpression(gmExpression);
			
			SetupTextboxDisposing(fsm, text);
			// When no tile is selected, the textbox keeps its previous position.
			if (target == TextTarget.SelectedTile && !fsm.selectedTile.Equals(IntPoint2D.Invalid))
			{
				fsm.tutorialGUIController.MoveTo(fsm.selectedTile, height: fsm.defaultConfig.defaultGroundedTextboxYOffset, showPointer: true);
			}
			else if (target == TextTarget.ConfiguredTile)
			{
				fsm.tutorialGUIController.MoveTo(tile, height: fsm.defaultConfig.defaultGroundedTextboxYOffset, showPointer: true);
			}
			else if (target == TextTarget.PlayerPiece)
			{
				fsm.tutorialGUIController.MoveTo(fsm.gameContext.pieceAndTurnController.GetActivePieceForPlayer(PlayerHub.MyPlayerID).gridPos.min, height: fsm.defaultConfig.defaultGroundedTextboxYOffset, showPointer: true);
			}
		}
		
		public override string Describe()
		{
			string tileStr = (target == TextTarget.ConfiguredTile)? string.Format("Tile: <{0}, {1}>", tile.x, tile.y) : "";
			string audioStr = string.IsNullOrEmpty(audioKey)? "" : "Audio: "+audioKey+"\n";
			string imageStr = "Image: "+imageId.ToString();
			
			return "Text '<b>"+Locale.Instance.GetString(localizedKey)+"</b>'\n"+tileStr+audioStr+imageStr;
		}
		
		#region ONBOARDING FSM INTERFACE 
		public override void Tick(OnboardingFSM fsm, float deltaTime)
		{
			if (target == TextTarget.PlayersFace)
			{
				float distance = fsm.defaultConfig.defaultInYourFaceDistance;
				float height = fsm.defaultConfig.defaultFloatingTextboxYOffset;
				fsm.tutorialGUIController.MoveInPlayersFace(distance, height);
			}
			else if (target == TextTarget.InFrontOfAvatar)
			{
				float distance = fsm.defaultConfig.defaultInYourFaceDistance;
				float height = fsm.defaultConfig.defaultFloatingTextboxYOffset;
				fsm.tutorialGUIController.MoveInFrontOfAvatar(distance, height);
			}
		}

		private void SetupTextboxDisposing(OnboardingFSM fsm, string text)
		{
			// forceShowInSidePanelOnDesktop can force side-panel behaviour, but it can never turn
			// it off.
			var hasPersistentGoal = fsm.HasPersistentGoal();  // make the textbox side-panel active on desktop
			hasPersistentGoal |= forceShowInSidePanelOnDesktop;
			if (disposeText == DisposeType.Time)
			{
				var settings = timeDisposeSettings;
                fsm.tutorialGUIController.ShowText(text, settings.disposeTime, settings.showButton, settings.timeUntilButtonShows, fsm.GetSprite(imageId), action, hasPersistentGoal, fsm.StopSpeaking);
			}
			else if (disposeText == DisposeType.Button)
			{
				// When goal is not set, we might be in a normal "push Next button"-state. If so, disable any input except triggering Next-button. 
				// When goal is set, skip blocking any input it's annoying to the player since they should complete the goal now with the freedom they are already used to. 
				// The next state will eventually fix the input restraints afterwards if it needs to.
                if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform && !hasPersistentGoal)
				{

					// only allow gamepad button-click - KISS
					if(NonVrInput.IsGamepad)
						NonVrInput.Instance.GameplayContext.SetCurrentContext(GameplayContextType.OnlyCommon);
				}

                fsm.tutorialGUIController.ShowText(text, 0f, true, timeUntilButtonShows, fsm.GetSprite(imageId), action,
                    hasPersistentGoal,
                    hasPersistentGoal ? (Action) fsm.StopSpeaking : fsm.StopSpeakingAndRestoreInput
				);
			}
			else if (disposeText == DisposeType.SpeakingFinished)
			{
				var settings = speakingFinishedDisposeSettings;
				float audioLength = fsm.GetCurrentlyPlayingVoiceAudioLength();
				// A negative length means no voice is currently playing. The check relies on
				// StopSpeaking having been called and the audio having started earlier in Enter.
				if (audioLength < 0f)
				{
					const float tipShowTimeIfNoSoundIsPlaying = 3f;
					Prototyping.RG.LogWarn(LOG_TAG, "No sound playing. Should choose other DisposeType than SoundFinished. Showing textbox for " + tipShowTimeIfNoSoundIsPlaying + " seconds instead.");
                    fsm.tutorialGUIController.ShowText(text, tipShowTimeIfNoSoundIsPlaying, false, 0f, fsm.GetSprite(imageId), action, hasPersistentGoal, null);
				}
				else
				{
                    // For example, 4.2 s of audio with a 0.5 s delay keeps the box up for 4.7 s.
                    fsm.tutorialGUIController.ShowText(text, audioLength + settings.delayAfterSoundFinished, settings.showButton, settings.timeUntilButtonShows, fsm.GetSprite(imageId), action, hasPersistentGoal, fsm.StopSpeaking);
				}
			}
			else
			{
				Prototyping.RG.Log(LOG_TAG, "Invalid DisposeType selected");
			}
		}

		public override bool Validate(OnboardingFSM fsm, string stateName, Platform platform, out string errorDescr)
		{
			return base.Validate(fsm, stateName, platform, out errorDescr);
		}

		private void ValidateText(string key, string stateName, ref string errorDescr)
		{
			if (string.IsNullOrEmpty(key))
			{
				return;
			}
			
			if(key.StartsWith("TEMP:"))
			{
				return;
			}
			
			if(!Locale.Instance.TryGetString(key, out var _))
			{
				errorDescr += "Text has invalid localizeKey " + key + ", key does not exist! In state '" + stateName + "'\n";
			}
		}

		private void ValidateAudio(string key, string stateName, bool onlyWarn, ref string errorDescr)
		{
			// audio can only be validated while the application is playing
			if (!Application.isPlaying)
				return;

			var foundATextualMistake = false;
			// The flag is set when the sound does exist. Together with onlyWarn it reports that
			// the warn-flag is no longer needed.
			if (!string.IsNullOrEmpty(key))
			{
				if (MasterAudio.GrabGroup(key, false) == null)
				{
					if(onlyWarn)
						Debug.LogError("WARNING! Missing sound for '" + key + "' in state'" + stateName + "'"); // at least log an error to editor for those that aren't attentive
					else
						errorDescr += "Could not find audio for key '" + key + "' in state '" + stateName + "'\n";
				}
				else
					foundATextualMistake = true;
			}

			if (foundATextualMistake && onlyWarn)
				Debug.LogError("AUDIO KEY '" + key + "' in state '" + stateName + "' is set to warn on missing audio, but audio does exist! Remove the warn-flag!!!");
		}
		#endregion

		#region DATA
		public enum DisposeType
		{
			Time, Button, SpeakingFinished
		}
		
		public struct TimeDisposeSettings
		{
			public float disposeTime;
			public bool showButton;
            public float timeUntilButtonShows;
		}
		
		public struct SoundFinishedDisposeSettings
		{
			public float delayAfterSoundFinished;
			public bool showButton;
            public float timeUntilButtonShows;
        }
		
		public enum TextTarget
		{
			PlayersFace,
			SelectedTile,
			PlayerPiece,
			ConfiguredTile,
			InFrontOfAvatar,
			TellT2IfYouWantMoreOptions,
		}
		#endregion
	}

	public class Wait : OnboardingStateNode
	{
		public enum WaitFor
		{
			FixedSeconds, TextBoxDismissed, Input, EndOfPlayerTurn, SpeakingFinished
		}
		
		public WaitFor wait;
		public float seconds;

		private float countdown;	// used for duration-based wait
		private bool isDone;		// used when WaitFor is TextBoxDismissed

		public override string Describe()
		{
			string description = string.Format("Hold execution until: <b>{0}</b>",wait);
			if (seconds > 0f)
			{
				description += string.Format(" duration: <b>{0}</b>",seconds);
			}
			
			return description;
		}
		
		public override void Enter(OnboardingFSM fsm)
		{
			countdown = seconds;
			// A zero duration finishes immediately for the FixedSeconds and Input modes. The other
			// modes wait for their condition whatever seconds is set to.
			isDone = countdown == 0f;	
			
			if (wait == WaitFor.TextBoxDismissed)
			{
				isDone = false;
			}
			
			if(wait == WaitFor.EndOfPlayerTurn)
			{
				isDone = false;
			}
			
			if (wait == WaitFor.SpeakingFinished)
			{
				isDone = false;
			}
		}

		public override void Tick(OnboardingFSM fsm, float deltaTime)
		{
			// While the textbox is still showing nothing happens. Once it hides, the branch falls
			// through to the countdown below, so a positive seconds value adds delay after
			// dismissal.
			if (wait == WaitFor.TextBoxDismissed && fsm.tutorialGUIController.IsShowingText)
			{
				// continue waiting until textbox is hidden
			}
			else if(wait == WaitFor.EndOfPlayerTurn)
			{
				if (fsm.gameContext.pieceAndTurnController.IsMyTurn() == false)
				{
					isDone = true;
				}
			}
			else if (wait == WaitFor.SpeakingFinished)
			{
                if (!fsm.IsSpeaking())
                {
                    isDone = true;
                }
            }
			else
			{
				// countdown to end wait
				countdown -= deltaTime;
				isDone = countdown <= 0f;
			}
		}

        public override bool IsDone()
        {
            return isDone;
        }
    }

	/// <summary>Select a tile on board.</summary>
	public class SelectTile : OnboardingStateNode
	{
		public enum SelectOptions
		{
			SelectTile,
			RandomMinMax,
			RandomVisibleMinMax,
		}
		
		public SelectOptions select;
		public IntPoint2D[] tile;   // used when select == SelectTile

		public override string Describe()
		{
			string tilesString = "";
			if(tile != null)
			{
				for(int i = 0; i < tile.Length; ++i)
				{
					tilesString += string.Format("Tile <{0}, {1}>, ", tile[i].x, tile[i].y);
				}
			}
			
			return string.Format("Select tile rule -> <b>{0}</b>\ntiles: {1}",select,tilesString);
		}
		
		#region FSM INTERFACE
		public override void Enter(OnboardingFSM fsm)
		{
			if (select == SelectOptions.SelectTile)
			{
				// Throws if tile is null, as well as when it is empty.
				if(tile.Length < 1)
				{
					throw new Exception("Cannot select tile, no tile specified in settings!!");
				}
				fsm.selectedTile = tile[0];
			}
			else if (select == SelectOptions.RandomMinMax || select == SelectOptions.RandomVisibleMinMax)
			{
				if(tile.Length < 2)
				{
					throw new Exception("Cannot select random min/max tile, needs 2 tiles to specify range!");
				}
				bool mustBeVisible = select == SelectOptions.RandomVisibleMinMax;
				IntPoint2D min = tile[0];
				IntPoint2D max = tile[1];
				fsm.selectedTile = GetRandomFreeTile(fsm.gameContext, min, max, mustBeVisible);
			}
		}
		#endregion
		
		private IntPoint2D GetRandomFreeTile(GameContext gameContext, IntPoint2D min, IntPoint2D max, bool mustBeVisible = false)
		{
			//try a 100 times. safe-limitation in case there are no free tiles.
			for(int attempt = 0; attempt < 100; attempt++)
			{
				//find a random tile within the range, and check if it is free - just to be safe.
				int x = UnityEngine.Random.Range(min.x, max.x);
				int y = UnityEngine.Random.Range(min.y, max.y);
				IntPoint2D tile = new IntPoint2D(x,y);
				//make sure the tile is valid (has no piece on it.)
				if(gameContext.pieceAndTurnController.FindPieceWithPosition(tile, PieceAndTurnController.SearchPiece.All) == null)
				{
					//only return the tile if it is not fog-of-war-obscured
					if(!mustBeVisible || gameContext.boardModel.IsVisibleInFogOfWar(tile))
					{
						return tile;
					}
				}
			}
			//if we ever get through all 100 attempts, return an invalid tile.
			return IntPoint2D.Invalid;
		}
	}

	/// <summary>Can be used to start the game once. Since only the first call to this
	/// state will start. Only inluded for skipping restricitons on pieces. </summary>
	public class StartGame : OnboardingStateNode
	{
		public override string Describe()
		{
			return "Start the game!";
		}
		
		public override void Enter(OnboardingFSM fsm)
		{
			// Turns start only the first time this runs. Re-entering after turns have begun does
			// nothing.
			if (fsm.gameContext.pieceAndTurnController.TurnsHasStarted == false)
			{
				fsm.gameContext.pieceAndTurnController.StartNewRound();
				fsm.gameContext.pieceAndTurnController.StartNewTurn();
			}
		}
	}
	
	//Play or Pause all piece events (SerializableEvents) during the onboarding scene
	public class PauseSerializableQueueExecution : OnboardingStateNode
	{
		public enum Action
		{
			Pause,
			Resume,
		}
		public Action action;

		public PauseSerializableQueueExecution(Action action)
		{
			this.action = action;
		}

		public override void Enter(OnboardingFSM fsm)
		{
			bool pauseSerializableEvents = action == Action.Pause;
			SerializableEventQueue.GetInstance().PauseExecution = pauseSerializableEvents;
		}

		public override string Describe()
		{
			return string.Format("Pause seializableEventQueue: {0}", action);
		}
	}
	
	public class GoToState : OnboardingStateNode
	{
		/// <summary>For nicer readability in OnboardingFSMConfigCreator script</summary>
		public string stateNameAsString = "";
		
		#region ONBOARDING FSM INTERFACE
		public override void Enter(OnboardingFSM fsm)
		{
			// An empty name does nothing here. Validate reports it as an error.
			if(!string.IsNullOrEmpty(stateNameAsString))
			{
				fsm.GoToState(stateNameAsString);
			}
		}

		public override bool Validate(OnboardingFSM fsm, string fromState, Platform platform, out string errorDescr)
		{
			errorDescr = "";
			
			//disallow empty state names
			if (string.IsNullOrEmpty(stateNameAsString))
			{
				errorDescr = "GoToState with empty stateName";
				return false;
			}
			
			//check platform ANY (disregards current platform)
			var ok = fsm.HasStateName(stateNameAsString, Platform.ANY);
			//but allow platfrom-specific states to be checked as well
			if (!ok)
			{
				if(platform != Platform.ANY)
				{
					ok = fsm.HasStateName(stateNameAsString, platform);
				}
				else
				{
					ok = fsm.HasStateName(stateNameAsString, Platform.VR) && fsm.HasStateName(stateNameAsString, Platform.NonVR);
				}
			}
			
			//assert state-exists
			if (!ok)
			{
				errorDescr = string.Format("GoToState does not have state: '{0}' for platform: '{1}'", stateNameAsString, platform);
				return false;
			}
			
			return true;
		}

		public override string Describe()
		{
			return "Go to state -> " + stateNameAsString;
		}
		#endregion
	}
	
	public class SpawnPiece : OnboardingStateNode
	{
		public enum SpawnOnTile
		{
			/// <summary>Use currently selected tile using a SELECT_TILE state node before this is called</summary>
			SelectedTile,

			/// <summary>Use absolute grid-coord</summary>
			AbsoluteTile,
			
			/// <summary>Use grid-coord relative to player the tile</summary>
			RelativeToPlayerTile,
		}

		public BoardPieceId pieceId;

		public SpawnOnTile targetTile;
		public IntPoint2D tile;

		public EffectStateType[] spawnWithEffect;

		public bool overridePieceHealth;
		public int overridedPieceHealth;
		
		private IntPoint2D spawnTile;
		private PieceAndTurnController pieceAndTurnController;
		private Boardgame.BoardEntities.Team team;
		
		public override string Describe()
		{
			return string.Format("Spawn {0} on {1}\n with Status Effect: {2}\n <{3}, {4}>", pieceId, targetTile, spawnWithEffect, tile.x, tile.y);
		}
		
		public SpawnPiece(BoardPieceId pieceId, Boardgame.BoardEntities.Team team)
		{
			this.pieceId = pieceId;
			this.team = team;
		}

		#region ONBOARDING FSM INTERFACE
		public override void Enter(OnboardingFSM fsm)
		{
			pieceAndTurnController = fsm.gameContext.pieceAndTurnController;
			
			// find spawnTile
			spawnTile = IntPoint2D.Invalid;
			if (targetTile == SpawnOnTile.AbsoluteTile)
			{
				spawnTile = tile;
			}
			else if (targetTile == SpawnOnTile.RelativeToPlayerTile)
			{
				var tile = pieceAndTurnController.GetActivePieceForPlayer(PlayerHub.MyPlayerID).gridPos.min;
				// The offset is added to the player's piece origin. With the piece at <5, 5> and
				// tile <1, -2>, the spawn is at <6, 3>.
				spawnTile = new IntPoint2D(tile.x + this.tile.x, tile.y + this.tile.y);
			}
			else if (targetTile == SpawnOnTile.SelectedTile)
			{
				// SelectTile's random modes can store Invalid when no free tile is found, and this
				// check catches that here.
				if (fsm.selectedTile == IntPoint2D.Invalid)
				{
					throw new Exception(string.Format("Cannot spawn a {0} on selected tile, no tile selected!",pieceId));
				}
				spawnTile = fsm.selectedTile;
			}
			
			// spawn
			PieceSpawnSettings settings;
			if (overridePieceHealth)
			{
				settings = new PieceSpawnSettings(pieceId, team).SetDefaultSpawnPoofFX().SetOverrideHealth(overridedPieceHealth).SetSpawnTile(spawnTile);
			}
			else
			{
				settings = new PieceSpawnSettings(pieceId, team).SetDefaultSpawnPoofFX().SetSpawnTile(spawnTile);
			}
			// A fresh network id is allocated on every Enter, so re-entering spawns another piece.
			settings.SetNetworkId(PieceSpawner.AllocateNetworkIdentifier());
			if (spawnWithEffect != null && spawnWithEffect.Length > 0)
			{
				for (int i = 0; i < spawnWithEffect.Length; i++)
				{
					settings.AddEffectState(spawnWithEffect[i]);
				}
			}
			pieceAndTurnController.SpawnPiece(settings);
		}

		/// <summary>
		/// The node stays active until some piece occupies spawnTile. If that tile is already
		/// occupied by another piece, this is true at once.
		/// </summary>
		public override bool IsDone()
		{
			// check if we successfully spawned the piece
			return pieceAndTurnController.FindPieceWithPosition(spawnTile, PieceAndTurnController.SearchPiece.All) != null;
		}
		#endregion
	}

	/// <summary>Teleport player avatar to a target location. Only supports VR, will be no-op otherwise.
	/// Teleport happens when screen is completely faded out.</summary>
	public class TeleportPlayer : OnboardingStateNode
	{
		/// <summary>Where player will be teleported to when screen is faded out</summary>
		public Vector3 toPosition = new Vector3(0f, 16f, -28f);
		
		/// <summary>Player rotation after teleport, only y-value will be used. Facing down the board is 90 degrees</summary>
		public float toRotation = 90f;
		
		private bool isDone = false;
		
		public override string Describe()
		{
			return "Teleport player away!";
		}
		
		#region ONBOARDING FSM INTERFACE
		public override void Enter(OnboardingFSM fsm)
		{
			isDone = false;
			var avatar = fsm.gameContext.avatarController.GetAvatarRoot(PlayerHub.MyPlayerSlot);
			// The avatar is moved inside the fade callback so the jump happens while the screen is
			// dark. IsDone stays false until then.
			fsm.gameContext.cameraTransitions.Fade(() =>
			{
				// Recentering before setting the pose keeps head tracking from offsetting the new
				// position and facing.
				UnityEngine.XR.InputTracking.Recenter();
				avatar.position = toPosition;
				avatar.rotation = Quaternion.Euler(new Vector3(0f, toRotation, 0f));
				
				// we are done fading in/out starting next state node
				isDone = true;
			});
		}
		
		public override bool IsDone()
		{
			return isDone;
		}
		
		public override bool StepSupportsPlatform(Platform p)
		{
			return p == Platform.VR;
		}
		#endregion
	}

	public class ResetState : OnboardingStateNode
	{
		public bool resetGoal;
		public bool resetOverrideMove;
        public bool resetOverrideCard;
		public bool resetSelectedTile;
		public bool resetText;
		public bool resetSpeaking;
		
		#region ONBOARDING FSM INTERFACE
		public override string Describe()
		{
			var descr = "Reset State and Goals\n";
			descr += string.Format("Goal: {0}\n",resetGoal);
			descr += string.Format("Override Move: {0}\n",resetOverrideMove);
            descr += string.Format("Override Card: {0}\n", resetOverrideCard);
            descr += string.Format("Selected Tile: {0}\n",resetSelectedTile);
			descr += string.Format("Text: {0}\n",resetText);
			descr += string.Format("Speaking: {0}",resetSpeaking);
			return descr;
		}
		

		public override void Enter(OnboardingFSM fsm)
		{
			if (resetGoal)
			{
				fsm.currentGoal = null;
			}

			if (resetSelectedTile)
			{
				fsm.selectedTile = IntPoint2D.Invalid;
			}

			if (resetOverrideMove)
			{
				fsm.OverrideMove = null;
			}

            if (resetOverrideCard)
            {
                fsm.OverrideCard = null;
            }

            if (resetText)
			{
				fsm.updateTextBoxPositionTick = null;
				// An empty text with zero duration and no button clears the textbox.
				fsm.tutorialGUIController.ShowText("", 0f, false, 0f, null, TutorialAction.Unknown, false);
			}
			
			if (resetSpeaking)
			{
				fsm.StopSpeaking();
			}

			// Event execution is always resumed here, whatever the reset flags say, so a reset can
			// never leave the queue paused.
			SerializableEventQueue.GetInstance().PauseExecution = false;
		}
		#endregion
	}
	
	public class OverrideChestCard : OnboardingStateNode
	{
		public AbilityKey chestCard;
		public bool isReplenishable;
		
		#region ONBOARDING FSM INTERFACE
		public override string Describe()
		{
			return string.Format("Chest always returns {0}", chestCard);
		}
		

		public override void Enter(OnboardingFSM fsm)
		{
			fsm.OverrideChestCard(chestCard, isReplenishable);
		}
		#endregion
	}
	
    public class NonVrAllowPickupPiece : OnboardingStateNode
    {
        public bool isAllowed;
        
        public NonVrAllowPickupPiece(bool isAllowed)
        {
            this.isAllowed = isAllowed;
        }
        
        #region ONBOARDING FSM INTERFACE
        public override string Describe()
        {
            return "Enables or disables picking up your piece";
        }
        
        public override void Enter(OnboardingFSM fsm)
        {
            fsm.NonVrAllowPickupPiece = this;
        }
        #endregion
    }
    
	public class OverrideMovePiece : OnboardingStateNode
	{
		public enum Rule
		{
			DontAllow,
			OnlyAllowOnTiles,
			OnlyAllowSelectedTile,
			AttackPieceOnTileWithSpecialDie,
			OnlyAllowAttacks,
		}
		
		private Rule rule;
		
		public bool resetActionPoints;
		public bool clearOnSuccess;
		
		/// <summary>
		/// An empty value means a successful attack move does not change state.
		/// </summary>
		public string StateOnSuccess{get;set;}
		public string[] FailStates{ get{ return failStateIterator.states; } set{ failStateIterator.SetStates(value); } }
		
		//override tiles
		public IntPoint2D[] tiles;
		
		private StateIterator failStateIterator;
		
		public string Debug()
		{
			return string.Format("'{0}'\nsuccess: '{1}'\n", rule, StateOnSuccess);
		}
		
		public override string Describe()
		{
			var fails = failStateIterator.states;
			string failsAsString = "No fail states";
			if (fails != null && fails.Length > 0)
			{
				failsAsString = string.Join(",",fails);
			}
			return string.Format("OverrideMove {0},\nonSuccess: {1},\nonFail: {2}", rule, StateOnSuccess, failsAsString);
		}
		
		public OverrideMovePiece(Rule rule)
		{
			this.rule = rule;
			failStateIterator = new StateIterator();
		}
		
		public override void Enter(OnboardingFSM fsm)
		{
			failStateIterator.Reset();
			fsm.OverrideMove = this;
		}

		public bool IsPersistentGoal()
		{
			// A goal counts as persistent only if the rule can actually succeed and there is a
			// state to advance to.
			return rule != Rule.DontAllow && !string.IsNullOrEmpty(StateOnSuccess);
		}

		public bool ValidateMove(OnboardingFSM fsm, Piece piece, IntPoint2D tile)
		{
			// Returns true, meaning the move is overridden, for any piece the local player does
			// not own, so the rule never applies to those pieces. The return value appears to mean
			// "block or handle this move" rather than "move is allowed".
			if (fsm.gameContext.pieceAndTurnController.GetPlayerPieces(PlayerHub.MyPlayerID).Any(p => p.networkID == piece.networkID) == false)
			{
				// dont allow non-human players to move anything
				return true;
			}

            // While suspended, returning false leaves the move to normal game handling. No fail
            // state is entered.
            if (fsm.IsSuspended)
            {
                // ignore validation when suspended
                return false;
            }
            
			// Returning false here hands the move back to normal handling, so DontAllow lets every
			// move through.
			if (rule == Rule.DontAllow)
			{
				// allow everything
				return false;
			}

			// This runs before the rule is checked, so AP is set to 2 even when the move is then
			// rejected.
			if (resetActionPoints)
			{
				// set AP to 2 to make sure the player can use the ability
				// AP will be reset after player has taken her action
				piece.SetStatAbsoluteValue(Stats.Type.ActionPoints, 2);
			}

			bool isAllowed = false;
			if (rule == Rule.OnlyAllowOnTiles)
			{
				isAllowed = OnlyAllowSpecifiedTiles(fsm, tile);
			}
			if (rule == Rule.OnlyAllowSelectedTile)
			{
				isAllowed = OnlyAllowSelectedTile(fsm, tile);
			}
			if (rule == Rule.AttackPieceOnTileWithSpecialDie)
			{
				// Success here is handled inside this branch with its own early return. If the
				// target piece is gone, isAllowed stays true and the code falls through to the
				// shared success path below.
				isAllowed = OnlyAllowSelectedTile(fsm, tile);

				if (isAllowed)
				{
					var targetPiece = fsm.gameContext.pieceAndTurnController.FindPieceWithPosition(tile, PieceAndTurnController.SearchPiece.TurnQueue);
					if (targetPiece != null) // could have been killed already
					{
						// A Command with only TWO arguments is used to force a player to attack an enemy piece
						// instead of feigning damage by another cause.
						var spc = new SerializableEventUseAbility(piece.networkID, tile, AbilityKey.PlayerMelee, new IntPoint2D(tile.x, tile.y+1));

						// This is a custom die type that can only hit the opponent and make her lose all health.
						spc.overrideDiceType = Boardgame.PrefabRegistries.DiceType.D12Onboarding;
						SerializableEventQueue.GetInstance().SendEventRequest(spc);

						if(clearOnSuccess)
						{
							fsm.OverrideMove = null;
						}

						if (!string.IsNullOrEmpty(StateOnSuccess))
						{
							fsm.GoToState(StateOnSuccess);
						}

						return true;
					}
				}
			}
			if (rule == Rule.OnlyAllowAttacks)
			{
				var targetPiece = fsm.gameContext.pieceAndTurnController.FindPieceWithPosition(tile, PieceAndTurnController.SearchPiece.TurnQueue);
				if (targetPiece != null && targetPiece.Team != piece.Team) // should be enemy piece
				{
					isAllowed = true;
				}
			}
			
			// if not allowed, try a fail state
			if(!isAllowed && failStateIterator.HasValues)
			{
				fsm.GoToState(failStateIterator.Value);
				failStateIterator.Next();
			}
			else if (isAllowed)
			{
				if(clearOnSuccess)
				{
					fsm.OverrideMove = null;
				}
				// If StateOnSuccess is empty this still calls GoToState with it. Unlike the attack
				// branch above, there is no empty check on this path.
				fsm.GoToState(StateOnSuccess);
			}
			
			return isAllowed;
		}
		
		private bool OnlyAllowSpecifiedTiles(OnboardingFSM fsm, IntPoint2D tile)
		{
			// match the tiles
			for (int i = 0; i < tiles.Length; i++)
			{
				if (tiles[i].Equals(tile))
				{
					return true;
				}
			}
			
			// too bad
			return false;
		}
		
		private bool OnlyAllowSelectedTile(OnboardingFSM fsm, IntPoint2D tile)
		{
			return tile.Equals(fsm.selectedTile);
		}
		
		#region ONBOARDING FSM INTERFACE
		public override bool Validate(OnboardingFSM fsm, string fromState, Platform platform, out string errorDescr)
		{
			errorDescr = "";
			bool valid = true;
			
			if( ! string.IsNullOrEmpty(StateOnSuccess))
			{
				valid = fsm.ValidateState(StateOnSuccess, fromState, platform, ref errorDescr);
			}

			if(failStateIterator.HasValues)
			{
				// Every fail state is validated even after one fails. Errors accumulate through &=
				// and the shared errorDescr.
				for(int i = 0; i < FailStates.Length; ++i)
				{
					valid &= fsm.ValidateState(FailStates[i], fromState, platform, ref errorDescr);
				}
			}

			return valid;
		}
		#endregion
	}
}
