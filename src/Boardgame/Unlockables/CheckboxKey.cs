/*
 * Key asset carrying one editable boolean flag, creatable from the asset menu.
 */
using UnityEngine;

namespace Boardgame.Unlockables
{
    [CreateAssetMenu(menuName = AssetMenuRoot + "CheckboxKey")]
    public class CheckboxKey : Key
    {
        public bool isActive = true;
    }
}
