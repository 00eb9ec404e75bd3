/*
 * Exposes a GlobalSoundTriggers reference as a scene component.
 */
using UnityEngine;
using Boardgame.Sound;

namespace Boardgame
{
    public class GlobalSoundConfig : MonoBehaviour
    {
        public GlobalSoundTriggers globalSoundTriggers;
    }
}
