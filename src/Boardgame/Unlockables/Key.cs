/*
 * Abstract asset base for keys, with their shared asset-menu path prefix.
 */
using UnityEngine;

namespace Boardgame.Unlockables
{
    public abstract class Key : ScriptableObject
    {
        public const string AssetMenuRoot = "ScriptableObjects/Unlockables/Keys/";
    }
}
