/*
 * Contract for an end-game chest: the position and transform of each lock, a key position just
 * before entering a lock, and a builder for the chest-opening sequence node.
 */
using Boardgame.Sequence;
using UnityEngine;

namespace Boardgame
{
    public interface IEndGameChest
    {
        Vector3 GetLockPosition(int lockIndex);
        Transform GetLockTransform(int lockIndex);
        Vector3 GetKeyPositionBeforeEnteringLock(int lockIndex);
        SequenceNode CreateOpenChestSequence();
    }
}
