/*
 * Serializable sound triggers for the desert boss. The four individual-attack collections are
 * built with defaults from a name and two zero values, while the other four start null until they
 * are assigned.
 */
namespace Boardgame.Sound
{
    [System.Serializable]
    public class DesertBossSoundTriggers
    {

        public SoundTriggerCollection bossWizardLaugh;
        public SoundTriggerCollection eyeTileReveal;
        public SoundTriggerCollection revealBeamMove;
        public SoundTriggerCollection bossAppearDisappear;
        /// <summary>
        /// The normal and berserk variants of each attack start with the same trigger name, so they
        /// differ only after they are edited.
        /// </summary>
        public SoundTriggerCollection individualAttacksLiftNormal = new SoundTriggerCollection("LiftLower", 0f, 0f);
        public SoundTriggerCollection individualAttacksSpinNormal = new SoundTriggerCollection("WizardZapSpin", 0f, 0f);
        public SoundTriggerCollection individualAttacksLiftBerserk = new SoundTriggerCollection("LiftLower", 0f, 0f);
        public SoundTriggerCollection individualAttacksSpinBerserk = new SoundTriggerCollection("WizardZapSpin", 0f, 0f);
    }
}
