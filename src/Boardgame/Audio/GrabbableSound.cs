/*
 * Plays the configured grab sounds at this object's transform when the required Grabbable reports
 * its grab status turning true, tagged with that Grabbable's network ID; a status of false plays
 * nothing.
 */
using Prototyping;
using UnityEngine;

namespace Boardgame.Audio
{
    [RequireComponent(typeof(Grabbable))]
    public class GrabbableSound : MonoBehaviour
    {
        [SerializeField]
        private SoundTriggerCollection onGrabAudioTriggers;

        private Grabbable grabbable;

        private void Awake()
        {
            grabbable = GetComponent<Grabbable>();

            grabbable.OnGrabStatusChanged += OnGrabStatusChanged;
        }


        private void OnGrabStatusChanged(Grabbable who, HandId handId, bool status)
        {
            if (status)
            {
                // who is the Grabbable that raised the event, so the ID passed is the object's,
                // not the hand's.
                onGrabAudioTriggers.Play(transform, who.networkID);
            }
        }
    }
}
