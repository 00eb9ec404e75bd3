/*
 * Editor-configured asset of default values that the controller copies in when resetting; the
 * inspector limits volumes, including the step used by increase and decrease, to 0..1. Fields are
 * private and exposed only through read-only properties.
 */
using UnityEngine;

namespace Boardgame.UserAdjustableSettings
{
    [CreateAssetMenu(menuName = "ScriptableObjects/UserSettingsTemplate")]
    public class UserSettingsTemplate : ScriptableObject
    {
        [SerializeField][Range(0, 1)] private float musicVolume;
        [SerializeField][Range(0, 1)] private float sfxVolume;
        [SerializeField][Range(0, 1)] private float voiceChatVolume;
        /// <summary>
        /// Amount each increase or decrease call adds or subtracts; the controller clamps the
        /// result to 0..1.
        /// </summary>
        [SerializeField][Range(0, 1)] private float volumeStep;
        [SerializeField] private UserSettings.Hand preferredHand;
        [SerializeField] private bool showBasement;
        [SerializeField] private bool shouldVibrate;
        [SerializeField] private bool tiltTable;
        /// <summary>
        /// Stored as a hide flag but exposed inverted as ShowRoomCode, matching the UserSettings
        /// field.
        /// </summary>
        [SerializeField] private bool hideRoomCode;
        [SerializeField] private bool useVignette;
        [SerializeField] private bool crossplayEnabled;
        public float MusicVolume => musicVolume;
        public float SFXVolume => sfxVolume;
        public float VoiceChatVolume => voiceChatVolume;
        public UserSettings.Hand PreferredHand => preferredHand;
        public bool ShowBasement => showBasement;
        public bool ShouldVibrate => shouldVibrate;
        public bool TiltTable => tiltTable;
        public float VolumeStep => volumeStep;
        public bool ShowRoomCode => ! hideRoomCode;
        public bool UseVignette => useVignette;
        public bool CrossplayEnabled => crossplayEnabled;
    }
}
