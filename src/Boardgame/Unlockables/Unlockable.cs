/*
 * Abstract asset base for unlockables, with their shared asset-menu path prefix.
 */
using UnityEngine;

namespace Boardgame.Unlockables
{
    public abstract class Unlockable : ScriptableObject
    {
        public const string AssetMenuRoot = "ScriptableObjects/Unlockables/Unlockables/";
    }
}
