/*
 * Groups the sound trigger sets for five NPC kinds, each created in a field initializer so that
 * none starts out null.
 */
using System;

namespace Boardgame.Sound
{
    [Serializable]
    public class NPCSoundTriggers
    {
        public LevelMerchantSoundTriggers levelMerchantSoundTriggers = new LevelMerchantSoundTriggers();
        public BeggarSoundTriggers beggarSoundTriggers = new BeggarSoundTriggers();
        public SellswordSoundTriggers sellswordSoundTriggers = new SellswordSoundTriggers();
        public VillagerSoundTriggers villagerSoundTriggers = new VillagerSoundTriggers();
        public LoreDispenserSoundTriggers loreDispenserSoundTriggers = new LoreDispenserSoundTriggers();
    }
}
