/*
 * Runs a PVP map vote. The view reports the local player's pick, which goes out only as an event
 * request. SetPlayerChosenLevel records each vote by account ID in the session's shared list. Once
 * the master client holds as many votes as there are non-AI players, it picks one vote at random
 * and sends the result. SetVoteResult then runs a coroutine: a 5-second countdown, the result
 * display, another 5 seconds, and on the master the level selection and finish event. Levels are
 * identified across events by hash code, and a disconnect left unresolved for 30 seconds
 * disconnects this client.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Boardgame.Networking;
using UnityEngine;

namespace Boardgame.PVP.MapVote
{
    public class MapVoteController
    {
        /// <summary>
        /// Level ID sent for the random option; SetPlayerChosenLevel stores it as a null choice.
        /// </summary>
        private const int LEVEL_ID_RANDOM = int.MinValue;

        private const float DISCONNECT_TIMEOUT_DURATION_SECONDS = 30f;

        /// <summary>
        /// Votes needed before the master ends the vote: session players minus active AI players,
        /// e.g. 4 players with 2 AI gives 2.
        /// </summary>
        private int expectedPlayerCount => pvpSession.PlayerCount - playerAIController.ActiveAIPlayers.Count;

        private readonly MapVoteViewBase view;
        private readonly PVPSession pvpSession;
        private readonly SerializableEventQueue serializableEventQueue;
        private readonly INetworkController networkController;
        private readonly LevelSequenceConfiguration levelConf;
        private readonly PlayerAIController playerAIController;

        /// <summary>
        /// Account ID plus realtimeSinceStartup at disconnect; while non-empty it holds the master
        /// back from finishing and feeds the timeout coroutine.
        /// </summary>
        private List<(string, float)> disconnectedPlayers = new List<(string, float)>();

        /// <summary>
        /// Lives on the PVPSession rather than this controller; a null level means random, and
        /// SetPlayerChosenLevel keeps each account to one entry.
        /// </summary>
        private List<(string, int?)> playersMapChoices => pvpSession.playersMapVoteChoices;
        /// <summary>
        /// Set only when the result coroutine runs its pre-result countdown, which needs more than
        /// one connected player; EndStarted reads it to stop removing the votes of leavers.
        /// </summary>
        private float? preResultTimer;
        private float? postResultTimer;
        private (string, LevelDefinition)? winningVote;

        private bool IsMasterClient => networkController.IsMasterClient;
        private bool EndStarted => preResultTimer != null;

        private Coroutine voteResultCoroutine;
        private Coroutine disconnectedPlayersCoroutine;

        public MapVoteController(MapVoteViewBase view, PVPSession pvpSession, SerializableEventQueue serializableEventQueue,
            INetworkController networkController, LevelSequenceConfiguration levelConf,
            PlayerAIController playerAIController)
        {
            this.view = view;
            this.pvpSession = pvpSession;
            this.serializableEventQueue = serializableEventQueue;
            this.networkController = networkController;
            this.levelConf = levelConf;
            this.playerAIController = playerAIController;

            // Clicks only send event requests; neither OnLevelChosen nor OnRandomChosen stores a
            // vote locally.
            view.onLevelChosen = OnLevelChosen;
            view.onRandomChosen = OnRandomChosen;
        }

        /// <summary>
        /// With reset false the timers, winning vote and disconnect list carry over; the session's
        /// vote list isn't cleared here in either case.
        /// </summary>
        public void Show(bool reset = true)
        {
            if (reset)
            {
                Reset();
            }

            view.Show(GetListOfLevelsToShow());
            RefreshAllVisuals();
        }

        private void Reset()
        {
            preResultTimer = null;
            postResultTimer = null;
            winningVote = null;
            disconnectedPlayers.Clear();
        }

        public void Hide()
        {
            StopVoteResultCoroutine();
            StopDisconnectedPlayersCoroutine();
            view.Hide();
        }

        /// <summary>
        /// Enabled levels in configuration order; this order sets both the view's layout and the
        /// index GetStartLevelIndex returns.
        /// </summary>
        private List<LevelDefinition> GetListOfLevelsToShow()
        {
            List<LevelDefinition> levels = new List<LevelDefinition>();
            foreach (var level in levelConf.levelDefinitionsList)
            {
                if (level.isEnabled)
                {
                    levels.Add(level);
                }
            }

            return levels;
        }

        private void OnLevelChosen(LevelDefinition level)
        {
            PlayerId playerId = PlayerHub.MyPlayerID;
            var levelId = GetLevelId(level);
            serializableEventQueue.SendEventRequest(new SerializableEventMapVotePlayerChoice(playerId, levelId));
        }

        private void OnRandomChosen()
        {
            PlayerId playerId = PlayerHub.MyPlayerID;
            serializableEventQueue.SendEventRequest(new SerializableEventMapVotePlayerChoice(playerId, LEVEL_ID_RANDOM));
        }

        public void SetPlayerChosenLevel(PlayerId playerID, int levelId)
        {
            string playerAccountID = PlayerHub.GetAccountIDForPlayer(playerID);

            // A second vote from the same account is dropped, so the first choice stands.
            if (playersMapChoices.Any(p => p.Item1 == playerAccountID)) 
            { 
                return; 
            }

            playersMapChoices.Add((playerAccountID, levelId == LEVEL_ID_RANDOM ? null : levelId));

            view.ShowVoteProgress(
                playersMapChoices.Select(p => (GetPlayerIdFromAccountId(p.Item1), GetLevelFromId(p.Item2))).ToList());
            RefreshAllVisuals();

            // Only the master decides, and only once the vote count reaches the expected count;
            // other clients just record and display votes.
            if (IsMasterClient && playersMapChoices.Count >= expectedPlayerCount)
            {
                EndVote();
            }
        }

        private void EndVote()
        {
            // Picks one vote at random, not the most common level: with votes A, A, B the B vote
            // still wins one time in three.
            int choiceIndex = Random.Range(0, playersMapChoices.Count);
            //Level is random if id of null is chosen
            LevelDefinition? level = GetLevelFromId(playersMapChoices[choiceIndex].Item2);
            // A random vote resolves to a uniformly chosen enabled level, and the event's last
            // argument records that it came from a random pick.
            LevelDefinition levelValue = level ?? GetRandomLevel();
            serializableEventQueue.SendEventRequest(new SerializableEventMapVoteResult(playersMapChoices[choiceIndex].Item1, GetLevelId(levelValue), !level.HasValue));
        }

        private LevelDefinition GetRandomLevel()
        {
            List<LevelDefinition> levels = GetListOfLevelsToShow();
            return levels[Random.Range(0, levels.Count)];
        }

        public void SetVoteResult(string winnerAccountID, int levelId, bool wasRandom)
        {
            // The handle is kept so Hide can stop the sequence partway.
            voteResultCoroutine = Prototyping.RG.StartCoroutine(VoteResultCoroutine(winnerAccountID, levelId, wasRandom));
        }

        private IEnumerator VoteResultCoroutine(string winnerAccountID, int levelId, bool wasRandom)
        {
            // Precondition: levelId must equal the hash of an enabled level on this client.
            LevelDefinition level = GetLevelFromId(levelId).Value;

            //skip the wait time before, to finish the countdown faster, in the case that there's only 1 player connected (the other has left)
            if (networkController.PlayerList.Count > 1)
            {
                // Each phase subtracts Time.deltaTime once per frame, so it lasts about five
                // seconds of scaled time.
                preResultTimer = 5f;
                while (preResultTimer.Value > 0)
                {
                    RefreshAllVisuals();
                    yield return new WaitForEndOfFrame();
                    preResultTimer -= Time.deltaTime;
                }
            }

            // winningVote is only set after the countdown, just before the view shows the result.
            winningVote = (winnerAccountID, level);
            view.ShowVoteResult(GetPlayerIdFromAccountId(winnerAccountID), level, wasRandom);

            postResultTimer = 5f;
            while (postResultTimer.Value > 0)
            {
                RefreshAllVisuals();
                yield return new WaitForEndOfFrame();
                postResultTimer -= Time.deltaTime;
            }

            if (IsMasterClient)
            {
                //Wait for a while if someone disconnected at the end (so that game state isn't started for multiple, disconnecting clients).
                while (disconnectedPlayers.Any())
                {
                    yield return null;
                }

                // Index within the enabled list, the same order the vote options used.
                pvpSession.selectedLevel = GetStartLevelIndex(level);
                serializableEventQueue.SendEventRequest(new SerializableEventFinishTeamSelection());
            }

            voteResultCoroutine = null;
        }

        private void StopVoteResultCoroutine()
        {
            Prototyping.RG.StopCoroutineAndNullify(ref voteResultCoroutine);
        }

        /// <summary>
        /// Position of the level among enabled levels, compared with Equals; -1 when it isn't
        /// there.
        /// </summary>
        private int GetStartLevelIndex(LevelDefinition level)
        {
            List<LevelDefinition> levels = GetListOfLevelsToShow();
            for (int j = 0; j < levels.Count; j++)
            {
                if (levels[j].Equals(level))
                {
                    return j;
                }
            }

            return -1;
        }

        /// <summary>
        /// GetLevelFromId matches this against GetHashCode of its own enabled levels, so both ends
        /// must produce the same value for a level.
        /// </summary>
        private int GetLevelId(LevelDefinition level) => level.GetHashCode();

        private LevelDefinition? GetLevelFromId(int? id)
        {
            if (id.HasValue)
            {
                // First enabled level whose hash equals the ID; the cast to nullable makes
                // FirstOrDefault yield null when none matches.
                return GetListOfLevelsToShow().Where(l => l.GetHashCode() == id.Value).Select(l => (LevelDefinition?)l).FirstOrDefault();
            }

            return null;
        }

        private PlayerId GetPlayerIdFromAccountId(string accountID)
        {
            // PlayerId.Invalid when the account isn't in the hub's player list.
            if (PlayerHub.Players.FirstOrDefault(p => p.AccountId == accountID) is { } playerData)
            {
                return playerData.PlayerId;
            }

            return PlayerId.Invalid;
        }

        private void RefreshAllVisuals()
        {
            UpdateDebugStatusText();
        }

        private void UpdateDebugStatusText()
        {
        }

        public void OnOtherPlayerDisconnected(PlayerId playerID, string accountID)
        {
            // A repeat disconnect for the same account is ignored, keeping its first timestamp.
            if (!disconnectedPlayers.Any(p => p.Item1 == accountID))
            {
                // Before the countdown starts, a leaver's vote is removed so the expected count
                // and the votes stay comparable; afterwards the vote stays.
                if (!EndStarted)
                {
                    //Remove from votes.
                    playersMapChoices.RemoveAll(p => p.Item1 == accountID);
                }

                //Add to disconnected player check-list.
                disconnectedPlayers.Add((accountID, Time.realtimeSinceStartup));
                // One checker coroutine covers every disconnected player.
                if (disconnectedPlayersCoroutine == null)
                {
                    disconnectedPlayersCoroutine = Prototyping.RG.StartCoroutine(DisconnectedPlayersCoroutine());
                }

                RefreshAllVisuals();
            }
        }

        public void OnOtherPlayerJoined(PlayerId playerID)
        {
            string accountID = PlayerHub.GetAccountIDForPlayer(playerID);
            // Rejoining clears the account's timeout entry; a vote removed on disconnect isn't
            // restored.
            disconnectedPlayers.RemoveAll(p => p.Item1 == accountID);

            // The checker stops only when nobody is pending; a later disconnect starts a new one.
            if (!disconnectedPlayers.Any())
            {
                StopDisconnectedPlayersCoroutine();
            }

            RefreshAllVisuals();
        }

        /// <summary>
        /// Checks once a second: a player gone at t=100 times out at the first check after t=130.
        /// The loop ends only when StopDisconnectedPlayersCoroutine stops it.
        /// </summary>
        private IEnumerator DisconnectedPlayersCoroutine()
        {
            while (true)
            {
                float currentTime = Time.realtimeSinceStartup;

                for (int i = 0; i < disconnectedPlayers.Count; i++)
                {
                    float disconnectTime = disconnectedPlayers[i].Item2;
                    if (currentTime - disconnectTime > DISCONNECT_TIMEOUT_DURATION_SECONDS)
                    {
                        // The value passed is the account ID taken from the list.
                        DisconnectedPlayerTimedOut(disconnectedPlayers[i].Item1);
                    }
                }

                yield return new WaitForSeconds(1);
            }
        }

        private void StopDisconnectedPlayersCoroutine()
        {
            Prototyping.RG.StopCoroutineAndNullify(ref disconnectedPlayersCoroutine);
        }

        /// <summary>
        /// A timeout ends this client's own session with the menu-state context; it doesn't remove
        /// the absent player.
        /// </summary>
        private void DisconnectedPlayerTimedOut(string playerID)
        {
            //Disconnect local player.
            Prototyping.RG.Log($"{this.GetType()}: disconnected player timed out, id: {playerID}");
            SerializableEventQueue.DisconnectLocalPlayer(BoardgameActions.BoardgameActionOnLocalPlayerDisconnect.DisconnectContext.MenuState);
        }
    }
}
