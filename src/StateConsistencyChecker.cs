/*
 * Detects game states drifting apart between networked peers. OnActionEnded numbers each action
 * within its round and turn and sends the local state's hash, position, serialized state and log
 * through SerializableEventQueue. ReceivedStateData turns each incoming message into a snapshot,
 * shows it to every listener, and pairs it by Key with the master client's snapshot for the same
 * position, holding it back if that snapshot has not arrived yet. Pairs whose hashes differ go to
 * the listeners, which log them to the console, write both states to disk or post them as JSON.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Boardgame;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The game state of one peer after one action: its hash, where in the game it was taken, the full
/// serialized state and a readable log of it.
/// </summary>
public class StateConsistencySnapshot
{
    public string stateHash;
    public int playerId;
    public int round;
    public int pieceId;
    public int turn;
    public int action;
    public byte[] fullState;
    public string log;

    /// <summary>
    /// Identifies a position in the game without the player: 3:12:4:0 is round 3, piece 12, turn 4,
    /// action 0, and every player's snapshot at that position shares it.
    /// </summary>
    public string Key => $"{round}:{pieceId}:{turn}:{action}";

    public override string ToString()
    {
        return $"State {stateHash} of player {playerId} at round {round}, piece {pieceId}, turn {turn}, action {action}";
    }
}

/// <summary>
/// After every action each peer sends the hash of its game state to the master client. The master
/// client pairs every snapshot with its own one taken at the same round, piece, turn and action, and
/// reports every pair whose hashes differ to the listeners.
/// </summary>
public class StateConsistencyChecker : IStateConsistencyChecker
{
    private readonly SerializableEventQueue serializableEventQueue;
    private readonly List<IStateConsistencyListener> listeners = new List<IStateConsistencyListener>();
    /// <summary>
    /// Master client snapshots by Key, kept so that snapshots from other players arriving later can
    /// be compared at once.
    /// </summary>
    private readonly Dictionary<string, StateConsistencySnapshot> masterClientSnapshots = new Dictionary<string, StateConsistencySnapshot>();
    /// <summary>
    /// Snapshots from other players whose master client counterpart has not arrived yet, grouped by
    /// Key.
    /// </summary>
    private readonly Dictionary<string, List<StateConsistencySnapshot>> waitingSnapshots = new Dictionary<string, List<StateConsistencySnapshot>>();

    private int lastRound = -1;
    private int lastTurn = -1;
    /// <summary>
    /// Index of the current action within lastRound and lastTurn.
    /// </summary>
    private int actionInTurn;

    public bool Enabled { get; set; }

    public StateConsistencyChecker(SerializableEventQueue serializableEventQueue)
    {
        this.serializableEventQueue = serializableEventQueue;
    }

    public void AddListener(IStateConsistencyListener listener)
    {
        listeners.Add(listener);
    }

    /// <summary>
    /// Actions are counted from 0 within each turn.
    /// </summary>
    public void OnActionEnded(PieceAndTurnController pieceAndTurnController)
    {
        if (!Enabled)
        {
            return;
        }

        int round = pieceAndTurnController.CurrentRound;
        int turn = pieceAndTurnController.CurrentTurn;
        // A new round or turn restarts the count at 0: three actions in round 2, turn 5 get 0, 1
        // and 2, and the first action of turn 6 gets 0 again. While disabled the counters do not
        // move, so after enabling the count restarts at 0 unless round and turn match the last
        // ones counted.
        if (round != lastRound || turn != lastTurn)
        {
            lastRound = round;
            lastTurn = turn;
            actionInTurn = 0;
        }
        else
        {
            actionInTurn++;
        }

        // The local actor number tags the snapshot, so the receiver can tell the master client's
        // own snapshot from the others.
        serializableEventQueue.SendDebugStateData(
            pieceAndTurnController.DebugGetGameStateHash(),
            PhotonNetwork.LocalPlayer.ActorNumber,
            round,
            pieceAndTurnController.CurrentPieceId,
            turn,
            actionInTurn,
            pieceAndTurnController.SerializeGameState(),
            pieceAndTurnController.DebugGameState());
    }

    public void ReceivedStateData(string stateHash, int playerId, int round, int pieceId, int turn, int action, byte[] fullState, string log)
    {
        var snapshot = new StateConsistencySnapshot
        {
            stateHash = stateHash,
            playerId = playerId,
            round = round,
            pieceId = pieceId,
            turn = turn,
            action = action,
            fullState = fullState,
            log = log
        };
        // Every snapshot reaches the listeners before any pairing, whether or not a comparison
        // follows.
        foreach (IStateConsistencyListener listener in listeners)
        {
            listener.OnSnapshotReceived(snapshot);
        }

        string key = snapshot.Key;
        // With no master client known, every snapshot takes the other branches and is only
        // compared against a master snapshot already stored.
        if (PhotonNetwork.MasterClient != null && playerId == PhotonNetwork.MasterClient.ActorNumber)
        {
            // A repeat from the master client at the same Key replaces the stored snapshot.
            masterClientSnapshots[key] = snapshot;
            // Snapshots that arrived before this one are compared now, and their waiting list is
            // dropped.
            if (waitingSnapshots.TryGetValue(key, out List<StateConsistencySnapshot> waiting))
            {
                waitingSnapshots.Remove(key);
                foreach (StateConsistencySnapshot other in waiting)
                {
                    Compare(snapshot, other);
                }
            }
        }
        else if (masterClientSnapshots.TryGetValue(key, out StateConsistencySnapshot masterClientSnapshot))
        {
            Compare(masterClientSnapshot, snapshot);
        }
        else
        {
            // The first early snapshot for a Key creates its list, and later ones from other
            // players join it.
            if (!waitingSnapshots.TryGetValue(key, out List<StateConsistencySnapshot> waiting))
            {
                waiting = new List<StateConsistencySnapshot>();
                waitingSnapshots[key] = waiting;
            }
            waiting.Add(snapshot);
        }
    }

    private void Compare(StateConsistencySnapshot masterClientSnapshot, StateConsistencySnapshot otherClientSnapshot)
    {
        // Hashes are compared as exact strings, and only a mismatch reaches the listeners.
        if (masterClientSnapshot.stateHash == otherClientSnapshot.stateHash)
        {
            return;
        }
        foreach (IStateConsistencyListener listener in listeners)
        {
            listener.OnInconsistencyDetected(masterClientSnapshot, otherClientSnapshot);
        }
    }
}

/// <summary>
/// Writes snapshots and inconsistencies to the console.
/// </summary>
public class StateConsistencyConsoleLogger : IStateConsistencyListener
{
    public void OnSnapshotReceived(StateConsistencySnapshot snapshot)
    {
        Debug.Log("[StateConsistency] " + snapshot);
    }

    public void OnInconsistencyDetected(StateConsistencySnapshot masterClientSnapshot, StateConsistencySnapshot otherClientSnapshot)
    {
        Debug.LogError($"[StateConsistency] Inconsistent state! Master client: {masterClientSnapshot}. Other client: {otherClientSnapshot}");
    }
}

/// <summary>
/// On an inconsistency writes the full state and the log of both peers into the given folder.
/// </summary>
public class StateConsistencyLocalFileLogger : IStateConsistencyListener
{
    private readonly string directory;

    public StateConsistencyLocalFileLogger(string directory)
    {
        this.directory = directory;
    }

    public void OnSnapshotReceived(StateConsistencySnapshot snapshot)
    {
    }

    public void OnInconsistencyDetected(StateConsistencySnapshot masterClientSnapshot, StateConsistencySnapshot otherClientSnapshot)
    {
        // There is one folder per inconsistency, named from the local time to the second plus the
        // master snapshot's Key with colons turned into underscores, so the name also works on
        // file systems that reject colons. Two reports in the same second at the same Key share a
        // folder.
        string folder = Path.Combine(directory, "StateConsistency", DateTime.Now.ToString("yyyyMMdd-HHmmss") + "-" + masterClientSnapshot.Key.Replace(':', '_'));
        Directory.CreateDirectory(folder);
        Write(folder, "master", masterClientSnapshot);
        // The other side's files are named after its player id, for example player2.state and
        // player2.log next to master.state and master.log.
        Write(folder, "player" + otherClientSnapshot.playerId, otherClientSnapshot);
        Debug.LogError("[StateConsistency] Inconsistent states written to " + folder);
    }

    private static void Write(string folder, string name, StateConsistencySnapshot snapshot)
    {
        // A snapshot without a full state still gets an empty .state file. The .log file holds the
        // snapshot's summary line followed by its log.
        File.WriteAllBytes(Path.Combine(folder, name + ".state"), snapshot.fullState ?? Array.Empty<byte>());
        File.WriteAllText(Path.Combine(folder, name + ".log"), snapshot + "\n" + snapshot.log);
    }
}

/// <summary>
/// On an inconsistency posts both snapshots as JSON to the given address.
/// </summary>
public class StateConsistencyHttpLogger : IStateConsistencyListener
{
    private readonly string uri;

    public StateConsistencyHttpLogger(string uri)
    {
        this.uri = uri;
    }

    public void OnSnapshotReceived(StateConsistencySnapshot snapshot)
    {
    }

    public void OnInconsistencyDetected(StateConsistencySnapshot masterClientSnapshot, StateConsistencySnapshot otherClientSnapshot)
    {
        // Both snapshots go into one object. Json.NET writes their public fields and the Key
        // property, with fullState as a Base64 string.
        string json = Newtonsoft.Json.JsonConvert.SerializeObject(new { masterClient = masterClientSnapshot, otherClient = otherClientSnapshot });
        UnityWebRequest request = new UnityWebRequest(uri, UnityWebRequest.kHttpVerbPOST);
        request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(json));
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");
        // The request is started but not waited on, so this method returns before the post
        // completes.
        request.SendWebRequest();
    }
}
