/*
 * Announces the end of a PVP match. The master client sends the winning team and whether the match
 * ran out of rounds. Each receiver adds the win to the PVP session, builds post-game stats and
 * returns an action that marks the game over, plays a result sound and queues the move to the win
 * screen. The queued steps are: fade to black, unload the board scene, load the win screen, fade
 * in, then create the post-game controller and enter the post-game state.
 */
using System.Collections;
using System.IO;
using Boardgame.BoardEntities;
using Boardgame.BoardgameActions;
using Boardgame.Sequence;
using Photon.Realtime;

namespace Boardgame.SerializableEvents
{
	public class SerializableEventPVPGameOver : SerializableEvent
	{
		public override bool IsAllowedOutOfTurn => true;

		public override bool OnlyAllowedToBeSentByMasterClient => true;

		public Team WinningTeam { get; private set; }

		public bool RanOutOfRounds { get; private set; }

		public SerializableEventPVPGameOver()
			: base(Type.PVPGameOver)
		{
		}

		public SerializableEventPVPGameOver(Team winningTeam, bool ranOutOfRounds)
			: base(Type.PVPGameOver)
		{
			WinningTeam = winningTeam;
			RanOutOfRounds = ranOutOfRounds;
			// Set on the sender when the event is built, so the game is already over there before
			// any action runs; the parameterless constructor used for reading leaves it alone.
			gameContext.pieceAndTurnController.GameOver = true;
		}

		public override void WriteTo(BinaryWriter binaryWriter)
		{
			base.WriteTo(binaryWriter);
			binaryWriter.Write((int)WinningTeam);
			binaryWriter.Write(RanOutOfRounds);
		}

		public override void ReadFrom(BinaryReader binaryReader)
		{
			base.ReadFrom(binaryReader);
			WinningTeam = (Team)binaryReader.ReadInt32();
			RanOutOfRounds = binaryReader.ReadBoolean();
		}

		public override BoardgameAction CreateBoardgameAction()
		{
			Team playerTeam = PlayerHub.GetPlayerTeam(PlayerHub.MyPlayerID);

			// The win is tallied before the stats are gathered, so team1Wins and team2Wins in the
			// stats already count this match; for example, a first win for Team.One gives
			// team1Wins 1, not 0.
			gameContext.gameStateMachine.RoomSession.PvpSession.AddTeamWin(WinningTeam);

			PVPPostGameController.PVPPostGameStats postGameStats = GetPostGameStats(playerTeam);

			return new BoardGameActionPVPGameOver(gameContext, RanOutOfRounds, postGameStats, WinningTeam, RandomSeed);
		}

		public class BoardGameActionPVPGameOver : BoardgameAction
		{
			public BoardGameActionPVPGameOver(GameContext gameContext, bool ranOutOfRounds,
											  PVPPostGameController.PVPPostGameStats postGameStats, Team winningTeam, int randomSeed)
			{
				Team playerTeam = PlayerHub.GetPlayerTeam(PlayerHub.MyPlayerID);

				// Any outcome other than the local team winning is tracked as a defeat.
				MotherTracker.EndOfGameContext endContext = MotherTracker.EndOfGameContext.Defeated;
				if (winningTeam == playerTeam)
				{
					endContext = MotherTracker.EndOfGameContext.Victory;
				}

				MotherTracker.TrackPvpEndOfGame(playerTeam, ranOutOfRounds, DisconnectCause.None, endContext);

				string postGameSceneName = "PVPWinscreen";

				// The nodes are added so the screen is black before the board scene is unloaded
				// and the win screen is loaded, and is faded back in only after that.
				AddSequence(new CoroutineSequenceNode(FadeToBlack()));
				AddSequence(new CoroutineSequenceNode(UnloadPreviousLevel(gameContext.gameStateMachine.currentSceneName)));
				AddSequence(new CoroutineSequenceNode(gameContext.gameStateMachine.levelManager.LoadSingleLevelWithoutSetup(postGameSceneName)));
				AddSequence(new CoroutineSequenceNode(FadeIn()));
				AddSequence(new LambdaSequenceNode(() =>
				{
					// On non-VR platforms the view comes from the global canvas; otherwise it is
					// found by searching the loaded scenes, which is possible here because this
					// node comes after the win screen load.
					PVPPostGameViewBase postGameViewBase =
						(MotherbrainGlobalVars.IsRunningOnNonVRPlatform
							 ? gameContext.nonVr.globalCanvas
										  .GetCanvasGO(NonVR.Ui.NonVrCanvasId.PVPPostGame)
							 : UnityEngine.Object.FindObjectOfType<PVPPostGameView>()?.gameObject).GetComponent<PVPPostGameViewBase>();

					postGameViewBase.Hide();

					PVPPostGameController pvpPostGameController = new PVPPostGameController(postGameViewBase,
																							gameContext.avatarController,
																							gameContext.serializableEventQueue,
																							gameContext.networkController,
																							gameContext,
																							postGameSceneName);
					gameContext.pvpPostGameController = pvpPostGameController;
					gameContext.gameStateMachine.pvpPostGameController = pvpPostGameController;

					gameContext.pvpPostGameController.SetStats(postGameStats);

					// Updates the name that UnloadPreviousLevel is given, so a later unload
					// targets the win screen instead of the old board scene.
					gameContext.gameStateMachine.currentSceneName = postGameSceneName;
					gameContext.gameStateMachine.GoToPVPPostGameState();
				}));

				// Just in case it's still running
				gameContext.turnTimerController.StopTimer(false);

				gameContext.pieceAndTurnController.GameOver = true;

				if (winningTeam == PlayerHub.GetPlayerTeam(PlayerHub.MyPlayerID))
				{
					if (ranOutOfRounds)
					{
						MotherbrainAudio.PVPGameWonByPoints(randomSeed);
					}
					else
					{
						MotherbrainAudio.PVPGameWonByElimination(randomSeed);
					}
				}
				else
				{
					MotherbrainAudio.PVPGameFailed(randomSeed);
				}
			}

			IEnumerator FadeToBlack()
			{
				bool fadingOut = true;
				// The callback clears the flag when the 0.4 second fade ends, and the loop yields
				// once per frame until then, so the unload never starts before the screen is
				// black.
				gameContext.cameraFadeController.FadeOut(() =>
				{
					fadingOut = false;
				}, 0.4f);

				while (fadingOut)
				{
					yield return null;
				}
			}

			IEnumerator FadeIn()
			{
				gameContext.cameraFadeController.FadeIn(0.4f);
				// Starts the 0.4 second fade-in and returns after one frame without waiting for it
				// to finish.
				yield return 0;
			}

			IEnumerator UnloadPreviousLevel(string currentScene)
			{
				// Board data, highlights, held cards, the player, the turn controller and the AI
				// are reset before the scene unload starts; the loop then yields each frame until
				// the async unload reports done.
				gameContext.cardHandController.CancelCardGrab();
				gameContext.boardModel.ClearData();
				gameContext.tileHighlightController.ClearAllHighlights();
				gameContext.player.OnLevelUnloaded();
				gameContext.pieceAndTurnController.OnLevelUnloaded();
				gameContext.aiDirector2.OnLevelEnded();

				var asyncOp = MotherbrainSceneUtil.UnloadScene(currentScene);
				while (!asyncOp.isDone)
				{
					yield return null;
				}
			}
		}

		/// <summary>
		/// Counts pieces not marked dead, per team, over every player in the session; teams other
		/// than One and Two are not counted. Example: Team.One players with 2 and 1 living pieces
		/// and a Team.Two player with none give (3, 0).
		/// </summary>
		private static (int, int) CountAliveHeroes()
		{
			int team1HeroCount = 0;
			int team2HeroCount = 0;
			foreach (var player in gameContext.gameStateMachine.RoomSession.PvpSession.GetPlayersInSession())
			{
				foreach (var piece in player.pieces)
				{
					if (!gameContext.pieceAndTurnController.GetPieceIsDead(piece.networkId))
					{
						if (player.team == Team.One)
						{
							team1HeroCount++;
						}
						else if (player.team == Team.Two)
						{
							team2HeroCount++;
						}
					}
				}
			}

			return (team1HeroCount, team2HeroCount);
		}

		private PVPPostGameController.PVPPostGameStats GetPostGameStats(Team myTeam)
		{
			PVPSession session = gameContext.gameStateMachine.RoomSession.PvpSession;

			PVPPostGameController.PVPPostGameStats postGameStats = new PVPPostGameController.PVPPostGameStats
			{
				myTeam = myTeam,
				winningTeam = WinningTeam,
				ranOutOfRounds = RanOutOfRounds,
				players = session.GetPlayersInSession(),
				team1Wins = session.GetTeamWins(Team.One),
				team2Wins = session.GetTeamWins(Team.Two),
			};
			return postGameStats;
		}
	}
}
