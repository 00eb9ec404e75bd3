/*
 * Holds the four Unity audio mixer groups (music, sound effects, retrobox, voice) as assignable
 * component fields.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace Bowser
{
    public class BowserMotherbrainAudioManagerData : MonoBehaviour
    {
        public AudioMixerGroup musicMixer;
        public AudioMixerGroup sfxMixer;
        public AudioMixerGroup retroboxMixer;
        public AudioMixerGroup voiceMixer;
    }
}
