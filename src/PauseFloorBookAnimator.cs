/*
 * Plays a pause-menu floor book's animation while a local hand holds it, and resets the book when
 * the hand lets go. Awake caches the grabbable and animator, freezes the animator and records the
 * book's local pose. OnEnable subscribes to grab changes and restores that pose, and OnDisable
 * unsubscribes.
 */
using Fidelity.Singleton;
using Prototyping;
using UnityEngine;

/// <summary>
/// Quality of Life class for controlling floor book animations in the pause menu.
/// </summary>
public class PauseFloorBookAnimator : MonoBehaviour
{
    private Prototyping.Grabbable grabbable;
    private Animator animator;
    private Vector3 startPos;
    private Quaternion startRot;

    private void Awake()
    {
        grabbable = gameObject.GetComponent<Prototyping.Grabbable>();
        animator = gameObject.GetComponent<Animator>();
        // Speed 0 keeps the animation frozen until a grab starts it.
        animator.speed = 0;

        startPos = transform.localPosition;
        startRot = transform.localRotation;
    }

    private void OnEnable()
    {
        // Awake runs before OnEnable, so grabbable is already cached here; pairing this with the
        // unsubscribe in OnDisable avoids duplicate handlers on re-enable.
        grabbable.OnGrabStatusChanged += OnGrabStatusChanged;

        transform.localPosition = startPos;
        transform.localRotation = startRot;
        animator.speed = 0;
    }

    private void OnDisable()
    {
        grabbable.OnGrabStatusChanged -= OnGrabStatusChanged;
    }

    private void OnGrabStatusChanged(Grabbable who, HandId handId, bool grabbing)
    {
        // Grabs by remote hands are ignored, so only the local player's hand drives the animation.
        if (handId.HandType == HandType.Remote)
        {
            return;
        }

        if (grabbing)
        {
            animator.speed = 1;
        }
        else
        {
            // Rebind returns the animator to its default state, so the next grab replays the
            // animation from the start; the transform is then restored to the recorded pose.
            animator.Rebind();
            animator.speed = 0;
            transform.localPosition = startPos;
            transform.localRotation = startRot;
        }
    }

}
