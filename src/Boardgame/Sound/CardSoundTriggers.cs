/*
 * Serializable card-interaction sound settings that store each trigger as a plain sound group name
 * string. The other trigger classes use a SoundTriggerCollection instead.
 */
using UnityEngine;

namespace Boardgame.Sound
{
    [System.Serializable]
    public class CardSoundTriggers
    {
        [Header("Use one sound group per trigger")]
        public string onCardHandShow;
        public string onCardHandHide;
        public string onCardHover;
        public string onCardGrabbed;
        public string onCardSell;
        public string onCardPutBackInHand;
        public string onCardDropInvalid;
        public string onCardTrashed;
        public string onCardMeterXpFillStart;
        public string onCardMeterXpFillStop;
    }
}
