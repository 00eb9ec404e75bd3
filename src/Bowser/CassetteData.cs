/*
 * Per-cassette component holding its song clip and grab and physics references; the boombox
 * handler assigns track.
 */
using System;
using Bowser.Core;
using UnityEngine;

namespace Bowser {
    public class CassetteData : MonoBehaviour {
        [Header("References")]
        public AudioClip song;

        [NonSerialized]
        public int track;

        public GrabbableData grabbableData;
        public Rigidbody rigidBody;
        public BowserPhotonRigidbodyView rigidbodyView;
    }
}
