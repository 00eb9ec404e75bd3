/*
 * Picks the object that should hold UI focus when a view opens and applies it. Subclasses override
 * GetDefaultSelectable to choose that object differently.
 */
using UnityEngine;

namespace Boardgame.NonVR.Ui
{
    public class DefaultSelection : MonoBehaviour
    {
        [SerializeField]
        protected GameObject defaultSelectedObject;

        public System.Action<GameObject> onDefaultSelected;

        public virtual GameObject GetDefaultSelectable()
        {
            return defaultSelectedObject;
        }

        /// <summary>
        /// Returns null without selecting anything on platforms other than non-VR unless
        /// ignoreSelectedPlatform is set. It also returns null when the current navigation style
        /// needs no initial selection. Listeners are notified even when the chosen object is null.
        /// </summary>
        public GameObject ApplyDefaultSelectable(bool ignoreSelectedPlatform = false)
        {
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform || ignoreSelectedPlatform)
            {
                if (!Fidelity.Singleton.SingleInstanceBehavior<NonVrInput>.Instance.CurrentNavigationStyleRequiresInitializedSelection())
                {
                    return null;
                }
                GameObject selectable = GetDefaultSelectable();

                if (selectable != null)
                {
                    NonVrUiUtils.SetCurrentSelectedObject(selectable);
                }
                onDefaultSelected?.Invoke(selectable);
                return selectable;
            }
            else
            {
                return null;
            }
        }
    }
}
