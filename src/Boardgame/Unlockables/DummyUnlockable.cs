/*
 * Unlockable asset holding a single string value, creatable from the asset menu.
 */
using UnityEngine;

namespace Boardgame.Unlockables
{
    [CreateAssetMenu(menuName = AssetMenuRoot + "DummyUnlockable")]
    public class DummyUnlockable : Unlockable
    {
        public string value;
    }
}
