/*
 * Connects one networked Hauntlet arcade game to its cabinet. Photon ownership decides whether
 * this client runs or only observes the game, and cabinet input is routed into the game's input
 * state. Drawing and texture quality are limited by visibility, and a top-ten Hauntlet leaderboard
 * is kept for the game to show. The constructor wires ownership and input, then builds the
 * GameHandler with this object as its draw and texture policy; score submission and the first
 * leaderboard fetch are set up once the game reports it is initialized. Tick advances the game and
 * polls the leaderboard fetch, and Stop undoes the handler and the room-leave subscription.
 */
using Bowser.Interaction;
using Bowser.NeoRetroBox;
using Bowser.NeoRetroBox.Hauntlet;
using Bowser.RetroBox;
using Bowser.RetroBox.Leaderboard;
using Photon.Pun;
using Photon.Realtime;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace Bowser.GameIntegration
{
    public class NeoRetroBoxHandler : IGameCullDraw, IGameFilteredTexture, IHauntletHighScoreDataSource
    {
        private GameData game;
        private GameHandler gameHandler;
        private ObjectVisibilityData visibility;
        /// <summary>
        /// Limits drawing of distant, unfocused cabinets to once per distance interval taken from
        /// the visibility data.
        /// </summary>
        private TimeIntervalLimit visiblityIntervalLimit;
        private INetworkPlayerLeaveListener networkPlayerLeaveListener;
        private DebugMenu debugMenu;
        private ILeaderboardApiService leaderboardService;
        private bool leaderboardRequested;
        /// <summary>
        /// Set by the score-submission continuation and cleared in Tick, so the follow-up fetch is
        /// started from Tick rather than inside the continuation.
        /// </summary>
        private bool leaderboardRefreshRequired;
        /// <summary>
        /// The pending leaderboard fetch, polled in Tick; it is null when no fetch is outstanding.
        /// </summary>
        private Task<LeaderBoard> fetchLeaderboardTask;
        public HighScoreEntry[] HighScores {
            get
            {
                return highScores;
            }
        }

        /// <summary>
        /// A focused cabinet always draws, and a visible one that passes every check draws every
        /// frame. A visible one that fails the distance check draws only when the interval limit
        /// allows. Any other case does not draw, including one that is visible and near but fails
        /// another check.
        /// </summary>
        bool IGameCullDraw.CanDraw
        {
            get
            {
                // Always draw if it's selected
                if (visibility.isInFocus)
                {
                    return true;
                }

                // If we're far away, only draw nonfocused devices on an interval.
                if (visibility.passVisibilityCheck)
                {
                    if(visibility.passAllChecks)
                    {
                        return true;
                    }
                    else if(!visibility.passDistanceCheck)
                    {
                        return visiblityIntervalLimit.CanRun(Time.time);
                    }
                }

                return false;
            }
        }

        bool IGameFilteredTexture.SupportsFullScaleMipMapTexture
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The filtered texture is requested only when the cabinet is both out of focus and beyond
        /// the distance check.
        /// </summary>
        bool IGameFilteredTexture.UseFilteredTexture
        {
            get
            {
                return !visibility.isInFocus && !visibility.passDistanceCheck;
            }
        }

        /// <summary>
        /// Starts as an empty array so HighScores does not return null before the first fetch
        /// completes.
        /// </summary>
        public HighScoreEntry[] highScores = new HighScoreEntry[0];

        public NeoRetroBoxHandler(GameData game, ObjectVisibilityData gameVisibilityData, RetroBoxInputHandler inputHandler, INetworkPlayerLeaveListener networkPlayerLeaveListener, NeoRetroBox.IRetroBoxTracking tracking, ILeaderboardApiService leaderboardApiService)
        {
            this.game = game;
            this.visibility = gameVisibilityData;
            this.networkPlayerLeaveListener = networkPlayerLeaveListener;
            this.leaderboardService = leaderboardApiService;

            this.visiblityIntervalLimit = new TimeIntervalLimit(gameVisibilityData.distanceTimeInterval);

            // Sets the run mode from the current Photon ownership and hooks up cabinet input
            // before the game handler is created.
            SetupGame(game, inputHandler);

            List<GameDataAndParameters> gamesAndParameters = new List<GameDataAndParameters>();
            // A single game entry, with this object acting as both the draw-culling and the
            // texture-filtering policy; OnGameInitialized is called back when the game is ready.
            gamesAndParameters.Add(new GameDataAndParameters()
            {
                gameData = game,
                gameParameters = new GameParameters()
                {
                    tracking = tracking,
                    cullDraw = this,
                    filteredTexture = this,
                    gameInitializeCompleteCallback = OnGameInitialized
                },
            });

            this.gameHandler = new GameHandler(gamesAndParameters);
            // Removed again in Stop.
            networkPlayerLeaveListener.onPlayerLeftRoom += OnPlayerLeftRoom;
        }

        public void Stop()
        {
            gameHandler.Stop();
            networkPlayerLeaveListener.onPlayerLeftRoom -= OnPlayerLeftRoom;
        }


        /// <summary>
        /// A finished fetch is collected before any requested refresh starts, so a fetch that has
        /// just been started is not checked in the same call.
        /// </summary>
        public void Tick()
        {
            gameHandler.Tick();
            CheckLeaderboardFetchComplete();
            CheckLeaderboardRefreshRequired();
        }
        private void CheckLeaderboardRefreshRequired()
        {
            if (leaderboardRefreshRequired)
            {
                Debug.Log("Refreshing leaderboard");
                RefreshScores();
                leaderboardRefreshRequired = false;
            }
        }
        private void CheckLeaderboardFetchComplete()
        {
            // Only a task that has finished is read, so reading Result does not block the frame.
            if (fetchLeaderboardTask != null && fetchLeaderboardTask.IsCompleted)
            {
                if (!fetchLeaderboardTask.IsFaulted)
                {
                    var nextLeaderboard = fetchLeaderboardTask.Result;

                    if (nextLeaderboard?.Leaders != null)
                    {
                        // Leaders are copied in the order the service returns them. An entry is
                        // marked new when its game finished within the last 10 seconds, such as a
                        // score submitted just before the refresh.
                        highScores = nextLeaderboard.Leaders.Select(x => {
                            return new HighScoreEntry
                            {
                                name = x.DisplayName,
                                score = x.Score,
                                isNew = x.GameCompleted > DateTimeOffset.Now.AddSeconds(-10f)
                            };
                        }).ToArray();

                        // Max would throw on an empty sequence, which is why Any is checked first.
                        if (nextLeaderboard.Leaders.Any())
                        {
                            var lastGameCompleted = nextLeaderboard.Leaders.Max(x => x.GameCompleted);
                            Debug.Log($"Fetched new leaderboard from leaderboard service, last game completed {lastGameCompleted}");
                        }
                    }
                }
                else
                {
                    Debug.LogError("Fetch leaderboard task faulted: " + fetchLeaderboardTask.Exception.Message);
                }

                // Cleared whether the fetch succeeded or faulted, so the same result is not
                // processed again.
                fetchLeaderboardTask = null;
            }
        }

        /// <summary>
        /// Registers this handler with the Hauntlet game code as both its high-score source and the
        /// receiver of submitted scores, then fetches the leaderboard for the first time.
        /// </summary>
        public void OnGameInitialized(GameData gameData)
        {
            var hauntletGameCode = gameData.GetGameCode<HauntletGameCode>();
            hauntletGameCode.SetHighScoreDataSource(this);
            // Each score is multiplied by 100 before it is submitted, so 42 is sent as 4200.
            // ContinueWith runs whether or not the submission succeeded, so the leaderboard is
            // refreshed either way.
            hauntletGameCode.OnSubmitScore = (score) =>
            {
                leaderboardService.CreateGamePlayAsync(new GamePlayCreate
                {
                    GameCode = "hauntlet",
                    Score = score * 100,
                }).ContinueWith(result =>
                {
                    leaderboardRefreshRequired = true;
                });

                Debug.Log($"Hauntlet score submitted: {score * 100} {DateTimeOffset.Now}");
            };

            RefreshScores();
        }

        /// <summary>
        /// Replaces any pending fetch; an earlier task that is still running is no longer polled,
        /// and its result is dropped.
        /// </summary>
        private void RefreshScores() {
            fetchLeaderboardTask = leaderboardService.GetLeaderboardAsync(new GetLeaderBoardArgs
            {
                GameCode = "hauntlet",
                Limit = 10,
            });
        }

        private void SetupGame(GameData game, RetroBoxInputHandler inputHandler)
        {
            var networkCommunicationController = game.networkCommunicationController as PhotonPUN2NetworkCommunicationController;
            Debug.Log($"[RetroPhoton] PhotonView Owner: {networkCommunicationController.photonView.Owner}. IsOwnerActive={networkCommunicationController.photonView.IsOwnerActive}");

            // The owner of the PhotonView, or any client in offline mode, runs the simulation;
            // every other client observes.
            bool isOwner = networkCommunicationController.photonView.IsMine || PhotonNetwork.OfflineMode;
            game.runMode = isOwner ? GameData.RunMode.Run : GameData.RunMode.Observe;
            // When ownership moves, the local run mode follows the new owner, and a change of
            // owner restarts the game.
            networkCommunicationController.OnOwnershipTransfered += (Player newOwner, Player previousOwner) =>
            {
                game.runMode = newOwner.IsLocal ? GameData.RunMode.Run : GameData.RunMode.Observe;
                if (newOwner != previousOwner)
                {
                    game.ResetGame();
                }
            };
            PhotonNetwork.AddCallbackTarget(networkCommunicationController);

            // Setup callbacks
            inputHandler.SetListeners(OnActiveInputStart, OnActiveInputEnd,
                                        (joystick) => {
                                            // Maps joystick axes from 0..1 to -1..1 and flips Y.
                                            // For example, (0.75, 0.25) becomes (0.5, 0.5).
                                            game.inputState.joystick = new Vector2(joystick.x * 2.0f - 1.0f, -(joystick.y * 2.0f - 1.0f));
                                        },
                                        (primaryButton) => {
                                            game.inputState.primaryButton = primaryButton;
                                        },
                                        (secondaryButton) => {
                                            game.inputState.secondaryButton = secondaryButton;
                                        });
        }

        private void OnActiveInputStart()
        {
            // Try to take control
            var networkCommunicationController = game.networkCommunicationController as PhotonPUN2NetworkCommunicationController;

            // If this client already owns the game, it cancels the reset countdown that
            // OnActiveInputEnd started.
            if (networkCommunicationController.photonView.IsMine)
            {
                game.GetGameCode<HauntletGameCode>().StopResetCountdown();
            }

            if (PhotonNetwork.OfflineMode)
            {
                Debug.Log("[RetroPhoton] Request Ownership! (Simulated)");
                // In offline mode no server grants ownership, so the transfer handler is called
                // directly with the local player as the new owner. That switches this client to
                // Run and resets the game if someone else was the owner.
                networkCommunicationController.OnOwnershipTransfered.Invoke(PhotonNetwork.LocalPlayer, networkCommunicationController.photonView.Owner);
            }
            else
            {
                Debug.Log("[RetroPhoton] Request Ownership!");
                networkCommunicationController.photonView.RequestOwnership();
            }

            // Focus makes CanDraw return true every frame and turns off the filtered texture.
            visibility.isInFocus = true;

            // Refreshes the leaderboard for the player who has just started playing.
            RefreshScores();
        }

        private void OnActiveInputEnd()
        {
            // Losing focus puts drawing back under distance-based culling, and clearing the input
            // stops held buttons or a held stick from carrying over into the game.
            visibility.isInFocus = false;

            game.inputState.Reset();

            // Start the countdown to reset the game.
            game.GetGameCode<HauntletGameCode>().StartResetCountdown();
        }

        private void OnPlayerLeftRoom(Player otherPlayer)
        {
            Debug.Log($"[RetroPhoton] Owner left, transfer to master client! Am I master client? {PhotonNetwork.IsMasterClient}");
            // If owner left the room, take ownership if we are master client
            var networkCommunicationController = game.networkCommunicationController as PhotonPUN2NetworkCommunicationController;
            // Only the master client takes over, and only when the player who left owned this
            // game. The handler is called directly, so this client switches to Run and restarts
            // the game.
            if (networkCommunicationController.IsOwnedByPlayer(otherPlayer) && PhotonNetwork.IsMasterClient)
            {
                networkCommunicationController.OnOwnershipTransfered.Invoke(PhotonNetwork.LocalPlayer, otherPlayer);
            }
        }

        /// <summary>
        /// Adds a Hauntlet section to the debug menu whose buttons act directly on the game data:
        /// go to the next level, toggle invincibility or debug info, or force a game over.
        /// </summary>
        public void AddDebugging(DebugMenu debugMenu)
        {
            this.debugMenu = debugMenu;
            string title = this.GetType().Name;
            debugMenu.AddSeparator(title);
            debugMenu.AddTextBox(title, "Hauntlet");
            debugMenu.AddButton(title, "Next Level", () =>
            {
                (game as HauntletGameData).GoToNextLevel();
            });
            debugMenu.AddButton(title, "Toggle Invincibility", () =>
            {
                (game as HauntletGameData).ToggleInvincibility();
            });
            debugMenu.AddButton(title, "Toggle Debug Info", () =>
            {
                (game as HauntletGameData).ToggleDebugInfo();
            });
            debugMenu.AddButton(title, "Kill Player", () =>
            {
                (game as HauntletGameData).TriggerGameOver();
            });
        }

    }
}
