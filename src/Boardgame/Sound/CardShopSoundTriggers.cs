/*
 * Serializable holder for the sound trigger used when a card is bought.
 */
namespace Boardgame.Sound
{
    [System.Serializable]
    public class CardShopSoundTriggers
    {
        public SoundTriggerCollection onCardBought;
    }
}
