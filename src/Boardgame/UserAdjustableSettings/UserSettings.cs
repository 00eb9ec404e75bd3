/*
 * Holds one user's settings as public fields, the form the PlayerPrefs provider writes to and
 * reads from JSON.
 */
namespace Boardgame.UserAdjustableSettings
{
    public class UserSettings
    {
        public enum Hand
        {
            LeftHand,
            RightHand,
            Camera
        }
        
        public enum BasementState
        {
            AR = -1,
            Hide = 0,
            Show = 1
        }
        public bool showBasement = true;
        public BasementState basementState = BasementState.Show;
        public float musicVolume;
        public float sfxVolume;
        public float voiceChatVolume;
        public Hand preferredHand;
        public bool useAR;
        public BasementState lastBasementState;
        public bool shouldVibrate;
        public bool tiltTable;
        public string languageLocaleCode;
        public bool crossplayEnabled = true;
        /// <summary>
        /// Stored inverted; the controller exposes it as ShowRoomCode.
        /// </summary>
        public bool hideRoomCode;
        public bool useVignette;
    }
}
