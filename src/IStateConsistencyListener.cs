/// <summary>
/// Receives snapshots and, when an inconsistency is found, the master client's snapshot paired with
/// the other client's.
/// </summary>
public interface IStateConsistencyListener
{
    void OnSnapshotReceived(StateConsistencySnapshot snapshot);
    void OnInconsistencyDetected(StateConsistencySnapshot masterClientSnapshot, StateConsistencySnapshot otherClientSnapshot);
}
