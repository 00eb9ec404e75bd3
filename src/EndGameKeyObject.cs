/*
 * The key object in the end-game sequence. It plays its VFX when the sequence starts, plays a
 * configured animator state when the goal is reached, and reports whether that state is current so
 * callers can wait on it.
 */
using UnityEngine;

public class EndGameKeyObject : MonoBehaviour
{
    public static EndGameKeyObject instance;

    public void Reparent(Transform newParent)
    {
        transform.SetParent(newParent, true);
    }

    [SerializeField]
    Animator animator;
    [SerializeField]
    string onGoalReachedAnimation;

    public ParticleSystem keyVFX; // Assigned in prefab

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        // The static instance is cleared only when it refers to this object, so destroying any
        // other copy leaves it set.
        if (instance == this)
        {
            instance = null;
        }
    }

    public void OnSequenceStart()
    {
        if (keyVFX != null)
        {
            keyVFX.Play();
        }
    }

    /* Called from a signal callback on the sequence node */
    public void OnGoalReached()
    {
        if (animator != null && !string.IsNullOrEmpty(onGoalReachedAnimation))
        {
            animator.Play(onGoalReachedAnimation);
        }
    }

    public bool IsAnimating()
    {
        if (animator != null)
        {
            // Checks layer 0 only.
            return animator.GetCurrentAnimatorStateInfo(0).IsName(onGoalReachedAnimation);
        }
        return false;
    }
}
