/*
 * Serializable sound triggers for a beggar interaction. Cancelling, finalizing and being revealed
 * each get a single collection. Starting, each item given or received, and each kind of invalid
 * interaction get a three-element array.
 */
namespace Boardgame.Sound
{
    [System.Serializable]
    public class BeggarSoundTriggers
    {
        /// <summary>
        /// Each three-slot array starts with every element null and holds only what the serializer
        /// or a caller puts in it.
        /// </summary>
        public SoundTriggerCollection[] onStartInteration = new SoundTriggerCollection[3];
        public SoundTriggerCollection onCancelInteraction;
        public SoundTriggerCollection onFinalizeInteraction;
        public SoundTriggerCollection[] onGiveTeleport = new SoundTriggerCollection[3];
        public SoundTriggerCollection[] onGiveRepeatingBallista = new SoundTriggerCollection[3];
        public SoundTriggerCollection[] onGivePotionOfStrength = new SoundTriggerCollection[3];
        public SoundTriggerCollection[] onGiveOilLamp = new SoundTriggerCollection[3];
        public SoundTriggerCollection[] onGiveBottleOfWater = new SoundTriggerCollection[3];
        public SoundTriggerCollection[] onGiveBone = new SoundTriggerCollection[3];
        /// <summary>
        /// There are three invalid-interaction sets: a general one, one for running out of normal
        /// trades and one for running out of special trades.
        /// </summary>
        public SoundTriggerCollection[] onInvalidInteraction = new SoundTriggerCollection[3];
        public SoundTriggerCollection[] onInvalidInteractionNoMoreNormalTrades = new SoundTriggerCollection[3];
        public SoundTriggerCollection[] onInvalidInteractionNoMoreSpecialTrades = new SoundTriggerCollection[3];
        public SoundTriggerCollection[] onGetJeweledScarab = new SoundTriggerCollection[3];
        public SoundTriggerCollection[] onGetRevealPath = new SoundTriggerCollection[3];
        public SoundTriggerCollection[] onGetAlagsFightingSpirit = new SoundTriggerCollection[3];
        public SoundTriggerCollection[] onGetPotionOfLuck = new SoundTriggerCollection[3];
        public SoundTriggerCollection[] onGetPotionOfSpeed = new SoundTriggerCollection[3];
        public SoundTriggerCollection[] onGetDetectEnemies = new SoundTriggerCollection[3];
        /// <summary>
        /// The special-trade give and get arrays stand beside the item-specific arrays above.
        /// </summary>
        public SoundTriggerCollection[] onGiveSpecialTrade = new SoundTriggerCollection[3];
        public SoundTriggerCollection[] onGetSpecialTrade = new SoundTriggerCollection[3];
        public SoundTriggerCollection onRevealed;
    }
}
