using System;
using Boardgame.Sequence;
using UnityEngine;
using UnityEngine.Playables;

namespace Boardgame
{
/// <summary>
/// Represents an instance of the End of Adventure Chest reward.
/// </summary>
/// <remarks>
/// This class is on the same object as the animator component, the PlayableDirector component,
/// and a set of locks.
/// </remarks>
public class EndGameChest : MonoBehaviour, IEndGameChest
{
    /// <summary>
    /// Y-offset from dungeon key to the lock position, before key enters the lock.
    /// </summary>
    [SerializeField]
    [Range(0f, 20f)]
    private float keyHeightAboveLock = 5f;

    /// <summary>
    /// One transform per key, determines where each key will enter.
    /// Configured in the prefab.
    /// </summary>
    [SerializeField]
    private Transform[] lockPositionTransforms;

	private PlayableDirector playableDirector;

    private void Awake()
    {
        playableDirector = GetComponent<PlayableDirector>();
    }

    /// <summary>
    /// Creates the sequence node (part of SequenceManager).
    /// </summary>
    public SequenceNode CreateOpenChestSequence()
    {
        // Returns null when there is no PlayableDirector on this object, so callers must handle
        // that.
        if (playableDirector != null)
        {
            return new PlayableDirectorSequenceNode(playableDirector);
        }
        
        return null;
    }

    /// <summary>
    /// Keys should be positioned floating just above the locks when they are created.
    /// </summary>
    public Vector3 GetKeyPositionBeforeEnteringLock(int lockIndex)
    {
        return GetLockPosition(lockIndex) + new Vector3(0, keyHeightAboveLock, 0);
    }

    /// <summary>
    /// Gets the position of the lock holes.
    /// </summary>
    public Vector3 GetLockPosition(int lockIndex)
    {
        return GetLockTransform(lockIndex).position;
    }
    
    /// <summary>
    /// Gets the transform of the lock.
    /// </summary>
    public Transform GetLockTransform(int lockIndex)
    {
        // Bad configuration or a bad index is logged and answered with a fallback transform
        // instead of an exception.
        var length = lockPositionTransforms.Length;
        if (length == 0)
        {
            Debug.LogError($"{nameof(EndGameChest)}: No lock positions configured. Returning transform position instead.");
            return transform;
        }
        if (lockIndex < 0 || lockIndex >= length)
        {
            Debug.LogError($"{nameof(EndGameChest)}: lockIndex ({lockIndex}) out of range (lock count is {length}). Returning first lock position instead.");
            return lockPositionTransforms[0];
        }
        return lockPositionTransforms[lockIndex];
    }
}
}
