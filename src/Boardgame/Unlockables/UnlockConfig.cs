/*
 * Asset listing pairings, each linking one Key asset to an array of Unlockable assets, held in a
 * serializable nested struct.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Boardgame.Unlockables
{
    [CreateAssetMenu(menuName = "ScriptableObjects/Unlockables/UnlockConfig")]
    public class UnlockConfig : ScriptableObject
    {
        [System.Serializable]
        public struct Pairing
        {
            public Key Key;
            public Unlockable[] Unlockables;
        }

        public List<Pairing> KeyUnlockPairings;
    }
}
