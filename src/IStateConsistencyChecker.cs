/*
 * Contract for checking that peers' states agree: it is told when each action ends, receives
 * peers' state hashes and full states tagged by round, piece, turn and action, and accepts
 * listeners.
 */
using Boardgame;

public interface IStateConsistencyChecker
{
    bool Enabled { get; set; }

    void OnActionEnded(PieceAndTurnController pieceAndTurnController);

    void ReceivedStateData(
        string stateHash,
        int playerId,
        int round,
        int pieceId,
        int turn,
        int action,
        byte[] fullState,
        string log);

    void AddListener(IStateConsistencyListener listener);
}
