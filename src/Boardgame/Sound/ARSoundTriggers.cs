/*
 * Groups six serializable sound trigger collections for moving into AR or VR, snapping or
 * unsnapping the game board, and aborting either move.
 */
namespace Boardgame.Sound
{
    [System.Serializable]
    public class ARSoundTriggers
    {
        public SoundTriggerCollection transitionToAR;
        public SoundTriggerCollection transitionToVR;
        public SoundTriggerCollection snappingGameBoard;
        public SoundTriggerCollection unsnappingGameBoard;
        public SoundTriggerCollection abortARTransition;
        public SoundTriggerCollection abortVRTransition;
    }
}
